/*
 * Wraps one Mitte session for display and picks out, from a supplied list of planned uses, only
 * those whose Id appears in the session's own PlannedUses. The filtered list is built the first
 * time PlannedUses is read and then kept.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvorix.IxroNor.Agent.DataAccess;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Utils;

namespace Jalvorix.IxroNor.Agent.ViewModel.Controls.Mitte
{
    public class MitteSessionViewModel : ViewModelBase
    {
        public MitteSessionViewModel(
            MitteSession session,
            IEnumerable<MittePlannedUse> plannedUses,
            IMitteClient mitteClient,
            IWpfNotificationsService wpfNotifications,
            Lot lot)
        {
            Session = session;
            _allPlannedUses = plannedUses;
            _mitteClient = mitteClient;
            _wpfNotifications = wpfNotifications;
            _lot = lot;
        }

        private readonly IMitteClient _mitteClient;
        private readonly IWpfNotificationsService _wpfNotifications;
        private readonly Lot _lot;

        private bool _isLoading;
        private IEnumerable<MittePlannedUse> _allPlannedUses;
        private IEnumerable<MittePlannedUse> _plannedUses;

        public MitteSession Session { get; private set; }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public IEnumerable<MittePlannedUse> PlannedUses
        {
            get
            {
                if (_plannedUses == null)
                {
                    // Filters once and materializes with ToList so later reads reuse the stored
                    // list. A null session, or a session without PlannedUses, yields an empty
                    // list. A null full list yields null, which is not stored, so the filter runs
                    // again on every read.
                    _plannedUses = _allPlannedUses?.Where(x => Session?.PlannedUses?.Any(p => p == x.Id) ?? false).ToList();
                }
                return _plannedUses;
            }
            private set
            {
                _plannedUses = value;
                OnPropertyChanged(nameof(PlannedUses));
            }
        }
    }
}
