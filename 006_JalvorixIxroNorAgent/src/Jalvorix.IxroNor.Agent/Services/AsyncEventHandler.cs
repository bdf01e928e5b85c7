/*
 * An event delegate that returns a Task; invoking a multicast instance returns only the last
 * handler's Task.
 */
namespace Jalvorix.IxroNor.Agent.Services;

public delegate Task AsyncEventHandler(object sender, EventArgs e);
