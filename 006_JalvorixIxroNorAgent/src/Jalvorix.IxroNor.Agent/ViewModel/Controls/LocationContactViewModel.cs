/*
 * Builds a display model from a LocationContact. The constructor copies the name and turns each
 * non-blank phone into a phone entry that points back to this object. It keeps only the contact
 * shifts that some linked shift record references, and derives OrderNumber from those shift
 * strings through ShiftsHelper. A null contact leaves Name null, both lists empty and OrderNumber
 * zero.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls
{
    public class LocationContactViewModel : IContactViewModel
    {
        private readonly LocationContact _locationContact;
        public string Name { get; set; }
        public long OrderNumber { get; set; }
        public bool IsShiftsExists => Shifts != null && Shifts.Count > 0;
        public List<IContactPhoneNumberViewModel> Phones { get; set; } = new List<IContactPhoneNumberViewModel>();
        public List<IContactShiftViewModel> Shifts { get; set; } = new List<IContactShiftViewModel>();

        public LocationContactViewModel(LocationContact locationContact)
        {
            _locationContact = locationContact;

            LoadData(_locationContact);
        }

        private void LoadData(LocationContact locationContact)
        {
            // Clearing first means a repeated load never appends to earlier entries.
            Phones.Clear();
            Shifts.Clear();

            if (locationContact != null)
            {
                Name = locationContact.Name;

                Phones
                    .AddRange(locationContact.ContactPhones
                        .Where(cp => !string.IsNullOrWhiteSpace(cp.Phone))
                        .Select(contactPhone => new LocationContactPhoneNumberViewModel
                        {
                            Phone = contactPhone.Phone,
                            Type = contactPhone.ContactType.ToString(),
                            Name = locationContact.Name,
                            Contact = this
                        }));

                // A contact shift is kept only if some entry in Shifts has fkContactShift equal to
                // its Id. A null ContactShifts or a null Shifts both yield no shifts.
                var contactShifts = locationContact.ContactShifts != null
                    ? locationContact.ContactShifts
                        .Where(contactShift => locationContact.Shifts != null && locationContact.Shifts.Any(sh => sh.fkContactShift == contactShift.Id))
                        .ToList()
                    : new List<ContactShift>();

                Shifts
                    .AddRange(contactShifts
                            .Select(sh => new LocationContactShiftViewModel
                            {
                                Shift = sh.Shift
                            }));

                var shifts = Shifts
                            .Select(sh => ShiftsHelper.DenormalizeShiftToObject(sh.Shift)).ToList();

                // The shift strings are converted back through ShiftsHelper and reduced to one
                // number, which becomes OrderNumber.
                OrderNumber = ShiftsHelper.CalculateNearestTicksToShift(shifts);
            }
        }
    }
}
