/*
 * Lists four kinds of timer, one for each call stage: queue, call, wrap-up and hold.
 */
namespace Jalvorix.IxroNor.Agent.Model.Enums;

public enum TimerKind
{
	OnQueue,
	OnCall,
	OnWrapup,
	OnHold,
}
