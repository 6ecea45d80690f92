using UnityEngine;
using System.Collections;

[AddComponentMenu("GUI/In Race Pause")]
public class InRacePause : MonoBehaviour
{
	private GameObject m_raceControl = null;
	private RaceManager m_raceManager = null;

	/// <summary>
	/// Pause/resume button.
	/// </summary>
	public GameObject m_pauseButton = null;

	/// <summary>
	/// Restart button.
	/// </summary>
	public GameObject m_restartButton = null;

	/// <summary>
	/// Interactive panel to show options in.
	/// </summary>
	public UIBistateInteractivePanel m_optionsPanel = null;

	/// <summary>
	/// Delay that the game remains paused for after an option is selected.
	/// </summary>
	public float m_delayFromPause = 0.0f;

	/// <summary>
	/// Gets or sets a value indicating whether this InRacePause is locked.
	/// Standard PauseEnabled preference - can be overridden by AllowPause event.
	/// </summary>
	/// <value>
	/// <c>true</c> if pause enabled; otherwise, <c>false</c>.
	/// </value>
	public bool PauseEnabled
	{
		get
		{
			// Reports the pause button's own active flag, so it always matches what is on screen.
			return ( m_pauseButton.active );
		}
		set
		{
			// The screen is kept awake only while pausing is offered. Clearing PauseEnabled hands
			// control of screen sleep back to the system.
			Screen.sleepTimeout = value ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
			
			if( m_pauseButton )
			{
				m_pauseButton.active = value;
			}

			if( m_restartButton )
			{
				// The restart button only appears when pause is shown and restart is allowed.
				m_restartButton.active = ( value && RestartEnabled );
			}
		}
	}
	
	public bool RestartEnabled
	{
		get
		{
			return ( m_enableRestart );
		}
		set
		{
			m_enableRestart = value;
			// Sets the button directly. The next PauseEnabled assignment combines it with the
			// pause state again.
			m_restartButton.active = value;
		}
	}

	private bool m_enableRestart = true;

	/// <summary>
	/// If set to <c>true</c> hide the Options() sort of each time the race control is created.
	/// </summary>
	public static bool HidePauseMenuOptions { private get; set; }

	// Use this for initialization
	void Start()
	{
		// Retrieve the race control so that we can remotely talk to it
		m_raceControl = GameObject.FindGameObjectWithTag( "RaceControl" );

		if( m_raceControl != null )
		{
			m_raceManager = m_raceControl.GetComponent<RaceManager>();

			if( m_raceManager != null )
			{
				// Allow remote control of our PauseEnabled setting
				m_raceManager.OnAllowPause += OnAllowPause;
				m_raceManager.OnRacePrepared += OnRacePrepared;
			}
		}

		// Deactivate the options panel
		m_optionsPanel.gameObject.SetActiveRecursively( false );

		// Pause stays hidden until the race manager enables it through OnAllowPause.
		PauseEnabled = false;


		if( HidePauseMenuOptions == true )
		{
			// HideOptions runs a quarter second after Start rather than straight away.
			Invoke( "HideOptions", 0.25f );
		}
	}

	/// <summary>
	/// Clearing PauseEnabled here also hands screen sleep back to the system setting.
	/// </summary>
	void OnDestroy()
	{
		// Make sure that the pause button deactivates as the control object gets destroyed...
		PauseEnabled = false;

		// Release events
		if( m_raceManager != null )
		{
			m_raceManager.OnAllowPause -= OnAllowPause;
			m_raceManager.OnRacePrepared -= OnRacePrepared;
		}
	}

	void OnApplicationPause( bool _pause )
	{
		// Game is going to be paused/suspended &/or lost focus
		if ( _pause )
		{
			// On suspend, either leave for the main menu or open the pause menu. The menu only
			// opens if pausing is currently offered.
			if ( m_raceManager.CurrentRace.ReturnToMainMenuOnSuspend )
			{
				m_raceControl.BroadcastMessage("UIEvent_GotoMainMenu", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				if ( PauseEnabled )
				{
					OnPauseGame();
				}
			}
		}
	}

	/// <summary>
	/// Called when race manager allows/disallows pausing.
	/// </summary>
	/// <param name='_enable'>
	/// If set to <c>true</c> allow pausing.
	/// </param>
	void OnAllowPause( bool _enable )
	{
		PauseEnabled = _enable;
	}

	void OnRacePrepared()
	{
		// Don't allow the user to restart when in MP as both cars will get lost unless synch'd
		// Or when the mid race restart setting of the RaceDefinition says so.

		if( m_raceManager.NumHumans > 1 || m_raceManager.CurrentRace.NoMidRaceRestart )
		{
			// The restart button is hidden for multiplayer races and for races that forbid
			// mid-race restart.
			RestartEnabled = false;

			// With restart hidden, the pause button is moved to local x = 0.
			Vector3 pos = m_pauseButton.transform.localPosition;
			pos.x = 0.0f;
			m_pauseButton.transform.localPosition = pos;
		}
	}

	/// <summary>
	/// Reveals the options, requests a game-level pause, then hides the pause button, which also
	/// restores the system sleep setting.
	/// </summary>
	void OnPauseGame()
	{
		m_optionsPanel.Reveal();

		// Pause the game (preserving timescale if we resume
		// Need to use realtime for the UI, so sleep does not timeout during dialogs
		TimeEx.RequestPause( PauseLevel.Game );

		// Hide the pause button
		PauseEnabled = false;
	}

	void OnRestartGame()
	{
		if( m_raceControl != null )
		{
			// Rerestart the race
			PauseEnabled = false;
			m_raceControl.BroadcastMessage("UIEvent_RestartRace", SendMessageOptions.DontRequireReceiver);
		}
	}

	void Unpause()
	{
		// Unpause, back to live mode.
		TimeEx.RequestUnPause( PauseLevel.Game );

		// Activate the pause button
		PauseEnabled = true;
	}

	/// <summary>
	/// The panel hides at once, but the race control only hears the choice after the delay and the
	/// unpause.
	/// </summary>
	void OnResumeSelected()
	{
		m_optionsPanel.Hide();

		StartCoroutine( DelayedRaceControlBroadcast( "UIEvent_ResumeRace" ) );
	}

	void OnLeaveRaceSelected()
	{
		m_optionsPanel.Hide();
		
		StartCoroutine( DelayedRaceControlBroadcast( "UIEvent_LeaveRace" ) );
	}

	void OnMainMenuSelected()
	{
		m_optionsPanel.Hide();
		
		StartCoroutine( DelayedRaceControlBroadcast( "UIEvent_GotoMainMenu" ) );
	}

	void OnHelpSelected()
	{
		Application.OpenURL( AppSettings.FAQURL );
	}

	/// <summary>
	/// Waits m_delayFromPause seconds of TimeEx game-level time. If TimeEx is unavailable there is
	/// no wait at all.
	/// </summary>
	IEnumerator DelayedRaceControlBroadcast( string _methodName )
	{
		float startTime = 0.0f;
		if ( TimeEx.IsAvailable )
		{
			// With a delay of 0 the loop body never runs.
			while( startTime < m_delayFromPause )
			{
				yield return null;
				startTime += TimeEx.DeltaTime( PauseLevel.Game );
			}
		}
		// Unpause happens before the broadcast, so the receiver finds the game running again.
		Unpause();

		if ( m_raceControl != null )
			m_raceControl.BroadcastMessage( _methodName, SendMessageOptions.DontRequireReceiver );
	}

	/// <summary>
	/// Activates the options panel, but makes every button fully transparent, scales it by 1.35 and
	/// destroys its label object.
	/// </summary>
	void HideOptions()
	{
		m_optionsPanel.gameObject.SetActiveRecursively( true );

		UIButton[]	mainMenuButtons = m_optionsPanel.GetComponentsInChildren<UIButton>();
		if ( mainMenuButtons != null )
		{
			foreach( UIButton button in mainMenuButtons )
			{
				button.Color = new Color(1,1,1,0);
				button.transform.localScale *= 1.35f;
				SpriteText	text = button.GetComponentInChildren<SpriteText>();
				Destroy( text.gameObject );
			}
		}
	}
}
