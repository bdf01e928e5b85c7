/*
 * Holds an empty view model for the history window, with no state or behaviour of its own.
 */
using Jalvorix.IxroNor.Agent.Services;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Infrastructure;
using Jalvorix.IxroNor.Agent.Model;
using Jalvorix.IxroNor.Agent.DataAccess;

namespace Jalvorix.IxroNor.Agent.ViewModel
{
    public class HistoryWindowViewModel : ViewModelBase
    {
        public HistoryWindowViewModel(){}
    }
}
