/*
 * Makes sure the WebView2 runtime is present before the agent continues. It shows a splash screen
 * in the installing state, checks whether the runtime is installed, and runs the bundled
 * bootstrapper silently only if the check finds nothing. InstallDependencies blocks its caller
 * until the installer process exits and touches the splash window only through the application
 * dispatcher. The splash is hidden in every case, while an install failure propagates to the
 * caller as a wrapped exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Serilog;
using ILogger = Serilog.ILogger;
using Jalvorix.IxroNor.Agent.Helpers;
using Jalvorix.IxroNor.Agent.Model.Enums;
using Jalvorix.IxroNor.Agent.View.SplashScreens;
using Jalvorix.IxroNor.Agent.ViewModel.SplashScreens;

namespace Jalvorix.IxroNor.Agent.Installer;

internal static class DependenciesInstaller
{
	/// <summary>
	/// The logger is read from Log.Logger when the class is first used, so Serilog should be
	/// configured before that.
	/// </summary>
	private static ILogger? logger = Log.Logger;

	public static void InstallDependencies(string appDir)
	{
		var dispatcher = Application.Current.Dispatcher;

		var viewModel = new SplashScreenWindowViewModel();
		var window = new SplashScreenWindow(viewModel);
		dispatcher.Invoke(() =>
		{
			window.SetStatus(SplashScreenState.DependenciesInstalling);
			window.Show();
		});

		try
		{
			if (!IsExistWebView2())
			{
				logger?.Information("WebView2 dependency installing...");

				// This blocks until the installer process exits.
				AsyncHelper.RunSync(async () =>
				{
					await InstallWebView2Async(appDir); });
			}
			else
				logger?.Information($"WebView2 runtime already installed. Skip installing this dependency.");
		}
		finally
		{
			// The finally block hides the splash even when installation throws.
			dispatcher.Invoke(() => { window.Hide(); });
		}
	}

	private static bool IsExistWebView2()
	{
		try
		{
			var webView2Info = WebView2InstallHelper.GetInfo();
			// Any install type other than NotInstalled counts as present.
			if (webView2Info.InstallType != InstallType.NotInstalled)
			{
				logger?.Information($"WebView2 install type: {webView2Info.InstallType}. Version: {webView2Info.Version}");
				return true;
			}

			return false;
		}
		catch (Exception ex)
		{
			logger?.Error(ex, $"An error has occurred while detecting WebView2 runtime.");
			// A detection error counts as "not installed", so the installer runs anyway.
			return false;
		}
	}

	private static async Task InstallWebView2Async(string appDir)
	{
		// The bootstrapper is expected in a Dependencies folder next to the application files.
		var installerPath = Path.Combine(appDir, "Dependencies", "MicrosoftEdgeWebview2Setup.exe");
		logger?.Information($"Installing WebView2 from '{installerPath}'...");

		try
		{
			using var installProcess = new Process();
			installProcess.StartInfo = new ProcessStartInfo
			{
				WorkingDirectory = Path.GetDirectoryName(installerPath),
				FileName = installerPath,
				Arguments = "/silent /install"
			};

			installProcess.Start();

			// Completion is awaited only; success is logged as soon as the process ends.
			await installProcess.WaitForExitAsync();

			logger?.Information($"Installing WebView2 from '{installerPath}' finished succesfully.");
		}
		catch (Exception ex)
		{
			logger?.Error(ex, $"Installing WebView2 from '{installerPath}' failed.");
			// The original error is kept as the inner exception and reaches InstallDependencies'
			// caller through RunSync.
			throw new Exception($"Installing required dependency WebView2 failed.", ex);
		}
	}
}
