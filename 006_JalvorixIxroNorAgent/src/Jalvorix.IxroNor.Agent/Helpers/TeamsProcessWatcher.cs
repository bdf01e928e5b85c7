/*
 * A ProcessWatcher configured with the two process names "Teams" and "ms-teams"; all watching
 * behaviour comes from the base class.
 */
using Jalvorix.IxroNor.Agent.Utils.ProcessHelpers;

namespace Jalvorix.IxroNor.Agent.Helpers
{
    public class TeamsProcessWatcher : ProcessWatcher
    {
        public static readonly string[] ProcessNames = { "Teams", "ms-teams" };

        public TeamsProcessWatcher() : base(ProcessNames)
        {

        }
    }
}
