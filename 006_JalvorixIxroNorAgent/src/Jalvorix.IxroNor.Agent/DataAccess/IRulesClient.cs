/*
 * Reads rule sets, problems, issues, fields and automation integrations, runs an automation search
 * that may yield null, and reads a repository version number.
 */
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.Model.Events;
using Jalvorix.IxroNor.Agent.Model.Rest;

namespace Jalvorix.IxroNor.Agent.DataAccess;

public interface IRulesClient
{
    Task<GetRuleSetsResponse> GetRuleSetAsync();
    Task<GetProblemsResponse> GetProblemsAsync();
    Task<GetProblemsResponse> GetLotProblemsAsync(long lotId, long ruleSetId);
    Task<GetIssuesResponse> GetIssuesAsync();
    Task<GetLotIssuesResponse> GetLotIssuesAsync(long lotId);
    Task<GetFieldsResponse> GetFieldsAsync();
    Task<GetPowerAutomateIntegrationsResponse> GetPowerAutomateIntegrationsAsync();
    Task<PowerAutomateSearchResult?> SearchPowerAutomateAsync(PowerAutomateSearchRequest searchParams);
    /// <summary>
    /// The default table name is nameof(Issue), the string "Issue", fixed at compile time.
    /// </summary>
    Task<long> GetRepositoryVersion(string tableName = nameof(Issue));
}
