/*
 * One queue operation, by reference and name, and whether it is granted.
 */
namespace Jalvorix.IxroNor.CC4All.Models
{
    public class UserAccessRights
    {
        public int QueueOperationRef { get; set; }
        public string QueueOperationName { get; set; }
        public bool IsGranted { get; set; }
    }
}
