/*
 * Keeps rule sets, problems, fields and Power Automate integrations as observable collections,
 * each with a matching update event that carries the collection. Lot issues, looked up by lot id,
 * and lot problems, looked up by lot id and rule set id, are fetched separately and returned as
 * sequences rather than stored in those collections.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public interface IRulesService
{
    event EventHandler<ObservableCollection<RuleSet>> OnRuleSetsUpdated;

    event EventHandler<ObservableCollection<Problem>> OnProblemsUpdated;

    event EventHandler<ObservableCollection<Field>> OnFieldsUpdated;

    event EventHandler<ObservableCollection<PowerAutomateIntegration>> OnPowerAutomateIntegrationsUpdated;

    ObservableCollection<RuleSet> RuleSets { get; }

    ObservableCollection<Problem> Problems { get; }

    ObservableCollection<Field> Fields { get; }

    ObservableCollection<PowerAutomateIntegration> PowerAutomateIntegrations { get; }

    Task StartAsync();

    Task<IEnumerable<LotIssue>> FetchLotIssuesAsync(long lotId);

    Task<IEnumerable<Problem>> FetchLotProblemsAsync(long lotId, long ruleSetId);

    void Destroy();
}
