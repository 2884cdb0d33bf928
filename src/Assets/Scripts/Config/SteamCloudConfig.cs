/*
 * Checks, reads and writes files in Steam Remote Storage as UTF-8 text. When Steam is not
 * initialised, each method returns false or an empty string.
 */
using UnityEngine;
using Steamworks;
using System.Text;

public static class SteamCloudConfig
{
	public static bool CloudConfigExists(string fileName)
	{
		if (!SteamManager.Initialized)
			return false;

		return SteamRemoteStorage.FileExists(fileName);
	}

	public static string ReadCloudConfig(string fileName)
	{
		if (!SteamManager.Initialized)
			return string.Empty;

		// The buffer takes the reported file size, and only the bytes actually read are decoded,
		// so a short read gives a shorter string.
		int size = SteamRemoteStorage.GetFileSize(fileName);
		byte[] buffer = new byte[size];


		int readCount = SteamRemoteStorage.FileRead(fileName, buffer, buffer.Length);
		string loadedFile = Encoding.UTF8.GetString(buffer, 0, readCount);
		return loadedFile;
	}
	
	public static bool SaveCloudConfig(string fileName, string config)
	{
		if (!SteamManager.Initialized)
			return false;

		// Sizes the buffer to the exact UTF-8 byte count, so multi-byte characters fit.
		var buffer = new byte[Encoding.UTF8.GetByteCount(config)];
		Encoding.UTF8.GetBytes(config, 0, config.Length, buffer, 0);
		bool success = SteamRemoteStorage.FileWrite(fileName, buffer, buffer.Length);

		return success;
	}
}
