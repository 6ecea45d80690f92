/*
 * Counts game runs at start and on each resume, and resets PlayedCount to 0 when
 * AppSettings.Version differs from the stored version.
 */
using UnityEngine;

public class GameObserver : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		OnGameRun();
	}
	
	void OnApplicationPause(bool _pause)
	{
		if (!_pause)
		{
			OnGameRun();
		}
	}
	
	private void OnGameRun()
	{
		if (AppSettings.Version != Settings.LastVersion)
		{
			Settings.LastVersion = AppSettings.Version;
			Settings.PlayedCount = 0;
		}
		else
		{
			Settings.PlayedCount++;
		}
	}
}
