// Stand-in for Prime31's Facebook Android plugin (FacebookAndroid, FacebookManager, Facebook): one local user signs in; posts are kept in Facebook.posts; each call answers at once; nothing reaches a network.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
	public static event Action loginSucceededEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action loggedOutEvent;

	internal static void RaiseLoginSucceeded() { if (loginSucceededEvent != null) loginSucceededEvent(); }
	internal static void RaiseLoggedOut() { if (loggedOutEvent != null) loggedOutEvent(); }
}

public class FacebookAndroid
{
	// Stand-in only: the session state and the permissions asked for, for tests.
	public static bool sessionValid;
	public static string[] grantedPermissions = new string[0];

	public static bool isSessionValid()
	{
		return sessionValid;
	}

	public static void loginWithRequestedPermissions(string[] permissions)
	{
		sessionValid = true;
		grantedPermissions = permissions ?? new string[0];
		FacebookManager.RaiseLoginSucceeded();
	}

	public static void logout()
	{
		sessionValid = false;
		FacebookManager.RaiseLoggedOut();
	}
}

public class Facebook
{
	public class Post
	{
		public string message;
	}

	private static Facebook s_instance;

	// Stand-in only: what was posted, for tests.
	public static readonly List<Post> posts = new List<Post>();

	public static Facebook instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new Facebook();
			return s_instance;
		}
	}

	// Keeps the post and calls completionHandler(null, result Hashtable with "id"), or (error, null) without a session.
	public void postImage(byte[] image, string message, Action<string, object> completionHandler)
	{
		if (!FacebookAndroid.isSessionValid())
		{
			if (completionHandler != null)
				completionHandler("Not logged in", null);
			return;
		}
		Post post = new Post();
		post.message = message;
		posts.Add(post);
		Hashtable result = new Hashtable();
		result["id"] = posts.Count.ToString();
		if (completionHandler != null)
			completionHandler(null, result);
	}
}
