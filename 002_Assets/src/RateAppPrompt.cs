/*
 * Drives a native app-review dialog and records the player's answer in Settings, granting a
 * vehicle style unlock when they rate or when reviews cannot be offered. PresentDialog checks
 * connectivity and platform support, subscribes to the three review events with input locked, and
 * opens the dialog after a delay. Whichever answer event fires sets Settings.Rated where needed,
 * logs an analytics event, unsubscribes and unlocks input, then raises OnRatingSelected.
 */
using System;
using UnityEngine;

public class RateAppPrompt : AppStoreRating
{
	const int c_vehicleStyleIndex = 8; // should be Device_Damp/VehicleSkins.asset index of the vehicle style

	public string m_reviewContext;

	enum ReviewOption
	{
		Now,
		Postpone,
		Never,
	}

    /// <summary>
    /// Puts the review state back to not rated and takes the unlock away again, so CheckUnlocks and
    /// the prompt logic start over.
    /// </summary>
    public static void Reset()
    {
        Settings.Rated = Settings.RatedType.NotYetRated;
        Settings.TimeSinceReviewPrompt = 0;
        Settings.ReviewOffered = false;

		GlobalSave.RevokeVehicleStyle(c_vehicleStyleIndex);
    }

	void Start()
	{
		CheckUnlocks();
	}

	// In cases where the device has already rated or doesn't support reviews, grant the unlock
	// because other code needs the unlocks
	public static void CheckUnlocks()
	{
		// Rated players and builds without review support both get the unlock; players who
		// declined only get ReviewOffered set, with no unlock.
		if (Settings.Rated == Settings.RatedType.HasRated || !AppSettings.SupportsAppReviews)
		{
			GlobalSave.UnlockVehicleStyle(c_vehicleStyleIndex);
			Settings.ReviewOffered = true;
		}
		else if (Settings.Rated == Settings.RatedType.WillNotRate)
		{
			Settings.ReviewOffered = true;
		}
	}

	#region review delegates
	private void OnReviewSelected()		{ Log("Review: Post review selected");		Settings.Rated = Settings.RatedType.HasRated;		GlobalSave.UnlockVehicleStyle(c_vehicleStyleIndex);		LogEvent("HasRated");		UnregisterReviewEvents();	if(OnRatingSelected != null) OnRatingSelected(Settings.RatedType.HasRated);	}
	/// <summary>
	/// Postponing leaves Settings.Rated unchanged, so the player stays eligible for later prompts.
	/// </summary>
	private void OnReviewPostponed()	{ Log("Review: Postpone review selected");								LogEvent("Postponed");		UnregisterReviewEvents();	if(OnRatingSelected != null) OnRatingSelected(Settings.RatedType.NotYetRated);}
	private void OnReviewNever()		{ Log("Review: Never review selected");	Settings.Rated = Settings.RatedType.WillNotRate;	LogEvent("WillNotRate");	UnregisterReviewEvents();	if(OnRatingSelected != null) OnRatingSelected(Settings.RatedType.WillNotRate);}
	#endregion

	#region dialog methods

	private string[] ButtonNames
	{
		get
		{
			return new string[]
			{
				Language.Get("ID_RateAppRateNow"),
				Language.Get("ID_RateAppRemind"),
				Language.Get("ID_RateAppNever"),
			};
		}
	}

	/// <summary>
	/// Any name other than the Now and Postpone labels, including an unknown one, is treated as
	/// Never.
	/// </summary>
	private void OnButtonClicked(string _name)
	{
		string[] buttons = ButtonNames;

		if (_name == buttons[(int)ReviewOption.Now])
		{
			OnReviewSelected();
		}
		else if (_name == buttons[(int)ReviewOption.Postpone])
		{
			OnReviewPostponed();
		}
		else
		{
			OnReviewNever();
		}
	}

	public bool PresentDialog(float _delay)
	{
		// Don't annoy the user if they don't have internet connectivity
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Log("Review: player does not have internet connectivity");
			return false;
		}

		Log("Review: Presenting dialog");

		// Set before the support check, so an unsupported platform still counts as offered, while
		// the no-connectivity case above does not.
		Settings.ReviewOffered = true;

		if (!IsReviewSupported)
		{
			Debug.Log("Review prompt will not be displayed since this will only work on target HW");
			return false;
		}

		RegisterReviewEvents();

		// Invoked by name, so renaming _PresentDialog silently stops the dialog; input stays
		// locked until one of the answer events fires.
		Invoke("_PresentDialog", _delay);

		return true;
	}

	private bool IsReviewSupported
	{
		get
		{
			// Only iPhone and Android players qualify, and then only if AppSettings allows
			// reviews.
			if ((Application.platform != RuntimePlatform.IPhonePlayer) && (Application.platform != RuntimePlatform.Android))
			{
				return false;
			}
			return AppSettings.SupportsAppReviews;
		}
	}

	private void _PresentDialog()
	{
		LogEvent("Offered");

		EtceteraAndroid.resetAskForReview();
		EtceteraAndroid.askForReviewNow(Language.Get("ID_RateAppTitle"),
                                        Language.Get("ID_RateAppDescriptionOffer"),
        Platform.IsAmazonStore
        );
    }
	#endregion

	#region Events
	private void RegisterReviewEvents()
	{
		UIManager.instance.LockInput();

		EtceteraAndroidManager.askForReviewWillOpenMarketEvent  += OnReviewSelected;
		EtceteraAndroidManager.askForReviewRemindMeLaterEvent	+= OnReviewPostponed;
		EtceteraAndroidManager.askForReviewDontAskAgainEvent	+= OnReviewNever;
	}

	private void UnregisterReviewEvents()
	{
		UIManager.instance.UnlockInput();

		EtceteraAndroidManager.askForReviewWillOpenMarketEvent	-= OnReviewSelected;
		EtceteraAndroidManager.askForReviewRemindMeLaterEvent	-= OnReviewPostponed;
		EtceteraAndroidManager.askForReviewDontAskAgainEvent	-= OnReviewNever;
	}
	#endregion

	#region Log
	private void Log(string _str)
	{
	}

	private void LogEvent(string _type)
	{
		Analytics.LogEvent("AppReview", "Type", _type, "Context", m_reviewContext);
	}
	#endregion

	#region Game Code calls
	public event Action<Settings.RatedType> OnRatingSelected;
	#endregion

}
