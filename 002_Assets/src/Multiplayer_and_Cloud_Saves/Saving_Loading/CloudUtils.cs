/*
 * Builds local save paths under Application.persistentDataPath and provides the cloud hooks used
 * by CloudSave, which here report no document store, no cloud files and failed copies.
 */
using UnityEngine;
using System.IO;

public static class CloudUtils
{
	public static string LocalFilePath(string _fileName)
	{
		// For example, "save.dat" becomes "./save.dat", which Path.Combine appends to the
		// persistent data folder.
		var localFileName = string.Format("./{0}", _fileName);
		return Path.Combine(Application.persistentDataPath, localFileName);
	}

	public static bool DocumentStoreAvailable { get { return false; } }
	public static string CloudFilePath(string _fileName) { return null; }
	public static void EvictCloudFile(string _fileName) { }
	public static void DeleteUnmanagedCloudFile(string _fileName) { }
	public static bool CopyFileToCloud(string _fileName) { return false; }
	public static void StartDownload(string _fileName) { }
	public static bool IsFileInCloud(string _fileName) { return false; }
	public static bool IsFileDownloaded(string _fileName) { return false; }
}
