/*
 * Static UI helpers: an Android low-profile toggle, resizing a UIScrollList to an exact count, and
 * lap and race time formatting that shows dashes at or above RaceCampaignSave.MaxTimeThreshold.
 */
using UnityEngine;

public static class UIUtils
{
	public static void SetLowProfileMode(bool enable)
	{
		EtceteraAndroid.setSystemUiVisibilityToLowProfile(enable);
		Debug.Log("SetLowProfileMode: " + enable);
	}
	
	public static void MakeListCountEqual(UIScrollList _list, int _count)
	{
		// Takes the list's first prefab item, so the list needs at least one prefab.
		MakeListCountEqual(_list, _count, _list.prefabItems[0].item);
	}
	
	public static void MakeListCountEqual(UIScrollList _list, int _count, GameObject _prefab)
	{
		while(_list.Count > _count)
		{
			_list.RemoveItem(_list.Count - 1, true);
		}
		
		int items = _count - _list.Count;
		
		for(int i = 0; i < items; ++i)
		{
			_list.CreateItem(_prefab);
		}
	}
	
	public static string FormatBestLapTime(float _time)
	{
		return _time >= RaceCampaignSave.MaxTimeThreshold ? "-.---" : string.Format("{0:0.000}", _time);
	}
	
	public static string FormatBestRaceTime(float _time)
	{
		if (_time < RaceCampaignSave.MaxTimeThreshold)
		{
			System.TimeSpan ts = System.TimeSpan.FromSeconds(_time);
			// Minutes leave out hours, so 3725.5 seconds shows as 02:05.500.
			return string.Format("{0:D2}:{1:D2}.{2:D3}", ts.Minutes, ts.Seconds, ts.Milliseconds);
		}
		
		return "--:--.---";
	}
}
