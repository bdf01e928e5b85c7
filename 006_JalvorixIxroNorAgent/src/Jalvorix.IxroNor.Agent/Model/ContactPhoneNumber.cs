/*
 * A contact's phone number, its kind stored as an integer.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class ContactPhoneNumber
    {
        public int fkContact { get; set; }
        public string Phone { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Enum view over Type with no storage of its own, so both always agree.
        /// </summary>
        public ContactType ContactType
        {
            get => (ContactType)Type;
            set => Type = (int)value;
        }
    }
}
