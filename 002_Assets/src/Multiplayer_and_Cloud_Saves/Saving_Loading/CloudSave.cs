using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Base class for one save file: an encrypted local copy and an optional cloud copy. Subclasses
/// supply the version, the file name and the body serialisation.
/// </summary>
public abstract class CloudSave : MonoBehaviour
{
	/// <summary>
	/// Set only by Load() and CloudSync(), and checked by Save() before any upload.
	/// </summary>
	protected bool m_canSaveToCloud = false;

	protected abstract int SaveVersion { get; }
	protected abstract string Filename { get; }

	/// <summary>
	/// Failed and Corrupted differ for the cloud copy: only Failed stops cloud saving.
	/// </summary>
	protected enum LoadStatus
	{
		Failed,
		Corrupted,
		Success
	}
	protected abstract LoadStatus Load(ReadSerialiser _serialiser, bool _additive);

	protected abstract bool Save(WriteSerialiser _serialiser);

	protected abstract void OnSaveDataUpdated();
	protected abstract bool ReadyForCloudSync { get; }

	protected virtual void Awake()
	{

	}

	protected virtual void OnDestroy()
	{

	}

	/// <summary>
	/// The local file is loaded first. The cloud file is then layered on top additively, unless it
	/// was just copied into the local slot.
	/// </summary>
	protected virtual void Load()
	{
		// Delete any cloud saves which are not recognised (go away once and for all!)
		CloudUtils.DeleteUnmanagedCloudFile(Filename);

		// Synchronous Load
		var localPath = CloudUtils.LocalFilePath(Filename);
		var cloudPath = CloudUtils.CloudFilePath(Filename);

		// Can we save to the cloud?
		bool documentStoreAvailable = CloudUtils.DocumentStoreAvailable;

		// If the cloud is available we initiate a file download early and then grab it and test it for validity, otherwise we fall back to local save
		bool cloudCopyExists = false;
		bool cloudFileDownloaded = false;

		// Load the cloud saves
		bool loadedCloudSave = false;
		if (documentStoreAvailable)
		{
			// Cloud state is queried only when the cloud path exists on disk. Otherwise both flags
			// stay false and the cloud is treated as empty.
			if (File.Exists(cloudPath))
			{
				cloudCopyExists = CloudUtils.IsFileInCloud(Filename);
				cloudFileDownloaded = CloudUtils.IsFileDownloaded(Filename);
			}

			// If we don't have a local save and we have a fresh cloud save, copy cloud to local so we can load it
			if (!File.Exists(localPath) && cloudCopyExists && cloudFileDownloaded)
			{
				try
				{
					Debug.Log(string.Format("Save: Attempting to restore save from cloud {0}", Filename));
					File.Copy(cloudPath, localPath);
				}
				catch (Exception e)
				{
					Debug.LogError(e.ToString());
				}

				// Success is judged by the local file now existing, so a copy that threw still
				// counts if the file appeared.
				if (File.Exists(localPath))
				{
					loadedCloudSave = true;
					Debug.Log("Save: Save restored");
				}
				else
				{
					Debug.Log("Save: Failed to restore save");
				}
			}
		}

		// Load Local Save
		var localLoadStatus = Load(localPath, false);

		// Load Cloud Save (layer on top additive)
		LoadStatus cloudLoadStatus = LoadStatus.Failed;

		// If we're stupid enough to click load save before we've even downloaded it just carry on with what we've got locally. Sure, the cloud store is broken if you do this for yourself
		// but as soon as you've got a chance to use it legitimately (download completes) you should see all your savegames.
		if (loadedCloudSave)
		{
			// The local load already read this data. Reusing its status avoids loading the same
			// file twice.
			cloudLoadStatus = localLoadStatus;
		}
		else if (cloudCopyExists && cloudFileDownloaded)
		{
			cloudLoadStatus = Load(cloudPath, true);
		}

		// Test to make sure the cloud save is fine
		m_canSaveToCloud = documentStoreAvailable && (!cloudCopyExists || cloudLoadStatus != LoadStatus.Failed);

		if (m_canSaveToCloud)
		{
			Debug.Log("Save: Cloud saving is enabled");
		}
		else
		{
			Debug.Log("Save: Cloud saving is disabled");
		}
	}

	/// <summary>
	/// Returns Corrupted for a bad header or a decryption error. Returns Failed for a missing file,
	/// an unreadable stream, a version mismatch or any other exception.
	/// </summary>
	protected virtual LoadStatus Load(string _path, bool _additive)
	{
		if (File.Exists(_path))
		{
			Debug.Log(string.Format("Save: Attempting to load file {0} (additive={1})", _path, _additive));

			using (var fileStream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var decryptedStream = new CryptoStream(fileStream, new TripleDESCryptoServiceProvider().CreateDecryptor(Crypto.s_key, Crypto.s_IV), CryptoStreamMode.Read))
			using (var reader = new ReadSerialiser(decryptedStream))
			{
				if (!reader.IsValid())
				{
					Debug.Log("Save: Unable to read file");
					return LoadStatus.Failed;
				}

				try
				{
					// Header
					var header = new SaveHeader();
					if (!header.Serialise(reader))
					{
						Debug.LogError("Save: Bad header");
						return LoadStatus.Corrupted;
					}

					// Completely Invalid
					if (header.SaveVersion != SaveVersion)
					{
						Debug.LogError("Save: Invalid save version");
						return LoadStatus.Failed;
					}

					// Main section
					var result = Load(reader, _additive);
					if (result != LoadStatus.Success)
					{
						return result;
					}

					Debug.Log("Save: Finished loading");
				}
				catch (CryptographicException e) // The most common occurance of this (perhaps the only one) is that the save data is corrupted. Either way, fallback failure is acceptable
				{
					Debug.LogError(e.ToString());
					return LoadStatus.Corrupted;
				}
				catch (Exception e)
				{
					Debug.LogError(e.ToString());
					return LoadStatus.Failed;
				}
			}
		}
		else
		{
			Debug.Log(string.Format("Save: Save does not exist {0}", _path));
			return LoadStatus.Failed;
		}

		return LoadStatus.Success;
	}

	/// <summary>
	/// Writes to a .tmp file first. Every early return leaves the previous save untouched and skips
	/// the cloud upload, though the .tmp file stays behind.
	/// </summary>
	protected virtual void Save()
	{
		// Synchronous Save
		var localPath = CloudUtils.LocalFilePath(Filename);

		Debug.Log(string.Format("Save: Attempting to save file {0}", localPath));

		var tempPath = localPath + ".tmp";

		using (var fileStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
		using (var encryptStream = new CryptoStream(fileStream, new TripleDESCryptoServiceProvider().CreateEncryptor(Crypto.s_key, Crypto.s_IV), CryptoStreamMode.Write))
		using (var writer = new WriteSerialiser(encryptStream))
		{
			if (!writer.IsValid())
			{
				Debug.Log("Save: Unable to write file");
				return;
			}

			try
			{
				var header = new SaveHeader(SaveVersion);
				if (!header.Serialise(writer))
				{
					Debug.LogError("Save: Bad header");
					return;
				}

				// Write the save data
				if (!Save(writer))
				{
					Debug.LogError("Save: Failed to save");
					return;
				}

				// Sentinel value to protect final data offset
				if (!writer.EndOfSerialise())
				{
					Debug.LogError("Save: Failed to end save");
					return;
				}

				// Force a flush to write the final blocks
				encryptStream.FlushFinalBlock();

				Debug.Log("Save: Finished saving");
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				return;
			}
		}

		// Overwriting copy, then delete; File.Move would throw because the destination usually
		// already exists.
		File.Copy(tempPath, localPath, true);
		File.Delete(tempPath);

		// Save to cloud if we can
		if (m_canSaveToCloud && CloudUtils.DocumentStoreAvailable)
		{
			try
			{
				Debug.Log(string.Format("Save: Attempting to copy file to cloud {0}", Filename));
				if (CloudUtils.CopyFileToCloud(Filename))
				{
					Debug.Log("Save: File copied to cloud");
				}
				else
				{
					Debug.Log("Save: Failed to copy file to cloud");
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// Lets cloud saving be switched on later when Load left it off. Once it is enabled, this
	/// returns at once.
	/// </summary>
	public virtual void CloudSync()
	{
		if (!CloudUtils.DocumentStoreAvailable)
		{
			return;
		}

		if (!ReadyForCloudSync)
		{
			return;
		}

		if (m_canSaveToCloud)
		{
			return;
		}

		// Ensure we've removed any unmanaged saves so we don't cause the load process to do something shitty
		CloudUtils.DeleteUnmanagedCloudFile(Filename);

		var cloudPath = CloudUtils.CloudFilePath(Filename);

		// If the cloud is available we initiate a file download early and then grab it and test it for validity, otherwise we fall back to local save
		bool cloudCopyExists = false;
		bool cloudFileDownloaded = false;
		LoadStatus cloudLoadStatus = LoadStatus.Failed;

		// Load the cloud saves
		if (File.Exists(cloudPath))
		{
			cloudCopyExists = CloudUtils.IsFileInCloud(Filename);
			cloudFileDownloaded = CloudUtils.IsFileDownloaded(Filename);

			if (cloudCopyExists && cloudFileDownloaded)
			{
				cloudLoadStatus = Load(cloudPath, true);
			}
		}

		// Test to make sure the cloud save is fine
		m_canSaveToCloud = !cloudCopyExists || cloudLoadStatus != LoadStatus.Failed;

		if (m_canSaveToCloud)
		{
			Debug.Log("Save: Cloud saving is enabled");

			// Subclasses are told about the data only here, after the additive cloud load above.
			OnSaveDataUpdated();
		}
		else
		{
			Debug.Log("Save: Cloud saving is disabled");
		}
	}

	/// <summary>
	/// Layout: FourCC, version int, sentinel. The same Serialise is used for reading and writing,
	/// so both sides keep the same order.
	/// </summary>
	protected struct SaveHeader
	{
		public SaveHeader(int _saveVersion)
		{
			m_saveVersion = _saveVersion;
		}

		public bool Serialise(ISerialiser _serialiser)
		{
			// A false here makes a read return Corrupted and a write abort.
			if (!_serialiser.FourCC(s_fourCC))
			{
				return false;
			}

			_serialiser.Serialise(ref m_saveVersion);

			return _serialiser.Sentinal();
		}

		public int SaveVersion { get { return m_saveVersion; } }

		private int m_saveVersion;

		private static readonly byte[] s_fourCC = CoreUtils.MakeFourCC("RCSV");
	}
}
