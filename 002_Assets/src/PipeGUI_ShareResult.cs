/*
 * Lets the player, once race results reach the medals stage, save a picture of the screen and post
 * it with localized text to Twitter or Facebook. OnPicture starts CaptureScreenShot, which waits
 * for particles, pauses gameplay and hides the share button, then hands off to
 * CaptureScreenShotFallback. That coroutine saves a full-size screenshot, reads it back, shrinks
 * it to m_maxCaptureWidth if needed and writes a JPG to the temporary cache.
 * PrepareToPostScreenshot then shows the post buttons, and OnTwitter or OnFacebook log in if
 * needed and upload that file, retrying once after certain errors. Every capture path must end in
 * TidyUpCapture, which restores input, pause state and the share button.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

public class PipeGUI_ShareResult : MonoBehaviour
{
	/// <summary>
	/// Relative name given to Application.CaptureScreenshot; CaptureScreenShotFallback looks for
	/// the result under Application.persistentDataPath.
	/// </summary>
	const string c_tempScreenshotPath   = "ShareScreenshot.png";
	const float  c_jpgQuality           = 95f;
	/// <summary>
	/// Passed to JPGEncoder.doEncoding as its per-frame amount, so encoding is spread across frames
	/// instead of stalling one.
	/// </summary>
	const int    c_encoderBlocksPerFrame= 64;
	const float  c_startupDelay         = 1f;
	const float  c_captureDelay         = 0.25f; //< measured in seconds
	const float  c_postButtonsDelay     = 0.25f; //< measured in seconds
	/// <summary>
	/// Downsampling yields after each row whose index is a multiple of this; for example, 384 rows
	/// yield on rows 0, 8, ... 376, which is 48 times.
	/// </summary>
	const int    c_processLinesPerFrame = 8;  //< used when downsampling screenshot
	/// <summary>
	/// A tweet with the URL appended is kept only if its total length is at most this; otherwise
	/// the text goes out without the URL.
	/// </summary>
	const int    c_twitterCharacterLimit= 140;

	enum ScreenshotFormat
	{
		PNG,
		JPG,
	}

	RaceManager m_raceManager = null;

	string m_twitterText = null;
	string m_facebookText = null;
	/// <summary>
	/// Set when an upload is started and cleared when it fails, so repeated taps do nothing while a
	/// post is pending or done.
	/// </summary>
	bool   m_hasPostedTwitter = false;
	bool   m_hasPostedFacebook = false;
	/// <summary>
	/// Armed by each user tap and cleared after the first result, so a failure triggers at most one
	/// automatic retry per tap.
	/// </summary>
	bool   m_canRetryTwitterPost = false;
	bool   m_canRetryFacebookPost = false;

	string m_screenshotPath = null;
	/// <summary>
	/// Set only by CaptureScreenShotFallback and cleared by TidyUpCapture; a capture that finds it
	/// set cancels itself.
	/// </summary>
	bool   m_captureInProgress = false;
	/// <summary>
	/// Once true, OnPicture reuses m_screenshotPath instead of capturing again; OnEnable and the
	/// medals result reset it.
	/// </summary>
	bool   m_hasCapturedScreenshot = false;

	/// <summary>
	/// Decided once in Awake and checked by every public entry point and by both capture
	/// coroutines.
	/// </summary>
	bool m_enableShare = false;

	/// <summary>
	/// Requested when a Facebook login is needed before posting.
	/// </summary>
	static readonly string[] c_permissions = {"publish_actions"};

	public  UIButton                       m_shareButton           = null;
	public  UIButton                       m_twitterButton         = null;
	public  UIButton                       m_facebookButton        = null;
	public  UIBistateInteractivePanel      m_twitterPanel          = null;
	public  UIBistateInteractivePanel      m_facebookPanel         = null;
	public  UIBistateInteractivePanel      m_picturePanel          = null;	//< contains KamCord button 
	public  KamcordRaceRecorder			   m_moviePanel			   = null;
	public  TrustedDeviceList              m_trustedDevices        = null;
	public  PipeGUI_Results_ParticleTrigger[] m_particles          = null;
	/// <summary>
	/// Replaces the default half-second wait in CaptureScreenShot whenever an active particle
	/// trigger was fired for the capture.
	/// </summary>
	public  float						   m_captureDelay		   = 0f;  //< if there are particles on screen when sharing (place before all dialogs). Determines how long to wait until particles are snapped.


	/// <summary>
	/// Upper bound on the saved image width; the height follows the screen aspect ratio.
	/// </summary>
	public  int                            m_maxCaptureWidth       = 512;
	[SerializeField] bool                  m_includeTwitterURL     = false;
	[SerializeField] bool                  m_includeFacebookURL    = false;
	[SerializeField] string                m_iosURL                = null;
	[SerializeField] string                m_googleURL             = null;
	[SerializeField] string                m_amazonURL             = null;

	/// <summary>
	/// Sharing is enabled only if at least one service is initialised, and, when a trusted device
	/// list is assigned, only if this device is on it.
	/// </summary>
	void Awake()
	{
		if (!SocialManager.IsTwitterInitialised && !SocialManager.IsFacebookInitialised)
		{
			m_enableShare = false;
		}
		else if (m_trustedDevices == null)
		{
			//< no trusted device check
			m_enableShare = true;
		}
		else
		{
			m_enableShare = m_trustedDevices.IsThisDeviceTrusted();
		}
	}

	/// <summary>
	/// Subscribes to results events, then activates or deactivates the whole object according to
	/// m_enableShare.
	/// </summary>
	void Start()
	{
		// register with race manager
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if (raceControl != null)
		{
			m_raceManager = raceControl.GetComponent<RaceManager>();
			m_raceManager.OnDisplayResults += new RaceManager.DisplayResultsEvent(OnDisplayResults);
		}

		gameObject.SetActiveRecursively(m_enableShare);
		m_shareButton.controlIsEnabled = m_enableShare;

		HidePostButtons();
	}
	
	/// <summary>
	/// Removes the handler added in Start so the race manager stops calling into this destroyed
	/// component.
	/// </summary>
	void OnDestroy()
	{
		// deregister from race manager
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults -= new RaceManager.DisplayResultsEvent(OnDisplayResults);
		}
	}

	/// <summary>
	/// Each time the object is enabled, the cached screenshot and posted state are dropped so the
	/// next share captures a fresh image.
	/// </summary>
	void OnEnable()
	{
		// clear screenshot caches
		m_screenshotPath = null;
		m_hasCapturedScreenshot = false;
		m_hasPostedTwitter = false;
		m_hasPostedFacebook = false;

		HidePostButtons();

		//dismiss all panels
		((UIPanelBase)m_picturePanel).Dismiss();
		m_moviePanel.Dismiss();
	}

	/// <summary>
	/// Only the Medals stage resets capture and post state and shows the share button; other stages
	/// are ignored.
	/// </summary>
	public void OnDisplayResults(RaceManager.DisplayResults _displayResults)
	{
		if (m_raceManager == null)
			return;

		if (_displayResults == RaceManager.DisplayResults.Medals)
		{
			// show share button
			m_shareButton.renderer.enabled = m_enableShare;
			m_hasCapturedScreenshot = false;
			m_shareButton.controlIsEnabled = true;
			m_hasPostedTwitter = false;
			m_hasPostedFacebook = false;
			HidePostButtons();
		}
	}
	
	/// <summary>
	/// Offers the picture and movie options and hides the post panels until a screenshot exists.
	/// </summary>
	public void OnShareResults()
	{
		((UIPanelBase)m_picturePanel).BringIn();
		m_moviePanel.BringIn();

		//hide the upload buttons
		((UIPanelBase)m_twitterPanel).Dismiss();
		((UIPanelBase)m_facebookPanel).Dismiss();
	}

	public void OnPicture() 
	{
		// On the first tap, disables the share button and suppresses end-race input; TidyUpCapture
		// restores both when the capture ends.
		if (!m_enableShare)
			return;
		
		((UIPanelBase)m_picturePanel).Dismiss();
		m_moviePanel.Dismiss();

		//< kick off the screenshot capture next frame
		if (!m_hasCapturedScreenshot)
		{
			m_shareButton.controlIsEnabled = false;
			if (m_raceManager != null)
			{
				m_raceManager.SuppressEndRaceInput = true;
			}
			StartCoroutine(CaptureScreenShot());
		}
		else
		{
			//< already have the right screenshot, just prepare to post it
			DisplayPostButtons();
		}
	}

	/// <summary>
	/// If several triggers are active, each fires, but the delay is m_captureDelay in every case;
	/// with none active it stays at 0.5 seconds.
	/// </summary>
	IEnumerator CaptureScreenShot()
	{
		float captureDelay = 0.5f;
		if (m_particles != null)
		{
			foreach (PipeGUI_Results_ParticleTrigger particles in m_particles)
			{
				if (particles.gameObject.active && particles.enabled)
				{
					//< Particle System Panel is active
					particles.TriggerForCapture();
					captureDelay = m_captureDelay;
				}
			}
		}

		yield return StartCoroutine(WaitForRealSeconds(captureDelay));

		if (TimeEx.IsAvailable)
		{
			// Gameplay stays paused from here until TidyUpCapture unpauses it, which every exit of
			// the capture coroutines calls.
			TimeEx.RequestPause(PauseLevel.Gameplay);
		}
		
		//< hide share button
		m_shareButton.renderer.enabled = false;
		// The button is hidden one frame before capturing so it does not appear in the screenshot.
		yield return null;	//< wait 1 frame for button to hide
		
		//< capture screenshot
		StartCoroutine(CaptureScreenShotFallback());
	}

	/// <summary>
	/// Undoes everything OnPicture and CaptureScreenShot set up, on success and failure alike.
	/// </summary>
	void TidyUpCapture()
	{
		m_captureInProgress = false;
		if (m_raceManager != null)
		{
			m_raceManager.SuppressEndRaceInput = false;
		}
		if (TimeEx.IsAvailable)
		{
			TimeEx.RequestUnPause(PauseLevel.Gameplay);
		}
		m_shareButton.renderer.enabled = true;
		m_shareButton.controlIsEnabled = true;
	}

	/// <summary>
	/// Passes a texture captured elsewhere to CaptureScreenShotCoroutine, which then owns and
	/// destroys it.
	/// </summary>
	void OnCaptured(Texture2D _capture)
	{
		StartCoroutine(CaptureScreenShotCoroutine(_capture));
	}

	/// <summary>
	/// A random file name in the temporary cache gives each capture its own file, for example
	/// "&lt;cache&gt;/&lt;random&gt;.jpg" for the JPG format.
	/// </summary>
	string GetScreenshotPath(ScreenshotFormat _format)
	{
		string suffix = ((_format == ScreenshotFormat.PNG) ? ".png" : ".jpg");
		return Application.temporaryCachePath + "/" + Path.GetRandomFileName() + suffix;
	}

	/// <summary>
	/// The path is kept only if the file really exists; only then are the post buttons shown.
	/// </summary>
	void PrepareToPostScreenshot(string _screenshotPath)
	{
		m_screenshotPath = _screenshotPath;
		if (File.Exists(m_screenshotPath))
		{
			m_hasCapturedScreenshot = true;
			DisplayPostButtons();
			Debug.Log(string.Format("Share: Screenshot taken: {0}", _screenshotPath));
		}
		else
		{
			m_screenshotPath = null;
			Debug.Log(string.Format("Share: Failed to take screenshot: {0}", _screenshotPath));
		}
	}

	/// <summary>
	/// Encodes the given texture straight to JPG and writes it; the texture is destroyed on every
	/// path, and a second concurrent capture is cancelled.
	/// </summary>
	IEnumerator CaptureScreenShotCoroutine(Texture2D _capture)
	{
		if (!m_enableShare)
		{
			TidyUpCapture();
			Destroy(_capture);
			yield break;
		}

		//< captured screenshot is stored in m_screenshotPath
		if (m_captureInProgress)
		{
			//< cancel this screenshot capture. Another one ran concurrently
			TidyUpCapture();
			Destroy(_capture);
			yield break;
		}
		
		if (!m_hasCapturedScreenshot)
		{
			//< capture from Camera.Render
			yield return null;	//< wait another frame for button to hide
			
			//< write to cache dir (will be deleted automatically)
			JPGEncoder jpgEncoder = new JPGEncoder(_capture, c_jpgQuality);
			yield return StartCoroutine(jpgEncoder.doEncoding(c_encoderBlocksPerFrame));
			byte[] bytes = jpgEncoder.GetBytes();
			Destroy(_capture);
			_capture = null;
			
			yield return null;	//< wait another frame for button to hide
			
			string screenshotPath = GetScreenshotPath(ScreenshotFormat.JPG);
			try
			{
				File.WriteAllBytes(screenshotPath, bytes);
			}
			catch (Exception e)
			{
				Debug.Log(e.ToString());
				TidyUpCapture();
				yield break;
			}
			PrepareToPostScreenshot(screenshotPath);
		}
		else
		{
			//< capture from disk write
			Destroy(_capture);
			_capture = null;
		}

		TidyUpCapture();
	}

	/// <summary>
	/// With TimeEx, sums its PauseLevel.Game delta each frame until the total reaches _seconds;
	/// otherwise it uses realtimeSinceStartup, which Time.timeScale does not affect.
	/// </summary>
	IEnumerator WaitForRealSeconds(float _seconds)
	{
		if (TimeEx.IsAvailable)
		{
			float startTime = 0f;
			while (startTime < _seconds)
			{
				yield return null;
				startTime += TimeEx.DeltaTime(PauseLevel.Game);
			}
		}
		else
		{
			float time = Time.realtimeSinceStartup;
			float endTime = time + _seconds;
			while (time < endTime)
			{
				yield return null;
				time = Time.realtimeSinceStartup;
			}
		}
	}

	IEnumerator CaptureScreenShotFallback()
	{		
		if (!m_enableShare)
		{
			TidyUpCapture();
			yield break;
		}

		if (m_captureInProgress)
		{
			//< cancel this sceeshot capture. Another one ran concurrently
			TidyUpCapture();
			yield break;
		}
		// Marks the capture as running before any yield, so a second capture started meanwhile
		// cancels itself.
		m_captureInProgress = true;
		
		//< capture from disk write
		if (!m_hasCapturedScreenshot)
		{
			//< PreRender
			string tempScreenshotPath = Application.persistentDataPath + "/" + c_tempScreenshotPath;

			//< Cleanup any PreRenders which are not deleted properly from last time
			if (File.Exists(tempScreenshotPath))
			{
				try
				{
					File.Delete(tempScreenshotPath);
				}
				catch (Exception e)
				{
					Debug.Log(e.ToString());
					TidyUpCapture();
					yield break;
				}
			}
			
			//< PreRender cache location (initial screenshot is saved full size)
			Application.CaptureScreenshot(c_tempScreenshotPath);

			//< Get Screenshot, wait for max 5 secs
			Debug.Log(string.Format("Share: Waiting for {0}", tempScreenshotPath));
			yield return null;	//< wait a frame before checking for screenshot
			// Ten half-second waits, about five seconds, are shared between waiting for the file
			// and reading it. Each loop check uses one, so if the file is already present at the
			// first check, nine remain for loading.
			int numWaits = 10;
			while (numWaits-- > 0 && !File.Exists(tempScreenshotPath))
			{
				yield return StartCoroutine(WaitForRealSeconds(0.5f));
			}
			
			if (!File.Exists(tempScreenshotPath))
			{
				Debug.Log("Share: Screenshot failed");
				TidyUpCapture();
				yield break;
			}
			
			byte[] srcBytes = null;
			{
				//< Load screenshot file, using the remaining waits
				while (numWaits-- > 0)
				{
					// Any exception while reading, such as the file still being written, is logged
					// and the read is retried after half a second while the budget lasts.
					try
					{
						const FileMode c_fileMode = FileMode.Open;
						const FileAccess c_fileAccess = FileAccess.Read;
						const FileShare c_fileShare = FileShare.Read;
						using (FileStream fileStream = File.Open(tempScreenshotPath, c_fileMode, c_fileAccess, c_fileShare))
						{
							if (fileStream == null || !fileStream.CanRead)
								throw new Exception("Waiting for file...");

							// The whole file must fit in one array indexed by int.
							long fileLength = fileStream.Length;
							if (fileLength > int.MaxValue)
								throw new Exception("File too big");
							
							int offset = 0;
							int size = (int)fileLength;
							byte[] buffer = new byte[size];
							// Read may return fewer bytes than asked, so it loops until the buffer
							// is full; a zero read means the file is shorter than its reported
							// length.
							while (size > 0)
							{
								int readSize = fileStream.Read(buffer, offset, size);
								if (readSize == 0)
									throw new Exception("Unexpected EOF");
								offset += readSize;
								size -= readSize;
							}
							srcBytes = buffer;
						}
						break;
					}
					catch (Exception e)
					{
						Debug.Log(e);
					}
					yield return StartCoroutine(WaitForRealSeconds(0.5f));
				}
			}
			
			if (srcBytes == null)
			{
				Debug.Log("Share: Screenshot failed to load");
				TidyUpCapture();
				yield break;
			}
			
			// For a 1024x768 screen with a 512 maximum, captureWidth is 512 and captureHeight is
			// round(512/1.333), which is 384. A screen 512 wide or narrower keeps its own size,
			// and the PNG is used as it is.
			int screenWidth = Screen.width;
			int screenHeight = Screen.height;
			float aspect = (float)screenWidth/(float)screenHeight;
			
			int captureWidth = Math.Min(m_maxCaptureWidth, screenWidth);
			int captureHeight = Mathf.RoundToInt(captureWidth/aspect);
			
			ScreenshotFormat format;
			byte[] bytes;
			if (captureWidth == screenWidth && captureHeight == screenHeight)
			{
				format = ScreenshotFormat.PNG;
				bytes = srcBytes;
			}
			else
			{
				yield return null;

				//< Decode
				Texture2D texture;
				if (!LoadPNG(srcBytes, out texture))
				{
					TidyUpCapture();
					yield break;
				}

				//< Downsample
				float rcpCaptureWidth = 1f / captureWidth;
				float rcpCaptureHeight = 1f / captureHeight;
				Color32[] dstPixels = new Color32[captureWidth*captureHeight];
				for (int y = 0; y < captureHeight; ++y)
				{
					//< sample position as a fraction in interval [0, 1]
					float yLo = (y+0.25f)*rcpCaptureHeight;  //< round weighting up, so screenshot is still nice and sharp
					float yHi = (y+0.75f)*rcpCaptureHeight;
					int dstY = y*captureWidth;
					for (int x = 0; x < captureWidth; ++x)
					{
						float xLo = (x+0.25f)*rcpCaptureWidth;
						float xHi = (x+0.75f)*rcpCaptureWidth;
						
						Color c0 = texture.GetPixelBilinear(xLo, yLo);
						Color c1 = texture.GetPixelBilinear(xLo, yHi);
						Color c2 = texture.GetPixelBilinear(xHi, yLo);
						Color c3 = texture.GetPixelBilinear(xHi, yHi);
						
						dstPixels[x+dstY] = (c0+c1+c2+c3)*0.25f;
					}
					
					if (y%c_processLinesPerFrame == 0)
					{
						yield return null;
					}
				}
				// The decoded source texture is no longer needed once every destination pixel has
				// been sampled.
				Destroy(texture);
				texture = null;

				format = ScreenshotFormat.JPG;
				JPGEncoder jpgEncoder = new JPGEncoder(dstPixels, captureWidth, captureHeight, c_jpgQuality);
				yield return StartCoroutine(jpgEncoder.doEncoding(c_encoderBlocksPerFrame));
				bytes = jpgEncoder.GetBytes();
			}
			
			yield return null;	//< loading can kill performance, so wait a frame before extending that to disk writing and temporary file garbage
			
			//< Switch to JPG if required
			if (format == ScreenshotFormat.PNG)
			{
				//< Decode - texture not required
				Color32[] srcPixels;
				int srcWidth;
				int srcHeight;
				if (!LoadPNG(bytes, out srcPixels, out srcWidth, out srcHeight))
				{
					TidyUpCapture();
					yield break;
				}
				
				//< Recompress from PNG to JPG
				format = ScreenshotFormat.JPG;
				JPGEncoder jpgEncoder = new JPGEncoder(srcPixels, srcWidth, srcHeight, c_jpgQuality);
				yield return StartCoroutine(jpgEncoder.doEncoding(c_encoderBlocksPerFrame));
				bytes = jpgEncoder.GetBytes();
			}

			string screenshotPath = GetScreenshotPath(format);
			try
			{
				File.WriteAllBytes(screenshotPath, bytes);
			}
			catch (Exception e)
			{
				Debug.Log(e.ToString());
				TidyUpCapture();
				yield break;
			}
			PrepareToPostScreenshot(screenshotPath);
		}

		TidyUpCapture();
	}

	/// <summary>
	/// LoadImage sizes the texture from the data. Decode failures, exceptions and images 16 pixels
	/// or smaller on either side destroy the texture and return false. On success the caller owns
	/// the texture and must destroy it.
	/// </summary>
	static bool LoadPNG(byte[] _bytes, out Texture2D o_texture)
	{
		//< Decode bytes to pixels
		Texture2D texture = new Texture2D(0, 0);
		try
		{
			bool result = texture.LoadImage(_bytes);
			if (!result)
			{
				o_texture = null;
				Debug.Log("Failed to load texture. No result");
				GameObject.Destroy(texture);
				return false;
			}
			
			if (texture.width <= 16 || texture.height <= 16)
			{
				o_texture = null;
				Debug.Log("Failed to load texture. Bad dimensions");
				GameObject.Destroy(texture);
				return false;
			}
		}
		catch (Exception e)
		{
			o_texture = null;
			Debug.Log(e.ToString());
			GameObject.Destroy(texture);
			return false;
		}
		
		o_texture = texture;
		return true;
	}

	/// <summary>
	/// Copies out the pixels and size and destroys the texture, so the caller owns only the array.
	/// </summary>
	static bool LoadPNG(byte[] _bytes, out Color32[] o_pixels, out int o_width, out int o_height)
	{
		Texture2D texture;
		if (!LoadPNG(_bytes, out texture))
		{
			o_pixels = null;
			o_width = 0;
			o_height = 0;
			return false;
		}

		o_pixels = texture.GetPixels32();
		o_width = texture.width;
		o_height = texture.height;

		GameObject.Destroy(texture);
		return true;
	}

	/// <summary>
	/// Does nothing until a screenshot exists; each service's panel appears only if that service is
	/// initialised and not yet posted.
	/// </summary>
	void DisplayPostButtons()
	{	
		if (!m_enableShare)
			return;

		if (m_hasCapturedScreenshot)
		{
			if (!m_hasPostedTwitter && SocialManager.IsTwitterInitialised)
			{
				((UIPanelBase)m_twitterPanel).BringIn();
				m_twitterButton.controlIsEnabled = true;
			}

			if (!m_hasPostedFacebook && SocialManager.IsFacebookInitialised)
			{
				((UIPanelBase)m_facebookPanel).BringIn();
				m_facebookButton.controlIsEnabled = true;
			}
		}
	}

	void HidePostButtons()
	{
		((UIPanelBase)m_twitterPanel).Dismiss();
		m_twitterButton.controlIsEnabled = false;

		((UIPanelBase)m_facebookPanel).Dismiss();
		m_facebookButton.controlIsEnabled = false;
	}

	/// <summary>
	/// Arms one automatic retry for this tap before starting the post.
	/// </summary>
	public void OnTwitter()
	{
		if (!m_enableShare)
			return;

		m_canRetryTwitterPost = true;
		DoTwitter();
	}
	
	public void OnFacebook()
	{
		if (!m_enableShare)
			return;

		m_canRetryFacebookPost = true;
		DoFacebook();
	}

	/// <summary>
	/// Builds the tweet from a localized template, filled with the race name in single-player tours
	/// and with a fixed title otherwise. If already logged in it tweets at once; otherwise it
	/// initialises the plugin and continues in LoginAfterInit.
	/// </summary>
	void DoTwitter()
	{
		if (m_hasPostedTwitter)
			return;

		if (m_raceManager == null)
			return;

		GameManager gameManager = m_raceManager.GetComponent<GameManager>();
		if (gameManager == null)
			return;

		string template = Language.Get("ID_ShareResultTwitter");
		RaceTour tour = gameManager.CurrentTour;
		if (tour != null && gameManager.CurrentCampaign.m_type == RaceCampaign.Type.SinglePlayer)
		{
			m_twitterText = string.Format(template, tour.DisplayRaceName(gameManager.CurrentRace));
		}
		else
		{
			m_twitterText = string.Format(template, "Slingshot Racing");
		}
		string URL = TwitterURL;
		if (!string.IsNullOrEmpty(URL))
		{
			string text = m_twitterText + " " + string.Format(URL, AppSettings.AppID);
			// For example, 120 characters of text, a space and a 25-character URL make 146, which
			// is over 140, so only the plain text is kept.
			if (text.Length <= c_twitterCharacterLimit)
			{
				m_twitterText = text;
			}
		}
		if (m_twitterText != null)
		{
			bool loggedIn = TwitterAndroid.isLoggedIn();
			if (loggedIn)
			{
				Tweet();
			}
			else
			{
				TwitterAndroidManager.twitterInitializedEvent += LoginAfterInit;
				TwitterAndroid.init("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
			}
		}
	}

	/// <summary>
	/// Each step unsubscribes its own handler before moving on, so handlers do not pile up across
	/// repeated attempts.
	/// </summary>
	void LoginAfterInit()
	{
		TwitterAndroidManager.twitterInitializedEvent -= LoginAfterInit;
		TwitterAndroidManager.loginDidSucceedEvent += TweetAfterLoginWithUserName;
		TwitterAndroidManager.loginDidFailEvent += TwitterLoginFailed;
		TwitterAndroid.showLoginDialog();
	}
	
	void TweetAfterLoginWithUserName(string _userName)
	{
		TweetAfterLogin();
	}

	void TweetAfterLogin()
	{
		TwitterAndroidManager.loginDidSucceedEvent -= TweetAfterLoginWithUserName;
		TwitterAndroidManager.loginDidFailEvent -= TwitterLoginFailed;
		Tweet();
	}
	
	/// <summary>
	/// Clears the pending text and the retry, so a new tap is needed to try again.
	/// </summary>
	void TwitterLoginFailed(string _error)
	{
		TwitterAndroidManager.loginDidSucceedEvent -= TweetAfterLoginWithUserName;
		TwitterAndroidManager.loginDidFailEvent -= TwitterLoginFailed;

		m_twitterText = null;
		m_canRetryTwitterPost = false;
		Debug.Log(string.Format("Twitter: Failed to log in. {0}", _error));
	}
	
	/// <summary>
	/// Result handlers are attached before posting. m_twitterText is cleared after the attempt, so
	/// calling Tweet again without DoTwitter only logs that there is nothing to tweet.
	/// </summary>
	void Tweet()
	{
		TwitterAndroidManager.requestSucceededEvent += TwitterPostSuccessWithObject;
		TwitterAndroidManager.requestFailedEvent += TwitterPostFailed;
		
		if (m_twitterText != null && !m_hasPostedTwitter)
		{
			if (File.Exists(m_screenshotPath))
			{
				byte[] bytes = File.ReadAllBytes(m_screenshotPath);
				TwitterAndroid.postUpdateWithImage(m_twitterText, bytes);
				m_hasPostedTwitter = true;
				Debug.Log(string.Format("Twitter: Posting tweet. {0}", m_twitterText));
			}
			else
			{
				Debug.Log("Twitter: Missing image!");
			}
			m_twitterText = null;
		}
		else
		{
			Debug.Log("Twitter: Nothing to tweet!");
		}
	}

	/// <summary>
	/// A result hashtable containing an "error" key is treated as a failure and passes its error
	/// text on.
	/// </summary>
	void TwitterPostSuccessWithObject(object _result)
	{
		//< NOTE: Twitter has two success callbacks. One with string (error) and one with object (result). The result callback is used by ResponseData
		Hashtable hashtable = _result as Hashtable;
		if (hashtable != null && hashtable.ContainsKey("error"))
		{
			TwitterPostFailed(hashtable["error"].ToString());
		}
		else
		{
			TwitterPostSuccess();
		}
	}

	void TwitterPostSuccess()
	{
		TwitterAndroidManager.requestSucceededEvent -= TwitterPostSuccessWithObject;
		TwitterAndroidManager.requestFailedEvent -= TwitterPostFailed;

		//< twitter uploaded sucessfully - disable button
		if (m_twitterButton != null)
		{
			((UIPanelBase)m_twitterPanel).Dismiss();
			m_twitterButton.controlIsEnabled = false;
		}
		m_canRetryTwitterPost = false;
		Debug.Log(string.Format("Twitter: Tweet successful"));
	}

	/// <summary>
	/// Retries only if this tap armed it and the error mentions OAuth. It logs out and calls
	/// DoTwitter again, which goes through login. The retry flag is already cleared, so a second
	/// OAuth failure stops there.
	/// </summary>
	void TwitterPostFailed(string _error)
	{
		TwitterAndroidManager.requestSucceededEvent -= TwitterPostSuccessWithObject;
		TwitterAndroidManager.requestFailedEvent -= TwitterPostFailed;

		bool needsRetry = m_canRetryTwitterPost && !string.IsNullOrEmpty(_error) && _error.Contains("OAuth");
		m_hasPostedTwitter = false;
		m_canRetryTwitterPost = false;
		Debug.Log(string.Format("Twitter: Tweet failed. {0}", _error));

		if (needsRetry)
		{
			TwitterAndroid.logout();
			DoTwitter();
		}
	}

	/// <summary>
	/// Same flow as DoTwitter, but the URL is appended after a blank line with no length limit, and
	/// login requests c_permissions.
	/// </summary>
	void DoFacebook()
	{
		if (m_hasPostedFacebook)
			return;

		if (m_raceManager == null)
			return;
		
		GameManager gameManager = m_raceManager.GetComponent<GameManager>();
		if (gameManager == null)
			return;
		
		string template = Language.Get("ID_ShareResultFacebook");
		RaceTour tour = gameManager.CurrentTour;
		if (tour != null && gameManager.CurrentCampaign.m_type == RaceCampaign.Type.SinglePlayer)
		{
			m_facebookText = string.Format(template, tour.DisplayRaceName(gameManager.CurrentRace));
		}
		else
		{
			m_facebookText = string.Format(template, "Slingshot Racing");
		}
		string URL = FacebookURL;
		if (!string.IsNullOrEmpty(URL))
		{
			m_facebookText = m_facebookText + "\n\n" + string.Format(URL, AppSettings.AppID);
		}
		
		if (m_facebookText != null)
		{
			//< publish_permissions must be set for post to succeed
			bool loggedIn = FacebookAndroid.isSessionValid();
			if (loggedIn)
			{
				PostToFacebook();
			}
			else
			{
				FacebookManager.loginFailedEvent += FacebookLoginFailed;
				FacebookManager.loginSucceededEvent += PostToFacebookAfterLogin;
				FacebookAndroid.loginWithRequestedPermissions(c_permissions);
			}
		}
	}

	/// <summary>
	/// Detaches both login handlers so that a login result runs only one of them.
	/// </summary>
	void ClearLogin()
	{
		FacebookManager.loginSucceededEvent -= PostToFacebookAfterLogin;
		FacebookManager.loginFailedEvent -= FacebookLoginFailed;
	}

	void PostToFacebookAfterLogin()
	{
		ClearLogin();
		PostToFacebook();
	}

	void FacebookLoginFailed(string _error)
	{
		ClearLogin();
		
		m_facebookText = null;
		m_canRetryFacebookPost = false;
		Debug.Log(string.Format("Facebook: Failed to log in. {0}", _error));
	}

	/// <summary>
	/// m_hasPostedFacebook is set as soon as the upload starts, and the text is cleared whether or
	/// not the image was found.
	/// </summary>
	void PostToFacebook()
	{
		if (m_facebookText != null && !m_hasPostedFacebook)
		{
			if (File.Exists(m_screenshotPath))
			{
				byte[] bytes = File.ReadAllBytes(m_screenshotPath);
				Facebook.instance.postImage(bytes, m_facebookText, FacebookCompletionHandler);
				m_hasPostedFacebook = true;
				Debug.Log(string.Format("Facebook: Posting. {0}", m_facebookText));
			}
			else
			{
				Debug.Log("Facebook: Missing image!");
			}
			m_facebookText = null;
		}
		else
		{
			Debug.Log("Facebook: Nothing to post!");
		}
	}

	/// <summary>
	/// A non-empty error string takes priority. Otherwise a result like {error: {message: "X"}}
	/// yields "X", and an "error" entry without a message yields the generic text.
	/// </summary>
	bool GetFacebookError(string _error, object _result, out string o_errorString)
	{
		//< check error string
		if (!string.IsNullOrEmpty(_error))
		{
			o_errorString = _error;
			return true;
		}

		//< check result hash table
		Hashtable hashtable = _result as Hashtable;
		if (hashtable != null && hashtable.ContainsKey("error"))
		{
			Hashtable errorHashtable = hashtable["error"] as Hashtable;
			if (errorHashtable != null && errorHashtable.ContainsKey("message"))
			{
				o_errorString = errorHashtable["message"].ToString();
			}
			else
			{
				o_errorString = "Unknown facebook error";
			}
			return true;
		}

		o_errorString = null;
		return false;
	}

	/// <summary>
	/// A FileNotFoundException error with the retry armed logs out first; FacebookLogoutRepost then
	/// runs DoFacebook, which logs in again and reposts.
	/// </summary>
	void FacebookCompletionHandler(string _error, object _result)
	{
		string errorString;
		if (GetFacebookError(_error, _result, out errorString))
		{
			bool needsRetry = m_canRetryFacebookPost && !string.IsNullOrEmpty(errorString) && errorString.Contains("FileNotFoundException");
			m_hasPostedFacebook = false;
			m_canRetryFacebookPost = false;
			Debug.Log(_error);

			if (needsRetry)
			{
				FacebookManager.loggedOutEvent += FacebookLogoutRepost;
				FacebookAndroid.logout();
			}
		}
		else
		{
			if (m_facebookButton != null)
			{
				((UIPanelBase)m_facebookPanel).Dismiss();
				m_facebookButton.controlIsEnabled = false;
			}
			m_canRetryFacebookPost = false;
			Debug.Log("Facebook: Post successful");
		}
	}

	/// <summary>
	/// Unsubscribes before reposting so each logout triggers only one repost.
	/// </summary>
	void FacebookLogoutRepost()
	{
		FacebookManager.loggedOutEvent -= FacebookLogoutRepost;
		DoFacebook();
	}

	string TwitterURL
	{
		get
		{
			return null;
		}
	}
	
	string FacebookURL
	{
		get
		{
			return null;
		}
	}
}
