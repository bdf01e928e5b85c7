/*
 * Response reporting a version number for a named table.
 */
namespace Jalvorix.IxroNor.Agent.Model.Rest;

public class GetRepositoryVersionResponse : Response
{
    /// <summary>
    /// Non-nullable but with no initializer, so it is null until set.
    /// </summary>
    public string TableName { get; set; }
    public long Version { get; set; }
}
