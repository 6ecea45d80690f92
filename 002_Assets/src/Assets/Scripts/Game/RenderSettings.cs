/*
 * Publishes scene-wide shader globals and owns the particle systems for track snow, sparks and
 * mini rewards. Awake registers the instance for the static Get accessor. Start computes the light
 * globals once and builds a ParticleSys wrapper around each assigned prefab. LateUpdate advances
 * looping wind and sparkle timers, pushes camera vectors, refades track snow particles and uploads
 * blob shadow data queued by SetBlobShadowData. The Emit methods prefer the ParticleSys wrapper
 * and use the Unity emitter when the wrapper is missing.
 */
using UnityEngine;

public class RenderSettings : MonoBehaviour
{
	const bool c_bypassRenderTrackSnow = true;
	const bool c_bypassRenderSparks = true;
	const float c_minHighlightAngle = 60.0f;

    /// <summary>
    /// Most recently awoken instance, returned by Get; it is null before any Awake and is cleared
    /// again in OnDestroy.
    /// </summary>
    static RenderSettings s_this = null;

	MeshBatcher			m_meshBatcher = null;
	/// <summary>
	/// Four independent phases in [0, 1), advanced at different rates in LateUpdate and sent as
	/// g_windData.
	/// </summary>
	Vector4 			m_windTime = Vector4.zero;
	Vector4 			m_windSnowTime = Vector4.zero;

	Vector3				m_highlightDir = Vector3.zero;
	float				m_doubleLightmapScale;

	/// <summary>
	/// Per-slot (glow, alpha) pairs for four blob shadows; slots 0 to 3 map onto x, y, z and w of
	/// two shader vectors, and m_blobShadowDataDirty defers the upload to the next LateUpdate.
	/// </summary>
	Vector2[]			m_blobShadowData = new Vector2[4];
	bool				m_blobShadowDataDirty = false;

	float				m_spotlightSparkleTime = 0.0f;

    GameObject          m_trackSnowGO;
    ParticleEmitter     m_trackSnowEmitter;
	GameObject          m_trackSnowParticleSystemGO;
	ParticleSys         m_trackSnowParticleSystem;

	GameObject          m_sparkGO;
	ParticleEmitter     m_sparkEmitter;
	GameObject          m_sparkParticleSystemGO;
	ParticleSys         m_sparkParticleSystem;

	GameObject          m_miniRewardGO;
	ParticleEmitter     m_miniRewardEmitter;
	GameObject          m_miniRewardParticleSystemGO;
	ParticleSys         m_miniRewardParticleSystem;

    public Color     m_windSnowColour = Color.white;
    public float     m_sparkleUVScale = 8.0f;

    public Color m_vehicleShadowColour = new Color(0, 0, 0, 0);

    public GameObject m_trackSnowPrefab;

    public GameObject m_sparkPrefab;

	public GameObject m_miniRewardPrefab;

	public bool m_night = false;

    public Color m_skyAmbientColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	public float m_skyAmbientIntensity = 0.0f;

	public Color m_spotLightAmbientColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	public float m_spotLightAmbientIntensity = 0.0f;

    protected void Awake()
    {
        s_this = this;
    }

    protected void Start() 
    {
		// Reuses an existing MeshBatcher or adds one; the MeshBatcher property does the same if it
		// is read before Start.
		m_meshBatcher = GetComponent<MeshBatcher>();
		if (m_meshBatcher == null) {
			m_meshBatcher = gameObject.AddComponent<MeshBatcher>();
		}

		// Light and ambient globals are computed only here, so later changes to the main light or
		// the ambient fields take effect only when SetLightGlobals runs again.
		SetLightGlobals();

		SetConstantGlobals();

		// Create track-snow particle system (one emitter for ALL tracks, once only!)
		if (m_trackSnowPrefab != null)
		{
			m_trackSnowGO = Instantiate(m_trackSnowPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_trackSnowEmitter = m_trackSnowGO.GetComponent<ParticleEmitter>();
			m_trackSnowParticleSystemGO = new GameObject("TrackSnowParticleSystem");
			m_trackSnowParticleSystem   = m_trackSnowParticleSystemGO.AddComponent<ParticleSys>();
			m_trackSnowParticleSystem.m_unityParticlePrefab = m_trackSnowGO;
			// The three systems are capped at 120 snow, 200 spark and 32 mini reward particles.
			m_trackSnowParticleSystem.m_maxParticles = 120;
			m_trackSnowParticleSystem.m_combineColours = true;

			// The prefab must carry a ParticleAnimator, since pa is used without a null check.
			ParticleAnimator pa = m_trackSnowGO.GetComponent<ParticleAnimator>();
			pa.doesAnimateColor = true;
		}

		// Create spark particle system
		if (m_sparkPrefab != null)
		{
			m_sparkGO = Instantiate(m_sparkPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_sparkEmitter = m_sparkGO.GetComponent<ParticleEmitter>();
			m_sparkParticleSystemGO = new GameObject("SparkParticleSystem");
			m_sparkParticleSystem   = m_sparkParticleSystemGO.AddComponent<ParticleSys>();
			m_sparkParticleSystem.m_unityParticlePrefab = m_sparkGO;
			m_sparkParticleSystem.m_maxParticles = 200;
			m_sparkParticleSystem.m_combineColours = true;

			ParticleAnimator pa = m_sparkGO.GetComponent<ParticleAnimator>();
			pa.doesAnimateColor = true;
		}

		// Create mini-reward particle system
		if (m_miniRewardPrefab != null)
		{
			m_miniRewardGO = Instantiate(m_miniRewardPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_miniRewardEmitter = m_miniRewardGO.GetComponent<ParticleEmitter>();
			m_miniRewardParticleSystemGO = new GameObject("MiniRewardParticleSystem");
			m_miniRewardParticleSystem   = m_miniRewardParticleSystemGO.AddComponent<ParticleSys>();
			m_miniRewardParticleSystem.m_unityParticlePrefab = m_miniRewardGO;
			m_miniRewardParticleSystem.m_maxParticles = 32;
			// Unlike the other two systems, this one calls MaintainIds and does not combine
			// colours; its Emit result is returned to callers as an index.
			m_miniRewardParticleSystem.MaintainIds();
		}
    }

	void SetLightGlobals()
	{

		GameObject main_light_go = GameObject.FindGameObjectWithTag("MainLight");
		// With no object tagged MainLight, the light is taken to point straight down, which gives
		// a highlight direction of (0, -1, 0).
		Vector3 lightDir = (main_light_go != null) ? main_light_go.transform.forward : Vector3.down;

        Shader.SetGlobalVector("g_lightDir", lightDir);

		// Clamp the pitch angle to at least c_minHighlightAngle
		Vector3 oldHighlightEuler = Quaternion.LookRotation(lightDir).eulerAngles;
		// Euler x is the pitch in [0, 360). A light pitched 30 degrees down is raised to 60, while
		// 90 (straight down) is kept.
		oldHighlightEuler.x = Mathf.Max(c_minHighlightAngle, oldHighlightEuler.x);
		
		Quaternion newHighlightEuler = Quaternion.Euler( oldHighlightEuler ); 
		m_highlightDir = newHighlightEuler * Vector3.forward;

		// The scale is 2/1.7 divided by the highlight's vertical component: about 1.176 for a
		// straight-down highlight, and about 1.358 at the 60 degree minimum, where |y| = sin 60 =
		// 0.866.
		m_doubleLightmapScale = 2.0f * (1.0f / 1.7f) / Mathf.Abs(m_highlightDir.y);

		Shader.SetGlobalVector("g_highlightDirection", new Vector4(m_highlightDir.x, m_highlightDir.y, m_highlightDir.z, m_doubleLightmapScale));

		// Fully qualified because this class's own name hides UnityEngine.RenderSettings; the
		// scene ambient light is summed with the sky and spotlight colours, each weighted by its
		// intensity.
		Shader.SetGlobalColor("g_ambientLight", UnityEngine.RenderSettings.ambientLight + m_skyAmbientColor * m_skyAmbientIntensity + m_spotLightAmbientColor * m_spotLightAmbientIntensity );

		Light main_light = (main_light_go != null) ? main_light_go.GetComponent<Light>() : null;
		// Light colour times intensity, or white when there is no Light component, scaled by the
		// same factor of about 1.176 used in the lightmap scale.
		Color main_light_colour = ((main_light != null) ? (main_light.color * main_light.intensity) : Color.white) * (2.0f * (1.0f / 1.7f));
		Shader.SetGlobalColor("g_mainLightColour", main_light_colour);
	}

	void SetConstantGlobals()
	{
		Shader.SetGlobalColor("g_windSnowColour", m_windSnowColour);
        // The sparkle UV scale goes in x and 1 in w.
        Shader.SetGlobalVector("g_sparkleData", new Vector4(m_sparkleUVScale, 0.0f, 0.0f, 1.0f));
	}

    protected void LateUpdate()
    {
        float rawDt = Time.deltaTime;

        // Update wind globals
        m_windTime.x += rawDt * 2;
        // Subtracting 1 keeps each phase in [0, 1) as long as one frame's step is under 1. At
        // these rates x cycles every 0.5 s, y about every 0.56 s, z about every 2.86 s and w every
        // 5 s.
        if (m_windTime.x >= 1.0f)
            m_windTime.x -= 1.0f;
        m_windTime.y += rawDt * 1.8f;
        if (m_windTime.y >= 1.0f)
            m_windTime.y -= 1.0f;

        m_windTime.z += rawDt * 0.35f;
        if (m_windTime.z >= 1.0f)
            m_windTime.z -= 1.0f;
        m_windTime.w += rawDt * 0.20f;
        if (m_windTime.w >= 1.0f)
            m_windTime.w -= 1.0f;

        Shader.SetGlobalVector("g_windData", m_windTime);

        // Snow wind phases cycle every 10, 5 and 2.5 seconds for x, y and z.
        m_windSnowTime.x += rawDt * 0.1f;
        if (m_windSnowTime.x >= 1.0f)
            m_windSnowTime.x -= 1.0f;
        m_windSnowTime.y += rawDt * 0.2f;
        if (m_windSnowTime.y >= 1.0f)
            m_windSnowTime.y -= 1.0f;
        m_windSnowTime.z += rawDt * 0.4f;
        if (m_windSnowTime.z >= 1.0f)
            m_windSnowTime.z -= 1.0f;
        m_windSnowTime.w = m_windSnowTime.x;    // Reference whichever of the parts is going to dominate for snow-wind effect

        Shader.SetGlobalVector("g_windSnowData", m_windSnowTime);

		// Update spotlight sparkle global
		m_spotlightSparkleTime += rawDt * 0.05f;
		if (m_spotlightSparkleTime >= 1.0f)
			m_spotlightSparkleTime -= 1.0f;

		// The sparkle phase advances 0.05 per second, a 20 second cycle, and is copied into all
		// four components.
		Shader.SetGlobalVector("g_spotlightSparkleData", new Vector4(m_spotlightSparkleTime, m_spotlightSparkleTime, m_spotlightSparkleTime, m_spotlightSparkleTime));

		// Set camera vectors
		Transform cameraTransform = MainCamera.Transform;
		// Falls back to the first camera Unity lists; with no camera at all, the camera globals
		// keep their last values.
		if (cameraTransform == null && Camera.allCameras.Length > 0)
			cameraTransform = Camera.allCameras[0].transform;

		if (cameraTransform != null)
		{
			Vector3 right = cameraTransform.right;
			// Directions are sent with w = 0 and the position with w = 1, so shaders can treat
			// them as homogeneous directions and points.
			Shader.SetGlobalVector("g_cameraRight", new Vector4(right.x, right.y, right.z, 0.0f));

			Vector3 up = cameraTransform.up;
			Shader.SetGlobalVector("g_cameraUp", new Vector4(up.x, up.y, up.z, 0.0f));

			Vector3 forward = cameraTransform.forward;
			Shader.SetGlobalVector("g_cameraForward", new Vector4(forward.x, forward.y, forward.z, 0.0f));

			Vector3 pos = cameraTransform.position;
			Shader.SetGlobalVector("g_cameraPos", new Vector4(pos.x, pos.y, pos.z, 1.0f));
		}

        // Fade the snow particles based on speed
        if (m_trackSnowEmitter && m_trackSnowEmitter.particleCount > 0)
        {
            Particle[] particles = m_trackSnowEmitter.particles;

            for (int i = 0; i < particles.Length; ++i)
            {
                Color   colour      = particles[i].color;
				float   speed       = particles[i].angularVelocity * 1000.0f; // Particle speed is carried in the angular velocity
				
				// Energy counts down, so lifeTime runs from 1 at birth to 0 at death.
				float   lifeTime    = particles[i].energy / particles[i].startEnergy;
								
				// Worked values: at lifeTime 1 the fade-in term gives 0; at 0.8 the two terms give
				// 0.96 and 1.0, so alpha is 0.96; at 0.5 it is 0.75; at 0 it is 0, a quadratic
				// fade out.
				float	alpha		= 1.0f - (Mathf.Pow(1.0f - lifeTime,2.0f));
						alpha		= Mathf.Min(alpha, (1.0f - lifeTime) * 5.0f); // Fade in over the first fifth of its life

				// Speed recovers the alpha that EmitTrackSnowParticle's emitter path packs as
				// alpha * 0.001, so the emitted alpha is reshaped by the age curve.
				colour.a            = speed * alpha;
				
                particles[i].color  = colour;
            }
            // The modified array is assigned back so the emitter receives the new colours.
            m_trackSnowEmitter.particles = particles;
        }

		// Pass blob shadow data to shader
		if (m_blobShadowDataDirty)
		{
			m_blobShadowDataDirty = false;

			// Glow values from the four slots are packed into x to w, and the alpha values
			// likewise into the second vector.
			Vector4 shadowGlow;
			shadowGlow.x = m_blobShadowData[0].x;
			shadowGlow.y = m_blobShadowData[1].x;
			shadowGlow.z = m_blobShadowData[2].x;
			shadowGlow.w = m_blobShadowData[3].x;
			Shader.SetGlobalVector("g_blobShadowGlow", shadowGlow);

			Vector4 shadowAlpha;
			shadowAlpha.x = m_blobShadowData[0].y;
			shadowAlpha.y = m_blobShadowData[1].y;
			shadowAlpha.z = m_blobShadowData[2].y;
			shadowAlpha.w = m_blobShadowData[3].y;
			Shader.SetGlobalVector("g_blobShadowAlpha", shadowAlpha);
		}
    }

	void OnDestroy()
	{
		// Only wind data and highlight direction are zeroed below; all other globals keep their
		// last values.
		s_this = null;

		// Unset lighting globals
		Shader.SetGlobalVector("g_windData", Vector4.zero);
		Shader.SetGlobalVector("g_highlightDirection", Vector4.zero);
	}

    public void EmitTrackSnowParticle(Vector3 _position, Vector3 _velocity, float _size, float _energy, Color _colour, float _rotation)
    {
		if (m_trackSnowParticleSystem != null)
		{
			float dummy = 0.0f;
			m_trackSnowParticleSystem.Emit(_position, _velocity, _size, _energy, _colour, _rotation, dummy);
		}
		else if (m_trackSnowEmitter)
		{
			// Alpha 0.6 becomes angular velocity 0.0006, which LateUpdate multiplies by 1000 to
			// get 0.6 back as the speed.
			float angVel = _colour.a * 0.001f;
			m_trackSnowEmitter.Emit(_position, _velocity, _size, _energy, _colour, _rotation, angVel);
		}
    }

	public void EmitSparkParticle(Vector3 _position, Vector3 _velocity)
	{
		if( m_sparkParticleSystem != null )
		{
			// Fixed spark defaults: size 0.15, lifetime 0.5, white, no rotation.
			float size = 0.15f;
			float energy = 0.5f;
			Vector3 velocity = _velocity;
			Color colour = Color.white;

			m_sparkParticleSystem.Emit(_position, velocity, size, energy, colour, 0.0f, 0.0f);
		}
		else if(m_sparkEmitter)
		{
			float size = 0.15f;
			float energy = 0.5f;
			Vector3 velocity = _velocity;
			Color colour = Color.white;

			m_sparkEmitter.Emit(_position, velocity, size, energy, colour);
		}
	}

	public void EmitSparkParticle(Vector3 _position, Vector3 _velocity, float _size, float _energy, Color _colour)
	{
		if( m_sparkParticleSystem != null )
		{
			m_sparkParticleSystem.Emit(_position, _velocity, _size, _energy, _colour, 0.0f, 0.0f);
		}
		else if(m_sparkEmitter)
		{
			m_sparkEmitter.Emit(_position, _velocity, _size, _energy, _colour);
		}
    }
    
	public int EmitMiniRewardParticle(Vector3 _position, Vector3 _velocity, float _size, float _energy)
	{
		if( m_miniRewardParticleSystem != null )
		{
			return m_miniRewardParticleSystem.Emit(_position, _velocity, _size, _energy, Color.white, 0.0f, 0.0f);
		}
		else if(m_miniRewardEmitter)
		{
			m_miniRewardEmitter.Emit(_position, _velocity, _size, _energy, Color.white);
		}

		// A return of -1 means no index is available: the emitter path returns none, and with
		// neither system nothing is emitted.
		return -1;
    }

	public bool SetMiniRewardParticleData(int _index, Vector3 _position)
	{
		if( m_miniRewardParticleSystem )
		{
			return m_miniRewardParticleSystem.SetParticleData(_index, _position);
		}

		// Returns false when there is no mini reward system; otherwise the result of
		// ParticleSys.SetParticleData is returned.
		return false;
	}

	public MeshBatcher MeshBatcher 
	{ 
		get 
		{ 
			if (m_meshBatcher == null) {
				m_meshBatcher = gameObject.AddComponent<MeshBatcher>();
			}
			return m_meshBatcher;
		} 
	}

	public static RenderSettings Get { get { return s_this; } }

	/// <summary>
	/// Both values are set by SetLightGlobals in Start and stay zero until then.
	/// </summary>
	public Vector3	HighlightDirection { get { return m_highlightDir; } }
	public float	DoubleLightmapScale { get { return m_doubleLightmapScale; } }

	public void SetBlobShadowData(int index, float glow, float alpha)
	{
		// index must be 0 to 3, the length of m_blobShadowData, or an IndexOutOfRangeException is
		// thrown.
		m_blobShadowData[index].x = glow;
		// The stored alpha falls as glow rises: glow 0.2 with alpha 1 gives 0.75 * 0.8 = 0.6, and
		// glow 1 gives 0.
		m_blobShadowData[index].y = (0.75f * (1.0f - glow)) * alpha;
		// The upload waits for the next LateUpdate, so several calls in one frame cost a single
		// shader update.
		m_blobShadowDataDirty = true;
	}
}
