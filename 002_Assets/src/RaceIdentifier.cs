using UnityEngine;

public enum RacePosition
{
	Main,
	Symbol
}

[AddComponentMenu("GUI/Race Identifier")]
[RequireComponent( typeof(Animation) )]
public class RaceIdentifier : MonoBehaviour
{
	private const string c_fadeIn  = "AnimatedArrow";
	private const string c_fadeInQuick = "AnimatedArrowQuick";
	private const string c_fadeOut = "AnimatedArrowFadeOut";
	private const string c_idle = "AnimatedArrowIdle";

	private RaceManager m_raceManager;

	/// <summary>
	/// Initialise with data about our race
	/// </summary>
	public void Init( RaceManager _raceManager, bool _quick )
	{
		if ( _quick )
		{
			animation.Play( c_fadeInQuick );
		}
		else
		{
			AnimationClip fadeInClip = animation.GetClip( c_fadeIn );
			animation.Play( c_fadeIn );
			// Only the slow fade-in is followed by the idle clip, started once the fade-in clip
			// has had its full length.
			Invoke( "Idle", fadeInClip.length );
		}

		// Listen for end of race
		m_raceManager = _raceManager;
		// Launch fades the marker out; replay or abort destroys it at once.
		m_raceManager.OnRaceLaunchEvent += FadeOnEvent;
		m_raceManager.OnRaceReplayEvent += KillOnEvent;
		m_raceManager.OnRaceAbortedEvent += KillOnEvent;
	}

	/// <summary>
	/// m_raceManager is still null if Init never ran, so nothing is unsubscribed.
	/// </summary>
	public void OnDestroy()
	{
		// Make sure no events listen as we're about to die
		if( m_raceManager != null )
		{
			m_raceManager.OnRaceLaunchEvent -= FadeOnEvent;
			m_raceManager.OnRaceReplayEvent -= KillOnEvent;
			m_raceManager.OnRaceAbortedEvent -= KillOnEvent;
		}
	}

	private void KillOnEvent( object _sender, System.EventArgs _args )
	{
		Destroy( gameObject );
	}

	private void FadeOnEvent( object _sender, System.EventArgs _args )
	{
		AnimationClip fadeInClip = animation.GetClip( c_fadeOut );
		animation.Play( c_fadeOut );

		// Make sure the idle animation doesn't cut off the fade out animation
		CancelInvoke();
		// CancelInvoke with no arguments cancels every pending Invoke on this component, including
		// a pending Idle.
		Invoke( "FadedOut", fadeInClip.length );
	}

	private void Idle()
	{
		animation.Play( c_idle, AnimationPlayMode.Mix );
	}

	private void FadedOut()
	{
		Destroy( gameObject );
	}
}
