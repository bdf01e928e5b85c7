/*
 * Stores an AuthInfo session as JSON encrypted with current-user DPAPI in a fixed file under
 * LocalAppData, and can read it back or delete it. All three operations take the same lock.
 * TryLoad returns null when the file is missing, and it also returns null when decryption or
 * parsing fails, deleting the unreadable file in that case so later loads start clean.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.Helpers;

internal static class CredentialStore
{
	private static readonly string SessionFilePath = GetSessionFilePath();
	private static readonly object FileLock = new();

	internal static void Save(AuthInfo authInfo)
	{
		lock (FileLock)
		{
			var json = JsonSerializer.SerializeToUtf8Bytes(authInfo);
			File.WriteAllBytes(SessionFilePath, ProtectedData.Protect(json, null, DataProtectionScope.CurrentUser));
		}
	}

	internal static AuthInfo? TryLoad()
	{
		lock (FileLock)
		{
			if (!File.Exists(SessionFilePath))
				return null;

			try
			{
				// Unprotect succeeds only for the Windows user who saved the file, so a file
				// copied from another account falls into the catch.
				var decrypted = ProtectedData.Unprotect(File.ReadAllBytes(SessionFilePath), null, DataProtectionScope.CurrentUser);
				return JsonSerializer.Deserialize<AuthInfo>(decrypted);
			}
			catch
			{
				// Calling Clear while the lock is held is allowed because C# lock is reentrant on
				// the same thread.
				Clear();
				return null;
			}
		}
	}

	internal static void Clear()
	{
		lock (FileLock)
		{
			if (File.Exists(SessionFilePath))
				File.Delete(SessionFilePath);
		}
	}

	private static string GetSessionFilePath()
	{
		var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		// The folder name is fixed here, unlike the token cache folder, which is derived from the
		// assembly file name.
		var appIdentifier = "Jalvorix.IxroNor.Agent";
		var dir = Path.Combine(localAppData, appIdentifier);
		if (!Directory.Exists(dir))
			Directory.CreateDirectory(dir);

		return Path.Combine(dir, "ixronor_session.dat");
	}
}
