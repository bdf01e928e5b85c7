namespace Jalvorix.IxroNor.Agent.Services;

public interface ICallHistoryGridSettingsService : IBaseCallHistoryGridSettingsService
{
}
