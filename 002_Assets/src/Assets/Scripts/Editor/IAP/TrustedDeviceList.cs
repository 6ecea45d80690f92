using UnityEngine;

public class TrustedDeviceList : ScriptableObject
{
	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Configuration ----------------------------
	public string[]			m_deviceIDs;		// SystemInfo.deviceUniqueIdentifier of each trusted device

	//============================================================
	// Interface functions
	//============================================================
	public bool IsThisDeviceTrusted()
	{
		if (m_deviceIDs == null)
		{
			return false;
		}
		string deviceID = SystemInfo.deviceUniqueIdentifier;
		if (string.IsNullOrEmpty(deviceID))
		{
			return false;
		}
		for (int i = 0; i < m_deviceIDs.Length; ++i)
		{
			if (string.Equals(m_deviceIDs[i], deviceID, System.StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}
}
