/*
 * Links a contact, by fkContact, to one shift given as text.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalvorix.IxroNor.Agent.Model
{
    public class ContactShift : EntityBase
    {
        public int fkContact { get; set; }
        public string Shift { get; set; }
    }
}
