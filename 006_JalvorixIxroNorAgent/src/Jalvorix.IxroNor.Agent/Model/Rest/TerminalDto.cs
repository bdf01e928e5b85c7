/*
 * Terminal description: the host address and name, plus the code and name of the facility it
 * belongs to.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest
{
    public class TerminalDto
    {
        public string HostAddress { get; set; }
        public string Name { get; set; }
        public string FacilityCode { get; set; }
        public string FacilityName { get; set; }
    }
}
