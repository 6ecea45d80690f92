/*
 * Trigger obstacle that switches from intact to destroyed visuals when a vehicle drives into it,
 * slowing the vehicle by a drag scalar chosen by that state. Start builds the intact, destroyed
 * and effect objects from prefabs as children and subscribes to race replays, which restore the
 * intact state; OnDestroy unsubscribes. The first hit plays one sound bank and starts the
 * destruction coroutine, while later hits play the other bank.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider))]
[AddComponentMenu("Track/Track Obstacle")]
public class TrackObstacle : IndexedMonoBehaviour<TrackObstacle>
{	
	public AudioBank			m_audioBank = null;
	public AudioBank			m_whenDestroyedAudioBank = null;
	public GameObject			m_intactVisualsPrefab = null;
	public GameObject			m_destroyedVisualsPrefab = null;
	public GameObject			m_transitionEffectPrefab = null;
	public bool					m_moveTransitionEffect = false;
	public float				m_intactDragScalar = 60.0f;
	public float				m_destroyedDragScalar = 60.0f;

	private RaceManager				m_raceManager = null;

	private GameObject				m_intactVisuals = null;
	private GameObject				m_destroyedVisuals = null;
	private GameObject				m_transitionEffect = null;
	private ParticleSystem			m_particleSystem = null;
	private bool					m_destroyed = false;
	private AudioPlayer				m_audioPlayer = null;	

	void Awake ()
	{
		base.Awake();
		
		// Reuses an existing AudioPlayer or adds one, so hit sounds always have a player.
		m_audioPlayer = gameObject.GetComponent<AudioPlayer>();
		if (m_audioPlayer == null)
		{
			m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		}
	}
	
	void Start ()
	{
		base.Start();

		// Create visuals
		m_intactVisuals = Instantiate( m_intactVisualsPrefab ) as GameObject;
		SetAsChild( m_intactVisuals.transform );
		
		m_destroyedVisuals = Instantiate( m_destroyedVisualsPrefab ) as GameObject;
		SetAsChild( m_destroyedVisuals.transform );
		
		m_destroyedVisuals.SetActiveRecursively(false);

		m_transitionEffect = Instantiate( m_transitionEffectPrefab ) as GameObject;
		SetAsChild( m_transitionEffect.transform );
		
		// Places the effect one unit above the obstacle's origin in local space.
		m_transitionEffect.transform.localPosition = Vector3.up;

		m_particleSystem = m_transitionEffect.GetComponent<ParticleSystem>();
		
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceReplayEvent += OnReplay;
		}
	}
	
	void OnDestroy()
	{
		base.OnDestroy();
		
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceReplayEvent -= OnReplay;
		}
	}
	
	void OnReplay( object _sender, System.EventArgs _args )
	{	
		// The coroutine is started by name, which lets it be stopped by name here before the
		// visuals are reset.
		StopCoroutine( "PlayDestruction" );
		
		m_intactVisuals.SetActiveRecursively( true );
		m_destroyedVisuals.SetActiveRecursively( false );
		
		m_destroyed = false;
	}
	
	void SetAsChild( Transform _transform )
	{
		// Keep initial rotation
		Quaternion rot = _transform.rotation;
		
		// Set parent
		_transform.parent = transform;
		_transform.localRotation = rot;
		_transform.localPosition = Vector3.zero;
	}
	
	// Kart has reached us
	void OnTriggerEnter( Collider collider )
	{
		// Vehicles are found on the root of the collider's hierarchy, so hits on child colliders
		// count, and other objects are ignored.
		PhysicsVehicle	vehicle = collider.transform.root.GetComponent<PhysicsVehicle>();
		if (vehicle != null)
		{
			float		scalar = (m_destroyed) ? m_destroyedDragScalar : m_intactDragScalar;
			vehicle.TriggerObstacleHit( this, scalar );
			TriggerCollision( vehicle );
		}
	}
	
	public void TriggerCollision( Vehicle vehicle )
	{
		bool valid_vehicle_visuals = (vehicle.Visuals != null);
		
		if (!m_destroyed)
		{
			m_destroyed = true;

			if (valid_vehicle_visuals && m_audioBank != null)
			{
				m_audioPlayer.PlayRandomClip( m_audioBank, vehicle.Visuals.VolumeScale, 1f );
			}
			
			StartCoroutine( "PlayDestruction" );
		}
		else if (valid_vehicle_visuals && m_whenDestroyedAudioBank != null)
		{
			m_audioPlayer.PlayRandomClip( m_whenDestroyedAudioBank, vehicle.Visuals.VolumeScale, 1f );
		}
		
		// When set, the effect jumps to the vehicle's position and stays there until another hit
		// moves it.
		if (m_moveTransitionEffect)
		{
			m_transitionEffect.transform.position = vehicle.Position;
		}
		m_particleSystem.Play();
	}

	IEnumerator PlayDestruction()
	{		
		ParticleSystem	particleSystem = m_transitionEffect.GetComponent<ParticleSystem>();
		particleSystem.Play();
		
		// The short wait lets the particles start before the visuals swap.
		yield return YieldCache.WaitForSeconds( 0.1f );

		m_intactVisuals.SetActiveRecursively( false );
		m_destroyedVisuals.SetActiveRecursively( true );
	}
	
}
