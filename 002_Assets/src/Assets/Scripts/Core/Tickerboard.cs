/*
 * Runs a race-start countdown. Countdown plays the event clip on this object and the visual clip
 * on the "Tickerboard" child, and fades in with transition 0. Animation events on the clip call
 * PlayAudio, FireJetSteams and StartRace. StartRace sets m_allowStart, which ends Countdown's wait
 * and starts EndSequence; that plays transition 1 and then hides the visuals and jet streams. A
 * tickerboard with no parent starts a fast countdown on its own from Start.
 */
using UnityEngine;
using System.Collections;

public class Tickerboard : MonoBehaviour
{

	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Scene links ------------------------------
	public GameObject[]	m_jetStreams;

	/// <summary>
	/// Time in seconds that both clips jump to when Countdown is asked for a fast start.
	/// </summary>
	public float		m_fastStartTime;

	//--------------- Material ---------------------------------
	public Material m_tickerboardMaterial;
	public Material m_jetstreamMaterial;

	//============================================================
	// Variables
	//============================================================
	private Animation 	m_visualsAnim;
	private TransitionPlayer	m_transitions;
	/// <summary>
	/// Cleared at each Countdown and set only by the StartRace animation event.
	/// </summary>
	private bool 		m_allowStart;
	private AudioPlayer	m_audioPlayer;

	//============================================================
	// Unity hooks
	//============================================================

	void Start () 
	{
		m_visualsAnim = transform.FindChild("Tickerboard").animation;
		m_transitions = GetComponent<TransitionPlayer>();
		m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		// The visuals and jet streams stay hidden until a countdown runs.
		m_visualsAnim.gameObject.SetActiveRecursively(false);
		ActivateJetStreams(false);
		if (StandAlone)
		{
			StartCoroutine(Countdown(true));
		}
		// The jet stream material gets the higher queue, so it draws after the tickerboard.
		m_tickerboardMaterial.renderQueue = 4000;
		m_jetstreamMaterial.renderQueue = 4001;
	}

	//============================================================
	// Public interface
	//============================================================

	//-------------------------------------------
	//! Starts the countdown animation sequence.
	//-------------------------------------------
	public IEnumerator Countdown(bool _fast)
	{
		// Start tickerboard and contents animation
		gameObject.SetActiveRecursively(true);
		ActivateJetStreams(false);
		m_allowStart = false;
		// Both clips move to the same time, so the events stay in step with the visuals.
		if (_fast)
		{
			animation["TickerboardEvents"].time = m_fastStartTime;
			m_visualsAnim["TickerboardAnim"].time = m_fastStartTime;
		}
		animation.Play();
		m_visualsAnim.Play();
		// Start transition to white
		m_transitions.Play(0);
		// Wait for the start signal
		while(!m_allowStart)
		{
			yield return null;
		}
		// Start animation end sequence 
		StartCoroutine(EndSequence());
	}

	/// <summary>
	/// Stops both clips and every coroutine on this component, including a running EndSequence;
	/// nothing is hidden here.
	/// </summary>
	public void AbortCountdown()
	{
		animation.Stop();
		m_visualsAnim.Stop();
		StopAllCoroutines();
	}

	private IEnumerator EndSequence()
	{
		// Transition away
		EZTransition transition = m_transitions.Play(1);
		// The visuals are hidden only after the outgoing transition has finished.
		while(transition.IsRunning())
		{
			yield return null;
		}
		// Deactivate
		m_visualsAnim.gameObject.SetActiveRecursively(false);
		ActivateJetStreams(false);
	}

	//============================================================
	// Animation event handlers
	//============================================================

	void PlayAudio( AudioClip _clip )
	{
		m_audioPlayer.Play(_clip);
	}
	void  FireJetSteams()
	{
		ActivateJetStreams(true);
	}
	void  StartRace()
	{
		m_allowStart = true;
	}

	//============================================================
	// Functions
	//============================================================


	private void ActivateJetStreams(bool _active)
	{
		foreach (GameObject jetStream in m_jetStreams)
		{
			jetStream.SetActiveRecursively(_active);
		}
	}
	private bool StandAlone { get { return transform.parent == null; } }
}
