/*
 * Tints and plays the attached particle system in the winning vehicle's bright colour when the
 * race manager raises its race-complete event. It subscribes in Start and unsubscribes in
 * OnDestroy, and it reacts only to race-position and heads-up objectives.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[AddComponentMenu("Graphics/Finish Particle System")]
public class FinishParticleSystem : MonoBehaviour
{
	private ParticleSystem m_particleSystem;

	private RaceManager m_raceManager = null;

	// Use this for initialization
	void Awake()
	{
		// Caches the ParticleSystem that RequireComponent guarantees on this object.
		m_particleSystem = particleSystem;
	}

	// Use this for initialization
	void Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>( "RaceControl" );
		if( m_raceManager != null )
		{
			m_raceManager.OnRaceCompleteEvent += OnRaceComplete;
		}
	}

	void OnDestroy()
	{
		if( m_raceManager != null )
		{
			m_raceManager.OnRaceCompleteEvent -= OnRaceComplete;
		}
	}

	private void OnRaceComplete(object _sender, System.EventArgs _args)
	{
		if( m_raceManager == null )
		{
			return;
		}

		// Only these two objectives have a finishing order to celebrate; other objectives leave
		// the system idle.
		if( m_raceManager.CurrentRace.m_objective == RaceEvent.ObjectiveType.RacePosition
		   || m_raceManager.CurrentRace.m_objective == RaceEvent.ObjectiveType.HeadsUp )
		{
			for( int i=0; i<m_raceManager.NumRacers; ++i )
			{
				// Position 0 is first place; the loop stops at the first racer found there.
				if( m_raceManager.GetVehicleRacePosition( i ) == 0 )
				{
					// This is the winning vehicle
					Vehicle winningVehicle = m_raceManager.GetVehicle( i );
					m_particleSystem.startColor = winningVehicle.BrightColour;
					m_particleSystem.Play();
					break;
				}
			}
		}
	}

}
