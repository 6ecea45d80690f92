/*
 * Builds the store's user-review page address by putting AppSettings.AppID into a template, then
 * opens it.
 */
using UnityEngine;

public class AppStoreRating : MonoBehaviour
{
	private const string c_templateURL = "http://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id={0}";

	public void OpenAppStoreRatingLink()
	{
		string url = string.Format(c_templateURL, AppSettings.AppID);
		Application.OpenURL(url);
	}
}
