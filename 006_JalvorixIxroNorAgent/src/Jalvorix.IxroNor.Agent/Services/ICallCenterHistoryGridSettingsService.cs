namespace Jalvorix.IxroNor.Agent.Services;

public interface ICallCenterHistoryGridSettingsService : IBaseCallHistoryGridSettingsService
{
}
