// Stand-in for Prime31's Etcetera Android plugin (EtceteraAndroid, EtceteraAndroidManager): the review prompt is answered at once with reviewAnswer; nothing is shown and nothing reaches a network.
using System;
using UnityEngine;

public class EtceteraAndroidManager : MonoBehaviour
{
	public static event Action askForReviewWillOpenMarketEvent;
	public static event Action askForReviewRemindMeLaterEvent;
	public static event Action askForReviewDontAskAgainEvent;

	internal static void RaiseReviewAnswer(EtceteraAndroid.ReviewAnswer _answer)
	{
		Action handler = null;
		switch (_answer)
		{
			case EtceteraAndroid.ReviewAnswer.OpenMarket: handler = askForReviewWillOpenMarketEvent; break;
			case EtceteraAndroid.ReviewAnswer.RemindMeLater: handler = askForReviewRemindMeLaterEvent; break;
			case EtceteraAndroid.ReviewAnswer.DontAskAgain: handler = askForReviewDontAskAgainEvent; break;
		}
		if (handler != null)
			handler();
	}
}

public class EtceteraAndroid
{
	// Stand-in only: the answer the local player gives to a review prompt (None: the prompt stays unanswered).
	public enum ReviewAnswer
	{
		None,
		OpenMarket,
		RemindMeLater,
		DontAskAgain
	}

	// Stand-in only: what the game asked for, for tests.
	public static ReviewAnswer reviewAnswer = ReviewAnswer.RemindMeLater;
	public static int askForReviewCount;

	public static void setSystemUiVisibilityToLowProfile(bool useLowProfile)
	{
	}

	public static void resetAskForReview()
	{
	}

	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		++askForReviewCount;
		EtceteraAndroidManager.RaiseReviewAnswer(reviewAnswer);
	}
}
