/*
 * Persists the MSAL token cache to a per-user file encrypted with DPAPI. It also clears that file
 * and the collections cache directory on request. EnableSerialization hooks the two callbacks into
 * a token cache, so MSAL reloads the file before each access and writes it back after any change.
 * One static lock serializes every read, write and delete of the token file. ClearTokenCache also
 * reports its outcome through a WPF notification.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Identity.Client;
using Jalvorix.IxroNor.Agent.Services.Implementation;

namespace Jalvorix.IxroNor.Agent.Helpers;

public class CacheHelper
{
	/// <summary>
	/// The path is resolved once, when the type is first used, and resolving it creates the cache
	/// directory as a side effect.
	/// </summary>
	private static readonly string CacheFilePath = GetAppCacheFilePath();

	private static readonly object FileLock = new();

	private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
	{
		lock (FileLock)
		{
			// When no file exists yet, null is passed instead of decrypted bytes.
			args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
				? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser)
				: null);
		}
	}

	private static void AfterAccessNotification(TokenCacheNotificationArgs args)
	{
		// Writing only when MSAL reports a change avoids rewriting and re-encrypting the file on
		// every cache read.
		if (!args.HasStateChanged) return;

		lock (FileLock)
		{
			File.WriteAllBytes(CacheFilePath,
				ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
		}
	}

	internal static void EnableSerialization(ITokenCache tokenCache)
	{
		tokenCache.SetBeforeAccess(BeforeAccessNotification);
		tokenCache.SetAfterAccess(AfterAccessNotification);
	}

	private static string GetAppCacheFilePath()
	{
		// %LocalAppData%\<AppName>\<AssemblyFileName>.msalCache.bin
		var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		var appIdentifier = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
		var dir = Path.Combine(localAppData, appIdentifier);
		if (!Directory.Exists(dir))
			Directory.CreateDirectory(dir);

		// The folder drops the assembly extension but the file name keeps it, so an assembly at
		// C:\app\Foo.dll maps to %LocalAppData%\Foo\Foo.dll.msalCache.bin.
		return Path.Combine(dir,
			Path.GetFileName(Assembly.GetExecutingAssembly().Location + ".msalCache.bin"));
	}

	/// <summary>
	/// This directory is not created here, so callers must allow for it not existing.
	/// </summary>
	internal static string
		GetCollectionsCacheFilePath() =>
		Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			"Jalvorix.IxroNor.Agent",
			"CollectionsDataCache");

	/// <summary>
	/// Only files directly inside the directory are deleted; subdirectories and the directory
	/// itself remain.
	/// </summary>
	internal static void ClearCollectionsCache()
	{
		var cacheDir = GetCollectionsCacheFilePath();
		if (Directory.Exists(cacheDir))
			foreach (var file in Directory.GetFiles(cacheDir))
				File.Delete(file);
	}

	/// <summary>
	/// Deletes the token file and the collection files while holding the token-file lock. Any
	/// exception raised on the way is swallowed and shown as a generic error notification.
	/// </summary>
	internal static void ClearTokenCache()
	{
		lock (FileLock)
		{
			var notificationsService = new WpfNotificationsService();
			try
			{
				if (File.Exists(CacheFilePath))
					File.Delete(CacheFilePath);
				ClearCollectionsCache();
				notificationsService.Success("IxroNor cache was successfully cleared.");
			}
			catch
			{
				notificationsService.Error("Something went wrong. Please contact support.");
			}
		}
	}
}
