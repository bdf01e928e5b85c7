/*
 * Drives the problem, then issue, then field flow of the incident form.
 * InitializeRulesAndFieldsAsync loads the lot's rule-set fields and, through LoadProblemsAsync,
 * the lot's issues and active problems. RefreshProblems then filters those into Problems by
 * CategoryType. Selecting a problem fills SelectedProblemIssues. Selecting an issue maps it to a
 * LotIssue, whose setter merges it with the lot-specific entry and rebuilds the Power Automate and
 * field controls. Values the user typed are kept in _cachedLotFields across issue switches.
 * ValidateIncidentData checks the built fields and controls.
 */
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using AutoMapper;
using Telerik.Windows.Controls;
using Microsoft.Extensions.Logging;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.View;
using Jalvorix.IxroNor.Agent.View.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.Controls;

namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident
{
    public partial class LocationIncidentWindowViewModel : ViewModelBase, IDisposable, INotificationSubscriber
    {
        /// <summary>
        /// Each read of a command property creates a new command instance.
        /// </summary>
        public ICommand OnLaneSelectionChangedCommand => new ErrorHandlingDelegateCommand(InitializeLaneSpecificFeaturesAsync);

        public ICommand ReloadProblemsCommand => new ErrorHandlingDelegateCommand(ReloadProblemsAsync);

        public SolidColorBrush RuleSetColor
        {
            get { return _ruleSetColor; }
            set
            {
                _ruleSetColor = value;
                OnPropertyChanged(nameof(RuleSetColor));
            }
        }

        public Problem SelectedProblem
        {
            get { return _selectedProblem; }
            set
            {
                _selectedProblem = value;
                // Changing the problem clears the form and resets SelectedIssue to null, whose
                // setter clears the controls again and nulls LotIssue. Issues are repopulated only
                // for a non-null problem.
                ClearFormControls();

                OnPropertyChanged(nameof(SelectedProblem));
                OnPropertyChanged(nameof(SelectedProblemName));
                SelectedIssue = null;

                if (_selectedProblem != null)
                {
                    PopulateSelectedProblemIssues(_selectedProblem);
                }

                SetGridsVisibility();
            }
        }

        public string SelectedProblemName => _selectedProblem?.Name;

        public Issue SelectedIssue
        {
            get { return _selectedIssue; }
            set
            {
                _selectedIssue = value;
                ClearFormControls();
                // AutoMapper turns the selected Issue into a new LotIssue, which the LotIssue
                // setter may replace with the lot's own entry. Autofill runs last, once the
                // controls for the new issue exist.
                LotIssue = value != null ? _mapper.Map<LotIssue>(value) : null;

                OnPropertyChanged(nameof(SelectedIssue));
                SetGridsVisibility();
                ProcessAutofilling(_autofillDataCollection);
            }
        }

        public LotIssue LotIssue
        {
            get { return _lotIssue; }
            set
            {
                try
                {
                    // Setting null only drops the issue. The finally block still raises both
                    // notifications.
                    if (value == null)
                    {
                        _lotIssue = null;
                        return;
                    }
                    // The lot-specific entry wins. If LotIssues holds one whose IssueId equals the
                    // mapped Id, it is used, otherwise the mapped object is. SingleOrDefault
                    // throws if two entries share that IssueId.
                    _lotIssue = LotIssues.SingleOrDefault(li => li.IssueId == value.Id) ?? value;
                    _lotIssue.Issue = value;
                    GeneratePowerAutomateSearchControls(_lotIssue);
                    RegenerateFieldControlsForLotIssue(_lotIssue);
                }
                finally
                {
                    // Raised in finally, so bindings refresh even when control generation throws.
                    OnPropertyChanged(nameof(PowerAutomateFieldsVisible));
                    OnPropertyChanged(nameof(LotIssue));
                }
            }
        }

        /// <summary>
        /// Regeneration caches the outgoing field values, then builds copies of the issue's fields
        /// from the rule-set Fields. It restores cached values, creates the controls with notes
        /// last, and writes the built list back onto the issue.
        /// </summary>
        private void RegenerateFieldControlsForLotIssue(LotIssue lotIssue)
        {
            // A case-insensitive name match. No manufacturer or no name gives false.
            var isAmanoParking = Lot.RevenueControlManufacturer?.Name?.ToLower() == "amano one";
            
            // Single throws unless exactly one rule-set field is named cNotes. That field is
            // always part of the form.
            Field notesField = _mapper.Map<Field>(Fields.Single(f => f.FieldName == "cNotes"));
            
            // The outgoing issue's values are cached before _resultFields is cleared. For example,
            // text typed into field 7 under issue A reappears when issue B also lists field 7.
            UpdateCachedFields(_resultFields);
            _resultFields.Clear();

            // When the issue has no fields configured, only the notes field is shown, with its
            // cached value restored.
            if (lotIssue.Fields == null || !lotIssue.Fields.Any())
            {
                if (_cachedLotFields.TryGetValue(notesField.Id, out Field? previousNotField))
                {
                    notesField.Value = previousNotField.Value;
                }
                _resultFields.Add(notesField);
                FieldControls.Add(_controlFactory.CreateNotesFieldControl(notesField, lotIssue.GateVend, lotIssue.IsNotify, 
                    _call != null && !_call.IsManualCall && !_call.IsCallTerminated, _isVended, isAmanoParking));
                return;
            }

            List<Field> fields = lotIssue.Fields.ToList();
            // The notes field is appended when the issue does not list it, so notes are always
            // present.
            if (fields.All(f => f.Id != notesField.Id))
            {
                fields.Add(notesField);
            }

            for (int i = 0; i < fields.Count; i++)
            {
                // Issue fields missing from the rule-set Fields are skipped. A duplicate id there
                // makes SingleOrDefault throw.
                Field? field = Fields.SingleOrDefault(gf => gf.Id == fields[i].Id);
                if (field == null)
                {
                    continue;
                }

                Field lotField = _mapper.Map<Field>(field);
                // Without a configured TabIndex the field's position is used. For example, the
                // third field gets 2.
                lotField.TabIndex = fields[i].TabIndex ?? i;
                lotField.IsRequired = fields[i].IsRequired;

                if (_cachedLotFields.TryGetValue(lotField.Id, out Field? cachedField))
                {
                    lotField.Value = cachedField.Value;
                }

                _resultFields.Add(lotField);

                IFieldsControl ctrl = null;

                // The notes control is kept in _notesFiledControl instead of being added in the
                // loop, so it is added after every other control. The cast throws if the factory
                // returns another control type.
                if (lotField.FieldName == "cNotes")
                {
                    IFieldsControl fieldsControl = _controlFactory.CreateNotesFieldControl(lotField, lotIssue.GateVend, lotIssue.IsNotify,_call != null && !_call.IsManualCall && !_call.IsCallTerminated, _isVended, isAmanoParking);
                    _notesFiledControl = (NotesFiledUserControl)fieldsControl;
                }
                else
                {
                    ctrl = _controlFactory.CreateFieldControl(lotField, Lot);
                }
                if (ctrl != null)
                {
                    FieldControls.Add(ctrl);
                }
            }
            if (_notesFiledControl != null)
            {
                FieldControls.Add(_notesFiledControl);
            }

            // A rules panel is added only when the issue has non-blank rule text.
            if (!string.IsNullOrWhiteSpace(lotIssue.RuleDescription))
            {
                RulesControls.Add(_controlFactory.CreateIssueRulesFieldControl(lotIssue.RuleDescription));
            }

            lotIssue.Fields = _resultFields;
            // Noodoe controls are updated only when an EV chargers view model exists.
            if (EVChargersControlViewModel != null)
            {
                UpdateNoodoeControlsForLotIssue(lotIssue);
            }
        }

        public Lot Lot
        {
            get { return _lot; }
            set
            {
                _lot = value;
                OnPropertyChanged(nameof(Lot));
                OnPropertyChanged(nameof(CategorySelectorEnabled));
            }
        }

        public Lane Lane
        {
            get { return _lane; }
            set
            {
                // The title is rebuilt, and each embedded control whose DataContext has the
                // expected view model type is told the new lane. The analytics event fires on
                // every assignment, including null.
                _lane = value;
                UpdateTitle();
                if (_ipParkingUserControl is not null)
                {
                    var viewModel = _ipParkingUserControl.DataContext as IPParkingUserControlViewModel;
                    viewModel?.UpdateLane(Lane);
                }
                if (_dashboardUserControl != null)
                {
                    var viewModel = _dashboardUserControl.DataContext as DashboardUserControlViewModel;
                    viewModel?.UpdateLane(Lane);
                }
                if (_inexUserControl != null)
                {
                    var viewModel = _inexUserControl.DataContext as Controls.Inex.InexUserControlViewModel;
                    viewModel?.UpdateLane(Lane);
                }
                OnPropertyChanged(nameof(Lane));
                _analyticsTracker.TrackEvent(AnalyticsEventType.LaneSelected);
            }
        }

        /// <summary>
        /// Does nothing while _isLoading is set. Otherwise it rebuilds the revenue menu and tears
        /// down the video resources. Video streaming starts again only when both a lot and a lane
        /// are selected, and that call is not awaited.
        /// </summary>
        private async Task InitializeLaneSpecificFeaturesAsync()
        {
            if (_isLoading)
            {
                return;
            }
            InitRevenueMenu(_selectedLocationOffset);
            await CleanupVideoResourcesAsync();
            ClearIncidentVideoStorage();

            if (Lot != null && Lane != null)
            {
                ShowVideoStreamWindowAsync(Lot, Lane, _call);
            }
        }

        public bool IsProblemsLoaded
        {
            get => _isProblemsLoaded;
            set
            {
                // IsNoProblemsExists is notified as well because it depends on this flag.
                _isProblemsLoaded = value;
                OnPropertyChanged(nameof(IsProblemsLoaded));
                OnPropertyChanged(nameof(IsNoProblemsExists));
            }
        }

        public long CategoryType
        {
            get => _categoryType;
            set
            {
                _categoryType = value;
                OnPropertyChanged(nameof(CategoryType));
                // Now notify dependent properties
                OnPropertyChanged(nameof(IsEVChargersCategorySelected));
            }
        }

        /// <summary>
        /// The long category is compared with the enum value cast to int.
        /// </summary>
        public bool IsEVChargersCategorySelected => _categoryType == (int)Category.EVChargers;

        /// <summary>
        /// Needs EV chargers enabled in the config and a lot with NoodoeEnabled true and a positive
        /// Id. A null lot gives false.
        /// </summary>
        public bool CategorySelectorEnabled => 
            _customerConfig.Config.EVChargersEnabled && Lot is { NoodoeEnabled: true, Id: > 0 };
        
        private async Task InitializeRulesAndFieldsAsync(Lot lot)
        {
            // The category is set before loading because RefreshProblems, called inside
            // LoadProblemsAsync, filters by it.
            CategoryType = IsEVChargerLocation ? (int)Category.EVChargers : (int)Category.SecurityIssues;

            IsProblemsLoaded = false;

            Fields.Clear();

            // Only fields belonging to the lot's rule set are kept.
            Fields.AddRange(_rulesService.Fields.Where(f => f.RuleSetId == lot.RuleSetId));
            await LoadProblemsAsync(lot);

            OnPropertyChanged(nameof(Fields));

            // The color changes only when a matching rule set has a parsable color. Otherwise the
            // previous RuleSetColor stays.
            RuleSet? ruleSet = _rulesService.RuleSets.FirstOrDefault(r => r.Id == lot.RuleSetId);
            ApplyRuleSetColor(ruleSet);
        }

        private async Task LoadProblemsAsync(Lot lot)
        {
            // While this is false, ReloadProblemsAsync returns at once, so a reload cannot start
            // during a load.
            IsProblemsLoaded = false;

            // Fetch issues and problems in parallel to reduce total startup latency.
            Task<IEnumerable<LotIssue>> lotIssuesFetchJob = _rulesService.FetchLotIssuesAsync(lot.Id);
            Task<IEnumerable<Problem>> lotProblemsFetchJob = _rulesService.FetchLotProblemsAsync(lot.Id, lot.RuleSetId);

            IEnumerable<LotIssue> lotIssues = [];
            IEnumerable<Problem> lotProblems = [];

            try
            {
                // If either fetch fails, the warning is logged and both lists stay empty, because
                // they are assigned only after WhenAll succeeds. The window then shows no problems
                // instead of failing.
                await Task.WhenAll(lotIssuesFetchJob, lotProblemsFetchJob);
                lotIssues = await lotIssuesFetchJob;
                lotProblems = await lotProblemsFetchJob;
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Failed to fetch lot rules data for lot {LotId}: {Exception}", lot.Id, ex);
            }

            // Assign lot issues
            LotIssues.Clear();
            LotIssues.AddRange(lotIssues);

            // Keeps only active problems, ordered by SortOrder.
            List<Problem> problems = lotProblems.Where(p => p.IsActive).OrderBy(p => p.SortOrder).ToList();

            _allProblems.Clear();
            _allProblems.AddRange(problems);

            try
            {
                List<Problem> toDel = [];
                // ToDictionary throws on a duplicate IssueId. That is not caught here, though the
                // finally block still marks loading done.
                Dictionary<long, LotIssue> lotIssuesById = LotIssues.ToDictionary(x => x.IssueId);

                foreach (Problem problem in _allProblems)
                {
                    // A lot-specific entry overrides the global active flag. An issue inactive
                    // globally but active for this lot counts, and a problem is dropped when none
                    // of its issues count.
                    List<Issue> activeIssues = (problem.Issues ?? [])
                        .Where(issue => lotIssuesById.TryGetValue(issue.Id, out LotIssue? li)
                            ? li.IsActive
                            : issue.IsActive)
                        .ToList();

                    if (activeIssues.Count == 0)
                        toDel.Add(problem);
                }

                // Removal happens after the loop because the list cannot be changed while it is
                // being enumerated.
                _allProblems.RemoveAll(p => toDel.Contains(p));

                RefreshProblems();
            }
            finally
            {
                // Set in finally, so the loaded state is restored even when filtering throws.
                IsProblemsLoaded = true;
            }
        }
        
        private async Task ReloadProblemsAsync()
        {
            // Skipped without a lot, and while a load is still in progress.
            if (Lot == null || !IsProblemsLoaded)
            {
                return;
            }

            _logger.LogInformation("Reloading problems for lot {LotId}", Lot.Id);

            await LoadProblemsAsync(Lot);
        }

        private void ApplyRuleSetColor(RuleSet? ruleSet)
        {
            if (!string.IsNullOrEmpty(ruleSet?.Color))
            {
                try
                {
                    // Accepts strings such as "#FF0000" or a named color. Invalid text throws and
                    // is logged, leaving the previous brush.
                    Color color = (Color)ColorConverter.ConvertFromString(ruleSet.Color);
                    RuleSetColor = new SolidColorBrush(color);
                }
                catch (Exception)
                {
                    _logger.LogWarning("Failed to apply rule set {RuleSet} color", ruleSet.Name);
                }
            }
        }

        private void UpdateTitle()
        {
            // DisplayName falls back to Name and is trimmed. For example, " North " with lane type
            // Entry gives "North | Entry", and with no lot the title starts with " | ".
            Title = (Lot?.DisplayName ?? Lot?.Name)?.Trim() + " | " + Lane?.Type;
        }

        private void PopulateSelectedProblemIssues(Problem selectedProblem)
        {
            SelectedProblemIssues.Clear();

            // Reads _selectedProblem, which the SelectedProblem setter assigns before calling
            // here, and applies the same lot-override activity rule as LoadProblemsAsync.
            if (_selectedProblem?.Issues == null)
            {
                return;
            }

            Dictionary<long, LotIssue> lotIssues = LotIssues.ToDictionary(x => x.IssueId);

            List<Issue> issues = _selectedProblem.Issues
                .Where(issue => lotIssues.TryGetValue(issue.Id, out LotIssue? lotIssue)
                    ? lotIssue.IsActive
                    : issue.IsActive)
                .ToList();

            SelectedProblemIssues.AddRange(issues);
        }

        private void RefreshProblems()
        {
            Problems.Clear();
            // Shows only problems whose CategoryId equals the current CategoryType.
            Problems.AddRange(_allProblems.Where(problem => problem.CategoryId == _categoryType));
            OnPropertyChanged(nameof(Problems));
            OnPropertyChanged(nameof(CategorySelectorEnabled));
            OnPropertyChanged(nameof(IsNoProblemsExists));
        }

        /// <summary>
        /// Replaces Fields with the updated subset for the current lot's rule set. It is ignored
        /// when there is no lot, and existing field controls are not rebuilt here.
        /// </summary>
        private void OnRulesServiceFieldsUpdated(object? sender, ObservableCollection<Field> e)
        {
            if (Lot == null)
            {
                return;
            }

            Fields.Clear();
            Fields.AddRange(e.Where(f => f.RuleSetId == Lot.RuleSetId));
            OnPropertyChanged(nameof(Fields));
        }

        private void OnRulesServiceProblemsUpdated(object? sender, ObservableCollection<Problem> e)
        {
            // The event's collection is not read. Problems is rebuilt from _allProblems with the
            // current category.
            if (Lot != null)
            {
                OnPropertyChanged(nameof(Fields));
                OnPropertyChanged(nameof(Problems));
                RefreshProblems();
            }
        }

        /// <summary>
        /// The cache rules are as follows. An unseen id is added even when empty, a cached id whose
        /// value is now empty is removed, and any other cached id is replaced. For example,
        /// clearing cached field 5 removes it, so the next issue shows it blank.
        /// </summary>
        private void UpdateCachedFields(ObservableCollection<Field> resultFields)
        {
            foreach (Field field in resultFields)
            {
                if (_cachedLotFields.ContainsKey(field.Id))
                {
                    if (String.IsNullOrEmpty(field.Value?.ToString()))
                    {
                        _cachedLotFields.Remove(field.Id);
                    }
                    else
                    {
                        _cachedLotFields[field.Id] = field;
                    }
                    continue;
                }
                _cachedLotFields.Add(field.Id, field);
            }
        }

        public ICommand BackToSelectIssueCommand =>
            new ErrorHandlingDelegateCommand(() => { SelectedIssue = null; });

        public ICommand BackToSelectProblemCommand =>
            new ErrorHandlingDelegateCommand(() => { SelectedProblem = null; });

        public ICommand SetProblemCategoryTypeCommand =>
            new ErrorHandlingDelegateCommand<object>(category =>
            {
                // The parameter is parsed from its string form, and non-numeric values are
                // ignored.
                if (!long.TryParse(category?.ToString(), out long selectedCategory))
                {
                    return;
                }

                // Allow selecting EV Chargers only if it's enabled
                if (!_customerConfig.Config.EVChargersEnabled && selectedCategory == (int)Category.EVChargers)
                    return;

                // The problem list is re-filtered, but SelectedProblem is not reset.
                CategoryType = selectedCategory;
                RefreshProblems();
            });

        /// <summary>
        /// Stops at the first failed check with one warning. The order is mandatory issue, then
        /// required support fields, then each control's IsValid.
        /// </summary>
        private bool ValidateIncidentData()
        {
            // Validate issue is selected if mandatory
            if (_callCenter.MandatoryIssue && SelectedIssue == null)
            {
                _wpfNotifications.Warning("You have to fill issue type.");
                return false;
            }

            // Validate support fields
            var hasInvalidSupportFields = _resultFields.Any(field =>
                (field.FieldName == "cSupport" || field.FieldName == "cAudioVideoQuality") &&
                field.IsRequired && string.IsNullOrEmpty(field.Value?.ToString()));

            if (hasInvalidSupportFields)
            {
                _wpfNotifications.Warning("You have to fill in required support fields.");
                return false;
            }

            // Validate all form controls
            if (!FieldControls.All(f => f.IsValid()))
            {
                _wpfNotifications.Warning("You have to fill in required fields.");
                return false;
            }

            return true;
        }

        private void CleanupRulesStateOnClose()
        {
            _allProblems.Clear();
            Problems.Clear();
            Fields.Clear();
            LotIssues.Clear();

            _resultFields.Clear();

            // Setting SelectedIssue to null also nulls LotIssue and clears the form controls
            // through its setter.
            SelectedIssue = null;
            RuleSetColor = _defaultRuleSetColor;
            _notesFiledControl = null;
        }

        public TabItem SelectedTabItem
        {
            get => _selectdTabItem;
            set
            {
                _selectdTabItem = value;
                OnPropertyChanged(nameof(SelectedTabItem));
                // Analytics fire only when the tab header text equals ParkonectTabHeader.
                if (value?.Header?.ToString() == ParkonectTabHeader)
                {
                    _analyticsTracker.TrackEvent(AnalyticsEventType.ParconectTab);
                }
            }
        }

        public bool ProblemsGridVisible
        {
            get => _problemsGridVisible;
            set
            {
                // The computed visibility properties that read this flag are notified too.
                _problemsGridVisible = value;
                OnPropertyChanged(nameof(ProblemsGridVisible));
                OnPropertyChanged(nameof(GridVisible));
                OnPropertyChanged(nameof(PowerAutomateFieldsVisible));
                OnPropertyChanged(nameof(IsEVChargersControlVisible));
                OnPropertyChanged(nameof(IsNoProblemsExists));
            }
        }

        public bool IssuesGridVisible
        {
            get => _issuesGridVisible;
            set
            {
                _issuesGridVisible = value;
                OnPropertyChanged(nameof(IssuesGridVisible));
                OnPropertyChanged(nameof(GridVisible));
                OnPropertyChanged(nameof(PowerAutomateFieldsVisible));
                OnPropertyChanged(nameof(IsEVChargersControlVisible));
                OnPropertyChanged(nameof(IsNoProblemsExists));
            }
        }

        /// <summary>
        /// True when either grid is shown.
        /// </summary>
        public bool GridVisible => _issuesGridVisible || _problemsGridVisible;
    }
}
