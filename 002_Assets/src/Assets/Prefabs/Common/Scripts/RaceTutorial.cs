/*
 * Shows and hides grapple hints for a tutorial race. It hooks the race manager's events in Start.
 * When the countdown begins, it picks up vehicle 0 and its controller so that button presses set
 * m_buttonDown. TutorialEvent_EnterTrigger takes each entered trigger and picks a GrappleWatcher
 * by trigger ID to classify the zone. At start zones it shows the popup and the indicator sprites;
 * at FinishBegin it starts WatchForGrappleRelease. That coroutine hides the indicators once the
 * vehicle faces its target closely enough, and race completion, abort and FinishEnd also hide or
 * stop the hints.
 */
using System;
using System.Collections;
using UnityEngine;


[AddComponentMenu("Gameplay/Race Tutorial 3")]
public class RaceTutorial : MonoBehaviour
{
	#region member_data	
	public PackedSprite[]	m_grappleIndicators;
	
	RaceManager				m_raceManager;
	PhysicsVehicle			m_vehicle;
	VehicleController		m_controller;
	bool					m_buttonDown;
	bool					m_raceCompleted;

	public Transform[]		m_targets;

	private PositionPopup	m_hintPopup;
	private string			m_popupText;
	
	#region watcher_class
	/// <summary>
	/// Remembers the zone of the last trigger it was given, and the OK methods answer from that
	/// zone.
	/// </summary>
	private class GrappleWatcher
	{
		TutorialTrigger.GrappleZone		m_currentZone;
		bool 							m_buttonDown;	
		
		public GrappleWatcher()
		{
		}
		
		public void OnButtonDown()
		{
		}
		
		public void OnButtonUp()
		{
		}
		
		/// <summary>
		/// Records the trigger's zone and returns true only for StartBegin and StartEnd, which the
		/// caller takes as the cue to highlight the grapple indicators.
		/// </summary>
		public bool OnTrigger(TutorialTrigger _trigger, bool _buttonDown)
		{
			m_currentZone = _trigger.m_zone;
			switch(m_currentZone)
			{
				case TutorialTrigger.GrappleZone.StartBegin:
				case TutorialTrigger.GrappleZone.StartEnd:
					return(true);
					
				case TutorialTrigger.GrappleZone.FinishEnd:
					return(false);
			}
			return(false);
		}
		
		/// <summary>
		/// True for StartBegin, StartEnd and FinishBegin; false for FinishEnd and any other zone.
		/// </summary>
		public bool IsButtonDownOK()
		{
			switch(m_currentZone)
			{
				case TutorialTrigger.GrappleZone.StartBegin:
				case TutorialTrigger.GrappleZone.StartEnd:
				case TutorialTrigger.GrappleZone.FinishBegin:
					return(true);
					
				case TutorialTrigger.GrappleZone.FinishEnd:
					return(false);
			}
			return(false);
		}
		
		/// <summary>
		/// True for StartBegin, FinishBegin and FinishEnd; false otherwise, including StartEnd.
		/// </summary>
		public bool IsButtonUpOK()
		{
			switch(m_currentZone)
			{
				case TutorialTrigger.GrappleZone.StartBegin:
				case TutorialTrigger.GrappleZone.FinishBegin:
				case TutorialTrigger.GrappleZone.FinishEnd:
					return(true);
					
				default:
					return(false);
			}
		}
	}
	/// <summary>
	/// Indexed directly by the trigger's m_triggerID, so trigger IDs must be 0 or 1.
	/// </summary>
	GrappleWatcher[]		m_watchers = new GrappleWatcher[2];
	GrappleWatcher			m_activeWatcher;
	#endregion
	#endregion
	#region member_functions	
	void Awake()
	{
		for(int ii = 0; ii < m_watchers.Length; ++ii)
		{
			m_watchers[ii] = new GrappleWatcher();
		}
	}
	
	void Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if(m_raceManager != null)
		{
			m_raceManager.OnRaceStartCountdownEvent += OnCountdownStarted;
			m_raceManager.OnRaceLaunchEvent += OnLaunch;
			m_raceManager.OnRaceAbortedEvent += OnRaceAborted;
			m_raceManager.PostponeLaunch += PostponeLaunch;
			m_raceManager.OnRaceCompleteEvent += OnRaceComplete;
		}

		//Create the hint popup
		UnityEngine.Object _popupRes = Resources.Load("Prefabs/Popups/TutorialHintPopup");
		GameObject _popupObj = (GameObject)Instantiate(_popupRes);
		m_hintPopup = _popupObj.GetComponent<PositionPopup>();

		// With a gamepad, the suffixed ID is looked up and used as a format string with the button
		// label filled in; otherwise the plain string is used as it is.
		string _popupLangID = "ID_TutorialTouchToGrapple";
		if (UIGamepadManager.IsGamepadActive)
		{			
			_popupLangID += AppSettings.LocSuffixGamepad;
			const string _Abutton = "A";
			m_popupText = string.Format(Language.Get(_popupLangID), _Abutton);
		}
		else
		{
			m_popupText = Language.Get(_popupLangID);
		}
	}
	
	void OnDestroy()
	{
		if(m_raceManager != null)
		{
			m_raceManager.OnRaceStartCountdownEvent -= OnCountdownStarted;
			m_raceManager.OnRaceLaunchEvent -= OnLaunch;
			m_raceManager.OnRaceAbortedEvent -= OnRaceAborted;
			m_raceManager.PostponeLaunch -= PostponeLaunch;
			m_raceManager.OnRaceCompleteEvent -= OnRaceComplete;
		}

		//Destroy the hint popup
		if (m_hintPopup != null)
		{
			// Clears the popup's target before its object is destroyed.
			m_hintPopup.Target = null;
			Destroy(m_hintPopup.gameObject);
			m_hintPopup = null;
		}
	}
	
	void OnLaunch (object _sender, EventArgs _args)
	{
	}

	void OnRaceComplete(object _sender, EventArgs _args)
	{
		m_raceCompleted = true;
		
		//Hide prompt
		HighlightGrappleNeeded(false);

		//Hide popup
		m_hintPopup.Target = null;
	}
		
	void OnCountdownStarted (object _sender, EventArgs _args)
	{
		//Add gamepad event handlers to player vehicle to capture input and show tutorial as necessary
		m_vehicle = m_raceManager.GetVehicle(0) as PhysicsVehicle;
		if(m_vehicle != null)
		{
			m_vehicle.OnLapEvent += OnLapComplete;

			m_controller = m_vehicle.GetComponent<VehicleController>();
			if(m_controller != null)
			{
				m_controller.OnButtonDownEvent += OnButtonDown;
				m_controller.OnButtonUpEvent += OnButtonUp;
			}
		}
		// Clears the completion flag so hints can show again in the new race.
		m_raceCompleted = false;
	}
	
	
	void OnRaceAborted(object _sender, EventArgs _args)
	{
		Debug.Log("Race Aborted");
		// Stops any running WatchForGrappleRelease coroutine before the vehicle is dropped.
		StopAllCoroutines();
		if(m_controller != null)
		{
			m_controller.OnButtonDownEvent -= OnButtonDown;
			m_controller.OnButtonUpEvent -= OnButtonUp;
		}
		
		//Stop all listening
		m_vehicle = null;
		// With m_vehicle null, later trigger entries return early and no hint is shown.
		m_controller = null;

		m_hintPopup.Target = null;
	}
	
	void OnLapComplete( Vehicle vehicle, float lapTime )
	{
	}
	
	bool PostponeLaunch()
	{
		return(false);
	}

	void OnButtonDown(object _sender, EventArgs _args)
	{
		m_buttonDown = true;
		if(m_activeWatcher != null)
		{
			m_activeWatcher.OnButtonDown();
		}
	}
	
	void OnButtonUp(object _sender, EventArgs _args)
	{
		m_buttonDown = false;
		if(m_activeWatcher != null)
		{
			m_activeWatcher.OnButtonUp();
		}
	}

	/// <summary>
	/// Needs a tracked vehicle; the trigger's m_triggerID indexes both m_watchers and m_targets.
	/// </summary>
	void TutorialEvent_EnterTrigger( TutorialTrigger _trigger )
	{		
		//Update tutorial state
		if (m_vehicle == null) 
		{
			return;
		}	
		
		int _targetIndex = _trigger.m_triggerID;

		GrappleWatcher watcher = m_watchers[_targetIndex];
		if(watcher != m_activeWatcher)
		{
			m_activeWatcher = watcher;
		}

		// Called before the completion check, so the watcher's zone stays current even after the
		// race ends.
		bool _displayAndWatch = m_activeWatcher.OnTrigger(_trigger, m_buttonDown);
		if(!m_raceCompleted)
		{	
			//Show popup
			if (_trigger.m_zone == TutorialTrigger.GrappleZone.StartBegin
			&& m_hintPopup != null && m_vehicle != null)
			{
				m_hintPopup.Target = m_vehicle;
				m_hintPopup.Colour = m_vehicle.Colour;
				m_hintPopup.Popup(m_popupText);				
			}

			if(_displayAndWatch)
			{
				HighlightGrappleNeeded(_displayAndWatch);
			}
			else
			if(_trigger.m_zone == TutorialTrigger.GrappleZone.FinishBegin
			&& m_vehicle != null)
			{
				// Each FinishBegin entry starts a separate coroutine aimed at the target for this
				// trigger ID.
				StartCoroutine(WatchForGrappleRelease(m_targets[_targetIndex]));
			}
		}
		
		//Cancel any active watchers once race is complete
		if(_trigger.m_zone == TutorialTrigger.GrappleZone.FinishEnd)
		{
			// Runs whether or not the race is complete, so FinishEnd always clears the hints.
			m_activeWatcher = null;
   			StopAllCoroutines();
			HighlightGrappleNeeded(false);
		}
	}
	
	//Find direction of rotation
	static float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
	{		
	    // Example: fwd (0,0,1), targetDir (1,0,0) and up (0,1,0) give a cross product of (0,1,0)
	    // and a dot of 1, so a target on the right returns 1.0. A target on the left returns -1.0,
	    // and a parallel one returns 0.
	    Vector3 perp = Vector3.Cross(fwd, targetDir);
	    float dir = Vector3.Dot(perp, up);
	
	    if (dir > 0f) {
	        return 1.0f;
	    } else if (dir < 0f) {
	        return -1.0f;
	    } else {
	        return 0.0f;
	    }
	}
			
	IEnumerator WatchForGrappleRelease(Transform _target)
	{
		// The target position is read once, so later moves of the transform are not seen.
		Vector3 targetPos = _target.position;

		while( m_vehicle != null )
		{
			Vector3 pos = m_vehicle.Position;
			
			//Get direction to target
			Vector3 idealDir = targetPos - pos;
			idealDir.Normalize();
			
			//Get current direction vehcle is facing
			Vector3 curDir = m_vehicle.Forward;
			curDir.Normalize();
			
			//Get difference between current direction and ideal direction
			float angle	= Vector3.Angle(curDir, idealDir);
			float right	= AngleDir(curDir, idealDir, m_vehicle.Up);

			// Base tolerance, in degrees, between the heading and the direction to the target.
			float closeEnough = 35.0f;
			
			//How far from target are we laterally
			Vector3 trackPos = m_vehicle.TrackPoint;
			Vector3 trackToVehicleDir = pos - trackPos;
			float trackPosToVehiclePosDistSq = trackToVehicleDir.sqrMagnitude;
			// Adjusts only when the vehicle is more than about 0.71 units (the square root of 0.5)
			// from its track point.
			if(trackPosToVehiclePosDistSq > 0.5f)
			{			
				trackToVehicleDir.Normalize();
				float trackWidthDiv2 = m_vehicle.TrackWidth * 0.5f;
				Vector3 trackNormal = m_vehicle.TrackNormal;
			
				float dist = Mathf.Sqrt(trackPosToVehiclePosDistSq);
				float outside = Vector3.Dot(trackToVehicleDir, trackNormal);
				// Example: TrackWidth 8 gives a half width of 4, and at dist 2 the compensation is
				// 5. An offset straight along the track normal then makes closeEnough 30, and one
				// straight against it makes 40.
				float compensation = Mathf.Lerp(0.0f, 10.0f, dist / trackWidthDiv2);				
				compensation = Mathf.Clamp(compensation, 0.0f, 10.0f);
				closeEnough += compensation * -outside;//Close enough is proportional to how far he is from the center of the track (I.E target).
			}
			
			// Ends the wait once the heading is within tolerance or AngleDir reports the target on
			// the right-hand side.
			if(angle < closeEnough || right > 0)
			{
				//Close enough, hide prompt
				break;
			}
			
			// Rechecks once per physics step; if m_vehicle becomes null, the loop ends and the
			// prompt is still hidden.
			yield return YieldCache.WaitForFixedUpdate;
		}

		//Hide prompt
		HighlightGrappleNeeded(false);
	}
	
 	void HighlightGrappleNeeded(bool _highlight)
	{
		// The indicator sprites change only when no gamepad is active, so with a gamepad they keep
		// whatever state they had.
		if (!UIGamepadManager.IsGamepadActive) 
		{
			foreach(PackedSprite _sprite in m_grappleIndicators)
			{
				_sprite.Hide(!_highlight);
			}
		}
	}

	#region gamepad_event_handlers
	//Called when user presses and holds a gamepad button
	void ButtonDown()
	{
		// Forwards to the tracked vehicle only while one is set.
		if(m_vehicle != null)
		{
			m_vehicle.ButtonDown();
		}
	}
	
	//Called when player releases a gamepad button
	void ButtonUp()
	{
		if(m_vehicle != null)
		{
			m_vehicle.ButtonUp();
		}
	}
	#endregion
	#endregion
}
