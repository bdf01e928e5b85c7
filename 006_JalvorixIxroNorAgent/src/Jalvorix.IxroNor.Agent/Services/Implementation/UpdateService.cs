/*
 * Runs a background loop that, on each interval, asks SquirrelAwareApp for an UpdateManager and
 * checks the feed for a newer version. It then verifies disk space, downloads and applies the
 * releases, and restarts the agent unless the location incident window is open. Start must run
 * first and Destroy ends the loop. CheckForUpdatesAsync and StartUpdateAsync(UpdateInfo) are also
 * public, and Progress receives progress from both download and apply.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Squirrel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Jalvorix.IxroNor.Agent.Settings;
using Jalvorix.IxroNor.Agent.View.Dialogs;

namespace Jalvorix.IxroNor.Agent.Services.Implementation
{
    public class UpdateService : IUpdateService
    {
        /// <summary>
        /// Static, so the low-space message box appears at most once per process.
        /// </summary>
        private static bool IsNoSpaceLeftErrorShown;

        /// <summary>
        /// Destroy completes this source so the loop stops waiting immediately instead of sleeping
        /// out the interval.
        /// </summary>
        private TaskCompletionSource<bool> _waitingTaskCompletionSource;

        private CancellationTokenSource _cts;
        private readonly UpdateSettings _settings;
        private readonly SquirrelAwareApp _squirrel;
        private readonly ILogger<UpdateService> _logger;
        private readonly UpdateDialog _updateDialog;
        private readonly ILocationIncidentWindowStateProvider _locationIncidentWindowStateProvider;

        /// <summary>
        /// Set for the whole of one check-and-apply pass, so a second call during it returns early.
        /// </summary>
        private bool _isUpdating;

        /// <summary>
        /// Defaults to a no-op, so it can be handed to Squirrel without null checks.
        /// </summary>
        public Action<int> Progress { get; set; } = _ => { };

        public UpdateService(
            SquirrelAwareApp squirrel,
            IOptions<UpdateSettings> updateSettings,
            ILogger<UpdateService> logger,
            UpdateDialog updateDialog,
            ILocationIncidentWindowStateProvider locationIncidentWindowStateProvider)
        {
            _squirrel = squirrel;
            _settings = updateSettings.Value;
            _logger = logger;
            _updateDialog = updateDialog;
            _locationIncidentWindowStateProvider = locationIncidentWindowStateProvider;
        }

        public void Start()
        {
            if (!_squirrel.IsEnabled)
            {
                _logger.LogInformation("Update service is disabled {@Settings}", _settings);
                return;
            }

            // Values below 1, such as 0, throw before any task is created.
            if (_settings.CheckUpdatesIntervalMinutes < 1)
            {
                throw new ArgumentException("Updates check interval is too short, should be more than one minute");
            }

            _logger.LogInformation("Starting update service...");
            _cts = new CancellationTokenSource();
            // RunContinuationsAsynchronously keeps Destroy's TrySetResult from running the loop's
            // continuation on the caller's thread.
            _waitingTaskCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var checkUpdatesTask = CreateTask(_cts.Token);
            // CreateTask returns an unstarted task, so it must be started explicitly.
            checkUpdatesTask.Start();
            _logger.LogInformation("Update service started");
        }

        public event Action? OnUpdateInstall;

        public async Task<UpdateInfo?> CheckForUpdatesAsync()
        {
            if (!_squirrel.IsEnabled)
            {
                _logger.LogInformation("Update service is disabled {@Settings}", _settings);
                return null;
            }
            _logger.LogInformation("Checking for new updates");

            UpdateInfo? result;
            try
            {
                using (UpdateManager mgr = _squirrel.CreateManager())
                {
                    if (!mgr.IsInstalledApp)
                    {
                        _logger.LogWarning("Current installation not found");
                        return null;
                    }

                    // The false argument leaves delta packages eligible for the update plan.
                    result = await mgr.CheckForUpdate(false);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Check updates failed");
                return null;
            }

            var currentVersion = result!.CurrentlyInstalledVersion?.Version;
            var upcomingVersion = result.FutureReleaseEntry.Version;

            if (currentVersion == null)
            {
                _logger.LogWarning("Current installation not found");
                return null;
            }

            // Example: installed 1.2.0 against a feed of 1.3.0 returns the info, while 1.3.0
            // against 1.3.0 returns null.
            if (currentVersion >= upcomingVersion)
            {
                _logger.LogInformation("No updates found");
                return null;
            }

            _logger.LogInformation("New updates found. Installed version: {InstalledVersion}, latest version: {LatestVersion}", currentVersion, upcomingVersion);
            return result;
        }
        /// <summary>
        /// A null argument does nothing. Too little space logs and returns. Otherwise the code
        /// downloads and then applies, disposing the manager even if either step throws.
        /// </summary>
        public async Task StartUpdateAsync(UpdateInfo? updateInfo)
        {
            if (updateInfo == null)
            {
                return;
            }

            if (!SpaceEnough(updateInfo))
            {
                _logger.LogInformation("New version of the application found but cannot update. Free space is not enough on the disk to download updates.");

                if (!IsNoSpaceLeftErrorShown)
                {
                    // Marshalled through the dispatcher because this can run on the background
                    // loop thread, and the message box needs the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                        MessageBox.Show(
                            Application.Current.MainWindow,
                            "New version of the application found but cannot update. Free space is not enough on the disk to download updates.",
                            "Updater."));

                    IsNoSpaceLeftErrorShown = true;
                }
                return;
            }

            var mgr = _squirrel.CreateManager();
            try
            {
                await DownloadAsync(mgr, updateInfo.ReleasesToApply);
                await UpdateAsync(mgr, updateInfo);
            }
            finally
            {
                mgr?.Dispose();
            }
        }

        /// <summary>
        /// Example: 40 MB of releases and a 100 MB application folder give 40 + 100×3 = 340 MB
        /// required. Free space on the drive holding AppDirectory must exceed that.
        /// </summary>
        private bool SpaceEnough(UpdateInfo updateInfo)
        {
            using (UpdateManager mgr = _squirrel.CreateManager())
            {
                _logger.LogInformation($"App directory: {mgr.AppDirectory}. " + string.Join(", ", updateInfo.ReleasesToApply.Select(r => $"{r.Filename} ({r.Filesize} bytes)")));

                var di = new DirectoryInfo(mgr.AppDirectory);

                var fiTemp = new DriveInfo(di.Root.FullName);
                var tempFreeSpace = fiTemp.AvailableFreeSpace;
                var releasesSize = updateInfo.ReleasesToApply.Sum(r => r.Filesize);

                var appDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location)!;
                // Files with "\logs\" anywhere in their path are excluded from the size.
                var currentDirSize = Directory.GetFiles(appDirectory, "*", SearchOption.AllDirectories)
                    .Where(f => !f.Contains("\\logs\\"))
                    .Sum(t => new FileInfo(t).Length);
                var requiredSpace = releasesSize + currentDirSize * 3;

                _logger.LogInformation($"Application directory: {appDirectory}. Required space for update should be near {requiredSpace} bytes.");
                return tempFreeSpace > requiredSpace;
            }
        }

        /// <summary>
        /// Cancels the delay and completes the waiting source, so the loop sees cancellation at its
        /// next check. If Start never ran, this only logs.
        /// </summary>
        public void Destroy()
        {
            _logger.LogInformation("Stopping update service...");
            _cts?.Cancel();
            _waitingTaskCompletionSource?.TrySetResult(true);
            _logger.LogInformation("Update service stopped");
        }

        /// <summary>
        /// The finally clears _isUpdating even when checking or applying throws.
        /// </summary>
        private async Task StartUpdateAsync()
        {
            if (_isUpdating)
            {
                _logger.LogInformation("Updating is already in progress");
                return;
            }

            _isUpdating = true;
            var mgr = _squirrel.CreateManager();
            try
            {
                var updateInfo = await CheckForUpdatesAsync();
                await StartUpdateAsync(updateInfo);
            }
            finally
            {
                _isUpdating = false;
                mgr?.Dispose();
            }
        }

        private async Task CheckForUpdates(CancellationToken token)
        {
            _logger.LogInformation("Updater has been started");

            // Each pass's exceptions are logged and the loop continues, so one failed update does
            // not stop later checks.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await StartUpdateAsync();
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Update failed");
                }
                var delayTask = Task.Delay(TimeSpan.FromMinutes(_settings.CheckUpdatesIntervalMinutes), token);
                // WhenAny does not throw when the delay is cancelled. The loop simply re-tests the
                // token.
                await Task.WhenAny(_waitingTaskCompletionSource.Task, delayTask);
            }

            _logger.LogInformation("Updater has been stopped");
        }

        private Task CreateTask(CancellationToken token)
        {
            return new Task(async () => { await CheckForUpdates(token); }, token, TaskCreationOptions.LongRunning);
        }

        private bool AskConfirmation()
        {
            _logger.LogInformation("Requesting user's confirmation for update");
            // A dialog closed without a result counts as rejection.
            var result = _updateDialog.ShowDialog().GetValueOrDefault();
            _logger.LogInformation(result ? "Update confirmed by user" : "Update rejected by user");
            return result;
        }

        private async Task DownloadAsync(UpdateManager mgr, List<ReleaseEntry> updates)
        {
            string releasesStr = string.Join(';', updates.Select(re => $"FileName = {re.Filename}, Version = {re.Version}, PackageName = {re.PackageName}, IsDelta = {re.IsDelta}"));

            // The doubled braces leave a literal {Updates} placeholder, which the logger fills
            // with releasesStr.
            _logger.LogInformation($"Downloading releases {{Updates}}", releasesStr);
            await mgr.DownloadReleases(updates, Progress);
            _logger.LogInformation($"Releases {{Updates}} downloaded", releasesStr);
        }

        private async Task UpdateAsync(UpdateManager mgr, UpdateInfo updateInfo)
        {
            _logger.LogInformation("Updating application...");

            _logger.LogInformation("Applying releases...");
            try
            {
                // Subscribers are notified before any files are applied.
                OnUpdateInstall?.Invoke();
                var newVersionAppDir = await mgr.ApplyReleases(updateInfo, Progress);
                _logger.LogInformation("New version app dir: " + newVersionAppDir);

                // While the incident window is open, the restart is skipped so the user is not
                // interrupted.
                if (!_locationIncidentWindowStateProvider.IsOpened)
                {
                    _logger.LogInformation("Restarting application to update...");
                    // Relaunches with --service, the same argument the Run registry value uses.
                    UpdateManager.RestartApp("Jalvorix.IxroNor.Agent.exe", "--service");
                }
                else
                {
                    _logger.LogInformation("Agent is busy. Skip restarting application.");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Applying releases failed");
                // Rethrown after logging, so the error also reaches the loop's catch and is logged
                // there again.
                throw;
            }
        }
    }
}
