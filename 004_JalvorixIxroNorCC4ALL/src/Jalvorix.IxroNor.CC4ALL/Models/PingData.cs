/*
 * Three availability flags, each false unless set.
 */
namespace Jalvorix.IxroNor.CC4All.Models
{
    public class PingData
    {
        public bool IsIxroNorApiAvailable { get; set; }
        public bool IsCallCenterApiAvailable { get; set; }
        public bool IsNetworkAvailable { get; set; }
    }
}
