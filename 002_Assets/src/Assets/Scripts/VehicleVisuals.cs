/*
 * Drives the look and sound of one Vehicle: chassis material and transparency, shadows, the
 * coloured trail, the grapple rope, snow spray, skid and oil marks, particle bursts and audio
 * clips. Awake caches the transform, then Init binds a Vehicle, creates the meshes and emitters,
 * and subscribes handlers to the vehicle's events; OnDestroy unsubscribes and destroys what Init
 * created. Each physics step VehicleFixedUpdate advances state such as rope length proportion,
 * spray force, proximity and alpha, and VehicleUpdate turns that state into geometry,
 * interpolating across the last fixed steps. Both update methods dereference the vehicle and
 * renderer that Init sets, so Init must run first.
 */
using UnityEngine;
using System.Collections;

public class VehicleVisuals : MonoBehaviour {

	/// <summary>
	/// Write-only switch; when false VehicleUpdate passes a null camera onward, so the rope is
	/// always treated as visible and trail heads get no camera to cull against.
	/// </summary>
	public bool EnableFrustumCulling { set { m_enableFrustumCulling = value; } }

	/// <summary>
	/// Spray force moves at most 2.5 per second toward its target, so a full spray decays to
	/// nothing in 0.4 s.
	/// </summary>
	private const float c_snowSprayFadeRate = 2.5f;
	private const float c_snowSprayForceClip = 10.0f; // the amount of lateral force before we can start applying snow spray alpha
	/// <summary>
	/// Worked example: a grapple force of 40 gives (40 - 10) / 60 = 0.5, which VehicleFixedUpdate
	/// squares to a target spray force of 0.25.
	/// </summary>
	private const float c_snowSprayForceScale = 1.0f / 60.0f; // the scale of the lateral force effect once past the threshold
	private const float c_snowSprayAlphaScale = 1.2f;

	private const float c_snowSpraySegmentTime = 0.02f;
	/// <summary>
	/// Below this spray alpha the spray head is drawn with no width and a transparent colour.
	/// </summary>
	private const float c_snowSprayAlphaThreshold = 0.01f;
	private const float c_snowSprayWidth = 1.75f;
	private const float c_snowSprayUpOffset = 0.1f;
	private const float c_snowSpraySideOffset = 2.0f;
	private const int c_snowSpraySegmentCount = 20;

	/// <summary>
	/// Hysteresis for spray skid marks: a new mark needs alpha above 0.4, but a running mark
	/// continues while alpha stays above 0.2.
	/// </summary>
	private const float c_skidMarkAlphaThreshold = 0.4f;
	private const float c_skidMarkAlphaThresholdSkidding = 0.2f;
	/// <summary>
	/// Seconds over which an ended skid or oil mark fades out.
	/// </summary>
	private const float c_skidMarkFadeTime = 5.0f;
	private const float c_skidMarkWidth = 0.4f;
	private const float c_skidMarkUpOffset = 0.05f;
	private const float c_skidMarkSegmentSize = 1.0f;

	/// <summary>
	/// Particle count handed to the Rope; OnBatteringRam also uses it as its spark count.
	/// </summary>
	private const int c_numRopeParticles = 16;
	private const bool c_ropeSimEnabled = true;

	private const float c_humanVolumeScale = 1.0f;
	private const float c_nonHumanVolumeScale = 0.3f;

	/// <summary>
	/// Together these drive DeployTrailAnim: over 0.5 s the trail is stretched to 1% of its full
	/// length, fully transparent.
	/// </summary>
	private const float c_trailDeployTime = 0.5f;
	private const float c_trailDeployAmount = 0.01f;
	private const float c_trailDeployAlpha = 0.0f;

	private const float s_shadowAlpha = 0.5f;
	private const float s_trailAlpha = 0.5f;
	
	/// <summary>
	/// Trail UV rect for colour index 0; Init shifts x by c_trailRectXOffset per colour index to
	/// pick that colour's strip.
	/// </summary>
	private static Rect c_trailUVRect = new Rect( 0.0f, 3.0f/64.0f, 0.2266f, 58.0f/64.0f );
	private static float c_trailRectXOffset = 0.2031f;
	private static Color c_miniRewardColour = new Color( 0.4f, 0.6f, 1.0f, 1.0f );

	/// <summary>
	/// Share of the trail colour that ignores scene lighting; the rest is multiplied by the sampled
	/// ambient colour.
	/// </summary>
	public float m_trailEmissiveAmount = 0.5f;

	private Transform m_transform = null;
	private Vehicle m_vehicle = null;
	/// <summary>
	/// ANDed with the fixed-step distributor flags: a mask of 0 lets track snow particles run every
	/// step, while low particle detail sets 1 so they run only on steps whose bit 0 is clear.
	/// </summary>
	private int m_trackParticleDistributorMask = 0;

	/// <summary>
	/// Shortest absolute track distance to another live vehicle; float.MaxValue when none
	/// qualifies, and updated only for local human or ghost vehicles.
	/// </summary>
	private float m_proximity = float.MaxValue;
	/// <summary>
	/// Every other Vehicle in the scene at Init time, used only by ProximityUpdate.
	/// </summary>
	private Vehicle[] m_otherVehicles = null;

	private bool m_enableFrustumCulling = true;

	private Renderer m_chassisRenderer = null;
	/// <summary>
	/// Requested overall opacity, set through Alpha and applied on the next AlphaUpdate.
	/// </summary>
	private float m_alpha = 1.0f;
	private float m_distAlpha = 1.0f;
	/// <summary>
	/// Alpha stamped on new trail head segments in VehicleUpdate.
	/// </summary>
	private float m_trailAlpha = 1.0f;
	/// <summary>
	/// Last alpha written to the material; starting at 0 makes the first AlphaUpdate with alpha 1
	/// write material, shadow and trail values.
	/// </summary>
	private float m_materialAlpha = 0.0f;
	/// <summary>
	/// The chassis shader as loaded, captured before the material is copied so AlphaUpdate can
	/// switch back to it when alpha returns to 1.
	/// </summary>
	private Shader m_opaqueShader = null;
	private LightmapSampler m_lightmapSampler = null;

	private Shadow m_shadow = null;
	private ShadowBlob m_shadowBlob = null;
	/// <summary>
	/// Inverted vehicle shadow colour scaled by 0.7, then multiplied by the shadow alpha in
	/// SetShadowAlpha.
	/// </summary>
	private Color m_shadowBlend = Color.white;

	/// <summary>
	/// Fade level of the player identifier, moved toward 0 or 1 in VehicleUpdate.
	/// </summary>
	private float m_proximityAlpha = 0.0f;
	private PlayerIdentifier m_playerIdentifier = null;

	private Rect m_trailUVRect = new Rect();
	public Rect m_grappleUVRect;
	public Vector3 m_grappleGunOffset = Vector3.zero;
	/// <summary>
	/// x lifts the trail start above the pivot; y moves it along the vehicle's forward axis, so
	/// -1.5 starts it behind the vehicle.
	/// </summary>
	public Vector2 m_trailOffset = new Vector3( 0.1f, -1.5f );
	public float m_trailSegmentSize = 0.5f;
	public float m_trailWidth = 1.0f;
	public int m_trailSegmentCount = 20;
	public bool m_enableTrailColour = true;
	private TrailMesh m_trail = null;
	private TrailMesh m_trailShadow = null;
	/// <summary>
	/// Becomes true when DeployTrailAnim finishes; until then VehicleUpdate leaves the trail alone.
	/// </summary>
	private bool m_trailDeployed = false;
	private Color m_trailShadowBlend = Color.white;
	/// <summary>
	/// World offset from trail to trail shadow, taken from the main light's flattened direction
	/// when one exists.
	/// </summary>
	private Vector3 m_trailShadowOffset = Vector3.zero;

	/// <summary>
	/// Handle of the mini reward shock particle in RenderSettings; -1 means none is live.
	/// </summary>
	private int m_miniRewardParticleId = -1;

	private Vector3 m_grapplePointPos = Vector3.zero;
	private float m_grapplePointRadius = 0.0f;
	/// <summary>
	/// Rope length proportion in 0..1 at the current fixed step; the two older copies let
	/// VehicleUpdate interpolate between steps.
	/// </summary>
	private float m_grappleLengthProp = 0.0f;
	private float m_grappleLengthPropOld1 = 0.0f;
	private float m_grappleLengthPropOld2 = 0.0f;
	private Rope m_rope = null;
	private LineMesh m_ropeLine = null;
	private GameObject m_ropeLineGO = null;

	private ParticleEmitter m_collisionParticleEmitter = null;
	private ParticleEmitter m_sparksParticleEmitter = null;
	private ParticleEmitter m_miniRewardSparksParticleEmitter = null;
	private ParticleEmitter m_miniRewardSparksReversedParticleEmitter = null;
	private ParticleEmitter m_launchSteamEmitter = null;
	private ParticleSys m_launchSteamParticleSys = null;

	private ParticleEmitter m_snowBlastParticleEmitter = null;
	private ParticleSys m_snowBlastParticleSys = null;

	private TrailMesh m_snowSpray = null;
	private SimpleAtlas m_snowSprayAtlas = null;
	/// <summary>
	/// Spray strength in 0..1, eased toward a target in VehicleFixedUpdate and read by
	/// VehicleUpdate and the skid mixer.
	/// </summary>
	private float m_snowSprayForce = 0.0f;
	/// <summary>
	/// Front wheel the spray and its skid mark come from; Invalid until the first grapple picks a
	/// side.
	/// </summary>
	private VehicleTypes.Wheel m_snowSpraySide = VehicleTypes.Wheel.Invalid;

	private SkidMarkManager m_skidMarkManager = null;
	private SkidMark m_currentSkidMark = null;
	private SkidMark m_currentOilSlickMark = null;
	/// <summary>
	/// Front wheel the oil mark is laid under, chosen by which side the slick was on.
	/// </summary>
	private VehicleTypes.Wheel m_currentOilSlickSide = VehicleTypes.Wheel.Invalid;

	public AudioBank m_grappleBank = null;
	public AudioBank m_crashBank = null;
	public AudioBank m_recoilBank = null;
	public AudioBank m_wallCrashBank = null;
	public AudioBank m_miniRewardDeployedBank = null;
	public AudioBank m_miniRewardAcquiredBank = null;
	public AudioBank m_miniRewardReleasedBank = null;
	public AudioBank m_boostBank = null;
	public AudioBank m_catchAudioBank = null;
	private AudioPlayer m_audioPlayer = null;
	private SkidMixer m_skidMixer = null;
	/// <summary>
	/// Audio volume multiplier: 0.3 for vehicles whose ScaleAudioVolume is set, otherwise 1.0.
	/// </summary>
	private float m_volumeScale = 1.0f;

	public GameObject m_explosionPrefab = null;
	public GameObject m_collisionPrefab = null;
	public GameObject m_sparksPrefab = null;
	public GameObject m_miniRewardSparksPrefab = null;
	public GameObject m_miniRewardSparksReversedPrefab = null;
	public GameObject m_headlightPrefab = null;
	public GameObject m_launchSteamPrefab = null;
	public GameObject m_snowBlastPrefab = null;
	public GameObject m_shieldParticlePrefab = null;
	public GameObject m_catchParticlePrefab = null;

	private GrappleSteamRenderer m_grappleSteamRenderer = null;

	/// <summary>
	/// Carried mini reward count; deploying, dropping and collecting change it and it sets trickle
	/// and burst sizes.
	/// </summary>
	private int m_numMiniRewards = 0;
	/// <summary>
	/// Seconds left of the shadow blob glow pulse, started at 0.75 by TriggerMiniReward.
	/// </summary>
	private float m_miniRewardTime = 0.0f;
	/// <summary>
	/// Seconds left of boost sparks after a deploy, counted down each fixed step.
	/// </summary>
	private float m_miniRewardBoostReleaseTime = 0.0f;

	private ObscuredRenderer m_obscuredRenderer = null;

	/// <summary>
	/// Global switch read only when Init runs, so changing it later does not affect existing
	/// vehicles.
	/// </summary>
	public static bool s_renderTrailShadows = true;

	public Shader m_ghostShader;
	public Shader m_alphaShader;



	private bool RenderSnowSpray { get { return true; } }
	private bool RenderSkidmarks { get { return true; } }
	private bool RenderRope { get { return true; } }
	private bool RenderCollisions { get { return true; } }
	/// <summary>
	/// Non-competitive vehicles get no trail, so m_trail stays null and every trail step is
	/// skipped.
	/// </summary>
	private bool RenderTrail { get { return !m_vehicle.NonCompetitive; } }
	private bool RenderShadow { get { return true; } }
	private bool RenderShadowBlob { get { return true; } }
	private bool RenderTrailShadow { get { return s_renderTrailShadows; } }

	public float VolumeScale { get { return m_volumeScale; } }

	public Vector3 Position { get { return m_transform.position; } }

	/// <summary>
	/// Falls back to white before Init has added the lightmap sampler.
	/// </summary>
	public Color CoarseLighting
	{
		get
		{
			if( m_lightmapSampler != null )
			{
				return m_lightmapSampler.CoarseLighting;
			}
			return Color.white;
		}
	}

	/// <summary>
	/// Set by the visibility callbacks forwarded from a child; it starts false, so spray force and
	/// track snow particles wait until the first visible callback.
	/// </summary>
	public bool IsVisible { get; private set; }

	public float Alpha { set { m_alpha = value; } }
	
	/// <summary>
	/// Runs before Init, so Init can rely on the cached transform, the audio player and the
	/// obscured renderer lookup.
	/// </summary>
	void Awake()
	{
		m_transform = transform;
		m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		
		m_obscuredRenderer = gameObject.GetComponentInChildren<ObscuredRenderer>();
	}
	
	// Use this for initialization
	public void Init( Vehicle _vehicle )
	{
		m_vehicle = _vehicle;

		// Ghosts hide the obscured renderer object entirely.
		if(m_vehicle.IsGhost && m_obscuredRenderer != null)
		{
			m_obscuredRenderer.gameObject.active = false;	
		}
				
		// The chassis is the renderer on the child carrying SendVisibilityUpwards, the same child
		// that reports visibility back here.
		m_chassisRenderer = GameObjectUtils.GetComponentInChildren<SendVisibilityUpwards>( gameObject ).renderer;
		
		m_opaqueShader = m_chassisRenderer.sharedMaterial.shader;
		// Copying the material makes the colour offset, alpha and shader swaps below apply to this
		// vehicle alone rather than to every user of the shared asset.
		m_chassisRenderer.sharedMaterial = Instantiate( m_chassisRenderer.sharedMaterial ) as Material;

		if(m_vehicle.IsGhost) {
			m_chassisRenderer.sharedMaterial.shader = m_ghostShader;
		}
		
		// select the colour
		Material material = m_chassisRenderer.sharedMaterial;
		// Each colour index selects a quarter of the texture's U range; index 2 gives an offset of
		// 0.5.
		material.SetFloat( "_UOffset", ((float)m_vehicle.ColourIndex)*0.25f );
		
		// shadow
		m_shadowBlend = Color.white;
		RenderSettings renderSettings = SceneSettings.RenderSettings;
		if( renderSettings )
		{
			// The RGB is inverted, and the whole colour including alpha is then scaled by 0.7: a
			// shadow colour of (0.2, 0.3, 0.4, 1) becomes (0.56, 0.49, 0.42, 0.7).
			m_shadowBlend = renderSettings.m_vehicleShadowColour;
			m_shadowBlend.r = 1.0f - m_shadowBlend.r;
			m_shadowBlend.g = 1.0f - m_shadowBlend.g;
			m_shadowBlend.b = 1.0f - m_shadowBlend.b;
		}
		m_shadowBlend *= 0.7f;
		m_trailShadowBlend = m_shadowBlend;

		// Low particle detail halves the rate of track snow particles through the distributor
		// mask.
		if( PlatformSettings.ParticleEffects == PlatformSettings.ParticleDetail.Low )
		{
			m_trackParticleDistributorMask = 1;
		}

		if( RenderShadow )
		{
			m_shadow = gameObject.AddComponent<Shadow>();
			// Negative colour indices are clamped to 0 for the shadow, blob and identifier slots.
			m_shadow.Index = Mathf.Max( m_vehicle.ColourIndex, 0 );
			m_shadow.Renderer = m_chassisRenderer;
		}
		// Ghost vehicles get a projected shadow but no blob.
		if( RenderShadowBlob && !m_vehicle.IsGhost)
		{
			m_shadowBlob = gameObject.AddComponent<ShadowBlob>();
			m_shadowBlob.Index = Mathf.Max( m_vehicle.ColourIndex, 0 );
		}
		// player identifier
		if( m_vehicle.IsLocalHuman && Settings.HighlightPlayer )
		{
			m_playerIdentifier = gameObject.AddComponent<PlayerIdentifier>();
			m_playerIdentifier.Index = Mathf.Max( m_vehicle.ColourIndex, 0 );
		}

		// trail
		if( RenderTrail )
		{
			m_trailUVRect = c_trailUVRect;
			// For colour index 2 the strip starts at x = 2 * 0.2031 = 0.4062.
			m_trailUVRect.x += c_trailRectXOffset*m_vehicle.ColourIndex;

			m_trail = TrailMesh.Create( m_transform.position, m_trailUVRect, m_enableTrailColour ? m_vehicle.Colour : Color.white, m_trailSegmentCount );
			m_trail.renderer.sharedMaterial = (Material) Resources.Load( "Materials/TrailGrapple" );

			if( RenderTrailShadow )
			{
				// The shadow trail always uses the colour-0 strip, since it is tinted by the
				// shadow blend instead.
				Rect shadowRect = new Rect( 0.0f, 3.0f/64.0f, 0.2266f, 58.0f/64.0f );
				m_trailShadow = TrailMesh.Create( m_transform.position, shadowRect, m_trailShadowBlend, m_trailSegmentCount );
				m_trailShadow.renderer.sharedMaterial = (Material) Resources.Load( "Materials/TrailGrappleShadow" );

				// Default shadow direction when no object is tagged MainLight; otherwise the
				// light's forward times 1.25 with its height removed.
				m_trailShadowOffset = new Vector3( 0.5f, -0.05f, -0.5f );
				GameObject mainLight = GameObject.FindGameObjectWithTag( "MainLight" );
				if( mainLight != null )
				{
					m_trailShadowOffset = mainLight.transform.forward * 1.25f;
					m_trailShadowOffset.y = 0.0f;
				}
			}
		}

		if( RenderSnowSpray )
		{
			m_snowSprayAtlas = (SimpleAtlas) Resources.Load( "Atlases/SnowSprayAtlas" );
			// The spray mesh starts on atlas frame 0, and the animator then plays the atlas
			// animation over it.
			m_snowSpray = TrailMesh.Create( m_transform.position, m_snowSprayAtlas.GetFrameUVRect( 0 ), Color.white, c_snowSpraySegmentCount );
			m_snowSpray.renderer.sharedMaterial = (Material) Resources.Load( "Materials/SnowSpray" );

            LineMeshAnimator animator = m_snowSpray.gameObject.AddComponent<LineMeshAnimator>();
			animator.SetAtlas( m_snowSprayAtlas );
			animator.PlayAnimation( 0 );
		}

		if( RenderSkidmarks )
		{
			m_skidMarkManager = SkidMarkManager.Get();
		}

		if( RenderRope )
		{
			m_rope = new Rope( c_numRopeParticles );

			int numRopeLineParticles = ( m_rope == null ) ? 2 : c_numRopeParticles;
			// The rope line uses the inspector-set grapple UV rect and shares the grapple trail
			// material.
			m_ropeLine = LineMesh.Create ( m_transform.position, m_grappleUVRect, Color.white, numRopeLineParticles );
			m_ropeLine.renderer.sharedMaterial = (Material) Resources.Load( "Materials/TrailGrapple" );
			m_ropeLineGO = m_ropeLine.gameObject;
		}

		if( RenderCollisions )
		{
			SharedParticles sharedParticles = SharedParticles.Get();
			// Emitters come from the shared pool keyed by prefab, so several vehicles can use the
			// same emitter.
			m_collisionParticleEmitter = sharedParticles.GetEmitter ( m_collisionPrefab );
			m_sparksParticleEmitter = sharedParticles.GetEmitter ( m_sparksPrefab );
			m_miniRewardSparksParticleEmitter = sharedParticles.GetEmitter ( m_miniRewardSparksPrefab );
			m_miniRewardSparksReversedParticleEmitter = sharedParticles.GetEmitter ( m_miniRewardSparksReversedPrefab );

			m_launchSteamEmitter = sharedParticles.GetEmitter ( m_launchSteamPrefab );
			m_launchSteamParticleSys = m_launchSteamEmitter.gameObject.GetComponent<ParticleSys>();

			m_snowBlastParticleEmitter = sharedParticles.GetEmitter( m_snowBlastPrefab );
			m_snowBlastParticleSys = m_snowBlastParticleEmitter.gameObject.GetComponent<ParticleSys>();
		}

		// Two headlights are made only in night scenes, for vehicles that use them, parented to
		// this transform either side of centre and 1.2 units ahead.
		if( SceneSettings.RenderSettings.m_night && m_headlightPrefab != null && m_vehicle.UsesHeadlights )
		{
			GameObject leftHeadlight = Instantiate( m_headlightPrefab ) as GameObject;
			if( leftHeadlight != null )
			{
				leftHeadlight.transform.parent = transform;
				leftHeadlight.transform.localPosition = new Vector3( -0.5f, c_nonHumanVolumeScale, 1.2f );
				leftHeadlight.transform.localRotation = Quaternion.identity;
			}
			GameObject rightHeadlight = Instantiate( m_headlightPrefab ) as GameObject;
			if( rightHeadlight != null )
			{
				rightHeadlight.transform.parent = transform;
				rightHeadlight.transform.localPosition = new Vector3( 0.5f, c_nonHumanVolumeScale, 1.2f );
				rightHeadlight.transform.localRotation = Quaternion.identity;
			}
		}

		// lighting
		m_lightmapSampler = gameObject.AddComponent<LightmapSampler>();
		
		m_grappleSteamRenderer = GrappleSteamRenderer.Get();

		// Without a RaceControl object the trail deploys at once; with one, RaceEvent_Launch
		// deploys it at the start of the race.
		if( GameObject.FindWithTag( "RaceControl" ) == null )
		{
			DeployTrail( c_trailDeployTime, c_trailDeployAmount );
		}

		// OnEnable runs before Init and skips the mixer while m_vehicle is null, so Init does the
		// first registration here.
		if( m_skidMixer == null )
		{
			m_skidMixer = SkidMixer.Get();
			m_skidMixer.AddClient( this, m_vehicle.IsLocalHuman );
		}

		m_volumeScale = m_vehicle.ScaleAudioVolume ? c_nonHumanVolumeScale : c_humanVolumeScale;

		// events
		m_vehicle.OnGrappleEvent += OnGrapple;
		m_vehicle.OnGrappleReleaseEvent += OnGrappleRelease;
		m_vehicle.OnOilSlickEvent += OnOilSlick;
		m_vehicle.OnDeathEvent += OnDeath;
		m_vehicle.OnBoostEvent += OnBoost;
		m_vehicle.OnCollectMiniReward += OnCollectMiniReward;
		m_vehicle.OnDropMiniReward += OnDropMiniReward;
		m_vehicle.OnDeployMiniReward += OnDeployMiniReward;
		m_vehicle.OnShieldEvent += OnShield;
		m_vehicle.OnSurroundCollisionEvent += OnSurroundCollision;
		m_vehicle.OnTrackCollisionEvent += OnTrackCollision;
		m_vehicle.OnVehicleCollisionEvent += OnVehicleCollision;
		m_vehicle.OnBatteringRamEvent += OnBatteringRam;

		// binding
		Vehicle[] allVehicles = FindObjectsOfType( typeof( Vehicle ) ) as Vehicle[];
		m_otherVehicles = new Vehicle[allVehicles.Length - 1];
		int vehicleCount = 0;
		for( int v = 0; v != allVehicles.Length; ++v )
		{
			Vehicle otherVehicle = allVehicles[ v ];
			if( otherVehicle != m_vehicle )
			{
				m_otherVehicles[ vehicleCount++ ] = otherVehicle;
			}
		}

		// Applies the starting alpha right away instead of waiting for the first distributed fixed
		// step.
		AlphaUpdate( 1.0f );

		if( m_obscuredRenderer != null ) {
			// The obscured view is tinted with the vehicle's bright colour when that object has
			// AddColourToMesh.
			AddColourToMesh addColour = m_obscuredRenderer.GetComponent<AddColourToMesh>();
			if(addColour != null) {
				addColour.m_colour = m_vehicle.BrightColour;
			}
		}
	}

	/// <summary>
	/// Meshes live on their own game objects, so they are re-shown here; the mixer is re-registered
	/// only once Init has set the vehicle.
	/// </summary>
	void OnEnable()
	{
		if( m_trail != null )
		{
			m_trail.gameObject.active = true;
		}
		if( m_trailShadow != null )
		{
			m_trailShadow.gameObject.active = true;
		}
		if( m_snowSpray != null )
		{
			m_snowSpray.gameObject.active = true;
		}
		if( m_ropeLineGO != null )
		{
			m_ropeLineGO.active = true;
		}
		if( m_vehicle != null && m_skidMixer == null )
		{
			m_skidMixer = SkidMixer.Get();
			m_skidMixer.AddClient( this, m_vehicle.IsLocalHuman );
		}
	}

	/// <summary>
	/// Ending open marks lets them fade over c_skidMarkFadeTime instead of staying half-built while
	/// the component is off.
	/// </summary>
	void OnDisable()
	{
		if( m_trail != null )
		{
			m_trail.gameObject.active = false;
		}
		if( m_trailShadow != null )
		{
			m_trailShadow.gameObject.active = false;
		}
		if( m_snowSpray != null )
		{
			m_snowSpray.gameObject.active = false;
		}
		if( m_ropeLineGO != null )
		{
			m_ropeLineGO.active = false;
		}

		if( m_skidMixer != null )
		{
			m_skidMixer.RemoveClient( this );
			m_skidMixer = null;
		}

		if( m_currentSkidMark != null )
		{
			m_currentSkidMark.End ( c_skidMarkFadeTime );
			m_currentSkidMark = null;
		}

		if( m_currentOilSlickMark != null )
		{
			m_currentOilSlickMark.End ( c_skidMarkFadeTime );
			m_currentOilSlickMark = null;
		}
	}
	
	void OnDestroy()
	{
		// cleanup events
		if(m_vehicle != null) {
			m_vehicle.OnGrappleEvent -= OnGrapple;
			m_vehicle.OnGrappleReleaseEvent -= OnGrappleRelease;
			m_vehicle.OnOilSlickEvent -= OnOilSlick;
			m_vehicle.OnDeathEvent -= OnDeath;
			m_vehicle.OnBoostEvent -= OnBoost;
			m_vehicle.OnCollectMiniReward -= OnCollectMiniReward;
			m_vehicle.OnDropMiniReward -= OnDropMiniReward;
			m_vehicle.OnDeployMiniReward -= OnDeployMiniReward;
			m_vehicle.OnShieldEvent -= OnShield;
			m_vehicle.OnSurroundCollisionEvent -= OnSurroundCollision;
			m_vehicle.OnTrackCollisionEvent -= OnTrackCollision;
			m_vehicle.OnVehicleCollisionEvent -= OnVehicleCollision;
			m_vehicle.OnBatteringRamEvent -= OnBatteringRam;
		}
		
		// Uses Unity's object truth test, which also treats a destroyed mixer as absent.
		if( m_skidMixer ) {
			m_skidMixer.RemoveClient( this );
			m_skidMixer = null;
		}
		
		if( m_trail != null )
		{
			m_trail.Destroy();
			m_trail = null;
		}
		if( m_trailShadow != null )
		{
			m_trailShadow.Destroy();
			m_trailShadow = null;
		}
		if( m_snowSpray != null )
		{
			m_snowSpray.Destroy ();
			m_snowSpray = null;
		}
		m_snowSprayAtlas = null;

		if( m_currentSkidMark != null )
		{
			m_currentSkidMark.End ( c_skidMarkFadeTime );
			m_currentSkidMark = null;
		}

		if( m_currentOilSlickMark != null )
		{
			m_currentOilSlickMark.End ( c_skidMarkFadeTime );
			m_currentOilSlickMark = null;
		}
		m_skidMarkManager = null;

		if( m_ropeLine != null )
		{
			m_ropeLine.Destroy();
			m_ropeLine = null;
		}

		m_lightmapSampler = null;
		m_grappleSteamRenderer = null;
		m_vehicle = null;
		m_otherVehicles = null;
	}

	/// <summary>
	/// _distributor carries ObjectDistributor flags; work that can run at a lower rate is done only
	/// on steps where the FixedUpdate0 bit is clear.
	/// </summary>
	public void VehicleFixedUpdate( int _distributor )
	{
		TrackSpline trackSpline = m_vehicle.CurrentTrackSpline;
		TrackHub trackHub = m_vehicle.CurrentTrackHub;

		// boost release
		m_miniRewardBoostReleaseTime -= Time.deltaTime;
		if( m_miniRewardBoostReleaseTime > 0.0f )
		{
			MiniRewardBoostUpdate();
		}
		else
		{
			m_miniRewardBoostReleaseTime = 0.0f;
		}
		
		// shadow
		if( m_shadowBlob != null )
		{
			// The blob is given the track's cross of tangent and normal along with the vehicle's
			// forward direction.
			m_shadowBlob.SetTrackData ( Vector3.Cross(m_vehicle.TrackTangent, m_vehicle.TrackNormal), m_vehicle.Forward );
		}

		if( m_skidMixer != null && (_distributor & ((int)ObjectDistributor.Distributor.FixedUpdate0)) == 0 )
		{
			m_skidMixer.UpdateClient( this, m_transform.position, m_vehicle.Velocity.magnitude, m_snowSprayForce );
		}
		
		// track particles
		if( (_distributor & m_trackParticleDistributorMask ) == 0 )
		{
			Vector3 trackPoint = m_vehicle.TrackPoint;
			// Snow particles start one unit above the track centre height at the vehicle's track
			// point.
			trackPoint.y += m_vehicle.TrackCentreHeight + 1.0f;
			ApplyTrackSnowParticles( m_vehicle.Position, m_vehicle.Velocity, trackPoint, m_vehicle.TrackTangent, m_vehicle.TrackNormal, m_vehicle.TrackWidth );
		}

		// rope
		GrapplePoint grapplePoint = m_vehicle.GrapplePoint;
		float grappleForce = m_vehicle.GrappleForce;
		Vector3 grappleFrontPos = m_vehicle.GrappleFrontPos;
		if( m_rope != null )
		{
			// Shifts the history, then grows by 0.25 per step while attached (0 to 1 in 4 steps)
			// or shrinks by 0.05 after release (1 to 0 in 20 steps).
			m_grappleLengthPropOld2 = m_grappleLengthPropOld1;
			m_grappleLengthPropOld1 = m_grappleLengthProp;
			m_grappleLengthProp += ( grapplePoint != null ) ? 0.25f : -0.05f;
			m_grappleLengthProp = Mathf.Clamp01( m_grappleLengthProp );

			// The rope keeps simulating after release until it has fully retracted; the grapple
			// point position is passed by ref, so the rope may move it.
			if( grapplePoint != null || m_grappleLengthProp > 0.0f )
			{
				m_rope.Update( grappleForce, grappleFrontPos, ref m_grapplePointPos, m_grapplePointRadius );
			}
		}

		if( grapplePoint != null )
		{
			// grapple point particles
			Vector3 particlePos = m_grapplePointPos;
			
			Vector3 grapplePointOffset = grappleFrontPos - particlePos;
			grapplePointOffset.Normalize();
			// Sparks start 1.4 units from the grapple point toward the vehicle's front.
			particlePos += grapplePointOffset * 1.4f;
			
			float particleSpeed = 14.0f;
			float particleRange = 6.0f;
			Vector3 particleVelocity = Vector3.zero;
			// Velocity is random within ±6 on x and z, plus 14 along the direction from grapple
			// point to vehicle.
			particleVelocity.x = Random.Range( -particleRange, particleRange );
			particleVelocity.z = Random.Range( -particleRange, particleRange );
			particleVelocity.x += grapplePointOffset.x * particleSpeed;
			particleVelocity.z += grapplePointOffset.z * particleSpeed;

			RenderSettings settings = SceneSettings.RenderSettings;
			settings.EmitSparkParticle( particlePos, particleVelocity );
		}
		
		// snow spray
		if( m_snowSpray != null )
		{
			if( grapplePoint != null )
			{
				float gsDot = Vector3.Dot( grapplePoint.Position - m_vehicle.Position, m_vehicle.Right );
				// A point on the vehicle's right gives FL and one on its left gives FR, so the
				// spray comes from the wheel away from the grapple point.
				VehicleTypes.Wheel swingSide = ( gsDot > 0.0f ) ? VehicleTypes.Wheel.FL : VehicleTypes.Wheel.FR;
				// Changing side ends the current skid mark so the new mark is not joined to the
				// old wheel's track.
				if( swingSide != m_snowSpraySide )
				{
					if( m_currentSkidMark != null )
					{
						m_currentSkidMark.End ( c_skidMarkFadeTime );
						m_currentSkidMark = null;
					}
					m_snowSpraySide = swingSide;
				}
				
				// force proportion
				float targetForce = 0.0f;
				// The target stays 0 unless the vehicle is visible and the chosen wheel is on the
				// ground.
				if( IsVisible && m_vehicle.IsWheelGrounded( m_snowSpraySide ) )
				{
					targetForce = Mathf.Clamp01( ( Mathf.Abs( grappleForce ) - c_snowSprayForceClip ) * c_snowSprayForceScale );
					targetForce = Mathf.Clamp01( targetForce * targetForce );
				}
				// Eases toward the target at c_snowSprayFadeRate per second in either direction
				// without overshooting it.
				if( m_snowSprayForce > targetForce )
				{
					m_snowSprayForce = Mathf.Max( targetForce, m_snowSprayForce - Time.deltaTime*c_snowSprayFadeRate );
				}
				else
				{
					m_snowSprayForce = Mathf.Min( targetForce, m_snowSprayForce + Time.deltaTime*c_snowSprayFadeRate );
				}
			}
			else
			{
				// With no grapple the spray only decays.
				m_snowSprayForce = Mathf.Max( 0.0f, m_snowSprayForce - Time.deltaTime*c_snowSprayFadeRate );
			}
		}

		MiniRewardUpdate();


		// Proximity matters only for the local human's identifier and for ghost fading; alpha
		// moves with twice the fixed step.
		if( (_distributor & ((int)ObjectDistributor.Distributor.FixedUpdate0)) == 0 )
		{
			if( m_vehicle.IsLocalHuman || m_vehicle.IsGhost )
			{
				ProximityUpdate();
			}

			AlphaUpdate( Time.fixedDeltaTime*2.0f );
		}
		
		// lighting
		if( m_lightmapSampler != null )
		{
			// Lighting follows a track spline when on one, otherwise a hub; with neither the
			// sampler keeps its last values.
			if( trackSpline != null )
			{
				m_lightmapSampler.UpdateForTrackSpline( trackSpline, m_vehicle.CurrentT, m_vehicle.TrackPoint, m_vehicle.TrackNormal, m_vehicle.TrackTangent, m_vehicle.TrackWidth );
			}
			else if( trackHub != null )
			{
				m_lightmapSampler.UpdateForTrackHub( trackHub );
			}
		}
	}

	/// <summary>
	/// Skips dead vehicles and ghost-to-ghost pairs, and takes the smallest absolute track
	/// distance.
	/// </summary>
	private void ProximityUpdate()
	{
		TrackLocation location = m_vehicle.Location;
		m_proximity = float.MaxValue;
		for( int i = 0; i < m_otherVehicles.Length; ++i )
		{
			Vehicle otherVehicle = m_otherVehicles[i];
			if( otherVehicle.IsDead ) continue;
			if( m_vehicle.IsGhost && otherVehicle.IsGhost ) continue;

			float dist = TrackUtils.MinDistance( location, m_otherVehicles[i].Location );
			// A NaN distance is treated as touching: proximity becomes 0 and the scan stops.
			if( float.IsNaN( dist ) )
			{
				m_proximity = 0.0f;
				return;
			}
			m_proximity = Mathf.Min( m_proximity, Mathf.Abs( dist ) );
		}
	}

	private void AlphaUpdate( float deltaTime )
	{
		Material material = m_chassisRenderer.sharedMaterial;
		
		float alpha, shadowAlpha, trailAlpha;
		if( m_vehicle.IsGhost )
		{
			// For ghosts nearness fades the vehicle: within 4 units of another vehicle the factor
			// falls below 1, so 2 units gives 0.5, which is then nudged by deltaTime and clamped
			// to 0..1.
			float distAlpha = Mathf.Min( 1.0f, m_proximity*0.25f);
			distAlpha = distAlpha + ( distAlpha < m_distAlpha ? 1.0f : -1.0f )*deltaTime;
			distAlpha = Mathf.Clamp01( distAlpha );
			
			alpha = m_alpha*distAlpha;
			// Ghost shadows and trails run at half the ghost's body alpha.
			shadowAlpha = alpha*0.5f;
			trailAlpha = alpha*0.5f;
		}
		else
		{
			alpha = m_alpha;
			shadowAlpha = alpha;
			trailAlpha = alpha;

			// Non-ghosts switch to the alpha shader only while partly transparent and back to the
			// stored opaque shader at 1.
			Shader shader = ( alpha < 1.0f ) ? m_alphaShader : m_opaqueShader;
			if( material.shader != shader )
			{
				material.shader = shader;
			}
		}

		// check if alpha changed
		if( alpha != m_materialAlpha )
		{
			m_materialAlpha = alpha;
			material.SetFloat( "_Alpha", alpha );
			
			// shadow
			SetShadowAlpha( shadowAlpha );

			// trail
			SetTrailAlpha( trailAlpha, true );
		}
	}
	
	/// <summary>
	/// _interpolation places this frame between fixed steps; negative values fall between the two
	/// older rope length proportions.
	/// </summary>
	public void VehicleUpdate( float _interpolation )
	{
		if( m_shadowBlob != null )
		{
			m_shadowBlob.SetPosition( m_transform.position );
		}
		
		Color ambientColour;
		if( m_lightmapSampler != null )
		{
			ambientColour = m_lightmapSampler.CoarseLighting;
		}
		else
		{
			ambientColour = Color.white;
		}
		// The ambient colour carries the vehicle alpha, so rope, steam and spray colours built
		// from it fade with the vehicle.
		ambientColour.a = m_alpha;
		
		DynamicCamera dynamicCamera = m_enableFrustumCulling ? DynamicCamera.Get : null;
		
		if( PlatformSettings.ConstantExtraction )
		{
			// Uses the sampler without a null check, relying on Init having added it.
			m_lightmapSampler.UpdateObjectSpaceParams( m_chassisRenderer.transform );
		}

		// rope
		if( m_ropeLine != null )
		{
			bool grapple = m_vehicle.GrapplePoint != null;
			float grappleLengthProp;
			// For -0.5 this lerps halfway from the oldest to the previous proportion; for 0.25 it
			// lerps a quarter of the way from the previous to the current one.
			if( _interpolation < 0.0f )
			{
				grappleLengthProp = Mathf.Lerp( m_grappleLengthPropOld2, m_grappleLengthPropOld1, _interpolation + 1.0f );
			}
			else
			{
				grappleLengthProp = Mathf.Lerp( m_grappleLengthPropOld1, m_grappleLengthProp, _interpolation );
			}
			
			if( grapple || grappleLengthProp > 0.0f )
			{
				Vector3 grappleGunPosition = m_transform.TransformPoint( m_grappleGunOffset );
				bool visible = true;
				if( dynamicCamera != null )
				{
					// The rope is culled by the sphere around its straight span: centre at the
					// midpoint, radius half the gun-to-point distance.
					Vector3 mid = ( grappleGunPosition + m_grapplePointPos ) * 0.5f;
					float radius = ( grappleGunPosition - m_grapplePointPos ).magnitude * 0.5f;
					visible = dynamicCamera.IsSphereInClipFrustum( mid, radius );
				}
				m_ropeLineGO.active = visible;
				if( visible )
				{
					if( m_rope != null )
					{
						m_rope.AddToLineMesh( m_ropeLine, _interpolation, grappleGunPosition.y, m_grapplePointPos.y, grappleLengthProp, grapple, grappleGunPosition, ambientColour );
					}
					else
					{
						m_ropeLine.SetLine( grappleGunPosition, m_grapplePointPos, 0.15f, ambientColour, Color.white );
					}
				}
				
				if( m_grappleSteamRenderer != null )
				{
					int playerIndex = m_vehicle.PlayerIndex;
					if( m_grappleSteamRenderer.IsActive ( playerIndex ) )
					{
						// The steam effect follows the gun, lifted 0.2, pointing at the grapple
						// point, only while it is active for this player.
						Vector3 corner = grappleGunPosition;
						Vector3 dir = ( m_grapplePointPos - corner ).normalized;
						corner.y += 0.2f;
						m_grappleSteamRenderer.SetData( playerIndex, corner, dir, ambientColour );
					}
				}
			}
			else
			{
				m_ropeLineGO.active = false;
			}
		}
		
		// trail
		if( m_trail != null && m_trailDeployed )
		{
			Color trailColour = m_enableTrailColour ? m_vehicle.Colour : Color.white;
			// With emissive 0.5 and an ambient red of 0.4, red is multiplied by 0.5 + 0.4 * 0.5 =
			// 0.7.
			float trailLitAmount = 1.0f - m_trailEmissiveAmount;
			trailColour.r *= m_trailEmissiveAmount + ambientColour.r*trailLitAmount;
			trailColour.g *= m_trailEmissiveAmount + ambientColour.g*trailLitAmount;
			trailColour.b *= m_trailEmissiveAmount + ambientColour.b*trailLitAmount;
			trailColour.a = m_trailAlpha;
			
			Vector3 forward = m_transform.forward;
			Vector3 start = m_transform.position + forward * m_trailOffset.y;
			start.y += m_trailOffset.x;
			// The trail width runs along the horizontal perpendicular to forward, whatever the
			// vehicle's pitch.
			Vector3 side = Vector3.Cross( Vector3.up, forward ).normalized;

			m_trail.UpdateHeadSpatial( dynamicCamera, start, side*m_trailWidth, trailColour, m_trailSegmentSize );

			if( m_trailShadow != null )
			{
				start += m_trailShadowOffset;
				Color shadowColour = m_trailShadowBlend;
				// Over air on both edges the shadow trail is drawn black instead of with the
				// shadow blend.
				if( m_vehicle.InnerEdgeType == TrackEdgeType.Air && m_vehicle.OuterEdgeType == TrackEdgeType.Air )
				{
					shadowColour = Color.black;
				}
				m_trailShadow.UpdateHeadSpatial( dynamicCamera, start, side*m_trailWidth, shadowColour, m_trailSegmentSize );
			}
		}

		// snow spray
		if( m_snowSpray != null )
		{
			Vector3 right = m_transform.right;
			// Flattened side vector, flipped for FL so the spray is thrown outward, 2 units from
			// the wheel contact and 0.1 up.
			right.y = 0.0f;

			if( m_snowSpraySide == VehicleTypes.Wheel.FL )
			{
				right = -right;
			}

			Vector3 hitPosition = m_vehicle.GetWheelHitPosition( m_snowSpraySide );
			Vector3 position = hitPosition + right*c_snowSpraySideOffset;
			position.y += c_snowSprayUpOffset;

			Color32 colour;
			float alpha = m_alpha * m_snowSprayForce;
			// Alpha 0.5 becomes a byte alpha of 127; below the threshold the head gets a
			// transparent colour and zero width.
			bool updateTemporal = alpha > c_snowSprayAlphaThreshold;
			if( updateTemporal )
			{
				colour = ambientColour;
				colour.a = (byte) ( Mathf.Min( 1.0f, alpha ) * 255.0f );
			}
			else
			{
				colour = new Color32();
				right = Vector3.zero;
			}

			// skid mark - don't transition immediately
			if( m_skidMarkManager != null )
			{
				// The start and continue thresholds differ so marks do not flicker on and off
				// around one value.
				if( ( m_currentSkidMark == null && alpha > c_skidMarkAlphaThreshold ) || ( m_currentSkidMark != null && alpha > c_skidMarkAlphaThresholdSkidding ) )
				{
					Vector3 markPosition = hitPosition;
					markPosition.y += c_skidMarkUpOffset;
					if( m_currentSkidMark == null )
					{
						// If the pool has no free mark, none is drawn and another is requested
						// next frame.
						m_currentSkidMark = m_skidMarkManager.GetFreeSkidMark();
						if( m_currentSkidMark != null )
						{
							m_currentSkidMark.Begin ( markPosition, right*c_skidMarkWidth, colour );
						}
					}
					else if( m_currentSkidMark.NextPoint ( markPosition, right*c_skidMarkWidth, c_skidMarkSegmentSize, colour ) )
					{
						m_currentSkidMark.End ( c_skidMarkFadeTime );
						m_currentSkidMark = null;
					}
				}
				else if( m_currentSkidMark != null )
				{
					m_currentSkidMark.End( c_skidMarkFadeTime );
					m_currentSkidMark = null;
				}
			}

			float deltaTime = Time.deltaTime;
			// The byte alpha is boosted by 1.2 and capped at 255, so 127 becomes 152.
			colour.a = (byte) Mathf.Min( 255.0f, c_snowSprayAlphaScale * colour.a );
			if( updateTemporal )
			{
				m_snowSpray.UpdateHeadTemporal( dynamicCamera, position, right*c_snowSprayWidth, colour, c_snowSpraySegmentTime, deltaTime );
			}
			else
			{
				m_snowSpray.UpdateHeadTemporalNoWidth( dynamicCamera, position, colour, c_snowSpraySegmentTime, deltaTime );
			}
		}

		// skid mark
		if( m_currentOilSlickMark != null )
		{
			Vector3 right = m_transform.right;
			Vector3 markPosition = m_vehicle.GetWheelHitPosition( m_currentOilSlickSide );
			markPosition.y += c_skidMarkUpOffset;
			// Mark darkness follows the vehicle's oil slick time clamped to 0..1; reaching 0 ends
			// the mark.
			float alpha = Mathf.Clamp01( m_vehicle.OilSlickTime );
			bool fade = alpha == 0.0f;
			// The first frame only places the mark's start, with a transparent colour.
			if( !m_currentOilSlickMark.IsActive )
			{
				m_currentOilSlickMark.Begin ( markPosition, right*c_skidMarkWidth, new Color( 0.0f, 0.0f, 0.0f, 0.0f ) );
			}
			else if( m_currentOilSlickMark.NextPoint( markPosition, right*c_skidMarkWidth, c_skidMarkSegmentSize, new Color( 0.0f, 0.0f, 0.0f, alpha ) ) )
			{
				fade = true;
			}
			if( fade )
			{
				m_currentOilSlickMark.End ( c_skidMarkFadeTime );
				m_currentOilSlickMark = null;
			}
		}

		// shadow (track spline may become invalidated by the time we try to update )
		if( m_shadow != null )
		{
			// Track data is passed again each frame because the spline held at the fixed step may
			// no longer be valid.
			m_shadow.SetTrackData( m_vehicle.CurrentTrackSpline, m_vehicle.CurrentT, m_vehicle.CurrentTrackHub, m_vehicle.CurrentHubSector );
			if( m_vehicle.InnerEdgeType == TrackEdgeType.Air && m_vehicle.OuterEdgeType == TrackEdgeType.Air )
			{
				m_shadow.RenderEnable = false;
			}
			else
			{
				m_shadow.RenderEnable = true;
			}
		}
		
		if( m_vehicle.EnableMiniRewards )
		{
			// mini reward
			if( m_miniRewardTime > 0.0f )
			{
				float deltaTime = Time.deltaTime;
				m_miniRewardTime -= deltaTime;
			}
			if( m_miniRewardParticleId != -1 )
			{
				// A false return means the shock particle is gone, so its handle is cleared and a
				// new one may be emitted.
				if( !SceneSettings.RenderSettings.SetMiniRewardParticleData( m_miniRewardParticleId, m_transform.position ) )
				{
					m_miniRewardParticleId = -1;
				}
			}
			
			// shadow blob
			if( m_shadowBlob != null )
			{
				float shadowPulse = 0.0f;
				if( m_miniRewardTime > 0.0f )
				{
					// With progress p = 1 - remaining / 0.75 the glow is min(8p, 1 - p^1.5): p =
					// 0.1 gives 0.8, p = 0.5 gives about 0.65, and p = 1 gives 0, a quick rise
					// then slower fall.
					shadowPulse = m_miniRewardTime / 0.75f;
					shadowPulse = 1.0f - shadowPulse;
					shadowPulse = Mathf.Min ( shadowPulse*8.0f, 1.0f - Mathf.Pow( shadowPulse, 1.5f ) );
				}
				
				m_shadowBlob.SetGlowData( shadowPulse );
			}
		}

		// player identifier
		if( m_playerIdentifier != null )
		{
			// fades off as we get further away
			float lerp = ( m_proximityAlpha > 0.5f ) ? 7.5f : 5.0f;
			float fadeIn = ( m_proximity < lerp ) ? 1.0f : 0.0f;
			float diff = m_proximityAlpha - fadeIn;
			// Moves toward the target at 5 per second and snaps to it once within one step.
			float fadeMax = Time.deltaTime*5.0f;
			if( diff > fadeMax )
			{
				m_proximityAlpha -= fadeMax;
			}
			else if( diff < -fadeMax )
			{
				m_proximityAlpha += fadeMax;
			}
			else
			{
				m_proximityAlpha = fadeIn;
			}
			
			// scale the offset so that the identifiers don't overlap when driving side-by-side
			if( MainCamera.Transform != null )
			{
				Transform cameraTransform = MainCamera.Transform;
				m_playerIdentifier.SetData( m_transform.position, cameraTransform.transform.up, -cameraTransform.transform.forward );
				
				// A vehicle side-on to the camera gives 1, so top 5.0 and bottom 4.5; facing the
				// camera gives top 4.5 and bottom 5.0.
				float forwardsProp = Vector3.Dot ( m_vehicle.Forward, cameraTransform.transform.right );
				forwardsProp = Mathf.Abs ( forwardsProp );
				const float c_sizeScale = 0.5f;
				const float c_minScale = 4.5f;
				float top = forwardsProp * c_sizeScale + c_minScale;
				float bottom = ( 1.0f - forwardsProp ) * c_sizeScale + c_minScale;
				m_playerIdentifier.SetExtraData( m_proximityAlpha, top, bottom );
			}
			else
			{
				// Without a main camera only the position is set, and fade and extents are left as
				// they were.
				m_playerIdentifier.SetData( m_transform.position );
			}
		}
	}

	/// <summary>
	/// The coroutine runs only when a steam emitter was found at Init.
	/// </summary>
	public void EmitLaunchParticles( float _emitTime )
	{
		if( m_launchSteamEmitter != null )
		{
			this.StartCoroutine( LaunchParticles( _emitTime ) );
		}
	}

	/// <summary>
	/// One particle per fixed step until _emitTime is used up, two units behind the vehicle.
	/// </summary>
	IEnumerator LaunchParticles( float _emitTime )
	{
		while ( _emitTime > 0.0f )
		{
			yield return YieldCache.WaitForFixedUpdate;

			float deltaTime = Time.deltaTime;
			_emitTime -= deltaTime;
			Vector3 vehiclePosition = m_vehicle.Position + ( m_vehicle.Forward * -2.0f );
			Vector3 vehicleVelocity = m_vehicle.Velocity;
			// Speed scale is a tenth of the vehicle speed clamped to 1, so full spread is reached
			// at 10 units per second.
			float vehicleSpeedScale = Mathf.Clamp01( vehicleVelocity.magnitude * c_snowSprayUpOffset );
			Color colour = Color.white;
			if( m_lightmapSampler != null )
			{
				colour = m_lightmapSampler.CoarseLighting;
			}
			vehicleVelocity *= 0.75f;

			const int numParticles = 1;
			for( int p = 0; p < numParticles; p++ )
			{
				float lerp = p / (float) numParticles;

				Vector3 position = vehiclePosition;
				position += Random.insideUnitSphere * c_skidMarkUpOffset;
				position += vehicleVelocity * ( lerp * deltaTime );

				Vector3 velocity = Random.insideUnitSphere;
				velocity.y++;
				velocity *= vehicleSpeedScale * 1.5f;
				// Subtracting 0.75 of the vehicle velocity makes the steam move opposite to the
				// vehicle's travel.
				velocity -= vehicleVelocity;
				
				float size = Random.Range( m_launchSteamEmitter.minSize, m_launchSteamEmitter.maxSize );
				float energy = Random.Range( m_launchSteamEmitter.minEnergy, m_launchSteamEmitter.maxEnergy );
				
				m_launchSteamParticleSys.Emit( position, velocity, size, energy, colour, 0.0f, 0.0f );
			}
		}
	}
	
	/// <summary>
	/// Only acts when a rope exists; the length proportion restarts at 0 so the rope grows in
	/// again.
	/// </summary>
	public void StartGrapple( GrapplePoint _grapplePoint, Vector3 _pos0, Vector3 _vel0 )
	{
		if( m_rope != null )
		{
			m_grapplePointPos = _grapplePoint.Position;
			m_grapplePointRadius = _grapplePoint.radius;
			m_grappleLengthProp = 0.0f;
			m_grappleLengthPropOld1 = m_grappleLengthProp;
			// The rope target is the grapple sphere's surface facing _pos0: centre (0,0,10),
			// radius 2 and _pos0 at the origin give (0,0,8).
			m_rope.Init( _pos0, _vel0, ( m_grapplePointPos - ( m_grapplePointPos - _pos0 ).normalized*m_grapplePointRadius ) );
		}
	}
	
	private void OnVehicleCollision( Vector3 _point, Vector3 _normal, Vector3 _velocity, bool _isMajor, bool _playAudio )
	{
		if( RenderCollisions )
		{
			// collision particles
			Color colour = Color.white;
			if( m_lightmapSampler != null )
			{
				colour = m_lightmapSampler.CoarseLighting;
			}
			ColourPaletteComponent colourPalette = m_collisionParticleEmitter.GetComponent<ColourPaletteComponent>();

			Vector3 particleVelocity = _velocity * 0.25f;

			// Major hits emit 10 debris particles and minor hits 5, each moving at a quarter of
			// the contact velocity plus random jitter.
			int particleCount = _isMajor ? 10 : 5;
			for( int i = 0; i != particleCount; ++i )
			{
				Vector3 particleOffset = RandomTables.InsideUnitSphere;
				Vector3 particleVelocityOffset = RandomTables.InsideUnitSphere;

				float randomDir = RandomTables.Value*360.0f;
				float randomUpDir = RandomTables.Value*90.0f;
				
				Color particleColour = colour;
				if( colourPalette != null )
				{
					// Debris colour is scene lighting times a random palette colour when the
					// emitter has a palette.
					particleColour *= colourPalette.RandomColour;
				}
				
				m_collisionParticleEmitter.Emit( _point + particleOffset, particleVelocity + particleVelocityOffset, 1.0f, 1.0f, particleColour, randomDir, randomUpDir );
			}

			if( _isMajor )
			{
				Vector3 particleVelocity2 = _velocity * 0.8f;

				// Major hits add one spark aligned with the contact normal's angle on the XZ
				// plane.
				float dir = MathUtils.AngleOnXZ( _normal );

				m_sparksParticleEmitter.Emit( _point, particleVelocity2, 3.0f, 0.35f, new Color( 1.0f, 1.0f, 1.0f, 0.75f ), dir, 0.0f );
			}
			
			if( m_crashBank != null && _playAudio )
			{
				// Minor hits play at half the vehicle's volume scale.
				m_audioPlayer.PlayRandomClip ( m_crashBank, _isMajor ? m_volumeScale : m_volumeScale*0.5f, 1.0f );
			}
		}
	}

	private void OnSurroundCollision( bool _isMajor )
	{
		if( m_wallCrashBank != null )
		{
			m_audioPlayer.PlayRandomClip ( m_wallCrashBank, _isMajor ? m_volumeScale : m_volumeScale*0.5f, 1.0f );
		}
	}

	private void OnTrackCollision()
	{
		if( m_crashBank != null )
		{
			m_audioPlayer.PlayRandomClip ( m_crashBank, m_volumeScale*0.5f, 1.0f );
		}
		
		Vector3 vel = m_vehicle.Velocity;
		// Only the horizontal part of the velocity is passed to the snow blast.
		EmitSnowBlast( new Vector2( vel.x, vel.z ) );
	}

	/// <summary>
	/// Does nothing for vehicles without a trail.
	/// </summary>
	public void DeployTrail( float _deployTime, float _deployAmount )
	{
		if( m_trail != null )
		{
			this.StartCoroutine( DeployTrailAnim( _deployTime, _deployAmount ) );
		}
	}
	
	IEnumerator DeployTrailAnim( float _deployTime, float _deployAmount )
	{
		float timer = 0.0f;
		while( timer < _deployTime )
		{
			yield return null;

			timer += Time.deltaTime;
			// Rises linearly to _deployAmount; with 20 points, segment size 0.5 and amount 0.01
			// the final length is 20 * 0.5 * 0.01 = 0.1.
			float deployProp = timer * _deployAmount / _deployTime;
			
			Color colour = m_enableTrailColour ? m_vehicle.Colour : Color.white;
			if( m_lightmapSampler != null )
			{
				float trailLitAmount = 1.0f - m_trailEmissiveAmount;
				Color lightColour = m_lightmapSampler.CoarseLighting;
				colour.r *= m_trailEmissiveAmount + lightColour.r*trailLitAmount;
				colour.g *= m_trailEmissiveAmount + lightColour.g*trailLitAmount;
				colour.b *= m_trailEmissiveAmount + lightColour.b*trailLitAmount;
			}
			// The trail is laid out fully transparent while deploying.
			colour.a = c_trailDeployAlpha;
			
			Vector3 forward = m_transform.forward;
			Vector3 start = m_transform.position + forward*m_trailOffset.y;
			Vector3 end = m_transform.position + forward*( m_trailOffset.y - ( m_trail.PointCount * m_trailSegmentSize * deployProp ) );
			start.y += m_trailOffset.x;
			end.y += m_trailOffset.x;
			m_trail.Set( start, end, m_trailWidth, colour );

			if( m_trailShadow != null )
			{
				start += m_trailShadowOffset;
				end += m_trailShadowOffset;
				m_trailShadow.Set( start, end, m_trailWidth, m_trailShadowBlend );
			}
		}
		
		// Set after the loop, so VehicleUpdate starts driving the trail head on the following
		// frame.
		m_trailDeployed = true;
	}
	
	private void ApplyTrackSnowParticles( Vector3 _position, Vector3 _velocity, Vector3 _trackPoint, Vector3 _trackTangent, Vector3 _trackNormal, float _trackWidth )
	{
		if( !IsVisible )
		{
			return;
		}

		// Only speed along the track tangent counts.
		Vector3 horVelocity = Vector3.Dot( _velocity, _trackTangent ) * _trackTangent;
		float horSpeed = horVelocity.magnitude;

		const float speedLower = 20.0f;
		const float speedUpper = 40.0f;
		if( horSpeed > speedLower )
		{
			Vector3 point = _trackPoint;
			Vector3 offset = horVelocity * c_skidMarkUpOffset;
			// Alpha ramps from 0 at speed 20 to 1 at 40 and is then scaled by 0.7, so speed 30
			// gives 0.35.
			float alpha = ( horSpeed - speedLower ) / ( speedUpper - speedLower );
			alpha = Mathf.Min( alpha, 1.0f );
			alpha *= 0.7f;
			
			const float cutoffProp = 0.2f;
			const float alphaProp = 0.4f;
			const float alphaOffsetProp = 0.4f;

			float normalDot = Vector3.Dot( _trackPoint, _trackNormal );
			float positionDot = Vector3.Dot( _position, _trackNormal );
			// Signed sideways distance of the vehicle from the track point along the track normal.
			float dot = positionDot - normalDot;
			float cutoff = _trackWidth*cutoffProp;
			float alphaDist = _trackWidth*alphaProp;
			TrackEdgeType edgeType = TrackEdgeType.None;

			// Within the middle band of ±0.2 track widths no edge applies and nothing is emitted;
			// past it the particle is placed a track width out toward that edge.
			if( dot < -cutoff )
			{
				point -= _trackNormal * _trackWidth;
				offset += _trackNormal;
				// With width 10 the cutoff is 2 and full alpha distance 4, so a distance of 3
				// scales alpha by (3 - 2) / (4 - 2) = 0.5.
				alpha *= Mathf.Min( ( -dot - cutoff ) / ( alphaDist - cutoff ), 1.0f );
				edgeType = m_vehicle.InnerEdgeType;
			}
			else if( dot > cutoff )
			{
				point += _trackNormal * _trackWidth;
				offset -= _trackNormal;
				alpha *= Mathf.Min( ( dot - cutoff ) / ( alphaDist - cutoff ), 1.0f );
				edgeType = m_vehicle.OuterEdgeType;
			}

			// Air edges and very faint particles, 0.1 alpha or less, emit nothing.
			if( edgeType != TrackEdgeType.None && edgeType != TrackEdgeType.Air && alpha > c_snowSprayUpOffset )
			{
				offset *= alphaOffsetProp * 10.0f;
				
				Color particleColour = Color.white;
				switch( edgeType )
				{
					// Snow and any edge type not listed give white particles; grass gives grey.
					default:
					case TrackEdgeType.Snow: particleColour = Color.white; break;
					case TrackEdgeType.Grass: particleColour = Color.grey; break;
				}

				if( m_lightmapSampler != null )
				{
					particleColour *= m_lightmapSampler.CoarseLighting;
				}
				particleColour.a = alpha;
				
				float randomDir = Random.Range( 0.0f, 360.0f );
				SceneSettings.RenderSettings.EmitTrackSnowParticle( point, offset, 3.5f, 1.0f, particleColour, randomDir );
			}
		}
	}

	/// <summary>
	/// Ten particles burst outward in random horizontal directions at 12.5 to 15 units, 2 upward,
	/// starting half a unit below the vehicle.
	/// </summary>
	public void EmitSnowBlast( Vector2 _vel2 )
	{
		Vector3 vehiclePosition = m_vehicle.Position;
		vehiclePosition.y -= 0.5f;
		
		Color colour = Color.white;
		if( m_lightmapSampler != null )
		{
			colour = m_lightmapSampler.CoarseLighting;
		}
		
		for( int i = 0; i < 10; ++i )
		{
			Vector2 offset2 = _vel2*( 0.0f / 40.0f ) + ( RandomTables.OnUnitCircle * ( RandomTables.Value * c_snowSprayFadeRate + 12.5f ) );
			Vector3 offset = new Vector3( offset2.x, 2.0f, offset2.y );
			Vector3 position = vehiclePosition;
			position.x += offset.x * c_skidMarkUpOffset;
			position.z += offset.z * c_skidMarkUpOffset;
			
			Color particleColour = colour;
			m_snowBlastParticleSys.Emit( position, offset, 1.5f, 0.35f, particleColour, 0.0f, 0.0f );
		}
	}
	
	/// <summary>
	/// The trail shadow's blend is only stored here and takes effect as VehicleUpdate draws new
	/// head segments.
	/// </summary>
	public void SetShadowAlpha( float _alpha )
	{
		if( m_shadow != null )
		{
			m_shadow.SetBlend( m_shadowBlend*_alpha );
		}
		if( m_shadowBlob != null )
		{
			m_shadowBlob.SetAlpha( _alpha );
		}
		if( m_trailShadow != null )
		{
			m_trailShadowBlend = m_shadowBlend*_alpha;
		}
	}

	/// <summary>
	/// With _headOnly the alpha applies only to future head segments; otherwise the whole existing
	/// trail is recoloured as well.
	/// </summary>
	public void SetTrailAlpha( float _alpha, bool _headOnly )
	{
		m_trailAlpha = _alpha;
		if( !_headOnly && m_trail != null )
		{
			m_trail.SetAlpha( _alpha );
		}
	}

	private void OnGrapple( GrapplePoint _grapplePoint )
	{
		if( m_grappleBank != null )
		{
			m_audioPlayer.PlayRandomClip ( m_grappleBank, VolumeScale, 1.0f );
		}
		
		if( m_grappleSteamRenderer != null )
		{
			// Steam starts at the grapple gun lifted 0.2, aimed at the stored grapple point
			// position.
			Vector3 corner = m_transform.TransformPoint( m_grappleGunOffset );
			Vector3 dir = ( m_grapplePointPos - corner ).normalized;
			corner.y += c_skidMarkAlphaThresholdSkidding;
			
			int playerIndex = m_vehicle.PlayerIndex;
			m_grappleSteamRenderer.Emit( playerIndex );
			m_grappleSteamRenderer.SetData( playerIndex, corner, dir, Color.white );
		}
	}
	
	private void OnGrappleRelease( GrapplePoint _grapplePoint )
	{
		if( m_recoilBank != null )
		{
			m_audioPlayer.PlayRandomClip ( m_recoilBank, VolumeScale, 1.0f );
		}
	}
	
	private void OnOilSlick( OilSlick _oilSlick )
	{
		if( m_skidMarkManager != null )
		{
			Vector3 dir = _oilSlick.transform.position - m_transform.position;
			// A slick on the vehicle's right gives FR, on the left FL.
			m_currentOilSlickSide = ( Vector3.Dot( dir, m_transform.right ) > 0.0f ) ? VehicleTypes.Wheel.FR : VehicleTypes.Wheel.FL;
			
			// The mark is only reserved here; VehicleUpdate begins it on its next call and may get
			// null when the pool is empty.
			m_currentOilSlickMark = m_skidMarkManager.GetFreeSkidMark();
		}
	}
	
	/// <summary>
	/// Called by the child holding SendVisibilityUpwards when its renderer becomes visible.
	/// </summary>
	public void OnChildBecameVisible( UnityEngine.Object _child )
	{
		IsVisible = true;
	}

	public void OnChildBecameInvisible( UnityEngine.Object _child )
	{
		IsVisible = false;
	}

	public void EnterObscuredZone()
	{
		if( m_obscuredRenderer != null )
		{
			m_obscuredRenderer.EnterObscuredZone();	
		}
	}

	public void ExitObscuredZone()
	{
		if( m_obscuredRenderer != null )
		{
			m_obscuredRenderer.ExitObscuredZone();	
		}
	}

	// race events

	public void RaceEvent_Launch()
	{
		DeployTrail( c_trailDeployTime, c_trailDeployAmount );
	}

	private void OnDeath( GameObject _vehicleGO )
	{
		// explosion
		if( m_explosionPrefab != null )
		{
			// The explosion object is destroyed once its particle system's duration has elapsed.
			GameObject explosion = Instantiate( m_explosionPrefab, m_transform.position, Quaternion.LookRotation( Vector3.up ) ) as GameObject;
			ParticleSystem particleSystem = explosion.GetComponent<ParticleSystem>();
			Destroy( explosion, particleSystem.duration );
		}
		// catch effect
		if( m_catchParticlePrefab != null && FleePursuerVisuals.s_this != null )
		{
			GameObject effect = Instantiate( m_catchParticlePrefab, m_transform.position, Quaternion.identity ) as GameObject;
			// The catch effect is parented to the pursuer visuals, not this vehicle, and lives for
			// duration plus start lifetime.
			effect.transform.parent = FleePursuerVisuals.s_this.transform;
			ParticleSystem particleSystem = effect.GetComponent<ParticleSystem>();
			Destroy( effect, particleSystem.duration + particleSystem.startLifetime );
		}
		// catch audio
		if( m_catchAudioBank != null )
		{
			m_audioPlayer.PlayRandomClip ( m_catchAudioBank, 1.0f, 1.0f );
		}
	}

	private void OnShield()
	{
		// shield particles
		if( m_shieldParticlePrefab != null )
		{
			GameObject shieldParticles = Instantiate( m_shieldParticlePrefab, m_transform.position, m_transform.rotation ) as GameObject;
			// Parenting to the vehicle makes the shield effect follow it.
			shieldParticles.transform.parent = m_transform;
			ParticleSystem particleSystem = shieldParticles.GetComponent<ParticleSystem>();
			Destroy( shieldParticles, particleSystem.duration + particleSystem.startLifetime );
		}
	}
	
	private void OnBoost()
	{
		if( m_boostBank )
		{
			m_audioPlayer.PlayRandomClip( m_boostBank, VolumeScale, 1.0f );
		}
	}
	
	private void OnBatteringRam( Vector3 _point, Vector3 _direction )
	{
		RenderSettings renderSettings = SceneSettings.RenderSettings;
		// Sixteen sparks spread within a unit sphere of the contact point, moving along the ram
		// direction with jitter.
		for( int i = 0; i < c_numRopeParticles; ++i )
		{
			Vector3 unit = RandomTables.InsideUnitSphere;
			Vector3 position = _point + unit;
			Vector3 velocity = _direction + unit*0.5f;
			renderSettings.EmitSparkParticle( position, velocity, 0.15f, 0.25f, Color.white );
		}
	}

	private void OnCollectMiniReward()
	{
		++m_numMiniRewards;
		// The first reward gives a 0.75 strength burst with no outward sparks; later ones give
		// full strength with sparks.
		TriggerMiniReward( ( m_numMiniRewards > 1 ) ? 1.0f : 0.75f, m_numMiniRewards > 1, false, true, false );
	}
	
	private void OnDeployMiniReward( bool _dischargeAll )
	{
		TriggerMiniReward( 1.0f, true, true, false, false );
		// Spark time is taken before the count drops: three carried rewards give 0.75 s of boost
		// sparks.
		m_miniRewardBoostReleaseTime = m_numMiniRewards * 0.25f;
		m_numMiniRewards -= _dischargeAll ? m_numMiniRewards : 1;
		
		if( m_miniRewardDeployedBank != null )
		{
			m_audioPlayer.PlayRandomClip( m_miniRewardDeployedBank, VolumeScale, 1.0f );
		}
	}
	
	/// <summary>
	/// Every call plays the acquired clip; the flags choose glow pulse, shock particle, inward ring
	/// and outward sparks.
	/// </summary>
	private void TriggerMiniReward( float _strength = 1.0f, bool _sparks = false, bool _extra = false, bool _inwardSparks = false, bool _shockParticle = false )
	{
		if( m_miniRewardAcquiredBank != null )
		{
			m_audioPlayer.PlayRandomClip( m_miniRewardAcquiredBank, VolumeScale, 1.0f );
		}

		if( _extra )
		{
			m_miniRewardTime = 0.75f;
		}
		
		// At most one shock particle is live at a time; its scale is three times the strength.
		if( _shockParticle && m_miniRewardParticleId == -1 )
		{
			float screenLife = c_skidMarkAlphaThresholdSkidding;
			float scale = _strength*3.0f;
			m_miniRewardParticleId = SceneSettings.RenderSettings.EmitMiniRewardParticle( m_vehicle.Position + ( m_vehicle.Up * -0.75f ), Vector3.zero, scale, screenLife );
		}
		
		if( _inwardSparks )
		{
			Vector3 position = m_vehicle.Position;
			Vector3 velocity = m_vehicle.Velocity;
			velocity *= 1.0f;
			Color colour = c_miniRewardColour;
			
			const int particleCount = 30;
			// Thirty sparks start on a ring of radius 4 and move inward at 20 units plus the
			// vehicle's velocity.
			for( int i = 0; i < particleCount; ++i )
			{
				Vector2 dir = RandomTables.InsideUnitCircle.normalized;
				Vector3 particlePosition = position;
				particlePosition.x += dir.x * 4.0f;
				particlePosition.z += dir.y * 4.0f;
				
				Vector2 offset = dir * -20.0f;
				Vector3 particleVelocity = velocity;
				particleVelocity.x += offset.x;
				particleVelocity.z += offset.y;
				
				float angle = RandomTables.Value * 360.0f;
				
				m_miniRewardSparksReversedParticleEmitter.Emit( particlePosition, particleVelocity, 4.0f, 0.25f, colour, angle, RandomTables.Value*c_snowSprayForceClip );
			}
		}
		
		if( _sparks )
		{
			Vector3 position = m_vehicle.Position;
			Vector3 velocity = m_vehicle.Velocity;
			velocity *= 0.8f;
			Color colour = c_miniRewardColour;
			
			const int particleCount = 10;
			// Ten sparks move with 0.8 of the vehicle velocity plus up to 5 units of random
			// horizontal velocity.
			for( int i = 0; i < particleCount; ++i )
			{
				Vector3 particlePosition = position;
				Vector2 offset = RandomTables.InsideUnitCircle * 5.0f;
				Vector3 particleVelocity = velocity;
				particleVelocity.x += offset.x;
				particleVelocity.z += offset.y;
				float angle = Random.Range( 0.0f, 360.0f );
				
				m_miniRewardSparksParticleEmitter.Emit( particlePosition, particleVelocity, 5.0f, 0.35f, colour, angle, 0.0f );
			}
		}
	}
	
	/// <summary>
	/// Runs each fixed step while rewards are carried, trickling sparks 1.5 units behind the
	/// vehicle.
	/// </summary>
	private void MiniRewardUpdate()
	{
		if( m_numMiniRewards > 0 )
		{
			Vector3 position = m_vehicle.Position + m_vehicle.Forward * -1.5f;
			Vector3 velocity = m_vehicle.Velocity;
			velocity *= c_skidMarkAlphaThresholdSkidding;
			Color colour = c_miniRewardColour;
			
			const int particleCount = 4;
			for( int i = 0; i < particleCount; ++i )
			{
				// With two or more rewards all four attempts emit; with one, Random.Range(0, 2)
				// yields 0 or 1, so each attempt emits about half the time.
				if( ( m_numMiniRewards >= 2 || Random.Range( 0, 2 ) < m_numMiniRewards ) )
				{
					Vector2 posOffset = RandomTables.InsideUnitCircle * 0.5f;
					Vector3 particlePosition = position;
					particlePosition.x += posOffset.x;
					particlePosition.z += posOffset.y;
					Vector2 offset = RandomTables.InsideUnitCircle * 1.0f;
					Vector3 particleVelocity = velocity;
					particleVelocity.x += offset.x;
					particleVelocity.z += offset.y;
					float dir = RandomTables.Value * 360.0f;
					
					m_miniRewardSparksParticleEmitter.Emit( particlePosition, particleVelocity, 4.0f, 0.35f, colour, dir, 0.0f );
				}
			}
		}
	}
	
	private void OnDropMiniReward()
	{
		if( m_numMiniRewards == 0 )
		{
			return;
		}
		
		// Three carried rewards give strength 1.5 and Ceil(40 * 1.5) = 60 particles.
		float strength = ( (float) m_numMiniRewards ) * 0.5f;
		m_numMiniRewards = 0;

		if( m_miniRewardReleasedBank != null )
		{
			m_audioPlayer.PlayRandomClip( m_miniRewardReleasedBank, VolumeScale, 1.0f );
		}
		
		Vector3 position = m_vehicle.Position;
		Vector3 velocity = m_vehicle.Velocity;
		velocity *= 0.4f;
		Color colour = c_miniRewardColour;
		const int particleCount = 40;
		int particleCountTotal = Mathf.CeilToInt ( particleCount * strength );
		for( int i = 0; i < particleCountTotal; ++i )
		{
			Vector2 dir = RandomTables.InsideUnitCircle.normalized;
			Vector3 particlePosition = position;
			particlePosition.x += dir.x * 1.5f;
			particlePosition.z += dir.y * 1.5f;
			
			// Particles start 1.5 units out on a ring and move outward at 1 to 4 units plus 0.4 of
			// the vehicle velocity.
			Vector2 offset = dir * ( RandomTables.Value * 3.0f + 1.0f );
			Vector3 particleVelocity = velocity;
			particleVelocity.x += offset.x;
			particleVelocity.z += offset.y;
			
			float randomDir = RandomTables.Value * 360.0f;
			
			m_miniRewardSparksParticleEmitter.Emit( particlePosition, particleVelocity, 4.0f, 0.65f, colour, randomDir, RandomTables.Value*c_snowSprayForceClip );
		}
	}

	private void MiniRewardBoostUpdate()
	{
		Vector3 position = m_vehicle.Position;
		Vector3 velocity = m_vehicle.Velocity;
		velocity *= c_snowSprayUpOffset;
		Color colour = c_miniRewardColour;
		
		int particleCount = 6;
		for( int i = 0; i < particleCount; ++i )
		{
			Vector3 particlePosition = position;
			// Six sparks at the vehicle position each step, moving at 0.05 to 0.1 of the vehicle
			// velocity.
			Vector3 particleVelocity = velocity * ( RandomTables.Value*0.5f + 0.5f );
			
			m_miniRewardSparksParticleEmitter.Emit( particlePosition, particleVelocity, 4.0f, 0.4f, colour, RandomTables.Value*360.0f, RandomTables.Value*c_snowSprayForceClip );
		}
	}
}
