/*
 * Builds a vehicle's blob-shadow quad(s) into a shared ShadowManager vertex buffer. Awake
 * registers one slot, or s_numNightShadows slots when night shadows are active. Start creates a
 * matching ShadowData per light and derives the light direction and corner offsets from the yaw of
 * the object tagged "MainLight". SetTrackData stores where the vehicle is on the track and, when
 * visible and enabled, calls AddShadow. AddShadow projects four corners along the light onto the
 * track surface (or onto the vehicle's own height off-track). It also picks two neighbouring angle
 * frames from a texture atlas, storing the blend fraction in vertex alpha. m_shadowData is null
 * until Start, so SetTrackData needs Start to have run.
 */
using UnityEngine;

public class Shadow : MonoBehaviour
{
	private Transform m_transform;
    private ShadowManager m_manager;

    public static bool s_enableNightShadows = false;
    /// <summary>
    /// Pitch in degrees used when building the light direction. At 27.5 the direction points
    /// downward, giving a y component of about -0.46.
    /// </summary>
    public static float s_lightVerticalAngle = 27.5f;
    /// <summary>
    /// Extents of the caster rectangle in light space: ±half-width sideways, and from YMin to YMax
    /// across the light.
    /// </summary>
    public static float s_casterHalfWidth = 2.5f;
    public static float s_casterYMin = -1.25f;
    public static float s_casterYMax = 2.0f;
    /// <summary>
    /// The atlas has 64 yaw frames, 16 per row, so ceil(64/16) gives 4 rows per object. With 4
    /// objects that is 16 rows in total.
    /// </summary>
    public static int s_numAngleFrames = 64;
    public static int s_numAngleFramesPerRow = 16;
    public static int s_numObjects = 4;
    public static int s_numAngleFrameRows = Mathf.CeilToInt((float)s_numAngleFrames / (float)s_numAngleFramesPerRow);
    /// <summary>
    /// These cached floats and reciprocals are computed once at static initialisation. Changing the
    /// public layout statics later does not update them.
    /// </summary>
    private static float s_numAngleFramesF = s_numAngleFrames;
    private static float s_numAngleFramesF360 = s_numAngleFramesF / 360.0f;
    private static float s_numAngleFramesPerRowF = s_numAngleFramesPerRow;
    private static float s_numAngleFramesPerRowFRecip = 1.0f / s_numAngleFramesPerRowF;
    private static int s_numRows = s_numAngleFrameRows * s_numObjects;
    private static float s_numRowsF = s_numRows;
    private static float s_numRowsFRecip = 1.0f / s_numRowsF;
    private static int s_numNightShadows = 2;

	// Data that is updated per light
    private struct ShadowData
	{
		/// <summary>
		/// Light yaw in degrees. AddShadow subtracts it from the vehicle yaw to choose atlas
		/// frames.
		/// </summary>
		public float m_lightAngleY;
		public Vector3 m_lightDir;
		public Vector3 m_offset0;
		public Vector3 m_offset1;
		public Vector3 m_offset2;
		public Vector3 m_offset3;
		/// <summary>
		/// The y component of the light direction and its reciprocal, used by the off-track
		/// projection onto the vehicle's horizontal plane.
		/// </summary>
		public float m_lightDirComp;
		public float m_lightDirCompRecip;
		/// <summary>
		/// Track height under the vehicle centre, recomputed on every call. The four corner heights
		/// are refreshed only on every fourth call and otherwise reused.
		/// </summary>
		public float m_trackHeight;
		public float m_height0;
		public float m_height1;
		public float m_height2;
		public float m_height3;
		public Color m_colour;
	};
	
	/// <summary>
	/// Holds one entry per light and is null until Start creates it. Its length also sets how many
	/// slots OnDestroy unregisters.
	/// </summary>
	private ShadowData[] m_shadowData;

	// Instance specific data
	private Color m_shadowBlend = Color.white;

	private TrackSpline m_trackSpline = null;
	/// <summary>
	/// AddShadow checks only whether the spline or the hub is set; when either is set, this
	/// parameter is passed to its lookups.
	/// </summary>
	private float m_trackT = -1f;
	private TrackHub m_trackHub = null;
	private int m_trackHubSector = -1;

	// Shadow system data
    private int m_index = 0;
	/// <summary>
	/// The low two bits of this counter gate corner-height sampling. Index seeds it so that
	/// instances sample on different calls. When the shadow is hidden it is set to -1, so the next
	/// visible call increments it to 0 and samples immediately.
	/// </summary>
	private int m_distributor = 0;

	// Level of Detail vars
	private bool m_renderEnable = true;
	
	/// <summary>
	/// At night with night shadows on, the loop starts at 1, so the total number of registrations
	/// is s_numNightShadows. This matches the array length chosen in Start.
	/// </summary>
	void Awake()
	{
		m_manager = ShadowManager.Register();

		if(SceneSettings.RenderSettings.m_night && Shadow.s_enableNightShadows)
		{
			for( int shadowIter=1; shadowIter<Shadow.s_numNightShadows; ++shadowIter )
			{
				m_manager = ShadowManager.Register();
			}
		}

    	m_transform = transform;
	}

	void OnDestroy()
	{
		for( int shadowIter=0; shadowIter<m_shadowData.Length; ++shadowIter )
		{
			m_manager.Unregister();
		}

		m_manager = null;
		m_shadowData = null;
	}

	/// <summary>
	/// Uses the same condition as Awake so the number of ShadowData entries equals the number of
	/// registered manager slots.
	/// </summary>
	void Start()
	{
		if(SceneSettings.RenderSettings.m_night && Shadow.s_enableNightShadows)
		{
			m_shadowData = new ShadowData[Shadow.s_numNightShadows];
		}
		else
		{
			m_shadowData = new ShadowData[1];
		}

		float mainLightAngle = 0.0f;
		// If no object is tagged "MainLight", the light yaw stays 0.
		GameObject m_lightGameObject = GameObject.FindGameObjectWithTag("MainLight");
		if( m_lightGameObject != null )
		{
			mainLightAngle = m_lightGameObject.transform.rotation.eulerAngles.y;
		}
		for( int shadowIter=0; shadowIter<m_shadowData.Length; ++shadowIter )
			SetLightAngleY( mainLightAngle, shadowIter );
		SetBlend( m_shadowBlend );
	}

    /// <summary>
    /// Builds the light direction from the fixed pitch and the given yaw. axis0 is horizontal and
    /// perpendicular to the light, and axis1 is perpendicular to both. The corners span
    /// ±s_casterHalfWidth along axis0 and YMin..YMax along axis1. They are then pulled back along
    /// the light by the half-width, giving offsets from the vehicle position.
    /// </summary>
    private void SetLightAngleY(float _lightAngleY, int _index)
    {
		float verticalAngle = s_lightVerticalAngle;
        m_shadowData[_index].m_lightAngleY = _lightAngleY;
        float rotZ = 0.0f;
        m_shadowData[_index].m_lightDir = Quaternion.Euler(verticalAngle, m_shadowData[_index].m_lightAngleY, rotZ) * Vector3.forward;

        // define aligned axis to light
        Vector3 axis0 = Vector3.Cross(Vector3.up, m_shadowData[_index].m_lightDir).normalized;
        Vector3 axis1 = Vector3.Cross(m_shadowData[_index].m_lightDir, axis0).normalized;

		Vector3 totalOffsetX = axis0 * (s_casterHalfWidth);
		Vector3 totalOffsetYMin = axis1 * (s_casterYMin);
		Vector3 totalOffsetYMax = axis1 * (s_casterYMax);

		m_shadowData[_index].m_offset0 = -totalOffsetX + totalOffsetYMax;
		m_shadowData[_index].m_offset1 = totalOffsetX + totalOffsetYMax;
		m_shadowData[_index].m_offset2 = -totalOffsetX + totalOffsetYMin;
		m_shadowData[_index].m_offset3 = totalOffsetX + totalOffsetYMin;

		Vector3 lightOffset = m_shadowData[_index].m_lightDir * s_casterHalfWidth;
		m_shadowData[_index].m_offset0 -= lightOffset;
		m_shadowData[_index].m_offset1 -= lightOffset;
		m_shadowData[_index].m_offset2 -= lightOffset;
		m_shadowData[_index].m_offset3 -= lightOffset;
		
		m_shadowData[_index].m_lightDirComp = m_shadowData[_index].m_lightDir.y;
		m_shadowData[_index].m_lightDirCompRecip = 1.0f / m_shadowData[_index].m_lightDirComp;
    }

    private void SetLightShadowColour(Color shadowColour, int _index)
	{
		m_shadowData[_index].m_colour = shadowColour;
    }

    /// <summary>
    /// The colour is stored as well, so a call made before Start is applied when Start runs
    /// SetBlend.
    /// </summary>
    public void SetBlend(Color shadowBlend)
    {
    	m_shadowBlend = shadowBlend;
		if(m_shadowData!=null)
			for( int shadowIter=0; shadowIter<m_shadowData.Length; ++shadowIter )
				SetLightShadowColour(shadowBlend, shadowIter);
    }

	/// <summary>
	/// Track data is stored on every call. A null Renderer counts as visible, so no culling
	/// happens. m_distributor advances even when RenderEnable is false.
	/// </summary>
	public void SetTrackData(TrackSpline _trackSpline, float _trackT, TrackHub _trackHub, int _trackHubSector)
	{
		m_trackSpline = _trackSpline;
		m_trackT = _trackT;
		m_trackHub = _trackHub;
		m_trackHubSector = _trackHubSector;

		if (Renderer == null || Renderer.isVisible == true)
		{
			++m_distributor;

			if (m_renderEnable && (Renderer==null || Renderer.isVisible==true))
			{
				for( int shadowIter=0; shadowIter<m_shadowData.Length; ++shadowIter )
					AddShadow(ref m_shadowData[shadowIter]);
			}
		}
		else	// visibility test on quad, shadows
		{
			m_distributor = -1;
		}
	}

	/// <summary>
	/// manager.AddShadow hands back the shared buffers and the start index of this quad's four
	/// vertices. Every call must fill all four entries of each array.
	/// </summary>
	private void AddShadow(ref ShadowData shadowData)
	{
		Vector3[] shadowVertices; Vector2[] shadowUVs0; Vector2[] shadowUVs1; Color32[] shadowColours;
		int cachedVertexCount = m_manager.AddShadow(out shadowVertices, out shadowUVs0, out shadowUVs1, out shadowColours);

		// Update vertices
        Vector3 myPosition = m_transform.position;
		// Vertices           
		Vector3 vertShadowRay0 = myPosition + shadowData.m_offset0;
		Vector3 vertShadowRay1 = myPosition + shadowData.m_offset1;
		Vector3 vertShadowRay2 = myPosition + shadowData.m_offset2;
		Vector3 vertShadowRay3 = myPosition + shadowData.m_offset3;
		
		if (m_trackSpline != null || m_trackHub != null)
        {
        	Vector3 trackPosition, trackTang, trackUp;
        	float trackWidth;
			if( m_trackSpline != null )
				m_trackSpline.InfoAtT(m_trackT, out trackPosition, out trackTang, out trackUp, out trackWidth);
			else
				m_trackHub.InfoAt(m_trackT, m_trackHubSector, out trackPosition, out trackTang, out trackUp, out trackWidth);

        	// as the track width is probably always aligned to the X(W) axis, this can be done through an offset i.e. distance from origin instead of a plane as supported by DotCoordinate
        	float trackWidthStart = Vector3.Dot(trackPosition, trackUp);
        	float worldWidth = Vector3.Dot(myPosition, trackUp);
        	float centerWidth = worldWidth - trackWidthStart;
        	float trackWidthF = 1.0f / trackWidth;
        	float trackFloat = centerWidth * trackWidthF;

        	if( m_trackSpline != null )
				shadowData.m_trackHeight = m_trackSpline.HeightAt(m_trackT, trackFloat);
			else
				shadowData.m_trackHeight = m_trackHub.HeightAt(trackFloat);

        	// updir is the surface normal of the track. The plane is raised by the track height
        	// found at the vehicle's lateral position.
        	Vector3 updir = Vector3.Cross(trackTang, trackUp).normalized;
        	Vector3 planeOrigin = new Vector3(trackPosition.x, trackPosition.y + shadowData.m_trackHeight, trackPosition.z);
        	float testDistance, depth;

			// Each corner slides along the light until it lies on the plane: depth = signed
			// distance / (lightDir·normal). For example, a distance of 2 with a dot of -0.5 gives
			// depth -4. The corner then moves 4 units along the light and its distance drops to 0.
			float lightDirDotUp = Vector3.Dot(shadowData.m_lightDir, updir);
			float lightDirDotUpRecip = 1.0f / lightDirDotUp;

        	testDistance = Vector3.Dot(vertShadowRay0 - planeOrigin, updir);
        	depth = testDistance * lightDirDotUpRecip;
        	vertShadowRay0 -= (shadowData.m_lightDir * depth);

        	testDistance = Vector3.Dot(vertShadowRay1 - planeOrigin, updir);
        	depth = testDistance * lightDirDotUpRecip;
        	vertShadowRay1 -= (shadowData.m_lightDir * depth);

        	testDistance = Vector3.Dot(vertShadowRay2 - planeOrigin, updir);
        	depth = testDistance * lightDirDotUpRecip;
        	vertShadowRay2 -= (shadowData.m_lightDir * depth);

        	testDistance = Vector3.Dot(vertShadowRay3 - planeOrigin, updir);
        	depth = testDistance * lightDirDotUpRecip;
        	vertShadowRay3 -= (shadowData.m_lightDir * depth);

			// Corner heights are sampled only when the low two bits are zero. Until the first such
			// call they hold the struct's default of 0.
			if ((m_distributor & 3) == 0)
			{
				float overridedF = (Vector3.Dot(vertShadowRay0, trackUp) - trackWidthStart) * trackWidthF;
				// Clamping to ±1 makes corners projected past the edge sample the edge height.
				overridedF = Mathf.Clamp(overridedF, -1.0f, 1.0f);
				if( m_trackSpline != null )
					shadowData.m_height0 = m_trackSpline.HeightAt(m_trackT, overridedF);
				else
					shadowData.m_height0 = m_trackHub.HeightAt(overridedF);
				
				overridedF = (Vector3.Dot(vertShadowRay1, trackUp) - trackWidthStart) * trackWidthF;
				overridedF = Mathf.Clamp(overridedF, -1.0f, 1.0f);
				if( m_trackSpline != null )
					shadowData.m_height1 = m_trackSpline.HeightAt(m_trackT, overridedF);
				else
					shadowData.m_height1 = m_trackHub.HeightAt(overridedF);
				
				overridedF = (Vector3.Dot(vertShadowRay2, trackUp) - trackWidthStart) * trackWidthF;
				overridedF = Mathf.Clamp(overridedF, -1.0f, 1.0f);
				if( m_trackSpline != null )
					shadowData.m_height2 = m_trackSpline.HeightAt(m_trackT, overridedF);
				else
					shadowData.m_height2 = m_trackHub.HeightAt(overridedF);
				
				overridedF = (Vector3.Dot(vertShadowRay3, trackUp) - trackWidthStart) * trackWidthF;
				overridedF = Mathf.Clamp(overridedF, -1.0f, 1.0f);
				if( m_trackSpline != null )
					shadowData.m_height3 = m_trackSpline.HeightAt(m_trackT, overridedF);
				else
					shadowData.m_height3 = m_trackHub.HeightAt(overridedF);
			}

			// Each corner moves by its own surface height minus the centre height, plus 0.1 to
			// lift it off the surface. For example, a centre at 1.0 and a corner at 1.3 raises
			// that corner by 0.4.
			float verticalOffset = shadowData.m_trackHeight - 0.1f;
			vertShadowRay0.y += (shadowData.m_height0-verticalOffset);
			vertShadowRay1.y += (shadowData.m_height1-verticalOffset);
			vertShadowRay2.y += (shadowData.m_height2-verticalOffset);
			vertShadowRay3.y += (shadowData.m_height3-verticalOffset);

			// Apply to shadow
			shadowVertices[ cachedVertexCount   ] = vertShadowRay0;
			shadowVertices[ cachedVertexCount+1 ] = vertShadowRay1;
			shadowVertices[ cachedVertexCount+2 ] = vertShadowRay2;
			shadowVertices[ cachedVertexCount+3 ] = vertShadowRay3;
		}
        else
		{
			// Off-track, corners are projected along the light onto the horizontal plane at the
			// vehicle's y, using t = -(dy / lightDir.y).
			float myPositionY = myPosition.y;
			shadowVertices[ cachedVertexCount   ] = vertShadowRay0 + shadowData.m_lightDir * ((vertShadowRay0.y - myPositionY) * -shadowData.m_lightDirCompRecip);
			shadowVertices[ cachedVertexCount+1 ] = vertShadowRay1 + shadowData.m_lightDir * ((vertShadowRay1.y - myPositionY) * -shadowData.m_lightDirCompRecip);
			shadowVertices[ cachedVertexCount+2 ] = vertShadowRay2 + shadowData.m_lightDir * ((vertShadowRay2.y - myPositionY) * -shadowData.m_lightDirCompRecip);
			shadowVertices[ cachedVertexCount+3 ] = vertShadowRay3 + shadowData.m_lightDir * ((vertShadowRay3.y - myPositionY) * -shadowData.m_lightDirCompRecip);
		}

		// Measure the index to choose the correct quad to render
		float carEulerAngleY = m_transform.rotation.eulerAngles.y - shadowData.m_lightAngleY;

		if( carEulerAngleY < 0.0f )
			carEulerAngleY += 360.0f;
		// Converts degrees to frame units and adds 0.5 so frames are centred on their angles. For
		// example, 100° gives 17.78 + 0.5 = 18.28, so the frames are 18 and 19 and lrf is 0.28.
		carEulerAngleY = carEulerAngleY * s_numAngleFramesF360 + 0.5f;
		float lr0 = Mathf.Floor(carEulerAngleY), lr1 = lr0+1.0f;

		// for this frame take the remainder of looped time to get blending value
		float lrf = carEulerAngleY - lr0;

		// the quads interleave with 'objects' across multiple rows - so first clamp the selected index, before dividing by the number per row to determine which row to start from
		lr0 = (lr0 % s_numAngleFramesF); // in case 64 takes it to the end (at 0/360 degree), loop round so it is not out of bounds
		lr1 = (lr1 % s_numAngleFramesF);

		int objectIndex = (m_index % s_numObjects); // only so many sets of vehicles with pre-loaded textures: returns range of 0-(s_numObjects-1)
		// The atlas row is floor(frame/16) plus four rows per object. For example, frame 18 for
		// object 2 gives row 1 + 8 = 9.
		float u0 = lr0 * s_numAngleFramesPerRowFRecip;
		float u1 = lr1 * s_numAngleFramesPerRowFRecip;
		u0 = Mathf.Floor(u0) + (float)(objectIndex * s_numAngleFrameRows);
		u1 = Mathf.Floor(u1) + (float)(objectIndex * s_numAngleFrameRows);

		// The column is frame mod 16, scaled to U. For example, frame 18 gives column 2, so U is
		// 0.125.
		lr0 = (lr0 % s_numAngleFramesPerRow); // remainder
		lr1 = (lr1 % s_numAngleFramesPerRow);
		float up0 = lr0 * s_numAngleFramesPerRowFRecip;
		float up1 = lr1 * s_numAngleFramesPerRowFRecip;

		float texcoordScaleBiasU0 = up0;
		float texcoordScaleBiasU1 = up1;
		// V is measured down from the top. Row 9 gives 1 - 9/16 = 0.4375, and each quad spans one
		// column right and one row down from there.
		float texcoordScaleBiasV0 = 1.0f - u0*s_numRowsFRecip;
		float texcoordScaleBiasV1 = 1.0f - u1*s_numRowsFRecip;
		float texcoordScaleBias1U0 = texcoordScaleBiasU0 + s_numAngleFramesPerRowFRecip;
		float texcoordScaleBias1U1 = texcoordScaleBiasU1 + s_numAngleFramesPerRowFRecip;
		float texcoordScaleBias1V0 = texcoordScaleBiasV0 - s_numRowsFRecip;
		float texcoordScaleBias1V1 = texcoordScaleBiasV1 - s_numRowsFRecip;

		// The UV corners follow the vertex order set by the offsets: vertices 0 and 1 use the YMax
		// edge and 2 and 3 the YMin edge, while 0 and 2 lie on the negative side of axis0.
		shadowUVs0[ cachedVertexCount   ] = new Vector2( texcoordScaleBiasU0, texcoordScaleBiasV0 );
		shadowUVs0[ cachedVertexCount+1 ] = new Vector2( texcoordScaleBias1U0, texcoordScaleBiasV0 );
		shadowUVs0[ cachedVertexCount+2 ] = new Vector2( texcoordScaleBiasU0, texcoordScaleBias1V0 );
		shadowUVs0[ cachedVertexCount+3 ] = new Vector2( texcoordScaleBias1U0, texcoordScaleBias1V0 );

		// A second UV set addresses the neighbouring frame lr1.
		shadowUVs1[ cachedVertexCount   ] = new Vector2( texcoordScaleBiasU1, texcoordScaleBiasV1 );
		shadowUVs1[ cachedVertexCount+1 ] = new Vector2( texcoordScaleBias1U1, texcoordScaleBiasV1 );
		shadowUVs1[ cachedVertexCount+2 ] = new Vector2( texcoordScaleBiasU1, texcoordScaleBias1V1 );
		shadowUVs1[ cachedVertexCount+3 ] = new Vector2( texcoordScaleBias1U1, texcoordScaleBias1V1 );

		Color setc = shadowData.m_colour;
		// Alpha holds lrf, the fractional position between the two selected frames.
		setc.a = lrf;
		shadowColours[cachedVertexCount] = setc;
		shadowColours[cachedVertexCount+1] = setc;
		shadowColours[cachedVertexCount+2] = setc;
		shadowColours[cachedVertexCount+3] = setc;
	}

	/// <summary>
	/// Also seeds m_distributor, so instances with different indices sample corner heights on
	/// different calls.
	/// </summary>
	public int Index
	{
		set
		{
			m_index = value;
			m_distributor = value;
		}
	}

	/// <summary>
	/// When null, SetTrackData treats the shadow as always visible.
	/// </summary>
	public Renderer Renderer
	{
		get; set;
	}

    /// <summary>
    /// Returns the first light's colour and needs Start to have created m_shadowData.
    /// </summary>
    public Color Colour
    {
        get
        {
            return m_shadowData[0].m_colour;
        }
    }

	/// <summary>
	/// When false, no quad is added, but SetTrackData still records track data and advances
	/// m_distributor.
	/// </summary>
	public bool RenderEnable
	{
		get
		{
			return m_renderEnable;
		}
		set
		{
			m_renderEnable = value;
		}
	}
}
