/*
 * Names the startup stages a splash screen can show, in declaration order.
 */
namespace Jalvorix.IxroNor.Agent.Model.Enums;

public enum SplashScreenState
{
	Loading,
	Initializing,
	Authorizing,
	Connecting,
	CheckForUpdates,
	DownloadingUpdates,
	Updating,
	DependenciesInstalling,
}
