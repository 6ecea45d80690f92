using UnityEngine;
using System.Collections;

/// <summary>
/// TitleScreen GUI.
/// </summary>
[AddComponentMenu("GUI/Title Screen GUI")]
public class TitleScreenGUI : MonoBehaviour
{
	private GameManager				m_gameManager = null;
	private	SocialManager			m_socialManager = null;
	private TurnBasedMatchManager	m_turnBasedMatchManager = null;
	private bool					m_ignoreInput = false;



	/// <summary>
	/// Prefab of a racecontrol to use if one is not already present.
	/// </summary>
	public GameObject m_raceControlPrefab = null;
	
	/// <summary>
	/// The single player campaigns.
	/// </summary>
	public RaceCampaign m_singlePlayerCampaign = null;
	public RaceCampaign m_singlePlayerBonusCampaign = null;

	/// <summary>
	/// The play freely campaign.
	/// </summary>
	public RaceCampaign m_freePlayCampaign = null;

	/// <summary>
	/// The turn based campaign.
	/// </summary>
	public RaceCampaign m_turnBasedCampaign = null;

	/// <summary>
	/// DEV ONLY single player campaign.
	/// </summary>
	public RaceCampaign m_singlePlayerCampaignDev = null;
	
	/// <summary>
	/// DEV ONLY Play freely campaign.
	/// </summary>
	public RaceCampaign m_freePlayCampaignDev = null;
	
	/// <summary>
	/// Bi state interactive panel for the single player button, to house all of the click zones within.
	/// The panel controls visibility of those click zones (and some other useful stuff).
	/// </summary>
	public UIBistateInteractivePanel m_singlePlayerPanel = null;
	
	/// <summary>
	/// Same but for the freeplay button.
	/// </summary>
	public UIBistateInteractivePanel m_freeplayPanel = null;
	
	/// <summary>
	/// The vehicle list actor.
	/// Vehicle list is populated with models and updated.
	/// </summary>
	public FrontendVehicleList m_vehicleList = null;

	/// <summary>
	/// The turns available icon (animated turn based circle) and its number.
	/// </summary>
	public GameObject m_turnsAvailable = null;
	public SpriteText m_turnsAvailableText = null;

	/// <summary>
	/// A frame rate display that boots up particularly for the title screen
	/// to allow us to monitor platform performance.
	/// </summary>
	public GameObject m_frameRateDisplayPrefab = null;
	
	/// <summary>
	/// stop display of the FPS level on screen in this level
	/// </summary>
	public static bool SuppressFPS
	{
		get;
		set;
	}

	/// <summary>
	/// Gets the game manager and assigns some event watchers.
	/// </summary>
	void Awake()
	{
		// We must have a game manager to handle the result of clicking a button
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		// The prefab is created here in Awake if no RaceControl-tagged object exists, so it is
		// there before any Start runs.
		if( raceControl == null )
		{
			// Must instantiate game manager ahead of vehicle select so we
			// can ask game manager for campaign configuration.
			raceControl = Object.Instantiate( m_raceControlPrefab ) as GameObject;
		}

		// Any of these components may be missing; the handlers check for null before use.
		GameManager gameManager = raceControl.GetComponent<GameManager>();
		m_gameManager = gameManager;
		m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();
		if( m_turnBasedMatchManager != null )
		{
			m_turnBasedMatchManager.OnGotoMatchEvent += GotoTurnBasedMatch;
			m_turnBasedMatchManager.OnGotoMatchFailedEvent += GotoTurnBasedMatchFailed;
			m_turnBasedMatchManager.OnCountedAvailableTurns += OnCountedAvailableTurns;
		}

		m_socialManager = raceControl.GetComponent<SocialManager>();
		// This is a static event, so it must be removed in OnDestroy or it keeps calling into a
		// destroyed object.
		GameCenterManager.playerAuthenticated += OnPlayerAuthenticated;
	}

	private IEnumerator Start()
	{
		// Waits one frame before touching the UI, so the Start of objects loaded with this one has
		// already run.
		yield return null;
		
		m_turnsAvailable.SetActiveRecursively( false );

		// Without turn-based support, the button and the turn icon are removed. The fields are
		// nulled so later handlers skip them.
		if( m_turnBasedMatchManager == null || m_turnBasedMatchManager.IsSupported == false )
		{
			// Destroy the TurnBased button in the single player list
			Transform turnBasedTransform = m_freeplayPanel.transform.FindChild( "TurnBased" );
			if( turnBasedTransform != null )
			{
				Destroy( turnBasedTransform.gameObject );
			}

			// And the turn's available icon that sits next to it on the main screen.
			Destroy( m_turnsAvailable );
			m_turnsAvailable = null;
			m_turnsAvailableText = null;
		}
		else
		{
			if( m_socialManager.IsPlayerAuthenticated == true )
			{
				// The authentication event will not fire again for a player who is already signed
				// in, so the count is requested directly.
				OnPlayerAuthenticated();
			}
		}

		AdManager.OnEnterState( AdManager.State.TitleScreen );
	}

	private void OnDestroy()
	{
		if( m_turnBasedMatchManager != null )
		{
			m_turnBasedMatchManager.OnGotoMatchEvent -= GotoTurnBasedMatch;
			m_turnBasedMatchManager.OnGotoMatchFailedEvent -= GotoTurnBasedMatchFailed;
			m_turnBasedMatchManager.OnCountedAvailableTurns -= OnCountedAvailableTurns;
		}

		GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
	}

	private void OnApplicationPause( bool _pause )
	{
		// On resume, the turn icon is hidden until a fresh count arrives.
		if( _pause == false )
		{
			if( m_turnsAvailable != null )
			{
				m_turnsAvailable.SetActiveRecursively( false );
			}

			if( m_socialManager != null )
			{
				if( m_socialManager.IsPlayerAuthenticated == true )
				{
					OnPlayerAuthenticated();
				}
			}
		}
	}

	private void OnPlayerAuthenticated()
	{
		if( m_turnBasedMatchManager != null && m_turnBasedMatchManager.IsSupported == true )
		{
			m_turnBasedMatchManager.CountAvailableTurns();
		}
	}

	private void OnCountedAvailableTurns( int _count )
	{
		if( m_turnsAvailable != null )
		{
			// The icon only shows for a positive count; at zero the old text is left untouched.
			m_turnsAvailable.SetActiveRecursively( _count > 0 );

			if( _count > 0 )
			{
				m_turnsAvailableText.Text = _count.ToString();
			}
		}
	}

	void ToggleSinglePanel()
	{
		m_singlePlayerPanel.ToggleState();
	}

	/// <summary>
	/// Show the options to allow us to click the standard or bonus event.
	/// </summary>
	void OnSinglePlayerSelected()
	{
		ToggleSinglePanel();
	}
	
	/// <summary>
	/// Start the standard single player campaign.
	/// </summary>
	void OnStandardSinglePlayerSelected()
	{
		ToggleSinglePanel();

		// Settings.DevFreeplay switches both the single player and freeplay choices to the dev
		// campaigns.
		CampaignSelected( Settings.DevFreeplay ? m_singlePlayerCampaignDev : m_singlePlayerCampaign );
	}
	
	/// <summary>
	/// Start the bonus single player campaign.
	/// </summary>
	void OnBonusSinglePlayerSelected()
	{
		ToggleSinglePanel();

		CampaignSelected( m_singlePlayerBonusCampaign );
	}

	/// <summary>
	/// Has an empty body, so calling it from the freeplay handlers changes nothing.
	/// </summary>
	void ToggleFreeplayPanel()
	{
	}

	void OnFreePlaySelected()
	{
		OnLocalFreeplaySelected();
	}

	void OnLocalFreeplaySelected()
	{
		ToggleFreeplayPanel();

		RaceCampaign betafreeplayCampaign = Settings.DevFreeplay ? m_freePlayCampaignDev : m_freePlayCampaign;
		CampaignSelected( betafreeplayCampaign );
	}

	void OnTurnBasedFreeplaySelected()
	{
		ToggleFreeplayPanel();

		CampaignSelected( m_turnBasedCampaign );
	}
	
	/// <summary>
	/// Campaign selection.
	/// </summary>
	/// <param name="_campaign">RaceCampaign that has been selected.</param>
	void CampaignSelected(RaceCampaign _campaign)
	{
		// After a selection, m_ignoreInput stays set. Only turn-based failure, or a match arriving
		// with no game manager, clears it again.
		if( m_gameManager != null && m_ignoreInput == false )
		{
			if( _campaign.m_type == RaceCampaign.Type.TurnBased )
			{
				if( m_turnBasedMatchManager != null )
				{
					// The lock is taken before FindMatch. It is released only by the failure
					// event, or by GotoTurnBasedMatch when there is no game manager.
					m_ignoreInput = true;
					m_turnBasedMatchManager.FindMatch();
				}
			}
			else
			{
				// We are currently starting the route selection event
				// ignore input from elsewhere.
				m_ignoreInput = true;

				// Start playing a local race campaign
				m_gameManager.OnCampaignSelected( _campaign );
				AdManager.OnLeaveState( AdManager.State.TitleScreen );
			}
		}
	}

	/// <summary>
	/// Start our options sequence.
	/// </summary>
	private void OnOptionsSelected()
	{
		if( m_gameManager != null && m_ignoreInput == false )
		{
			// We are currently starting the route selection event
			// ignore input from elsewhere.
			m_ignoreInput = true;
			
			m_gameManager.OnOptionsSelected();
			AdManager.OnLeaveState( AdManager.State.TitleScreen );
		}
	}


	/// <summary>
	/// Starts a session matching our turn based match.
	/// </summary>
	private void GotoTurnBasedMatch()
	{
		if( m_gameManager != null )
		{
			// The title screen's ad state is left only when actually moving on to a campaign or
			// options.
			m_gameManager.OnCampaignSelected( m_turnBasedCampaign );
			AdManager.OnLeaveState( AdManager.State.TitleScreen );
		}
		else
		{
			m_ignoreInput = false;
		}
	}

	/// <summary>
	/// If the remote match fetch fails, clear the action lock.
	/// </summary>
	private void GotoTurnBasedMatchFailed()
	{
		// Re-enables the title buttons after a failed match lookup.
		m_ignoreInput = false;
	}
}
