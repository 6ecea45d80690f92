using UnityEngine;
using System;
using System.Timers;
using System.IO;
using System.Collections.Generic;
using System.Collections;

/*
 Android platform sometimes has issues with using Directory.GetFiles etc, as a result, a LUT is stored on GPG (key 0)
 which maps each cloud save file name to its cloud key.
 */

public static class GPCloudStore
{
	/// <summary>
	/// Order matters: Refresh tests s_state &gt;= Authorised, so Disabled and
	/// WaitingForAuthorisation must stay before Authorised, and the LUT states after it.
	/// </summary>
	private enum State
	{
		WaitingForAuthorisation,
		Disabled,
		Authorised,
		WaitingForLUT,
		ProcessingLUT,
		Ready
	}

	/// <summary>
	/// Key 0 holds the LUT, so at most three files fit, on keys 1 to 3.
	/// </summary>
	private const int c_maxKeys = 4;
	private const string c_keyNotFoundError = "2002"; // Error code Android side of P31 spits back if the cloud slot is empty

	/// <summary>
	/// Maps file name to cloud key and mirrors the LUT stored on key 0.
	/// </summary>
	private static Dictionary<string, int> s_keys;
	/// <summary>
	/// File name to whether the copy under CloudFiles/ is current. False after eviction.
	/// </summary>
	private static Dictionary<string, bool> s_files;
	/// <summary>
	/// Drained from the end, one download in flight at a time.
	/// </summary>
	private static List<string> s_filesToDownload;
	private static bool s_googlePlayGameServicesAvailable;
	private static State s_state = State.WaitingForAuthorisation;
	private static int s_currentKey;

	static GPCloudStore()
	{
		s_keys = new Dictionary<string, int>();
		s_files = new Dictionary<string, bool>();
		s_filesToDownload = new List<string>();

		s_googlePlayGameServicesAvailable = AndroidUtils.IsGooglePlayServicesAvailable;

		Directory.CreateDirectory(documentsDirectory());
	}

	public static event Action<string, bool> documentStoreUpdatedEvent;

	/// <summary>
	/// Pairs with Shutdown. Calling Startup twice subscribes every handler twice.
	/// </summary>
	public static void Startup()
	{
		GPGManager.authenticationSucceededEvent += OnAuthenticationSucceeded;
		GPGManager.authenticationFailedEvent += OnAuthenticationFailed;
		GPGManager.userSignedOutEvent += OnUserSignedOut;
		GPGManager.loadCloudDataForKeyFailedEvent += OnLoadCloudDataForKeyFailed;
		GPGManager.loadCloudDataForKeySucceededEvent += OnLoadCloudDataForKeySucceeded;
		GPGManager.updateCloudDataForKeyFailedEvent += OnUpdateCloudDataForKeyFailed;
		GPGManager.updateCloudDataForKeySucceededEvent += OnUpdateCloudDataForKeySucceeded;
		GPGManager.clearCloudDataForKeyFailedEvent += OnClearCloudDataForKeyFailed;
		GPGManager.clearCloudDataForKeySucceededEvent += OnClearCloudDataForKeySucceeded;
		GPGManager.deleteCloudDataForKeyFailedEvent += OnDeleteCloudDataForKeyFailed;
		GPGManager.deleteCloudDataForKeySucceededEvent += OnDeleteCloudDataForKeySucceeded;

		Directory.CreateDirectory(documentsDirectory());
	}

	public static void Shutdown()
	{
		GPGManager.authenticationSucceededEvent -= OnAuthenticationSucceeded;
		GPGManager.authenticationFailedEvent -= OnAuthenticationFailed;
		GPGManager.userSignedOutEvent -= OnUserSignedOut;
		GPGManager.loadCloudDataForKeyFailedEvent -= OnLoadCloudDataForKeyFailed;
		GPGManager.loadCloudDataForKeySucceededEvent -= OnLoadCloudDataForKeySucceeded;
		GPGManager.updateCloudDataForKeyFailedEvent -= OnUpdateCloudDataForKeyFailed;
		GPGManager.updateCloudDataForKeySucceededEvent -= OnUpdateCloudDataForKeySucceeded;
		GPGManager.clearCloudDataForKeyFailedEvent -= OnClearCloudDataForKeyFailed;
		GPGManager.clearCloudDataForKeySucceededEvent -= OnClearCloudDataForKeySucceeded;
		GPGManager.deleteCloudDataForKeyFailedEvent -= OnDeleteCloudDataForKeyFailed;
		GPGManager.deleteCloudDataForKeySucceededEvent -= OnDeleteCloudDataForKeySucceeded;
	}

	/// <summary>
	/// The LUT request is only sent once authorised. Its answer arrives through the load-succeeded
	/// or load-failed handlers.
	/// </summary>
	public static void Refresh()
	{
		Log("GPCloudStore: Refresh");

		ClearCache();

		if (s_state >= State.Authorised)
		{
			s_state = State.WaitingForLUT;
			PlayGameServices.loadCloudDataForKey(0, true);
		}
	}

	public static bool isiCloudAvailable()
	{
		// The naming for this function is a bit dodgy, that's why this function doesn't appear in CloudUtils, but it seems folks rely upon it so keeping it here
		return s_googlePlayGameServicesAvailable;
	}

	public static bool documentStoreAvailable()
	{
		return isiCloudAvailable() && IsReady;
	}

	public static string documentsDirectory()
	{
		var dir = Path.Combine(Application.persistentDataPath, "CloudFiles/");
		return dir;
	}

	public static bool isFileInCloud(string file)
	{
		Log("GPCloudStore: isFileInCloud: " + file);

		if (s_keys.ContainsKey(file))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// The first call for a file known to the cloud starts a download and returns false. Later
	/// calls return the cached flag until the cache is cleared.
	/// </summary>
	public static bool isFileDownloaded(string file)
	{
		Log("GPCloudStore: isFileDownloaded: " + file);

		// Assume once you've requested a download via DownloadFile() that if the file isn't there anymore it's because you deleted it
		if (s_files.ContainsKey(file))
		{
			Log("GPCloudStore: File already present: " + file);
			return s_files[file];
		}

		if (isFileInCloud(file))
		{
			DownloadFile(file);
		}
		return false;
	}

	// This attemps to add a file to the cloud if possible. Returns true if possible, false if insufficient slots
	public static bool addFile(string file)
	{
		Log("GPCloudStore: addFile: " + file);

		// Allocating a key also uploads the updated LUT to key 0.
		if (AllocateCloudKey(file) > 0)
		{
			// Setting isFileDownloaded to true prevents a spurious call to DownloadFile
			s_files[file] = true;
			return true;
		}

		LogLUT(file);
		return false;
	}

	/// <summary>
	/// When _deleteCloudData is true the file must have a key, because the indexer throws
	/// otherwise. Removing the last key deletes the LUT slot.
	/// </summary>
	public static void evictFile(string file, bool _deleteCloudData = true)
	{
		Log("GPCloudStore: evictFile: " + file);

		// Delete the local copy
		File.Delete(GetCloudPathForFile(file));
		s_files[file] = false;

		if (_deleteCloudData)
		{
			// Delete cloud copy - don't care about the result of this because if if fails it's not tragic (just wasteful)
			var key = s_keys[file];
			if (IsValidFileKey(key))
			{
				PlayGameServices.deleteCloudDataForKey(key, true);
			}
			else
			{
				LogLUT(file);
			}

			// Remove key for uploading new file
			s_keys.Remove(file);

			UpdateLUT();
		}
	}

	public static bool CopyFileToCloud(string _srcFile, string file)
	{
		Log("GPCloudStore: CopyFileToCloud: " + _srcFile + " " + file);

		try
		{
			File.Copy(_srcFile, GetCloudPathForFile(file), true);
		}
		catch (Exception e)
		{
			Debug.LogError(e.ToString());
			return false;
		}

		// A first upload allocates the key here, so the LUT is sent before the file data.
		int key = GetCloudKey(file);
		if (IsValidFileKey(key))
		{
			// Convert file from cloud to base64 string which is compatible with P31's Play Services Plugin
			byte[] data = System.IO.File.ReadAllBytes(GetCloudPathForFile(file));
			// setStateData takes a string, so the bytes go up as base64.
			string json = GetString(data);

			PlayGameServices.setStateData(json, key);

			s_files[file] = true;

			return true;
		}
		else
		{
			LogLUT(file);
		}

		return false;
	}

	public static void DeleteAllCloudData()
	{
		if (!IsReady)
		{
			Debug.LogError("GPCloudStore: Not ready to delete all cloud data");
			return;
		}

		// Delete all the keys
		foreach (var fileName in new List<string>(s_keys.Keys))
		{
			evictFile(fileName);
		}

		// Clear the cache
		ClearCache();
	}

	// Gets string b64 and turns it into bytes
	private static byte[] GetBytes(string _str)
	{
		byte[] byteCloudData = null;
		try
		{
			char[] arrayData = _str.ToCharArray();
			byteCloudData = Convert.FromBase64CharArray(arrayData, 0, arrayData.Length);
		}
		catch (ArgumentNullException)
		{
			Debug.LogError("Base 64 character array is null.");
		}
		catch (FormatException)
		{
			Debug.LogError("Base 64 Char Array length is not 4 " +
					  "or is not an even multiple of 4.");
		}

		return byteCloudData;
	}

	// Gets bytes and turns it into a string b64
	private static string GetString(byte[] _bytes)
	{
		// Base 64 encoding grows the buffer by 1/3, so alloc that much extra plus some padding
		long strLen = (long)((_bytes.Length * 4 / (float)3));

		if (strLen % 4 != 0)
		{
			strLen += 4 - (strLen % 4); // it must be in multiple of 4
		}

		char[] cloudDataArray = new char[strLen];
		Convert.ToBase64CharArray(_bytes, 0, _bytes.Length, cloudDataArray, 0);

		return new string(cloudDataArray);
	}

	private static string GetCloudPathForFile(string file)
	{
		return Path.Combine(documentsDirectory(), file);
	}

	private static void ClearCache()
	{
		s_files.Clear();
		s_keys.Clear();
	}

	// Fetches asynchronous the file from the cloud
	private static void DownloadFile(string file)
	{
		Log("GPCloudStore: DownloadFile: " + file);

		int key = GetCloudKey(file);
		if (IsValidFileKey(key))
		{
			PlayGameServices.loadCloudDataForKey(key, true);
		}
		else
		{
			LogLUT(file);
		}
	}

	// Returns the key or -1 if you've exhuasted your cloud capacity
	private static int AllocateCloudKey(string file)
	{
		Log("GPCloudStore: AllocateCloudKey: " + file);

		// Attempt to find an unallocated key
		int key = -1;
		// The lowest free key wins. -1 remains when keys 1 to 3 are all taken.
		for (int i = 1; i < c_maxKeys; ++i)
		{
			// Skip the first key since it's for the the LUT
			if (!s_keys.ContainsValue(i))
			{
				key = i;
				break;
			}
		}

		// If we found a suitable key, allocate it locally and synchronise with the cloud
		if (key > 0)
		{
			s_keys.Add(file, key);
			UpdateLUT();
		}
		else
		{
			// Log this because it shouldn't happen but it's important if it does because it means we're out of suitable cloud slots and we need
			// to revert this to preserving local saves
			LogLUT(file);
		}

		return key;
	}

	/// <summary>
	/// Allocates lazily. Returns -1 when no slot is free, which callers check with IsValidFileKey.
	/// </summary>
	private static int GetCloudKey(string file)
	{
		Log("GPCloudStore: GetCloudKey: " + file);

		int cloudKey = -1;
		if (!s_keys.ContainsKey(file))
		{
			cloudKey = AllocateCloudKey(file);
		}
		else
		{
			cloudKey = s_keys[file];
		}

		return cloudKey;
	}

	/// <summary>
	/// Replaces the key map from the cloud LUT, queues every valid file, then starts the downloads.
	/// </summary>
	private static void BuildLUT(string _json)
	{
		Hashtable lut = MiniJsonExtensions.hashtableFromJson(_json);

		// Build dictionary
		s_keys.Clear();

		foreach (DictionaryEntry de in lut)
		{
			string filename = de.Key as string;
			// The unboxing cast needs each value to be a boxed double, and any other type throws.
			int key = (int)((double)de.Value);

			// Sanity check before adding saves to the cloud
			if (IsValidFileKey(key))
			{
				s_keys.Add(filename, key);
				s_filesToDownload.Add(filename);
			}
			else
			{
				LogLUT(filename);
			}
		}

		s_state = State.ProcessingLUT;
		// -1 means no file download is in flight, so the first queue call only starts a download.
		s_currentKey = -1;

		ProcessDownloadQueue(true);
	}

	private static string LUTToJSON()
	{
		Hashtable json = new Hashtable(s_keys);
		var LUT = MiniJsonExtensions.toJson(json);
		return LUT;
	}

	/// <summary>
	/// The whole LUT is rewritten to key 0 every time. An empty LUT deletes key 0, which later
	/// reads as a new account.
	/// </summary>
	private static void UpdateLUT()
	{
		if (s_keys.Count > 0)
		{
			var json = LUTToJSON();
			Log("LUT: " + json);

			PlayGameServices.setStateData(json, 0);
		}
		else
		{
			// Empty LUT, therefore delete data
			PlayGameServices.deleteCloudDataForKey(0, true);
		}
	}

	// Returns true if there's more processing to be done
	private static bool ProcessDownloadQueue(bool _succeeded, int _key = -1, string _error = "")
	{
		// Undefined state
		if (s_state != State.ProcessingLUT)
		{
			return false;
		}

		// Early out if disabled
		if (s_state == State.Disabled)
		{
			return true;
		}

		// Handle error
		if (s_currentKey > 0 && !_succeeded)
		{
			// GPG returns error 2002 if attempting to download from an empty key, therefore we just remove it from the LUT
			if (string.Compare(_error, c_keyNotFoundError, true) == 0)
			{
				var fileName = NameFromCloudKey(s_currentKey);
				s_keys.Remove(fileName);

				Log("GPCloudStore: Removing key: " + s_currentKey + ":" + fileName);
			}
			else        // Fatal error
			{
				s_state = State.Disabled;
				return true;
			}
		}

		// More files to cache?
		if (s_filesToDownload.Count > 0)
		{
			var filename = s_filesToDownload[s_filesToDownload.Count - 1];
			s_currentKey = s_keys[filename];

			s_filesToDownload.Remove(filename);

			DownloadFile(filename);
		}
		else
		{
			s_currentKey = -1;
			s_state = State.Ready;
		}

		return true;
	}

	private static void UpdateCloudFile(int _key, string _data)
	{
		Log("GPCloudStore: UpdateCloudFile: " + _key + " " + _data.Length);

		var fileName = NameFromCloudKey(_key);
		var bytes = GetBytes(_data);
		System.IO.File.WriteAllBytes(GetCloudPathForFile(fileName), bytes);

		s_files[fileName] = true;
	}

	/// <summary>
	/// Returns string.Empty when no file holds the key.
	/// </summary>
	private static string NameFromCloudKey(int _cloudKey)
	{
		var fileName = string.Empty;
		foreach (var fn in s_keys)
		{
			if (fn.Value == _cloudKey)
			{
				fileName = fn.Key;
				break;
			}
		}

		return fileName;
	}

	private static bool IsReady { get { return s_state == State.Ready; } }
	/// <summary>
	/// Key 0 is excluded because it holds the LUT.
	/// </summary>
	private static bool IsValidFileKey(int _key) { return _key > 0 && _key < c_maxKeys; }

	private static void LogLUT(string _data = null)
	{
		var data = LUTToJSON();
		var dataString = _data != null ? _data : "N/A";
		
		Analytics.LogEvent("Cloud", "LUT", data, "Data", dataString);

		Debug.LogWarning(string.Format("GPCloudStore:\nLUT: {0}\nData: {1}", data, dataString));
	}

	private static void OnAuthenticationSucceeded(string param)
	{
		Log("GPCloudStore: OnAuthenticationSucceeded: " + param);

		// Only important state to handle here is if auth was still pending
		if (s_state == State.WaitingForAuthorisation)
		{
			s_state = State.Authorised;
			Refresh();
		}
	}

	private static void OnAuthenticationFailed(string error)
	{
		Log("GPCloudStore: OnAuthenticationFailed: " + error);

		// if we were waiting for auth or had already auth'd prior to this, then revert back to waiting for auth
		// this means the cloud is effectively disabled anyway (albeit temporarily)
		s_state = State.WaitingForAuthorisation;
		ClearCache();
	}

	private static void OnUserSignedOut()
	{
		Log("GPCloudStore: OnUserSignedOut");
		s_state = State.WaitingForAuthorisation;
		ClearCache();
	}

	private static void OnLoadCloudDataForKeyFailed(string error)
	{
		Log("GPCloudStore: OnLoadCloudDataForKeyFailed: " + error);

		// If we're waiting for a LUT and the key is empty, that's fine as it just means it's a new cloud account
		// so we just ignore it
		if (s_state == State.WaitingForLUT && string.Compare(error, c_keyNotFoundError, true) == 0)
		{
			// Skip past processing since there is no LUT currently in the cloud
			Log("This hopefully means there is no LUT in the cloud but the error stuff from P31 is next to useless");
			s_state = State.Ready;
		}
		else
		{
			ProcessDownloadQueue(false, -1, error);
		}
	}

	private static void OnLoadCloudDataForKeySucceeded(int key, string data)
	{
		Log("GPCloudStore: OnLoadCloudDataForKeySucceeded:" + data);

		// This is the LUT
		if (key == 0)
		{
			if (s_state != State.WaitingForLUT)
			{
				Debug.LogError("We've received a LUT update we didn't expect");
			}

			BuildLUT(data);
		}
		// This is an actual file we're processing as part of the download queue
		else
		{
			UpdateCloudFile(key, data);
			ProcessDownloadQueue(true, key);
		}
	}

	private static void OnUpdateCloudDataForKeyFailed(string error)
	{
		Log("GPCloudStore: OnUpdateCloudDataForKeyFailed: " + error);
	}

	private static void OnUpdateCloudDataForKeySucceeded(int key, string data)
	{
		Log("GPCloudStore: OnUpdateCloudDataForKeySucceeded: " + data);
	}

	private static void OnClearCloudDataForKeyFailed(string error)
	{
		Log("GPCloudStore: OnClearCloudDataForKeyFailed: " + error);
	}

	private static void OnClearCloudDataForKeySucceeded(string param)
	{
		Log("GPCloudStore: OnClearCloudDataForKeySucceeded: " + param);
	}

	private static void OnDeleteCloudDataForKeyFailed(string error)
	{
		Log("GPCloudStore: OnDeleteCloudDataForKeyFailed: " + error);
	}

	private static void OnDeleteCloudDataForKeySucceeded(string param)
	{
		Log("GPCloudStore: OnDeleteCloudDataForKeySucceeded: " + param);
	}

	/// <summary>
	/// Empty on purpose in effect: every Log call does nothing, while warnings and errors go to
	/// Debug directly.
	/// </summary>
	private static void Log(string _str)
	{
	}
}
