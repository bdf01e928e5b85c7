/*
 * Extends CallSession with the routing, participant and transfer state of one call. Three of its
 * dates are kept as strings and also copied into the base class as DateTime values. Each date
 * setter stores the raw text first and then converts it with Convert.ToDateTime. Reading a date
 * through this type therefore returns the text, while reading it through a CallSession reference
 * returns the parsed value. Log attributes mark the properties to log at Information level.
 */
using Jalvorix.IxroNor.CC4All.Models.Enums;
using Jalvorix.IxroNor.Common.Logging;
using Serilog.Events;

namespace Jalvorix.IxroNor.CC4All.Models.Extended;

[LogFilterEnabled]
public class CallSessionExtended : CallSession
{
    private string _startDate;
    private string _callStartDate;
    private string _messageDate;

    public string QueueRef { get; set; }
    public string AgentRef { get; set; }
    public string SupervisorRef { get; set; }

    [Log(LogEventLevel.Information)]
    public string StartDate
    {
        get => _startDate;
        set
        {
            _startDate = value;
            // Convert.ToDateTime parses using the current culture. A null value yields
            // DateTime.MinValue. Text that cannot be parsed throws FormatException after
            // _startDate has already been assigned, so the string and base values then differ.
            base.StartDate = Convert.ToDateTime(value);
        }
    }

    [Log(LogEventLevel.Information)]
    public string CallStartDate
    {
        get => _callStartDate;
        set
        {
            _callStartDate = value;
            // The same conversion rules apply as for StartDate.
            base.CallStartDate = Convert.ToDateTime(value);
        }
    }
    
    [Log(LogEventLevel.Information)]
    public string MessageDate
    {
        get => _messageDate;
        set
        {
            _messageDate = value;
            base.MessageDate = Convert.ToDateTime(value);
        }
    }


    [Log(LogEventLevel.Information)]
    public string PrimaryAgentAnswerDate { get; set; }
    [Log(LogEventLevel.Information)]
    public string SecondaryAgentAnswerDate { get; set; }

    
    public bool IsColdTransferInProgress { get; set; }
    public bool IsColdTransferIVRInProgress { get; set; }
    public bool IsWarmTransferInviteAccepted { get; set; }
    public string PrimaryAgentPId { get; set; }
    public string SecondaryAgentPId { get; set; }
    public string BotPId { get; set; }
    public string CallerPId { get; set; }
    public List<string> ParticipantIds { get; set; }
    public bool IsCallerMuted { get; set; }

    public CallType CallType { get; set; }
    public string AppId { get; set; }
    public string TenantId { get; set; }
    public string AzureTenantId { get; set; }

    [Log(LogEventLevel.Information)]
    public string ScenarioId { get; set; }

    public string WorkflowInstanceId { get; set; }
    public string ActivityId { get; set; }
    
    [Log(LogEventLevel.Information)]
    public string CallerId { get; set; }
    
    public string AgentBeforeTransferPid { get; set; }
    public string AgentBeforeTransferRef { get; set; }
    
    public bool WasCallTransferred { get; set; }

}
