/*
 * Track selection page for freeplay and turn-based races. Each list widget's Index is 0 when
 * unselected and otherwise its 1-based place in the play order, and m_numSelected counts the
 * selected widgets. Select, deselect, select-all, select-none and randomise all keep the selected
 * Indexes equal to 1..m_numSelected. The choices and the selection are saved per mode and restored
 * one frame after Start. Next turns the selection into a RaceSequence and hands it to the game
 * manager or to the turn-based match manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

[AddComponentMenu("GUI/PipeGUI/TournamentTrackSelection")]
public class PipeGUI_TournamentTrackSelection : MonoBehaviour
{
	/// <summary>
	/// Sequence built from the selection; it implements both the freeplay and the turn-based
	/// sequence interfaces.
	/// </summary>
	private class RaceSequence : GameManager.IFreeplayRaceSequence, ITBRaceSequence
	{
		private class TBRaceEvent : ITBRaceEvent
		{
			public string RaceEventName { get { return m_raceEvent.name; } }
			public int NumLaps { get; set; }
			public bool Reversed { get; set; }
			public RaceLayout.Variant Variant { get; set; }

			public RaceEvent m_raceEvent;
		}

		public struct Track
		{
			public RaceEvent raceEvent;
			public int playCount;
		}

		// From GameManager.IFreeplayRaceSequence
		public bool IsEmpty
		{
			// A non-repeating sequence is empty once each track has been handed out once.
			get { return (!repeat && m_sequence == tracks.Length); }
		}
		public RaceEvent NextEvent
		{
			get 
			{
				// curPlay is the current round: with 3 tracks and m_sequence at 4 it is round 1,
				// so the first track whose playCount is still 1 comes next.
				int curPlay = m_sequence / tracks.Length;
				for(int i=0; i!=tracks.Length; ++i)
				{
					int n = i % tracks.Length;
					if (tracks[n].playCount == curPlay)
					{
						++tracks[n].playCount;
						RaceEvent result = tracks[n].raceEvent;
						// The shared RaceEvent object itself is rewritten with the laps, variant
						// and direction for this race.
						result.m_numLaps = numLaps;
						// Random.Range with int bounds excludes the top value, so any Variant
						// entry may be picked.
						result.m_variant = m_randomiseVariant ? (RaceLayout.Variant)UnityEngine.Random.Range(0, System.Enum.GetNames(typeof(RaceLayout.Variant)).Length) : m_variant;
						// Tracks that cannot reverse always run forward; the others get a coin
						// flip or the fixed choice.
						result.m_forceReverseTrack = result.m_layout.CanReverse ? ((m_randomiseDirection ? UnityEngine.Random.Range(0, 2) == 1 : m_reverseTrack)) : false;
						++m_sequence;
						return result;
					}
				}
				// Reached when no track is left in the current round.
				return null;
			}
		}

		// From ITBRaceSequence
		public int NumEvents
		{ 
			get { return tracks.Length; }
		}
		public bool IsFinite
		{
			get { return !repeat; }
		}
		public int NumTurns
		{
			get { return 1; /* always 1 turn per event for the moment */ }
		}
		public int MaxRetries
		{
			get { return 3; }
		}

		/// <summary>
		/// Builds a new wrapper on each call, so with randomised settings the variant and direction
		/// are rolled again every time.
		/// </summary>
		public ITBRaceEvent GetEvent(int _eventIndex)
		{
			TBRaceEvent result = new TBRaceEvent();
			result.m_raceEvent = tracks[_eventIndex].raceEvent;
			result.NumLaps = numLaps;
			result.Reversed = result.m_raceEvent.m_layout.CanReverse ? ((m_randomiseDirection ? UnityEngine.Random.Range(0, 2) == 1 : m_reverseTrack)) : false;
			result.Variant = m_randomiseVariant ? (RaceLayout.Variant)UnityEngine.Random.Range(0, System.Enum.GetNames(typeof(RaceLayout.Variant)).Length) : m_variant;
			return result;
		}

		// For this class only
		private int m_sequence = 0;
		public Track[] tracks;	// Sequence of tracks
		public bool repeat;	// Infintely repeat sequence?
		public int numLaps;
		public RaceLayout.Variant m_variant;
		public bool m_randomiseVariant;
		public bool m_reverseTrack;
		public bool m_randomiseDirection;
	}

	public enum Mode
	{
		Freeplay,
		TurnBased
	}

	private enum RaceLength
	{
		Short,
		Medium,
		Long
	}

	private enum TimeOfDay
	{
		Random,
		Day,
		Night,
	}

	private enum TrackDirection
	{
		Random,
		Forward,
		Reverse
	}
	
	//============================================================
	// Constants
	//============================================================
	const int c_numTracksInDemo = 3;
	//============================================================
	// Variables
	//============================================================
	GameManager	m_gameManager;
	AudioSource m_audioSource;
	int m_numSelected;
	bool m_playAudio;
	/// <summary>
	/// Hash of the tour's display names, saved with the selection to tell whether a saved selection
	/// still fits the current list.
	/// </summary>
	int m_trackListHash;
	//============================================================
	// Editor set variables
	//============================================================
	public Mode	m_mode = Mode.Freeplay;
	//--------------- Scene links ------------------------------
	// Buttons
	public UIButton m_selectAllButton;
	public UIButton m_selectNoneButton;
	public UIButton m_randomiseButton;
	public UIStateToggleBtn m_raceLengthButton;
	public UIStateToggleBtn m_timeOfDayButton;
	public UIStateToggleBtn m_trackDirectionButton;
	public UIButton	m_nextButton;
	// List
	public UIScrollList	m_trackList;
	public GameObject m_listItemPrefab;
	// Race length
	public int[] m_lapCounts;
	public PipeGUI_Instructor m_instructor;
	public PipeGUI_InstructorIAP m_instructorIAP;
	//--------------- Data setting -----------------------------
	// Test
	public RaceTour	       		m_testTour;
	public RaceCampaign			m_testCampaign;
	//============================================================
	// Unity hooks
	//============================================================

	void    Awake ()
	{
		m_audioSource = gameObject.AddComponent<AudioSource>();
		m_audioSource.rolloffMode = AudioRolloffMode.Linear;
		m_audioSource.minDistance = 0.0f;
		m_audioSource.maxDistance = 200.0f;
	}

	void	Start	()
	{
		m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");
		// Outside a race-control scene, the test tour fills the list.
		if (m_gameManager == null && m_testTour != null)
		{
			SetTour(m_testTour);
		}
		// These buttons stay off until LateStart has restored the saved selection.
		m_nextButton.controlIsEnabled = false;
		m_selectNoneButton.controlIsEnabled = false;
		m_randomiseButton.controlIsEnabled = false;
		StartCoroutine(LateStart());
	}

	IEnumerator    LateStart ()
	{
		// Settings load one frame after Start. m_playAudio is still false while the selection is
		// replayed, so no selection sounds play.
		yield return null;
		LoadSettings();
		m_nextButton.controlIsEnabled = (m_numSelected != 0);
		m_playAudio = true;
		PipeGUI_Audio.EnableAudioInChildren(gameObject);
		PipeGUI_PunchAnim.EnableInChildren(gameObject);
	}

	string RaceLengthOption { get { return SettingsPrefix + "_RaceLength"; } }
	string TrackSelection { get { return SettingsPrefix + "_TrackSelection"; } }
	string TimeOfDayOption { get { return SettingsPrefix + "_TimeOfDay"; } }
	string TrackDirectionOption { get { return SettingsPrefix + "_TrackDirection"; } }

	void    LoadSettings()
	{
		SetRaceLength((RaceLength)Settings.GetInt(RaceLengthOption, (int)RaceLength.Medium));
		SetTimeOfDay((TimeOfDay)Settings.GetInt(TimeOfDayOption, (int)TimeOfDay.Random));
		SetTrackDirection((TrackDirection)Settings.GetInt(TrackDirectionOption, (int)TrackDirection.Random));
		// Retrieve tracks string from settings
		string savedSelection = Settings.GetString(TrackSelection, string.Empty);
		// The saved format is "hash,i,i,..." with list positions in play order; with no saved
		// string, the single token fails to parse and nothing is restored.
		string[] tokens = savedSelection.Split(new char[]{','});
		// 0th token is track set hash
		int savedHash = 0;
		if (tokens.Length > 0 && int.TryParse(tokens[0], out savedHash) && savedHash == m_trackListHash)
		{
			for (int i=1; i<tokens.Length; ++i)
			{
				string token = tokens[i];
				int trackIndex = 0;
				if (int.TryParse(token, out trackIndex) && trackIndex < m_trackList.Count) 
				{
					// Replaying the selections in saved order rebuilds the same play order;
					// positions beyond the current list are ignored.
					OnWidgetSelected(m_trackList.GetItem(trackIndex).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>());
				}
			}
		}
	}

	void   SaveSettings()
	{
		// Save num laps
		Settings.SetInt(RaceLengthOption, (int)GetRaceLength());
		Settings.SetInt(TimeOfDayOption, (int)GetTimeOfDay());
		Settings.SetInt(TrackDirectionOption, (int)GetTrackDirection());
		// Save track list and order
		StringBuilder stringBuilder = new StringBuilder();
		// 0th token is current track set hash
		stringBuilder.Append(m_trackListHash);
		// Rest of the tokens are indexes of selected tracks, sorted in play order
		for (int i=1; i<=m_numSelected; ++i)
		{
			for (int j=0; j!=m_trackList.Count; ++j) 
			{
				if (i == m_trackList.GetItem(j).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>().Index)
				{
					stringBuilder.Append(",");
					stringBuilder.Append(j);
				}
			}
		}
		Settings.SetString(TrackSelection, stringBuilder.ToString());
	}

	//============================================================
	// Public Interface
	//============================================================

	public void     SetTour ( RaceTour _tour )
	{
		// Items are created first and filled in a second pass; tourIndex only advances for items
		// that carry a track widget.
		m_trackList.ClearList(true);
		int numTracks = _tour.m_races.Length;
		for (int i=0; i<numTracks; ++i)
		{
			PipeGUI_FreeplayTrackWidget newItem = m_trackList.CreateItem(m_listItemPrefab).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
			newItem.Manager = this;
		}
		// Populate tracks
		int tourIndex = 0;
		int trackListHash = 0;
		for (int i=0; i<m_trackList.Count; ++i)
		{
			IUIListObject item = m_trackList.GetItem(i);
			PipeGUI_FreeplayTrackWidget trackWidget = item.gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
			if (trackWidget != null)
			{
				RaceEvent race = _tour.m_races[tourIndex];
				trackWidget.SetRaceData(race, i);
				++tourIndex;
				// Rolling hash over display names: names hashing to h1 and h2 give h1*31 + h2, and
				// overflow wraps under C#'s default unchecked arithmetic.
				trackListHash = trackListHash * 31 + race.DisplayName.GetHashCode();
			}
		}
		m_trackListHash = trackListHash;
	}

	public void	OnWidgetSelected(PipeGUI_FreeplayTrackWidget widget)
	{
		OnWidgetSelected(widget, true);
	}
	public void	OnWidgetSelected(PipeGUI_FreeplayTrackWidget widget, bool _playAudio)
	{
		// In the demo, tracks past the first three in the tour open the unlock offer instead, and
		// the selection is unchanged.
		if (IsDemoMode && widget.IndexInTour >= c_numTracksInDemo)
		{
			StartCoroutine(OfferUnlockIAP());
			return;
		}
		int index = widget.Index;
		// Index 0 means unselected; selecting appends the track at the end of the play order.
		if (index == 0)
		{
			// Select
			widget.Index = ++m_numSelected;
		}
		else
		{
			// Deselect
			widget.Index = 0;
			// Later tracks close the gap: with A=1, B=2 and C=3, deselecting B leaves A=1, C=2 and
			// a count of 2.
			for (int i=0; i!=m_trackList.Count; ++i)
			{
				PipeGUI_FreeplayTrackWidget trackWidget = m_trackList.GetItem(i).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
				if (trackWidget.Index > index)
				{
					--trackWidget.Index;
				}
			}
			--m_numSelected;
		}
		// A sound needs a bank, LateStart having finished, and a caller that does not suppress it.
		if (widget.m_selectedAudioBank != null && m_playAudio && _playAudio)
		{
			widget.m_selectedAudioBank.PlayRandomClip(m_audioSource);
		}
		RefreshButtonStates();
	}

	private IEnumerator OfferUnlockIAP()
	{
		string messageForIAP = Language.Get("ID_Description_LockedFreeplayRaceIAP");
		string messageForNoIAP = Language.Get("ID_Description_LockedFreeplayRace");
		m_instructor.SetTalkingStance();
		m_instructor.PlayTalkAnim();
		// Waits until the IAP prompt closes before returning the instructor to its default stance.
		yield return StartCoroutine(m_instructorIAP.DisplayAndWait(messageForIAP, messageForNoIAP, 1));
		m_instructor.SetDefaultStance();
	}

	private bool IsDemoMode 
	{ 
		get { return !GlobalSave.IsFullVersion(); } 
	}

	//============================================================
	// Event handlers
	//============================================================

	void    RefreshButtonStates()
	{
		m_nextButton.controlIsEnabled = (m_numSelected != 0);
		// Select all / none
		m_selectAllButton.controlIsEnabled = (m_numSelected != m_trackList.Count);
		m_selectNoneButton.controlIsEnabled = (m_numSelected != 0);
		// Randomise
		m_randomiseButton.controlIsEnabled = m_numSelected > 1;
	}

	void	OnBackSelected()
	{
		SaveSettings();
		if (m_gameManager != null)
		{
			// Clears any sequence left on the game manager before going back.
			m_gameManager.FreeplayRaceSequence = null;
			m_gameManager.GoBack();
			// With the manager dropped, repeated Next or Back clicks only save settings.
			m_gameManager = null;
		}
	}

	void	OnNextSelected()
	{
		SaveSettings();
		if (m_gameManager != null)
		{
			// Construct track sequence
			RaceSequence sequence = new RaceSequence();
			sequence.repeat = false;
			sequence.numLaps = GetNumLaps();
			sequence.m_randomiseVariant = GetTimeOfDay() == TimeOfDay.Random;
			sequence.m_variant = GetTimeOfDay() == TimeOfDay.Night ? RaceLayout.Variant.Night : RaceLayout.Variant.Standard;
			sequence.m_reverseTrack = GetTrackDirection() == TrackDirection.Reverse;
			sequence.m_randomiseDirection = GetTrackDirection() == TrackDirection.Random;
			// Slot i takes the widget whose Index is i+1, so the array follows the play order.
			sequence.tracks = new RaceSequence.Track[m_numSelected];
			for (int i=0; i!=m_numSelected; ++i)
			{
				for (int j=0; j<m_trackList.Count; ++j)
				{
					IUIListObject item = m_trackList.GetItem(j);
					PipeGUI_FreeplayTrackWidget trackWidget = item.gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
					if (trackWidget.Index == i+1)
					{
						sequence.tracks[i].raceEvent = trackWidget.RaceEvent;
					}
				}
			}
			// Log analytics event
			Dictionary<string, string>	eventTags = new Dictionary<string, string>();
			eventTags["numRaces"] = m_numSelected.ToString();
			if (m_mode == Mode.Freeplay)
			{
				eventTags["aiDifficulty"] = m_gameManager.FreeplayAiDifficulty.ToString();
				// Player counts are the number of set bits in each player mask.
				eventTags["numHumans"] = BitUtils.BitCount(m_gameManager.FreeplayHumanPlayerMask).ToString();
				eventTags["numAIs"] = BitUtils.BitCount(m_gameManager.FreeplayAIPlayerMask).ToString();
			}
			Analytics.LogEvent(m_mode == Mode.Freeplay ? "Freeplay" : "TurnBased", eventTags);
			if (m_mode == Mode.Freeplay)
			{
				// Assign sequence to game manager
				m_gameManager.FreeplayRaceSequence = sequence;
			}
			else if (m_mode == Mode.TurnBased)
			{
				TurnBasedMatchManager gmTurnBased = m_gameManager.GetComponent<TurnBasedMatchManager>();
				if (gmTurnBased != null)
				{
					if (!gmTurnBased.SetRaceSequence(sequence))
						Debug.LogError("Unable to set race sequence");
				}
				else
				{
					Debug.LogError("Unable to find turn based match manager");
				}
			}
			// Transition to next page
			m_gameManager.GoForward();
			m_gameManager = null;
		}
	}

	void  OnSelectAll()
	{
		// The demo only offers its first three list items; unselected ones are appended in list
		// order after the existing picks.
		int count = IsDemoMode ? c_numTracksInDemo : m_trackList.Count;
		for (int i=0; i!=count; ++i)
		{
			PipeGUI_FreeplayTrackWidget trackWidget = m_trackList.GetItem(i).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
			if (trackWidget.Index == 0)
			{
				trackWidget.Index = ++m_numSelected;
			}
		}
		RefreshButtonStates();
	}
	void  OnSelectNone()
	{
		// Clean up the list
		for (int i=0; i!=m_trackList.Count; ++i) 
		{
			PipeGUI_FreeplayTrackWidget widget = m_trackList.GetItem(i).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
			widget.Index = 0;
		}
		m_numSelected = 0;
		RefreshButtonStates();
	}

	void  OnRandomise()
	{
		List<int> originalOrder = new List<int>();
		// originalOrder holds list positions in play order.
		for (int i=1; i<=m_numSelected; ++i)
		{
			for (int j=0; j!=m_trackList.Count; ++j) 
			{
				if (i == m_trackList.GetItem(j).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>().Index)
				{
					originalOrder.Add(j);
				}
			}
		}
		List<int> newOrder;
		bool different;
		do
		{
			List<int> origIndexes = new List<int>(originalOrder);
			newOrder = new List<int>();
			different = false;
			while(origIndexes.Count>0)
			{
				int newIndex = UnityEngine.Random.Range(0, origIndexes.Count);
				int item = origIndexes[newIndex];
				// different becomes true once any drawn item lands in a different place than
				// before.
				different |= item != originalOrder[newOrder.Count];
				newOrder.Add(item);
				origIndexes.RemoveAt(newIndex);
			}
		} while (!different);	// Guard against rare case of initial order == new order
		// The new order is applied by clearing and then reselecting silently, which reassigns
		// Index 1..n.
		OnSelectNone();
		foreach(int index in newOrder)
		{
			OnWidgetSelected(m_trackList.GetItem(index).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>(), false);
		}
	}

	//============================================================
	// Button handlers
	//============================================================

	private int GetNumLaps()
	{
		// For example, with m_lapCounts {3, 5, 8} and Medium selected, this returns 5.
		return m_lapCounts[(int)GetRaceLength()];
	}

	private RaceLength GetRaceLength()
	{
		return (RaceLength)m_raceLengthButton.StateNum;
	}
	private void SetRaceLength(RaceLength _length)
	{
		m_raceLengthButton.SetToggleState((int)_length);
		// Setting the length also refreshes the lap label; time of day and direction have no label
		// update here.
		OnRaceLengthChanged();
	}
	private void OnRaceLengthChanged()
	{
		SpriteText lengthText = m_raceLengthButton.GetComponentInChildren<SpriteText>();
		lengthText.Text = GetNumLaps() + Language.Get("ID_LapsButton");
	}
	private TimeOfDay GetTimeOfDay()
	{
		return (TimeOfDay)m_timeOfDayButton.StateNum;
	}
	private void SetTimeOfDay(TimeOfDay _timeOfDay)
	{
		m_timeOfDayButton.SetToggleState((int)_timeOfDay);
	}
	private TrackDirection GetTrackDirection()
	{
		return (TrackDirection)m_trackDirectionButton.StateNum;
	}
	private void SetTrackDirection(TrackDirection _direction)
	{
		m_trackDirectionButton.SetToggleState((int)_direction);
	}

	public AudioSource AudioSource
	{ 
		get { return m_audioSource; }
	}
	private string SettingsPrefix
	{ 
		// Freeplay (0) takes the first Variant name and TurnBased (1) the second, so each mode has
		// its own saved keys.
		get { return System.Enum.GetNames(typeof(RaceLayout.Variant))[(int)m_mode]; }
	}
}
