// Stand-in for Prime31's Twitter Android plugin (TwitterAndroid, TwitterAndroidManager): one local user signs in; posts are kept in TwitterAndroid.posts; each call raises its result event at once; nothing reaches a network.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TwitterAndroidManager : MonoBehaviour
{
	public static event Action twitterInitializedEvent;
	public static event Action<string> loginDidSucceedEvent;
	public static event Action<string> loginDidFailEvent;
	public static event Action<object> requestSucceededEvent;
	public static event Action<string> requestFailedEvent;

	internal static void RaiseInitialized() { if (twitterInitializedEvent != null) twitterInitializedEvent(); }
	internal static void RaiseLoginSucceeded(string _userName) { if (loginDidSucceedEvent != null) loginDidSucceedEvent(_userName); }
	internal static void RaiseLoginFailed(string _error) { if (loginDidFailEvent != null) loginDidFailEvent(_error); }
	internal static void RaiseRequestSucceeded(object _result) { if (requestSucceededEvent != null) requestSucceededEvent(_result); }
	internal static void RaiseRequestFailed(string _error) { if (requestFailedEvent != null) requestFailedEvent(_error); }
}

public class TwitterAndroid
{
	public class Post
	{
		public string status;
		public byte[] image;
	}

	// Stand-in only: the local user, the state and what was posted, for tests.
	public static string localUserName = "LocalPlayer";
	public static bool isInitialized;
	public static bool loggedIn;
	public static readonly List<Post> posts = new List<Post>();

	public static void init(string consumerKey, string consumerSecret)
	{
		isInitialized = true;
		TwitterAndroidManager.RaiseInitialized();
	}

	public static bool isLoggedIn()
	{
		return loggedIn;
	}

	public static void showLoginDialog()
	{
		if (!isInitialized)
		{
			TwitterAndroidManager.RaiseLoginFailed("Twitter is not initialised");
			return;
		}
		loggedIn = true;
		TwitterAndroidManager.RaiseLoginSucceeded(localUserName);
	}

	public static void logout()
	{
		loggedIn = false;
	}

	// Keeps the post and raises requestSucceededEvent with a result Hashtable (id, text), or requestFailedEvent when not logged in.
	public static void postUpdateWithImage(string update, byte[] image)
	{
		if (!loggedIn)
		{
			TwitterAndroidManager.RaiseRequestFailed("Not logged in");
			return;
		}
		Post post = new Post();
		post.status = update;
		post.image = image;
		posts.Add(post);
		Hashtable result = new Hashtable();
		result["id"] = posts.Count.ToString();
		result["text"] = update;
		TwitterAndroidManager.RaiseRequestSucceeded(result);
	}
}
