/*
 * Runs one race from setup to the results screens. PrepareRace caches the RaceEvent and builds the
 * racers, camera, GUI, prefabs and popups, then HoldOnStartLine pins the vehicles to the grid
 * while optional help plays. RaceEvent_StartRace runs LaunchCountdown, which waits for help, any
 * postponement and the countdown, then turns on physics and controllers and launches each
 * VehicleInfo. Lap events feed HandleLapsCompleted, and UpdatePositions feeds SortVehicles;
 * together they order racers, show popups, finish vehicles and report results. EndRaceSequence
 * then handles saves, analytics, ghosts and end options, while UIEvent messages step through
 * results, replays and teardown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/*==========================================================================
 * This class handles the flow of events in the race
 *=========================================================================*/
[AddComponentMenu("Gameplay/Race Manager")]
public class RaceManager : MonoBehaviour
{

	/// <summary>
	/// Seconds that ghost recorders keep running after a vehicle finishes (EndRecordIn in
	/// FinishNow). WaitForGhostRecording waits the same extra time after everyone finishes, so
	/// recordings are complete before GhostData is read.
	/// </summary>
	const float c_ghostAdditionalRecordTime = 3.0f;
	/// <summary>
	/// Seconds handed to GhostVehicle.StopPlayback when a ghost racer finishes.
	/// </summary>
	const float c_ghostStopPlaybackTime = 2.5f;
	/// <summary>
	/// Length in seconds of each of the two phases in HoldOnStartLine: the settle wait and the
	/// blend back to the grid pose.
	/// </summary>
	const float c_duration = 0.125f;

	/// <summary>
	/// Multiplier that turns race time in seconds into an integer leaderboard score, e.g. 61.2346 s
	/// becomes RoundToInt(61234.6) = 61235.
	/// </summary>
	public const float c_leaderboardScoreScale = 1000.0f; // Microseconds



	#region Methods

	//===========================================================================
	// Loading Level
	//===========================================================================
	void Start()
	{
		// Fills m_positionStrings and the lap popup texts. PrepareRace calls this again, so the
		// strings are reloaded for every race.
		CacheLocalisedText();

		// EndRaceSequence calls m_audioPlayer without a null check, so one is added here if the
		// object has none.
		m_audioPlayer = GetComponent<AudioPlayer>();
		if (m_audioPlayer == null)
		{
			m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		}
	}

	/// <summary>
	/// Must run before RaceEvent_StartRace, because LaunchCountdown reads m_vehicles,
	/// m_helpCoroutine and m_uiController set here. It also resets the per-race flags, so a
	/// replayed race starts with hidden results and no pending lap handling.
	/// </summary>
	public void PrepareRace(RaceEvent _raceEvent, RaceCampaignSave.RaceEventSaveData _saveData, bool _quickStart)
	{
		CacheLocalisedText();

		// Pausing stays blocked until LaunchCountdown re-enables it, after any help has finished.
		if (OnAllowPause != null)
		{
			OnAllowPause(false);
		}

		// Cache off the race event
		m_currentRace = _raceEvent;
		m_saveData = _saveData;

		// Cache specific info regarding the event being raced in.
		m_numHumans = BitUtils.BitCount(_raceEvent.m_humanMask);
		m_numAIs = BitUtils.BitCount(_raceEvent.m_aiMask);
		m_numLaps = _raceEvent.m_numLaps;

		m_displayResults = DisplayResults.Hide;
		SuppressEndRaceInput = false;

		m_handleLapsCompleted = false;
		CompletedChallenge = false;

		// Cache References
		FinishLine finishLine = FinishLine.Get();

		// CreateInRaceGUI, DisplayHelp, LaunchCountdown and RaceEvent_RaceAborted all read
		// components from this tagged object.
		m_uiController = GameObject.FindWithTag("UIController");

		// CreateRacers asks this grid, on the finish line object, for each racer's launch
		// transform.
		m_startGrid = finishLine.GetComponent<StartGrid>();

		m_raceState = RaceState.Running;

		// Setup Level items
		CreateRacers();
		CreateCamera();
		TrackRacers();
		CreateInRaceGUI();
		CreatePrefabObjects();
		CreateLapTimings();

		// Now we hold until the start line is lifted
		StartCoroutine("HoldOnStartLine");

		// Help appears only for a single human outside a tournament, without quick start, with
		// humans not driven by AI, and when the event allows it. The stored Coroutine lets
		// LaunchCountdown yield until the help is done.
		if (m_tournamentScores == null && !_quickStart && m_numHumans == 1 && !PersistentState.Get().m_aiControlHumans && !_raceEvent.NoHelp)
		{
			m_helpCoroutine = StartCoroutine("DisplayHelp");
		}
		else
		{
			m_helpCoroutine = null;
		}

		if (OnRacePrepared != null)
		{
			OnRacePrepared();
		}
	}
	//===============================================================================
	public void VehicleFinished(int vehicleIndex, int position)
	{
		// Finishes one vehicle on demand. FinishNow(true) adds the partial current lap to its
		// time, and the place is set directly rather than through SortVehicles.
		VehicleInfo vehicleInfo = m_vehicles[vehicleIndex];
		vehicleInfo.FinishNow(true);
		vehicleInfo.RacePosition = position;

		bool humansFinished = true;
		bool allFinished = true;
		// A vehicle counts as "humans finished" if it is not human or has finished. With one
		// finished human and two AIs still driving, humansFinished is true and allFinished is
		// false.
		for (int i = 0; i != m_vehicles.Length; ++i)
		{
			humansFinished &= !m_vehicles[i].IsHuman || m_vehicles[i].IsFinished;

			allFinished &= m_vehicles[i].IsFinished;
		}

		// The end sequence is started from here only while the state is still Running, so it is
		// not started again once the state has moved on.
		if (m_raceState == RaceState.Running)
		{
			// When humans take part, the race ends once every human finishes. With no humans, it
			// ends only when every vehicle has finished.
			if ((CurrentRace.m_humanMask != 0 && humansFinished) ||
				(CurrentRace.m_humanMask == 0 && allFinished))
			{
				StartCoroutine(EndRaceSequence());
			}
		}

		// The state is updated after the check above, so that check sees the state as it was
		// before this finish.
		if (allFinished)
		{
			m_raceState = RaceState.AllFinished;
		}
		else if (CurrentRace.m_humanMask != 0 && humansFinished)
		{
			m_raceState = RaceState.HumansFinished;
		}
	}

	//===========================================================================
	// Event Based Messages
	//===========================================================================

	//---------------------------------------------------------------------------
	public void RaceEvent_StartRace(bool _quickStart)
	{
		// From here on, the UIEvent handlers may abort the race. The countdown is started by name
		// with the quick-start flag as its argument.
		m_allowAbort = true;
		StartCoroutine("LaunchCountdown", _quickStart);
	}
	//---------------------------------------------------------------------------
	void RaceEvent_RaceAborted()
	{
		// Cleared first so that further leave or restart requests are ignored once teardown has
		// begun.
		m_allowAbort = false;

		// Race abort event
		if (OnRaceAbortedEvent != null)
		{
			OnRaceAbortedEvent(this, EventArgs.Empty);
		}

		if (Countdown != null)
		{
			Countdown.AbortCountdown();
		}

		// Hide help if it's being displayed
		InRaceHelp helper = m_uiController.GetComponent<InRaceHelp>();
		if (helper != null)
		{
			helper.HideImmediate();
		}

		// Clean-up.
		StopAllCoroutines();
		DestroyScreens();
		DestroyPrefabObjects();
		DestroyVehicles(false);
		DestroyPopups();
	}

	//===========================================================================
	// UI Controller Event Messages
	//===========================================================================
	void UIEvent_LeaveRace()
	{
		if (m_allowAbort)
		{
			// The abort broadcast goes first, so teardown has finished before receivers of the
			// follow-up message act.
			BroadcastMessage("RaceEvent_RaceAborted");
			BroadcastMessage("RaceEvent_LeaveRace");
		}
	}
	//===============================================================================
	void UIEvent_RestartRace()
	{
		// Abort the current race
		if (m_allowAbort)
		{
			BroadcastMessage("RaceEvent_RaceAborted");
			BroadcastMessage("RaceEvent_Replay");
		}
	}
	//===============================================================================
	void UIEvent_GotoMainMenu()
	{
		// Abort the current race.
		if (m_allowAbort)
		{
			BroadcastMessage("RaceEvent_RaceAborted");
			BroadcastMessage("RaceEvent_ReturnToMainMenu");
		}
	}

	//===============================================================================
	public void OnChallengeSelected(GameCenterChallenge _challenge)
	{
		if (m_allowAbort)
		{
			// A challenge is acted on only while aborting is allowed and GameManager supports it.
			// The challenge object is passed on to receivers of RaceEvent_GotoChallenge.
			if (GameManager.IsChallengeSupported(_challenge))
			{
				// Abort the current race.
				BroadcastMessage("RaceEvent_RaceAborted");

				BroadcastMessage("RaceEvent_GotoChallenge", _challenge);
			}
		}
	}

	//===============================================================================
	void HideResults()
	{
		// Puts the results state back to Hide and tells every listener to close results, end-race
		// options and replay options. Clearing m_allowShowReplay stops EndRaceSequence from
		// offering a replay later in the same race.
		m_displayResults = DisplayResults.Hide;

		if (OnDisplayResults != null)
		{
			OnDisplayResults(m_displayResults);
		}

		if (OnDisplayEndRaceOptions != null)
		{
			OnDisplayEndRaceOptions(false);
		}

		if (OnDisplayReplayOptions != null)
		{
			m_allowShowReplay = false;
			OnDisplayReplayOptions(false);
		}
	}

	//===============================================================================
	void UIEvent_Replay()
	{
		// An outside owner can set SuppressEndRaceInput to make the end-of-race buttons do
		// nothing.
		if (SuppressEndRaceInput)
		{
			return;
		}

		// Just restart the race.
		HideResults();

		// A little delay before replaying the race (allows the end race replay stuff to go).
		Invoke("ReplayRace", 1.0f);
	}

	void ReplayRace()
	{
		BroadcastMessage("RaceEvent_Replay");
	}

	//===============================================================================
	void UIEvent_NextScreen()
	{
		if (SuppressEndRaceInput)
		{
			return;
		}

		// Skip the results if not required.
		switch (m_displayResults)
		{
			case DisplayResults.Hide:
			m_displayResults = (m_tournamentScores != null || CurrentRace.NoGrade) ? DisplayResults.Times : DisplayResults.Medals;
			break;

			case DisplayResults.Medals:
			m_displayResults = (OnAddRaceResult != null) ? DisplayResults.Times : DisplayResults.Hide;
			break;

			case DisplayResults.Points:
			m_displayResults = DisplayResults.Hide;
			break;

			case DisplayResults.Times:
			m_displayResults = (m_tournamentScores != null) ? DisplayResults.Points : DisplayResults.Hide;
			break;
		}

		if (OnDisplayResults != null)
		{
			OnDisplayResults(m_displayResults);
		}

		// When the pages return to Hide, the options close and NextScreen tears the race down
		// after one second.
		if (m_displayResults == DisplayResults.Hide)
		{
			if (OnDisplayEndRaceOptions != null)
			{
				OnDisplayEndRaceOptions(false);
			}

			if (OnDisplayReplayOptions != null)
			{
				m_allowShowReplay = false;
				OnDisplayReplayOptions(false);
			}

			Invoke("NextScreen", 1.0f);
		}
	}
	//===============================================================================
	void UIEvent_ShowReplay()
	{
		if (SuppressEndRaceInput)
		{
			return;
		}

		// Hide options. Controller will trigger next screen.
		HideResults();

		// A little delay before showing the replay (allows the end race replay stuff to go).
		Invoke("ShowReplay", 1.0f);
	}

	void ShowReplay()
	{
		BroadcastMessage("RaceEvent_ShowReplay");
	}

	void NextScreen()
	{
		StopAllCoroutines();
		DestroyScreens();
		DestroyPrefabObjects();
		DestroyVehicles(false);
		DestroyPopups();

		BroadcastMessage("RaceEvent_NextScreen");
	}

	//-----------------------------------------------------------------------------
	void Update()
	{
		// Profiling.
		if (Time.timeScale > 0.0f)
		{
			++m_profileNumFrames;
			m_profileTime += Time.deltaTime / Time.timeScale;
		}
	}

	//-----------------------------------------------------------------------------
	IEnumerator LaunchCountdown(bool _quickStart)
	{
		// Set when help was shown, so that the two-second pause below is skipped.
		bool helpDisplayed = false;

		if (m_helpCoroutine != null)
		{
			// Yielding on the stored Coroutine resumes only when DisplayHelp has ended.
			yield return m_helpCoroutine;
			m_helpCoroutine = null;

			helpDisplayed = true;
		}

		if (OnAllowPause != null)
		{
			OnAllowPause(true);
		}

		// Reset profiling stats.
		m_profileNumFrames = 0;
		m_profileTime = 0.0f;

		// Quick starts use the camera's faster start lerp.
		if (_quickStart && m_trackingCamera)
		{
			m_trackingCamera.m_startLerpRate = m_trackingCamera.m_quickStartLerpRate;
		}

		// Post the start launch event
		if (OnRaceStartCountdownEvent != null)
		{
			OnRaceStartCountdownEvent(this, EventArgs.Empty);
		}

		// Polled once a frame until it returns false. With several subscribers, C# uses the return
		// value of the last one.
		if (PostponeLaunch != null)
		{
			while (PostponeLaunch())
			{
				yield return null;
			}
		}

		// Exit identifiers animation..
		InRaceIdentifiers identifiers = m_uiController.GetComponent<InRaceIdentifiers>();
		if (identifiers != null)
		{
			identifiers.Play(this, _quickStart);
		}

		// Wait a short while before starting the countdown
		yield return (_quickStart || helpDisplayed) ? null : YieldCache.WaitForTwoSeconds;

		// Wait for the countdown to finish
		Tickerboard countdown = Countdown;
		if (countdown != null)
		{
			yield return countdown.StartCoroutine(countdown.Countdown(_quickStart));
		}

		// The hold is stopped here so it cannot set vehicles kinematic again after the loop below
		// turns physics back on.
		StopCoroutine("HoldOnStartLine");

		// Enable the vehicle controllers
		for (int i = 0; i < m_vehicles.Length; ++i)
		{
			VehicleAIController vehicleAI = m_vehicles[i].VehicleGO.GetComponent<VehicleAIController>();
			if (vehicleAI != null)
			{
				vehicleAI.enabled = true;
			}

			if (m_vehicles[i].Vehicle.rigidbody != null)
			{
				m_vehicles[i].Vehicle.rigidbody.isKinematic = false;
				m_vehicles[i].Vehicle.rigidbody.interpolation = TimeManager.EnableSmoothing ? RigidbodyInterpolation.None : RigidbodyInterpolation.Interpolate;
			}
		}

		// Post the launch event
		if (OnRaceLaunchEvent != null)
		{
			OnRaceLaunchEvent(this, EventArgs.Empty);
		}

		// Launch vehicles
		foreach (VehicleInfo vehicleInfo in m_vehicles)
		{
			// Launch resets lap counts to NumLaps and the race position to -1, and starts ghost
			// playback and recording.
			vehicleInfo.Launch(NumLaps, CurrentRace);
		}

		// Start lap order updater
		if (m_vehiclesInRaceOrder != null)
		{
			StartCoroutine("UpdatePositions");
		}

		if (m_trackingCamera != null)
		{
			m_trackingCamera.OnRaceLaunch();
		}

		GameObject finishLine = FinishLine.Get().gameObject;

		StartFanfare startFanfare = finishLine.GetComponent<StartFanfare>();
		if (startFanfare != null)
		{
			startFanfare.LaunchFanfare();
		}
	}

	//-----------------------------------------------------------------------------
	IEnumerator UpdatePositions()
	{
		// Re-sorts at the Wait15Hz rate until the state reaches HumansFinished or AllFinished.
		while (m_raceState == RaceState.Running || m_raceState == RaceState.RunningFinishing)
		{
			SortVehicles();
			yield return YieldCache.Wait15Hz;
		}
	}

	//-----------------------------------------------------------------------------
	IEnumerator DisplayHelp()
	{
		// Ends straight away if the UI controller has no InRaceHelp component.
		InRaceHelp help = m_uiController.GetComponent<InRaceHelp>();
		if (help != null)
		{
			yield return StartCoroutine(help.DisplayHelp(CurrentRace));
		}
	}

	//-----------------------------------------------------------------------------
	IEnumerator HoldOnStartLine()
	{
		// Wait for a couple of frames, because we would otherwise see the player's kart drop into place.
		yield return YieldCache.WaitForFixedUpdate;

		// Phase one lets the vehicles settle under physics for c_duration. With 0.02 s steps, for
		// example, the loop exits on the seventh step (0.14 ≥ 0.125).
		float countdownTime = 0.0f;

		while (true)
		{
			countdownTime += Time.deltaTime;
			if (countdownTime >= c_duration)
				break;

			yield return YieldCache.WaitForFixedUpdate;
		}

		// Vehicles are frozen: AI controllers are disabled and rigidbodies are made kinematic with
		// no interpolation, so the blend below fully controls their pose.
		for (int i = 0; i < m_vehicles.Length; ++i)
		{
			VehicleAIController vehicleAI = m_vehicles[i].VehicleGO.GetComponent<VehicleAIController>();
			if (vehicleAI != null)
			{
				vehicleAI.enabled = false;
			}

			if (m_vehicles[i].Vehicle.rigidbody != null)
			{
				m_vehicles[i].Vehicle.rigidbody.isKinematic = true;
				m_vehicles[i].Vehicle.rigidbody.interpolation = RigidbodyInterpolation.None;
			}
		}

		yield return YieldCache.WaitForFixedUpdate;

		countdownTime = 0.0f;

		// Each vehicle's settled pose is recorded as the start point of the blend. Vehicles
		// without a rigidbody keep default entries and are skipped in both loops.
		Vector3[] positions = new Vector3[m_vehicles.Length];
		Quaternion[] rotations = new Quaternion[m_vehicles.Length];
		for (int i = 0; i < m_vehicles.Length; ++i)
		{
			Rigidbody rb = m_vehicles[i].Vehicle.rigidbody;
			if (rb == null)
				continue;

			positions[i] = rb.position;
			rotations[i] = rb.rotation;
			// Stores how far the settled body sits above its launch point, so the blend below
			// keeps that height instead of moving to the raw grid height.
			m_vehicles[i].m_launchHeightOffset = positions[i].y - m_vehicles[i].m_launchPosition.y;
		}

		while (true)
		{
			countdownTime += Time.deltaTime;
			// Blend fraction, e.g. countdownTime 0.06 / 0.125 = 0.48, clamped so an overshooting
			// step lands exactly on the target.
			float lerp = countdownTime / c_duration;
			lerp = Mathf.Clamp01(lerp);

			for (int i = 0; i < m_vehicles.Length; ++i)
			{
				Rigidbody rb = m_vehicles[i].Vehicle.rigidbody;
				if (rb == null)
					continue;

				Vector3 targetPos = m_vehicles[i].m_launchPosition;
				targetPos.y += m_vehicles[i].m_launchHeightOffset;
				rb.MovePosition(Vector3.Lerp(positions[i], targetPos, lerp));
				rb.MoveRotation(Quaternion.Slerp(rotations[i], m_vehicles[i].m_launchRotation, lerp));
			}

			// The check comes after the moves, so the last pass always applies a fraction of 1.
			if (countdownTime >= c_duration)
				break;

			yield return YieldCache.WaitForFixedUpdate;
		}
		
	}
	//-----------------------------------------------------------------------------
	void CreateCamera()
	{
		// Create the tracking camera
		GameObject mainCamera = GameObject.FindWithTag("MainCamera");
		// Stays null unless dynamic cameras are enabled. In that case m_trackingCamera is null,
		// and every later camera call is skipped by its null check.
		DynamicCamera dynamicCamera = null;

		if (Settings.DynamicCamera)
		{
			// Here DynamicCamera is the public prefab field of this class, not the type.
			GameObject dynamicCameraGO = Instantiate(DynamicCamera) as GameObject;
			dynamicCamera = dynamicCameraGO.GetComponent<DynamicCamera>();

			// Preserve the alpha
			Color cameraBackgroundColor = mainCamera.camera.backgroundColor;
			// The colour of the scene camera is kept but made fully opaque for the new camera.
			cameraBackgroundColor.a = 1.0f;

			dynamicCamera.camera.backgroundColor = cameraBackgroundColor;

			// The scene camera is destroyed and the new instance becomes the main camera, so the
			// Countdown property finds its Tickerboard from then on.
			Destroy(mainCamera);
			mainCamera = dynamicCameraGO;

			dynamicCamera.TouchInputManager = m_touchInputManager;
			dynamicCamera.PreRaceLaunch();
		}

		m_trackingCamera = dynamicCamera;

		// Fired whether or not a dynamic camera was created.
		if (OnTrackingCameraReadyEvent != null)
		{
			OnTrackingCameraReadyEvent(this, EventArgs.Empty);
		}
	}

	//-----------------------------------------------------------------------------
	void CreateRacers()
	{
		// Builds one vehicle per set mask bit in two passes: p 0 for humans and p 1 for AIs. j
		// walks bit positions from 0 in each pass, while currentRacer counts across both passes,
		// so AI slots follow human ones. With humanMask 0b0001 and aiMask 0b0110, pass 0 makes
		// racer 0 from bit 0, and pass 1 makes racers 1 and 2 from bits 1 and 2.
		RaceEvent raceEvent = CurrentRace;
		int humanMask = raceEvent.m_humanMask;
		int aiMask = raceEvent.m_aiMask;
		int numHumans = BitUtils.BitCount(humanMask);
		int numAIs = BitUtils.BitCount(aiMask);
		int totalRacers = numHumans + numAIs;
		int[] controllers = raceEvent.m_controllers;
		bool allGhosts = true;

		// Create some storage for a list of vehicles
		m_vehicles = new VehicleInfo[totalRacers];

		// Some events require vehicles to be tracked in race order
		m_vehiclesInRaceOrder = null;
		// Only race-position, time-trial and heads-up objectives keep a race-order array; the
		// others leave it null and skip sorting.
		if (raceEvent.m_objective == RaceEvent.ObjectiveType.RacePosition || raceEvent.m_objective == RaceEvent.ObjectiveType.TimeTrial || raceEvent.m_objective == RaceEvent.ObjectiveType.HeadsUp)
		{
			m_vehiclesInRaceOrder = new VehicleInfo[totalRacers];
		}

		// Bit set of grid slots already taken by random tournament placement below.
		int placementMask = 0;

		// Create the racers
		int currentAI = 0;
		int currentRacer = 0;
		for (int p = 0; p != 2; ++p)
		{
			int j = 0;
			while (currentRacer != (p == 0 ? numHumans : totalRacers))
			{
				if (((p == 0 ? humanMask : aiMask) & (1 << j)) == 0)
				{
					++j;
					continue;
				}

				int aiIndex = currentRacer;
				// Humans outside tournaments use the colour chosen in settings. Every other racer
				// uses its bit position as its colour index.
				int colourIndex = p == 0 && !IsTournament ? Settings.PlayerColour : j;
				bool isGhost = false;
				bool isLocal = false;
				// A racer whose player data carries ghost data becomes a ghost. A non-negative
				// m_playerIndex there overrides the slot index.
				if (raceEvent.m_playerData != null && colourIndex < raceEvent.m_playerData.Length)
				{
					if (raceEvent.m_playerData[colourIndex].m_ghostData != null)
					{
						isGhost = true;
						isLocal = raceEvent.m_playerData[colourIndex].m_localPlayer;
						if (raceEvent.m_playerData[colourIndex].m_playerIndex >= 0)
							aiIndex = raceEvent.m_playerData[colourIndex].m_playerIndex;
					}
				}

				// The default grid slot reverses the index. With 3 racers, index 0 gets slot 2 and
				// index 2 gets slot 0.
				int racePosition = totalRacers - aiIndex - 1;
				// In tournaments with several humans, a racer's slot comes from its last result.
				// With 4 racers, a last result of 1 gives slot 3. Without a result, a random free
				// slot is chosen, checked against placementMask.
				if (m_tournamentScores != null && numHumans > 1)
				{
					int lastResult = m_tournamentScores[aiIndex].m_lastResult;
					if (lastResult != 0)
					{
						racePosition = totalRacers - lastResult;
					}
					else
					{
						do
						{
							racePosition = UnityEngine.Random.Range(0, totalRacers);
						}
						while ((placementMask & (1 << racePosition)) != 0);
					}

					placementMask |= 1 << racePosition;
				}

				// An explicit grid index in the player data overrides every slot chosen above.
				if (raceEvent.m_playerData != null && colourIndex < raceEvent.m_playerData.Length)
				{
					if (raceEvent.m_playerData[colourIndex].m_gridIndex >= 0)
						racePosition = raceEvent.m_playerData[colourIndex].m_gridIndex;
				}

				// If same start position, all start where user starts from (2nd user starts w/ 1st).
				int gridCount = (raceEvent.SameStartPosition) ? 1 : totalRacers;
				racePosition = (raceEvent.SameStartPosition) ? 0 : racePosition;

				Vector3 launchPosition;
				Quaternion launchRotation;
				Vector3 finishLinePosition;
				Quaternion finishLineRotation;
				float launchAngle;
				m_startGrid.GetLaunchTransform(racePosition, gridCount, out launchPosition, out launchRotation, out finishLinePosition, out finishLineRotation, out launchAngle);

				// Create vehicle
				Vehicle vehicle = null;

				// Create different vehicle types for ghosts.
				if (isGhost)
				{
					GhostVehicle ghostVehicle = VehicleFactory.CreateGhost(aiIndex, colourIndex, launchPosition, launchRotation);
					vehicle = ghostVehicle;

					VehicleFactory.AddGhostController(vehicle);
					vehicle.IsGhost = !isLocal;
				}
				else
				{
					vehicle = VehicleFactory.Create(VehicleTypeStr, aiIndex, colourIndex, launchPosition, launchRotation);
					if (p == 0)
					{
						// The touch index defaults to the vehicle's player index, can be remapped
						// through the event's controller table, and is -1 for a lone human outside
						// tournaments.
						int touchIndex = vehicle.PlayerIndex;
						if (controllers != null)
						{
							touchIndex = controllers[vehicle.PlayerIndex];
						}

						if (numHumans == 1 && !IsTournament)
						{
							touchIndex = -1;
						}

						VehicleFactory.AddHumanController(vehicle, m_touchInputManager.GetTouchRegion(aiIndex), touchIndex);
					}
					else
					{
						// AIs get one shared difficulty, or one from AIUtils by their ordinal
						// among the AIs (aiIndex - numHumans).
						AIDifficulty diff;
						if (m_currentRace.m_allAIsTheSame)
						{
							diff = m_currentRace.m_aiDifficulty;
						}
						else
						{
							diff = AIUtils.GetAIRacerDifficulty(m_currentRace.m_aiDifficulty, aiIndex - numHumans, numAIs);
						}

						VehicleFactory.AddAIController(vehicle, diff, m_currentRace.m_noAIMistakes);
					}

					if (p == 0)
					{
						vehicle.gameObject.AddComponent<VehicleStats>();
					}

					// Every non-ghost gets a recorder; RecordingGhost and GhostData later depend
					// on its presence.
					VehicleFactory.AddGhostRecorder(vehicle);
				}

				GameObject vehicleGO = vehicle.gameObject;

				// Unsubscribed again in DestroyVehicles.
				vehicle.OnLapEvent += new Action<Vehicle, float>(VehicleEvent_OnLapComplete);

				VehicleInfo info = new VehicleInfo(vehicleGO);
				// Here the arrays are indexed by aiIndex, while the lap handlers index them by
				// Vehicle.PlayerIndex.
				m_vehicles[aiIndex] = info;

				if (m_vehiclesInRaceOrder != null)
				{
					// The race order starts as the reverse of the slot order: slot 0 is placed
					// last.
					m_vehiclesInRaceOrder[totalRacers - 1 - aiIndex] = info;
				}

				currentRacer++;

				// Set our launch position and rotation.
				PhysicsVehicle physicsVehicle = info.Vehicle as PhysicsVehicle;
				if (physicsVehicle != null)
				{
					physicsVehicle.HandbrakeOn = true;
				}
				info.m_launchPosition = launchPosition;
				info.m_launchRotation = launchRotation;
				info.IsHuman = (p == 0);
				info.IsGhost = isGhost;
				info.GridIndex = racePosition;
				// Lap popups go to humans and to local players' ghosts.
				info.DoLapPopups = info.IsHuman || isLocal;

				// An empty event name falls back to the signed-in alias for a lone human, then to
				// PlayerNames by colour. AI names also depend on difficulty.
				string playerName = CurrentRace.GetPlayerName(colourIndex);
				if (playerName.Length == 0)
				{
					if (info.IsHuman)
					{
						SocialManager socialManager = GetComponent<SocialManager>();
						if (numHumans == 1 && socialManager != null && socialManager.IsPlayerAuthenticated)
						{
							// If it's a single human and we're authenticated, show the player's game centre alias.
							playerName = socialManager.PlayerAlias;
						}
						else
						{
							playerName = PlayerNames.GetName(colourIndex);
						}
					}
					else
					{
						playerName = PlayerNames.GetName(colourIndex, info.AIDifficulty);
					}
				}

				info.PlayerName = playerName;

				allGhosts = allGhosts && isGhost;

				j++;
			}
		}

		// True only when every racer is a ghost.
		AllGhosts = allGhosts;
	}
	//-----------------------------------------------------------------------------
	void TrackRacers()
	{
		// All slots below m_numHumans are focused. Ghosts, and AIs when the setting allows, are
		// also tracked, and with DynamicCameraTrackAI every tracked racer is focused.
		if (m_trackingCamera)
		{
			for (int i = 0; i < NumRacers; ++i)
			{
				bool shouldFocus = (i < m_numHumans);
				if (shouldFocus || m_vehicles[i].IsGhost || Settings.DynamicCameraTrackAI)
				{
					m_trackingCamera.TrackObject(m_vehicles[i].Vehicle, shouldFocus || Settings.DynamicCameraTrackAI);
				}
			}
		}
	}
	//-----------------------------------------------------------------------------
	void CreateInRaceGUI()
	{
		// Prepare the race position GUI
		InRaceGrappleButtons grappleButtons = m_uiController.GetComponent<InRaceGrappleButtons>();
		if (grappleButtons != null)
		{
			grappleButtons.Configure(this, m_touchInputManager);
		}

		// Listeners clear their results tables, sized for every racer.
		if (OnClearResults != null)
		{
			OnClearResults(NumRacers);
		}
	}
	//-----------------------------------------------------------------------------
	void CreatePrefabObjects()
	{
		// Instantiate prefabs
		m_instantiatedObjects =
								new GameObject[ m_currentRace.m_raceControlPrefabs.Length ];

		// One instance per race-control prefab, parented to this object; DestroyPrefabObjects
		// removes them and clears the array.
		for ( int count = 0; count < m_currentRace.m_raceControlPrefabs.Length;
			++count )
		{
			m_instantiatedObjects[count] = Instantiate( m_currentRace.
				m_raceControlPrefabs[count] ) as GameObject;
				
			m_instantiatedObjects[count].transform.parent =
																transform;
		}
	}

	//-----------------------------------------------------------------------------
	void CreateLapTimings()
	{
		UnityEngine.Object lapPopupObject = Resources.Load("Prefabs/Popups/LapPopup");
		UnityEngine.Object positionPopupObject = Resources.Load("Prefabs/Popups/PositionPopup");

		// Both arrays have one slot per racer, but a slot stays null when its popup is not wanted.
		// Every reader null-checks before use.
		int count = NumRacers;
		m_lapPopups = new PositionPopup[count];
		m_positionPopups = new PositionPopup[count];

		for (int i = 0; i < count; ++i)
		{
			Vehicle vehicleComponent = m_vehicles[i].Vehicle;

			if (DoLapPopUps && m_vehicles[i].DoLapPopups)
			{
				GameObject lapGO = (GameObject)Instantiate(lapPopupObject);

				// Cache off the script instance
				PositionPopup posLap = lapGO.GetComponent<PositionPopup>();
				posLap.Colour = vehicleComponent.Colour;
				posLap.Target = vehicleComponent;
				m_lapPopups[i] = posLap;
			}

			if (DoPositionPopups)
			{
				GameObject posGO = (GameObject)Instantiate(positionPopupObject);

				// Cache off the script instance
				PositionPopup posPos = posGO.GetComponent<PositionPopup>();
				posPos.Colour = vehicleComponent.Colour;
				posPos.Target = vehicleComponent;
				m_positionPopups[i] = posPos;
			}
		}
	}

	//-----------------------------------------------------------------------------
	// A do-all function whenever a vehicle completes a lap. It performs timing
	// and our script broadcast message allows the GUI to be updated as required.
	void VehicleEvent_OnLapComplete(Vehicle vehicleComponent, float lapTime)
	{
		// Laps reported after a vehicle has finished are ignored.
		int indexID = vehicleComponent.PlayerIndex;

		VehicleInfo vehInfo = m_vehicles[indexID];
		if (!vehInfo.IsFinished)
		{
			// Update lap info
			vehInfo.OnLapComplete(lapTime);

			// Lap order
			if (m_vehiclesInRaceOrder != null)
			{
				// Only one HandleLapsCompleted is pending at a time. Laps completed in the same
				// frame are gathered by its one-frame wait, and the flag is cleared when it ends.
				if (!m_handleLapsCompleted)
				{
					m_handleLapsCompleted = true;
					StartCoroutine(HandleLapsCompleted());
				}
			}
			else
			{
				// With no race order nothing consumes LapJustCompleted, so it is cleared straight
				// away.
				vehInfo.LapJustCompleted = false;
			}
		}
	}

	//-----------------------------------------------------------------------------
	void SortVehicles()
	{
		// Perform incremental insertion sort
		int numVehicles = m_vehiclesInRaceOrder.Length;
		for (int i = 1; i < numVehicles; ++i)
		{
			VehicleInfo vehicle = m_vehiclesInRaceOrder[i];
			int newPos = i;
			int testi = i;
			while (testi-- != 0)
			{
				int sign = VehicleInfo.PartialCompare(vehicle, m_vehiclesInRaceOrder[testi]);
				if (sign < 0)
				{
					newPos = testi;
				}
				else if (sign > 1)
				{
					break;
				}
			}
			if (newPos != i)
			{
				for (int j = i; j != newPos; --j)
				{
					m_vehiclesInRaceOrder[j] = m_vehiclesInRaceOrder[j - 1];
				}

				m_vehiclesInRaceOrder[newPos] = vehicle;
			}
		}

		// Index i in the sorted array is the place, 0 for first. m_positionStrings[i] holds the
		// localised text for place i+1.
		for (int i = 0; i != numVehicles; ++i)
		{
			VehicleInfo vehicle = m_vehiclesInRaceOrder[i];
			if (vehicle.RacePosition != i)
			{
				// After Launch, RacePosition is -1, so the first sort sets positions without
				// showing a popup.
				if (vehicle.RacePosition != -1)
				{
					PositionPopup popup = m_positionPopups[vehicle.Vehicle.PlayerIndex];
					if (popup != null)
					{
						popup.Popup(m_positionStrings[i]);
					}
				}

				vehicle.RacePosition = i;
			}
		}
	}

	//-----------------------------------------------------------------------------
	IEnumerator HandleLapsCompleted()
	{
		// Wait a frame so that all laps completed this frame are handled together.
		yield return null;

		SortVehicles();

		// Assume all human players in the race have finished... until we discover otherwise.
		bool bAllHumansFinished = true;
		bool bAllRacersFinished = true;

		for (int i = 0; i != m_vehiclesInRaceOrder.Length; ++i)
		{
			VehicleInfo vehicleInfo = m_vehiclesInRaceOrder[i];

			int playerId = vehicleInfo.Vehicle.PlayerIndex;
			int colourId = vehicleInfo.Vehicle.ColourIndex;

			if (vehicleInfo.LapJustCompleted)
			{
				vehicleInfo.LapJustCompleted = false;
				// Perform a full lap UI update
				PositionPopup lapPopup = m_lapPopups[playerId];

				if (lapPopup != null)
				{
					string text = null;

					// The popup text depends on the points type. For None, with NumLaps 3 and 2
					// laps remaining, it shows "Lap 2/3", then the final-lap text, then finished.
					RaceEvent.PointsType awardPontsType = m_currentRace.AwardPointsType;
					switch (awardPontsType)
					{
						case RaceEvent.PointsType.None:
						if (vehicleInfo.LapsRemaining == 0)
						{
							text = m_popup_Finished;
						}
						else if (vehicleInfo.LapsRemaining == 1)
						{
							text = m_popup_FinalLap;
						}
						else
						{
							text = string.Format("{0} {1}/{2}", m_popup_Lap, 1 + NumLaps - vehicleInfo.LapsRemaining, NumLaps);
						}
						break;

						case RaceEvent.PointsType.BestLap:
						text = string.Format("{0:0.00}s", vehicleInfo.BestLapTime);
						break;

						case RaceEvent.PointsType.TotalTime:
						text = string.Format("{0:0.00}s", vehicleInfo.TimeForCompletedLaps);
						break;
					}

					if (text != null)
					{
						m_lapPopups[playerId].Popup(text);
					}
				}

				// Position update notification
				PositionPopup positionPopup = m_positionPopups[playerId];
				if (positionPopup != null)
				{
					positionPopup.Popup(m_positionStrings[i]);
				}

				// A vehicle finishes on its last lap. Once the race has left Running, any vehicle
				// that completes a lap finishes as well.
				if (!vehicleInfo.IsFinished)
				{
					// If in last lap already, finish
					if (vehicleInfo.LapsRemaining == 0 || m_raceState != RaceState.Running)
					{
						if (m_raceState == RaceState.Running)
						{
							m_raceState = RaceState.RunningFinishing;
						}

						vehicleInfo.FinishNow(false);

						// A vehicle can't finish with a lower time than the vehicles ahead of it.
						for (int j = 0; j != i; ++j)
						{
							if (vehicleInfo.TimeForCompletedLaps < m_vehiclesInRaceOrder[j].TimeForCompletedLaps)
							{
								vehicleInfo.TimeForCompletedLaps = m_vehiclesInRaceOrder[j].TimeForCompletedLaps;
							}
						}

						if (OnAddRaceResult != null)
						{
							// The winner gets -1 laps behind and reports its own total time.
							// Others report the gap to the leader in laps remaining and in
							// seconds.
							int lapsBehind = (i == 0) ? -1 : vehicleInfo.LapsRemaining - m_vehiclesInRaceOrder[0].LapsRemaining;
							float behindTime = (i == 0) ? vehicleInfo.TimeForCompletedLaps : vehicleInfo.TimeForCompletedLaps - m_vehiclesInRaceOrder[0].TimeForCompletedLaps;

							// In tournaments, the place is stored as the last result.
							// DontAddRacePoints gives this race 0 points,
							// DontTrackTournamentPoints reports the total without storing it, and
							// otherwise the points are added to the stored total.
							int points = RaceCampaign.GetPointsForPosition(i + 1);
							if (m_tournamentScores != null)
							{
								m_tournamentScores[playerId].m_lastResult = i + 1;
								if (CurrentRace.DontAddRacePoints)
								{
									points = 0;
								}

								if (CurrentRace.DontTrackTournamentPoints)
								{
									points += m_tournamentScores[playerId].m_points;
								}
								else
								{
									points = (m_tournamentScores[playerId].m_points += points);
								}
							}

							String racerName = vehicleInfo.PlayerName;

							OnAddRaceResult(i + 1, racerName, playerId, colourId, lapsBehind, behindTime, vehicleInfo.BestLapTime, points);
						}

						// When every racer is a ghost, slow motion plays as the leading ghost
						// finishes.
						if (AllGhosts && NumRacers > 1 && vehicleInfo.IsGhost && i == 0)
						{
							SlowMotion.DoSlowMotion(gameObject, 0.1f, 0.1f, 0.9f);
						}
					}
				}
			}

			bAllHumansFinished &= (!vehicleInfo.IsHuman || vehicleInfo.IsFinished);
			bAllRacersFinished &= vehicleInfo.IsFinished;
		}

		// The end sequence starts while finishing once all humans are done, or, with no humans,
		// when every vehicle is done.
		if ((m_raceState == RaceState.RunningFinishing && bAllHumansFinished && CurrentRace.m_humanMask != 0) ||
			(CurrentRace.m_humanMask == 0 && bAllRacersFinished))
		{
			StartCoroutine(EndRaceSequence());
		}

		if (bAllRacersFinished)
		{
			m_raceState = RaceState.AllFinished;
		}
		else if (CurrentRace.m_humanMask != 0 && bAllHumansFinished)
		{
			m_raceState = RaceState.HumansFinished;
		}

		// Cleared last so the next lap event can schedule a new pass.
		m_handleLapsCompleted = false;
	}

	//-----------------------------------------------------------------------------
	IEnumerator EndRaceSequence()
	{
		// As the race has ended, we either want to let the music player play the fanfare and duck, or
		// play our own effect.
		MusicPlayer musicPlayer = GameObject.Find("__MusicPlayer").GetComponent<MusicPlayer>();

		m_audioPlayer.Refresh();

		bool played = false;
		// The music player's fanfare is used only when it is audible and reports that it played.
		// Otherwise a random clip from m_endOfRace is played.
		if (musicPlayer != null && musicPlayer.Volume > 0.01f)
		{
			played = musicPlayer.PlayFanfare();
		}

		if (!played && m_endOfRace != null)
		{
			m_audioPlayer.PlayRandomGUIClip(m_endOfRace, 1.0f, 1.0f);
		}

		// Post the race complete event
		if (OnRaceCompleteEvent != null)
		{
			OnRaceCompleteEvent(this, EventArgs.Empty);
		}

		if (OnAllowPause != null)
		{
			OnAllowPause(false);
		}

		// Slow down time as the race ends.
		SlowMotion.DoSlowMotion(gameObject, 0.1f, 0.1f, 0.9f);

		// Update save states.
		foreach (VehicleInfo vehicleInfo in m_vehicles)
		{
			RaceCampaignSave.RaceStatsImproved improvements;
			if (m_saveData != null)
			{
				improvements = vehicleInfo.UpdateSave(
					m_saveData, NumLaps, OnUpdateRaceStats, OnFinalisedRaceStatsInternal);
			}
			else
			{
				improvements = new RaceCampaignSave.RaceStatsImproved();
			}

			if (OnSaveUpdatedEvent != null && improvements != null)
			{
				OnSaveUpdatedEvent(this, new SaveUpdatedArgs(m_saveData, improvements));
			}
		}

		// Sent to components on this object.
		SendMessage("UpdateTourAchievements");

		Dictionary<string, string> eventInfo = new Dictionary<string, string>();
		float fpsAverage = 0.0f;
		// Average FPS is frames over unpaused time, e.g. 5400 frames in 90 s gives 60. The "fps"
		// key is left out when no time was measured.
		if (m_profileTime > 0.0f)
		{
			fpsAverage = (float)m_profileNumFrames / m_profileTime;
			Debug.Log("Average FPS after race: " + fpsAverage);
			eventInfo["fps"] = Mathf.RoundToInt(fpsAverage).ToString();
		}

		eventInfo["name"] = CurrentRace.name;
		eventInfo["device"] = SystemInfo.deviceModel;
		eventInfo["graphicsDevice"] = SystemInfo.graphicsDeviceName;
		eventInfo["graphicsVendor"] = SystemInfo.graphicsDeviceVendor;
		eventInfo["resolution"] = PlatformSettings.NativeResolution.ToString();
		eventInfo["settingsVersion"] = PlatformSettings.SettingsVersion.ToString();

		Analytics.LogEvent("RaceFinished", eventInfo);

		// Stop focusing on the humans and track all non-ghost racers.
		if (m_trackingCamera && !Settings.DynamicCameraTrackAI)
		{
			for (int i = 0; i < NumHumans; ++i)
			{
				if (!m_vehicles[i].IsGhost)
				{
					m_trackingCamera.UntrackObject(m_vehicles[i].Vehicle);
				}
			}

			for (int i = 0; i < NumRacers; ++i)
			{
				if (!m_vehicles[i].IsGhost)
				{
					m_trackingCamera.TrackObject(m_vehicles[i].Vehicle, false);
				}
			}
		}

		yield return YieldCache.WaitForHalfSecond;

		// Moves to the first results page. If that page turns out to be Hide, NextScreen is
		// queued.
		UIEvent_NextScreen();

		// In a tournament, wait for all racers to finish.
		while (m_tournamentScores != null && m_raceState != RaceState.AllFinished)
		{
			yield return null;
		}

		// Find out which vehicles are recording ghosts.
		bool recordingGhosts = false;
		bool allRecording = true;
		bool allGhosts = true;
		if (m_vehicles != null)
		{
			foreach (VehicleInfo vehicleInfo in m_vehicles)
			{
				bool isRecording = vehicleInfo.RecordingGhost;
				recordingGhosts |= isRecording;
				allRecording &= isRecording;
				allGhosts &= vehicleInfo.IsGhost;
			}
		}

		bool ghostsFinalised = false;
		// Ghost data is collected only after every racer finishes and recording has wound down.
		// Reading GhostData ends the recording and returns its bytes.
		if (CurrentRace.RecordPlayerGhost || PersistentState.Get().RecordPlayerGhost)
		{
			yield return StartCoroutine(WaitForGhostRecording());

			if (m_vehicles != null)
			{
				foreach (VehicleInfo vehicleInfo in m_vehicles)
				{
					// Only finished vehicles provide ghost data.
					if (vehicleInfo.IsFinished && m_saveData != null)
					{
						byte[] ghostData = vehicleInfo.GhostData;
						if (ghostData != null)
						{
							if (CurrentRace.RecordPlayerGhost && OnGhostRecorded != null)
							{
								OnGhostRecorded(vehicleInfo.Vehicle, m_saveData, ghostData);
							}

							if (PersistentState.Get().RecordPlayerGhost && vehicleInfo.Vehicle.PlayerIndex == 0)
							{
								// Player 0's ghost is also written to a local Ghosts folder, in a
								// file named from the race name and the current local time.
								System.IO.Directory.CreateDirectory("Ghosts");
								string filename = string.Format("Ghosts/{0}_{1:yyyy-MM-dd_hh-mm-ss}.bytes", CurrentRace.name, System.DateTime.Now);
								System.IO.FileStream file = System.IO.File.Open(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
								file.Write(ghostData, 0, ghostData.Length);
								file.Flush();
								file.Close();
							}
						}
					}
				}
			}

			ghostsFinalised = true;
		}

		// Set before the options are shown. A later HideResults clears it, which stops the replay
		// offer below.
		m_allowShowReplay = true;
		if (OnDisplayEndRaceOptions != null)
		{
			OnDisplayEndRaceOptions(true);
		}

		if (!CurrentRace.NoRaceReplay)
		{
			// Show replay.
			if (recordingGhosts || allGhosts)
			{
				if (recordingGhosts && !ghostsFinalised)
				{
					yield return StartCoroutine(WaitForGhostRecording());
				}

				if (m_allowShowReplay && OnDisplayReplayOptions != null)
				{
					OnDisplayReplayOptions(true);
				}
			}
		}

		if (OnReplayDataReady != null)
		{
			OnReplayDataReady();
		}

		// AutoFinish leaves the race five seconds after the options appear.
		if (AutoFinish)
		{
			yield return YieldCache.WaitForFiveSeconds;
			UIEvent_LeaveRace();
		}
	}

	//===============================================================================
	IEnumerator WaitForGhostRecording()
	{
		// Waits for every racer to finish, then the same extra time that FinishNow gave the
		// recorders.
		while (m_raceState != RaceState.AllFinished)
		{
			yield return null;
		}

		// Allow time for the ghosts to stop recording.
		yield return YieldCache.WaitForSeconds(c_ghostAdditionalRecordTime);
	}

	//===============================================================================
	void OnFinalisedRaceStatsInternal(RaceStats _raceStats)
	{
		// Submit score.
		int score = Mathf.RoundToInt(_raceStats.m_raceTime * c_leaderboardScoreScale);
		SocialManager social = GetComponent<SocialManager>();
		if (social != null && m_currentRace.m_leaderboard != null && _raceStats.m_raceTime > 0)
		{
			social.UpdateScore(m_currentRace.m_leaderboard, score, false);
		}

		// Check for challenge.
		GameCenterChallenge challenge = CurrentChallenge;
		if (challenge != null && challenge.score != null && score < challenge.score.value)
		{
			CompletedChallenge = true;
		}

		SendMessage("OnUpdateTotalNuts", (long)_raceStats.m_award);

		if (OnFinalisedRaceStats != null)
		{
			OnFinalisedRaceStats(_raceStats);
		}
	}

	//-----------------------------------------------------------------------------
	public void PrepareToReplayRace()
	{
		// Destroys the DynamicCamera component; unlike an abort, it also destroys the vehicle
		// objects and clears both vehicle arrays.
		if (m_trackingCamera != null)
		{
			Destroy(m_trackingCamera);
			m_trackingCamera = null;
		}

		DestroyScreens();
		DestroyPrefabObjects();
		DestroyVehicles(true);
		DestroyPopups();

		if (OnRaceReplayEvent != null)
		{
			OnRaceReplayEvent(this, EventArgs.Empty);
		}
	}

	//-----------------------------------------------------------------------------
	void CacheLocalisedText()
	{
		// Eight places are cached, loaded from keys "ID_Position1" to "ID_Position8". The array is
		// reused when its size already matches.
		int numPositions = 8;
		if (m_positionStrings == null || m_positionStrings.Length != numPositions)
		{
			m_positionStrings = new string[numPositions];
		}

		for (int i = 0; i < numPositions; ++i)
		{
			m_positionStrings[i] = Language.Get("ID_Position" + (i + 1));
		}

		m_popup_Lap = Language.Get("ID_Popup_Lap");
		m_popup_FinalLap = Language.Get("ID_Popup_FinalLap");
		m_popup_Finished = Language.Get("ID_Popup_Finished");
	}

	//-----------------------------------------------------------------------------
	// Release all data associated with the vehicles created (used on race
	// restart and exit).
	void DestroyVehicles(bool _destroyObjects)
	{
		// Always unsubscribes from lap events. Only with _destroyObjects does it remove the
		// vehicle objects and null both arrays, which makes the index accessors unusable until the
		// next PrepareRace.
		if (m_vehicles != null)
		{
			foreach (VehicleInfo vehicleInfo in m_vehicles)
			{
				// Remove us from it's event system
				vehicleInfo.Vehicle.OnLapEvent -= VehicleEvent_OnLapComplete;

				// Destroy it from the scene
				if (_destroyObjects)
				{
					Destroy(vehicleInfo.VehicleGO);
				}
			}
		}

		if (_destroyObjects)
		{
			m_vehicles = null;
			m_vehiclesInRaceOrder = null;
		}

		StopCoroutine("UpdatePositions");
	}

	//-----------------------------------------------------------------------------
	void DestroyPopups()
	{
		if (m_lapPopups != null)
		{
			for (int i = 0; i < m_lapPopups.Length; ++i)
			{
				if (m_lapPopups[i] != null)
				{
					// Popups are separate scene objects, so they are destroyed here rather than
					// with the vehicles.
					Destroy(m_lapPopups[i].gameObject);
				}
			}

			m_lapPopups = null;
		}

		if (m_positionPopups != null)
		{
			for (int i = 0; i < m_positionPopups.Length; ++i)
			{
				if (m_positionPopups[i] != null)
				{
					Destroy(m_positionPopups[i].gameObject);
				}
			}

			m_positionPopups = null;
		}
	}

	//-----------------------------------------------------------------------------
	void DestroyScreens()
	{
		// Cache References
		m_uiController = null;
	}

	//-----------------------------------------------------------------------------
	void DestroyPrefabObjects()
	{
		// Entries are destroyed and the array dropped, so a second call does nothing.
		if (m_instantiatedObjects != null)
		{
			foreach (GameObject go in m_instantiatedObjects)
			{
				Destroy(go);
			}

			m_instantiatedObjects = null;
		}
	}

	#endregion Methods



	#region Properties
	Tickerboard Countdown
	{
		get
		{
			// Searched on every access. It returns null when there is no tagged main camera or no
			// Tickerboard below it.
			GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
			if (mainCamera != null)
			{
				return mainCamera.GetComponentInChildren<Tickerboard>();
			}

			return null;
		}
	}

	//===========================================================================
	public bool EnableTimer
	{
		// Write-only. It has no effect when no timer object is found.
		set
		{
			RaceTimer timer = Timer;
			if (timer != null)
			{
				timer.enabled = value;
			}
		}
	}
	public RaceTimer Timer
	{
		get
		{
			// Found by object name on every access.
			GameObject pipeGUI = GameObject.Find("PipeGUI_Timer");
			if (pipeGUI != null)
			{
				return pipeGUI.GetComponentInChildren<RaceTimer>();
			}

			return null;
		}
	}

	//===========================================================================
	public int NumLaps
	{
		get
		{
			return m_numLaps;
		}
	}
	//===========================================================================
	public int NumRacers
	{
		get
		{
			return m_numHumans + m_numAIs;
		}
	}
	//===========================================================================
	public int NumHumans
	{
		get
		{
			return m_numHumans;
		}
	}
	//===========================================================================
	public int NumAIs
	{
		get
		{
			return m_numAIs;
		}
	}
	//===========================================================================
	public RaceEvent.ObjectiveType Objective
	{
		get
		{
			return m_currentRace.m_objective;
		}
	}
	//===========================================================================
	public RaceEvent CurrentRace
	{
		get
		{
			return m_currentRace;
		}
	}
	//===========================================================================
	public VehicleFactory.Type VehicleType
	{
		// Give event priority over settings.
		get
		{
			return m_currentRace.VehicleType;
		}
	}
	//===========================================================================
	public string VehicleTypeStr
	{
		// Give event priority over settings.
		get
		{
			// The event's vehicle type wins; Settings.VehicleType is used only when the event
			// leaves it NotSet.
			return (VehicleType == VehicleFactory.Type.NotSet) ? Settings.VehicleType : VehicleType.ToString();
		}
	}
	//===========================================================================
	public RaceAISchedule AISchedule
	{
		get
		{
			return m_currentRace.m_aiSchedule;
		}
	}
	//===========================================================================
	public GameManager.TournamentScores[] TournamentScores
	{
		// Must be set before PrepareRace, because CreateRacers and the help check read it there. A
		// null value means the race is not a tournament.
		set
		{
			m_tournamentScores = value;
		}
	}
	//===========================================================================
	public bool IsTournament
	{
		get
		{
			return m_tournamentScores != null;
		}
	}
	//===========================================================================
	public bool AllGhosts
	{
		get;
		private set;
	}
	//===========================================================================
	public GameCenterChallenge CurrentChallenge
	{
		get;
		set;
	}
	//===========================================================================
	public bool CompletedChallenge
	{
		get;
		private set;
	}
	//===========================================================================
	public int RaceNumber
	{
		get
		{
			return m_raceNumber;
		}
	}
	//===========================================================================
	public int NumRaces
	{
		get
		{
			return m_numRaces;
		}
	}
	//===========================================================================
	bool DoLapPopUps
	{
		get
		{
			// The objectives listed here show no lap popups; every other objective does.
			switch (Objective)
			{
				case RaceEvent.ObjectiveType.Pickups:
				case RaceEvent.ObjectiveType.Overtake:
				case RaceEvent.ObjectiveType.Survival:
				case RaceEvent.ObjectiveType.LastStanding:
				return false;

				default:
				return true;
			}
		}
	}
	//===========================================================================
	bool DoPositionPopups
	{
		get
		{
			// Only race-position and heads-up objectives show position popups.
			switch (Objective)
			{
				case RaceEvent.ObjectiveType.RacePosition:
				case RaceEvent.ObjectiveType.HeadsUp:
				return true;

				default:
				return false;
			}
		}
	}
	#endregion Properties

	/// <summary>
	/// Null unless dynamic cameras are enabled.
	/// </summary>
	DynamicCamera m_trackingCamera = null;

	public TouchInputManager m_touchInputManager;

	StartGrid m_startGrid = null;

	// Race Access
	VehicleInfo[] m_vehicles = null;
	/// <summary>
	/// Holds the same VehicleInfo objects as m_vehicles, sorted by current place. It is null for
	/// objectives that do not rank racers.
	/// </summary>
	VehicleInfo[] m_vehiclesInRaceOrder = null;

	// Race
	RaceEvent m_currentRace = null;
	RaceCampaignSave.RaceEventSaveData m_saveData = null;
	GameObject[] m_instantiatedObjects = null;
	GameObject m_uiController = null;

	/// <summary>
	/// Moves forward only during a race and is reset to Running in PrepareRace. UpdatePositions
	/// runs only in the first two states.
	/// </summary>
	RaceState m_raceState = RaceState.Running;
	/// <summary>
	/// True while a HandleLapsCompleted pass is pending.
	/// </summary>
	bool m_handleLapsCompleted = false;

	// Abort.
	bool m_allowAbort = false;
	/// <summary>
	/// Cleared by HideResults; EndRaceSequence offers a replay only while it is set.
	/// </summary>
	bool m_allowShowReplay = false;

	enum RaceState
	{
		Running,
		RunningFinishing,
		HumansFinished,
		AllFinished
	}

	// Results.
	public enum DisplayResults
	{
		Hide,
		Times,
		Points,
		Medals,
		Null
	}

	public delegate void DisplayResultsEvent(DisplayResults _display);
	public delegate void DisplayEndRaceOptionsEvent(bool _display);
	public delegate void FinalisedRaceStats(RaceStats _raceStats);
	/// <summary>
	/// Returning true keeps LaunchCountdown waiting for another frame.
	/// </summary>
	public delegate bool PostponeOption();

	DisplayResults m_displayResults;

	public class SaveUpdatedArgs : EventArgs
	{
		public SaveUpdatedArgs(RaceCampaignSave.RaceEventSaveData _saveData, RaceCampaignSave.RaceStatsImproved _improvements)
		{
			SaveData = _saveData;
			Improvements = _improvements;
		}

		public RaceCampaignSave.RaceEventSaveData SaveData { get; private set; }
		public RaceCampaignSave.RaceStatsImproved Improvements { get; private set; }
	}

	// Help.
	Coroutine m_helpCoroutine = null;

	//===============================================================================
	// Nested Classes
	//===============================================================================
	class VehicleInfo
	{
		//-------------------------------------------------------------------------------
		public VehicleInfo(GameObject _vehicle)
		{
			// IsHuman starts from whether a VehicleController exists; CreateRacers then overwrites
			// it from the pass. AIDifficulty is copied only when an AI controller is present.
			VehicleGO = _vehicle;
			Vehicle = _vehicle.GetComponent<Vehicle>();

			IsHuman = VehicleGO.GetComponent<VehicleController>() != null;

			VehicleAIController ai = VehicleGO.GetComponent<VehicleAIController>();
			if (ai != null)
				AIDifficulty = ai.m_difficulty;
		}

		//-------------------------------------------------------------------------------
		// Comparison for vehicles where we only consider lap, waypoint or spline location changes.
		// This is not a complete comparison and will not always be correct.
		public static int PartialCompare(VehicleInfo left, VehicleInfo right)
		{
			// A negative result means left is ahead. A pair involving a finished vehicle counts as
			// a tie, so finished vehicles keep their place.
			if (left.IsFinished || right.IsFinished)
			{
				return 0;
			}

			// Fewer laps remaining is ahead: 1 against 2 gives -1.
			if (left.m_lapsRemaining != right.m_lapsRemaining)
			{
				return left.m_lapsRemaining - right.m_lapsRemaining;
			}

			// Racers still on the zero-laps-remaining count are ordered by total lap time, lowest
			// first.
			if (left.m_lapsRemaining == 0)
			{
				return (int)Mathf.Sign(left.m_timeForCompletedLaps - right.m_timeForCompletedLaps);
			}

			Vehicle leftVehicle = left.Vehicle;
			Vehicle rightVehicle = right.Vehicle;

			int leftWaypoint = leftVehicle.LastWaypoint;
			int rightWaypoint = rightVehicle.LastWaypoint;

			if (leftWaypoint != rightWaypoint)
			{
				// On the same lap, the higher last waypoint is ahead.
				return rightWaypoint - leftWaypoint;
			}

			TrackSpline leftSpline = leftVehicle.CurrentTrackSpline;
			if (leftSpline != null)
			{
				TrackSpline rightSpline = rightVehicle.CurrentTrackSpline;
				if (leftSpline == rightSpline)
				{
					float t = leftSpline.ReParamTtoS(leftVehicle.CurrentT);
					float rightT = leftSpline.ReParamTtoS(rightVehicle.CurrentT);

					// On a shared spline, positions are compared after re-parameterisation and
					// must differ by more than 2 before either counts as ahead. Otherwise the
					// result is a tie.
					if (t > rightT + 2.0f)
					{
						return -1;
					}
					else if (rightT > t + 2.0f)
					{
						return 1;
					}
				}
			}

			return 0;
		}

		public void OnLapComplete(float _lapTime)
		{
			LastLapTime = _lapTime;

			// A BestLapTime of 0 means no lap has been recorded yet.
			if (BestLapTime == 0 || _lapTime < BestLapTime)
			{
				BestLapTime = _lapTime;
			}

			// In an event with 0 laps this goes negative, counting completed laps downward.
			--m_lapsRemaining;
			m_timeForCompletedLaps += _lapTime;
			LapJustCompleted = true;
		}

		public void Launch(int numLaps, RaceEvent _race)
		{
			VehicleGO.BroadcastMessage("RaceEvent_Launch", SendMessageOptions.DontRequireReceiver);

			IsFinished = false;

			m_timeForCompletedLaps = 0.0f;
			m_timeForIncompletedLaps = 0.0f;

			m_lapsRemaining = numLaps;

			RacePosition = -1;

			// Race event.
			Vehicle.EnableEasyRewards = _race.m_enableEasyRewards;

			// Particles!
			Vehicle.Visuals.EmitLaunchParticles(0.4f);

			// Play ghost from the start.
			GhostPlayer player = Vehicle.GetComponent<GhostPlayer>();
			if (player != null)
			{
				// A ghost plays the recorded data stored in the event's player data at its colour
				// index.
				player.Play(_race.m_playerData[Vehicle.ColourIndex].m_ghostData);
			}

			// Start ghost recording.
			GhostRecorder record = Vehicle.GetComponent<GhostRecorder>();
			if (record != null)
			{
				record.BeginRecord();
			}
		}

		public void FinishNow(bool _addRemainingTime)
		{
			// Runs once; later calls do nothing. A finished vehicle loses player control and is
			// driven by a Hard AI, unless it is a ghost, whose playback stops.
			if (!IsFinished)
			{
				// Remove any controls and make into an AI.
				VehicleController controller = VehicleGO.GetComponent<VehicleController>();
				VehicleAIController ai = VehicleGO.GetComponent<VehicleAIController>();
				if (controller != null)
					Destroy(controller);

				GhostVehicle ghost = VehicleGO.GetComponent<GhostVehicle>();

				if (ai == null && ghost == null)
				{
					ai = VehicleGO.AddComponent<VehicleAIController>();
				}

				if (ai != null)
				{
					ai.DynamicDifficulty = false;
					ai.m_difficulty = AIDifficulty.Hard;
				}

				if (ghost != null)
				{
					ghost.StopPlayback(c_ghostStopPlaybackTime);
				}

				IsFinished = true;

				// Forced finishes also count the unfinished current lap toward the race time.
				if (_addRemainingTime)
				{
					m_timeForIncompletedLaps = Vehicle.CurrentLapTime;
				}

				// Stop ghost recording after a short delay.
				GhostRecorder record = Vehicle.GetComponent<GhostRecorder>();
				if (record != null)
				{
					record.EndRecordIn(c_ghostAdditionalRecordTime);
				}
			}
		}

		public RaceCampaignSave.RaceStatsImproved UpdateSave(RaceCampaignSave.RaceEventSaveData _saveData, int _numLaps, UpdateRaceStats _updateCallback, FinalisedRaceStats _finalisedCallback)
		{
			RaceCampaignSave.RaceStatsImproved improvements = null;
			// Only the human with PlayerIndex 0 updates the save; every other vehicle returns
			// null.
			if (_saveData != null && Vehicle.PlayerIndex == 0 && IsHuman)
			{
				RaceStats stats = new RaceStats(_saveData.Race);
				stats.m_stats = GameObjectUtils.GetComponentInChildren<VehicleStats>(VehicleGO);
				stats.m_finishPosition = RacePosition + 1;
				stats.m_raceTime = m_timeForCompletedLaps + m_timeForIncompletedLaps;
				stats.m_bestLapTime = BestLapTime;
				// With a positive lap count, completed laps are NumLaps minus remaining. With 0
				// laps, remaining has been counting down, so -5 remaining means 5 laps completed.
				stats.m_numLapsCompleted = (_numLaps > 0) ? _numLaps - m_lapsRemaining : -m_lapsRemaining;
				stats.m_numLapsRemaining = (_numLaps > 0) ? m_lapsRemaining : 0;

				if (_updateCallback != null)
				{
					_updateCallback(stats);
				}

				// Grading depends on wether complete (or not).
				stats.m_award = _saveData.GetAwardType(stats.m_finishPosition, stats.m_raceTime, stats.m_bestLapTime);

				if (_finalisedCallback != null)
				{
					_finalisedCallback(stats);
				}

				RaceCampaignSave.VehicleRaceSummary summary = stats.SaveSummary;
				improvements = _saveData.UpdateSave(summary);
			}

			return improvements;
		}

		public byte[] GhostData
		{
			get
			{
				// Reading this ends the recording before serialising it.
				GhostRecorder record = Vehicle.GetComponent<GhostRecorder>();
				if (record != null)
				{
					record.EndRecord();
					return record.ToByteArray();
				}

				return null;
			}
		}

		public bool RecordingGhost
		{
			get
			{
				return Vehicle.GetComponent<GhostRecorder>() != null;
			}
		}

		// Vehicle Data (for grid start)
		public Vector3 m_launchPosition;
		public Quaternion m_launchRotation;
		public float m_launchHeightOffset;

		// Vehicle Object
		public GameObject VehicleGO { get; private set; }
		public Vehicle Vehicle { get; private set; }

		// Lap Information
		public float BestLapTime { get; private set; }
		public float LastLapTime { get; private set; }
		public bool LapJustCompleted { get; set; }

		// Used for position ordering
		public float TimeForCompletedLaps
		{
			get { return m_timeForCompletedLaps; }
			set { m_timeForCompletedLaps = value; }
		}

		public float TimeSinceRaceStart
		{
			// While racing, this includes the live current lap time. After finishing, it is frozen
			// at completed laps plus any partial time that FinishNow added.
			get { return m_timeForCompletedLaps + (IsFinished ? m_timeForIncompletedLaps : Vehicle.CurrentLapTime); }
		}
		public bool IsHuman { get; set; }
		public bool IsGhost { get; set; }
		public int RacePosition { get; set; }
		public bool IsFinished { get; private set; }
		public bool IsFinishedAllLaps
		{
			get
			{
				return IsFinished && m_lapsRemaining == 0;
			}
		}
		public int LapsRemaining
		{
			get
			{
				return m_lapsRemaining;
			}
		}
		public AIDifficulty AIDifficulty { get; private set; }
		public int GridIndex { get; set; }
		public string PlayerName { get; set; }
		public bool DoLapPopups { get; set; }

		int m_lapsRemaining = 0;

		// Used for position ordering
		float m_timeForCompletedLaps = 0.0f;
		/// <summary>
		/// Set only by FinishNow(true); it holds the partial lap time of a forced finish.
		/// </summary>
		float m_timeForIncompletedLaps = 0.0f;
	}

	public delegate void UpdateRaceStats(RaceStats _raceStats);
	public delegate void AddRaceResult(int _position, string _name, int _playerIndex, int _colourIndex, int _lapsBehind, float _raceTime, float _bestLap, int _points);
	public delegate void ClearResults(int numEntries);

	public event EventHandler OnTrackingCameraReadyEvent;
	//===============================================================================
	// Configuration
	public event EventHandler OnRaceStartCountdownEvent;
	public event EventHandler OnRaceLaunchEvent;

	public event EventHandler OnRaceAbortedEvent;
	public event EventHandler OnRaceReplayEvent;

	public event EventHandler OnRaceCompleteEvent;

	public event DisplayResultsEvent OnDisplayResults;
	public event DisplayEndRaceOptionsEvent OnDisplayEndRaceOptions;

	public event Action<bool> OnDisplayReplayOptions;

	public event Action<bool> OnAllowPause;

	public event Action OnRacePrepared;
	public event Action OnReplayDataReady;
	//===============================================================================
	public event PostponeOption PostponeLaunch;

	public event UpdateRaceStats OnUpdateRaceStats;
	public event FinalisedRaceStats OnFinalisedRaceStats;
	public event EventHandler<SaveUpdatedArgs> OnSaveUpdatedEvent;

	//===============================================================================
	public event ClearResults OnClearResults;
	public event AddRaceResult OnAddRaceResult;

	public event Action<Vehicle, RaceCampaignSave.RaceEventSaveData, byte[]> OnGhostRecorded;

	//===============================================================================
	// Utility
	//===============================================================================
	// Begin Accessor Functions
	//===============================================================================
	public int GetVehicleIndex(GameObject _vehicle)
	{
		// Returns -1 when the object is not one of this race's vehicles.
		for (int i = 0; i < m_vehicles.Length; ++i)
		{
			if (m_vehicles[i].VehicleGO == _vehicle)
			{
				return i;
			}
		}

		return -1;
	}

	public Vehicle GetVehicle(int _playerIndex)
	{
		// These accessors index m_vehicles directly. They need a valid slot and must run while the
		// array exists, between PrepareRace and DestroyVehicles(true).
		return m_vehicles[_playerIndex].Vehicle;
	}

	public float GetVehicleTimeSinceStart(int _playerIndex)
	{
		return m_vehicles[_playerIndex].TimeSinceRaceStart;
	}

	public Vector3 GetVehicleLaunchPosition(int _playerIndex)
	{
		return m_vehicles[_playerIndex].m_launchPosition;
	}

	public int GetVehicleRacePosition(int _playerIndex)
	{
		return m_vehicles[_playerIndex].RacePosition;
	}

	public byte[] GetGhostData(int _playerIndex)
	{
		return m_vehicles[_playerIndex].GhostData;
	}

	public int GetGridIndex(int _playerIndex)
	{
		return m_vehicles[_playerIndex].GridIndex;
	}

	public string GetPlayerName(int _playerIndex)
	{
		return m_vehicles[_playerIndex].PlayerName;
	}

	//=============================================================================== 
	public bool AutoFinish
	{
		get;
		set;
	}

	//=============================================================================== 
	public bool SuppressEndRaceInput
	{
		get;
		set;
	}

	//=============================================================================== 
	public void SetRaceCount(int _raceNumber, int _numRaces)
	{
		// Stored for the RaceNumber and NumRaces getters.
		m_raceNumber = _raceNumber;
		m_numRaces = _numRaces;
	}

	int m_raceNumber = 0;
	int m_numRaces = 0;

	// Race Information
	int m_numHumans = 0;
	int m_numAIs = 0;
	int m_numLaps = 0;
	/// <summary>
	/// Null outside tournaments. It is indexed by player slot for last results and point totals.
	/// </summary>
	GameManager.TournamentScores[] m_tournamentScores = null;

	// Profiling.
	int m_profileNumFrames = 0;
	/// <summary>
	/// Unscaled seconds summed by Update since the countdown started.
	/// </summary>
	float m_profileTime = 0;

	// Code-cached.
	PositionPopup[] m_lapPopups;
	PositionPopup[] m_positionPopups;
	/// <summary>
	/// Eight localised place strings, indexed by place minus one.
	/// </summary>
	string[] m_positionStrings = null;

	string m_popup_Lap = null;
	string m_popup_FinalLap = null;
	string m_popup_Finished = null;

	AudioPlayer m_audioPlayer = null;
	/// <summary>
	/// Prefab instantiated by CreateCamera when dynamic cameras are enabled.
	/// </summary>
	public GameObject DynamicCamera;
	/// <summary>
	/// Clips used for the end-of-race sound when the music fanfare does not play.
	/// </summary>
	public AudioBank m_endOfRace = null;
}
