/*
 * Adapts a Cc4AllContact to the contact view model shape, copying its name and building one phone
 * entry at construction. Shifts start empty, so IsShiftsExists stays false unless a caller fills
 * them.
 */
using Jalvorix.IxroNor.Agent.ViewModel.Controls;
using System.Collections.Generic;
using Jalvorix.IxroNor.CC4All.Models;

#nullable enable

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class TeamsContactViewModel : IContactViewModel
    {
        private readonly Cc4AllContact _teamsContact;
        public string? Name { get; set; }
        public long OrderNumber { get; set; }
        public bool IsShiftsExists => Shifts is not null && Shifts.Count > 0;

        public List<IContactPhoneNumberViewModel> Phones { get; set; } = new();
        public List<IContactShiftViewModel> Shifts { get; set; } = new();

        public TeamsContactViewModel(Cc4AllContact teamsContact)
        {
            _teamsContact = teamsContact;
            LoadData(_teamsContact);
        }

        /// <summary>
        /// Name falls back to DisplayName when Name is null, and the single phone entry uses the
        /// presence id as its Phone value; a null contact leaves Name null and Phones empty.
        /// </summary>
        private void LoadData(Cc4AllContact teamsContact)
        {
            if (teamsContact is not null)
            {
                Name = teamsContact.Name ?? teamsContact.DisplayName;
                Phones.Add(new TeamContactPhoneNumberViewModel()
                {
                    Type = teamsContact.ContactType.ToString(),
                    Phone = teamsContact.PresenceDto?.Id,
                    Name = teamsContact.DisplayName,
                    Contact = this
                });
            }
        }
    }
}
