/*
 * Call center list response whose Version property reads and writes the inherited
 * RepositoryVersion.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetCallCentersResponse : CollectionResponse<CallCenter>
{
    /// <summary>
    /// Alias only, with no separate storage: setting Version to 5 makes RepositoryVersion 5, and
    /// the reverse.
    /// </summary>
    public long Version
    {
        get => RepositoryVersion;
        set => RepositoryVersion = value;
    }
}
