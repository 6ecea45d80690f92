/*
 * Turns the ends of the track splines around this object into a flat junction that vehicles drive
 * across between roads. Awake runs BuildSectors, which sorts the spline ends by angle around the
 * hub's local Y axis, splits the plane between neighbours into wedge sectors, and moves each
 * spline's end node out to its sector's connector point. The query and mesh methods all read that
 * shared sector list. Start then meshes the sectors for rendering, for solid collision and for a
 * walled, roofed surround, and the collision pass hands its lowest height to the surround pass.
 * The sector queries describe travel along a straight line through the hub center, with t measured
 * from the center along each sector's tangent.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Given a set of incoming splines and a set of outgoing splines,
/// creates a hub for transitioning between the two. The hub itself
/// is a non-moving mesh that effectively serves as a Bèzier spline,
/// and vehicles are provided the ability to switch from traveling 
/// directly on an incoming spline to a hub, to traveling on an
/// outgoing spline.
/// 
/// At runtime, the whole geometry is generated procedurally. Each
/// sector of the spline mesh is constructed using the position of
/// the connecting incoming or outgoing spline, in addition to the
/// positions of the adjacent splines. To get the vertices along the
/// top, we find the intersection of the side lines of adjacent roads.
/// For each sector (angular wedge), the two side lines connect at a
/// single point. The top construction edge of the rectangle is then
/// created by projecting that internal point onto the two incoming/
/// outgoing lines.
/// </summary>

[AddComponentMenu("Track/Track Hub")]
public class TrackHub : IndexedMonoBehaviour<TrackHub>
{
    public int TraverseStamp;

    /// <summary>
    /// Splines whose tail ends join the hub. BuildSectors skips null entries, which is how the
    /// Disconnect methods detach a spline without shifting the other indices.
    /// </summary>
    public List<TrackSpline> incomingSplines;
    /// <summary>
    /// Splines whose head ends leave the hub; handled like incomingSplines.
    /// </summary>
    public List<TrackSpline> outgoingSplines;
    /// <summary>
    /// Profile that gives heights across the road. BuildSectors assigns it to every connected end
    /// node; without it every height is zero and the default distribution is used.
    /// </summary>
    public TrackCrossSection crossSection;
    public Material material;
    /// <summary>
    /// Added to both neighbours' widths in BuildSectors, which widens the division angles' shares
    /// and the connector distances, then taken back off the division sizes.
    /// </summary>
    public float m_bevel; // tempcraft hub length
    public bool m_grappleContinuity = false;
    /// <summary>
    /// Skips only the mesh filter and renderer in Start; colliders are still built.
    /// </summary>
    public bool disableRendering = false;

    public GrapplePoint m_allowGrapplePointStart;

    /// <summary>
    /// Units of margin for lightmapping: the lightmap padding row is pushed this far out along the
    /// connector, and the uv2 bounds grow by it on every side.
    /// </summary>
    public const float c_defaultLightmapPadding = 6.0f;

    /// <summary>
    /// Number of columns across the road; each row holds one more vertex than this, so 11 vertices
    /// and 10 quads per row.
    /// </summary>
    const int g_crossSectionResolution = 10;

    /// <summary>
    /// One wedge of the hub per connected spline end, described in hub-local XZ.
    /// </summary>
    class Sector
    {
        /// <summary>
        /// The spline whose end node this sector owns and repositions.
        /// </summary>
        public TrackSpline spline;
        public float angleToSpline;  // In degrees
        /// <summary>
        /// Distance from the hub center to the spline's end node along ConnectorDir. It starts at
        /// half the node width, and BuildSectors only ever raises it.
        /// </summary>
        public float connectorDistance;
        /// <summary>
        /// Angle of the boundary between this sector and the next one in sorted order.
        /// </summary>
        public float divisionAngle; // In degrees
        /// <summary>
        /// Distance from the hub center to the corner on that boundary; the outer row of vertices
        /// reaches out to it.
        /// </summary>
        public float divisionSize;
        public bool isIncoming;

        /// <summary>
        /// Incoming splines meet the hub at their tail node, outgoing ones at their head node.
        /// </summary>
        public TrackNode Node { get { return isIncoming ? spline.NodeAtTail : spline.NodeAtHead; } }
        public Vector3 ConnectorDir { get { return MathUtils.DirectionOnXZ(angleToSpline); } }
        public Vector3 DivisionDir { get { return MathUtils.DirectionOnXZ(divisionAngle); } }
        public Vector3 ConnectorNormal { get { return MathUtils.DirectionOnXZ(angleToSpline + 90.0f); } }
        /// <summary>
        /// Incoming travel points toward the hub center and outgoing travel away from it, so t
        /// grows in the direction of travel in both cases.
        /// </summary>
        public Vector3 Tangent { get { return isIncoming ? -ConnectorDir : ConnectorDir; } }
        /// <summary>
        /// Flipped like Tangent so it keeps the same side relative to the direction of travel.
        /// </summary>
        public Vector3 Normal { get { return isIncoming ? -ConnectorNormal : ConnectorNormal; } }

        /// <summary>
        /// Orders sectors by ascending angleToSpline for List.Sort. Equal angles compare as 0, so
        /// their relative order is not fixed.
        /// </summary>
        public static int CompareByAngle(Sector lhs, Sector rhs)
        {
            if (lhs.angleToSpline < rhs.angleToSpline) return -1;
            if (lhs.angleToSpline > rhs.angleToSpline) return  1;
            return 0;
        }
    };

    TrackLighting m_lighting = null;
    /// <summary>
    /// Set only when Start builds the colliders itself; both stay null if a MeshCollider was
    /// already on the object.
    /// </summary>
    Collider m_surroundCollider = null;
    Collider m_trackCollider = null;
    List<Sector> sectors; // in CCW order, starting from the -x axis

    /// <summary>
    /// Runs BuildSectors here so the sector list exists, and the connected end nodes are moved,
    /// before Start meshes the hub. The lists are made non-null first because BuildSectors iterates
    /// both.
    /// </summary>
    void Awake()
    {
        base.Awake();

        if(incomingSplines==null)
            incomingSplines = new List<TrackSpline>();
        if(outgoingSplines==null)
            outgoingSplines = new List<TrackSpline>();
        m_lighting = GetComponent<TrackLighting>();
        BuildSectors();
        TraverseStamp = 0;
    }

    /// <summary>
    /// Builds the render mesh unless it is disabled. When no MeshCollider exists yet, it also
    /// builds the track and surround colliders from the sectors that Awake left.
    /// </summary>
    void Start()
    {
        base.Start();

        if (!disableRendering)
        {
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            GenerateTrackGeometry(meshFilter.mesh);

            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
            if (material != null)
                meshRenderer.sharedMaterial = material;

            TrackLighting lighting = GetComponent<TrackLighting>();
            // Copies the lightmap slot only when it names an existing lightmap entry.
            if (lighting != null && lighting.lightmapIndex < LightmapSettings.lightmaps.Length)
            {
                meshRenderer.lightmapIndex = lighting.lightmapIndex;
                meshRenderer.lightmapTilingOffset = lighting.lightmapTilingOffset;
            }
        }

        MeshCollider collider = gameObject.GetComponent<MeshCollider>();
        // An existing MeshCollider is kept as it is. In that case no surround is made and the
        // collider properties stay null.
        if (collider == null)
        {
            float minHeight = 0.0f;

            // Create the main collision geometry
            Mesh mesh = new Mesh();
            // Track collision must be built before the surround, because its lowest height sets
            // the floor of the surround walls.
            minHeight = GenerateTrackCollisionGeometry(mesh);
            collider = gameObject.AddComponent<MeshCollider>();
            collider.sharedMesh = mesh;
            collider.sharedMaterial = Resources.Load("PhysicsMaterials/Track") as PhysicMaterial;
            m_trackCollider = collider;

            // Create the surround collision geometry
            GameObject surroundGO = new GameObject("Surround");
            // The child sits at an identity local transform so the hub-local surround vertices
            // land in the same place as the track mesh.
            surroundGO.layer = LayerMask.NameToLayer("TrackSurround");
            surroundGO.transform.parent = transform;
            surroundGO.transform.localPosition = Vector3.zero;
            surroundGO.transform.localRotation = Quaternion.identity;
            surroundGO.transform.localScale = Vector3.one;

            Mesh surroundMesh = new Mesh();
            GenerateTrackSurroundCollisionGeometry(minHeight, surroundMesh);
            collider                    = surroundGO.AddComponent<MeshCollider>();
            collider.sharedMesh         = surroundMesh;
            collider.sharedMaterial     = Resources.Load("PhysicsMaterials/Surround") as PhysicMaterial;
            collider.smoothSphereCollisions = true;
            m_surroundCollider = collider;

            // Shows the surround mesh with a debug material when that global flag is set.
            if(PhysicsVehicle.DebugSurroundColliders)
            {
                MeshFilter surroundMeshFilter = surroundGO.AddComponent<MeshFilter>();
                surroundMeshFilter.sharedMesh = surroundMesh;

                MeshRenderer surroundMeshRenderer = surroundGO.AddComponent<MeshRenderer>();
                surroundMeshRenderer.sharedMaterial = Resources.Load("Materials/DebugCollider") as Material;
            }
        }
    }

    /// <summary>
    /// Finds the sector whose angular span holds the point, and the point's t along that sector.
    /// Sector i spans from the previous sector's division angle to its own, so the loop tests each
    /// consecutive pair of division angles. When none matches, index 0 is kept, which is the span
    /// wrapping from the last division angle round to the first. Height plays no part in the
    /// choice, and at least one sector must exist because sectors[0] is read.
    /// </summary>
    public void ClosestInfoTo(Vector3 point, out float o_t, out int o_sectorIndex)
    {
        Vector3 localPoint = this.transform.InverseTransformPoint(point);

        // Check local XZ point against our sectors
        float localAngle = MathUtils.AngleOnXZ(localPoint);

        // Find the sector
        int sectorIndex = 0;

        float bestAngle = sectors[0].divisionAngle;
        for(int i=1; i<sectors.Count; ++i)
        {
            float nextAngle = sectors[i].divisionAngle;

            if(MathUtils.AngleInRange(localAngle, bestAngle, nextAngle))
            {
                sectorIndex = i;
                break;
            }

            bestAngle = nextAngle;
        }

        o_sectorIndex = sectorIndex;
        o_t = ClosestTTo(localPoint, sectorIndex);
    }

    /// <summary>
    /// Signed distance of the point along the sector tangent from the hub center, ignoring any
    /// sideways offset. For an incoming sector whose ConnectorDir is +x, the tangent is -x, so a
    /// point at x = 4 gives t = -4, between the connector at -connectorDistance and the center at
    /// 0.
    /// </summary>
    float ClosestTTo(Vector3 localPoint, int sectorIndex)
    {
        Sector sector = sectors[sectorIndex];

        return Vector3.Dot(sector.Tangent, localPoint);
    }

    /// <summary>
    /// Incoming sectors run from t = -connectorDistance at the spline end to 0 at the center;
    /// outgoing ones run from 0 to +connectorDistance. With connectorDistance 5.77, an incoming
    /// sector covers [-5.77, 0].
    /// </summary>
    public float MinSectorT(int sectorIndex)
    {
        Sector sector = sectors[sectorIndex];

        return sector.isIncoming ? -sector.connectorDistance : 0.0f;
    }

    /// <summary>
    /// Upper end of the range described at MinSectorT.
    /// </summary>
    public float MaxSectorT(int sectorIndex)
    {
        Sector sector = sectors[sectorIndex];

        return sector.isIncoming ? 0.0f : sector.connectorDistance;
    }

    public float SectorLength(int sectorIndex)
    {
        return sectors[sectorIndex].connectorDistance;
    }

    /// <summary>
    /// Zero before Awake's BuildSectors runs, or after it found fewer than two spline ends.
    /// </summary>
    public int NumSectors { get { return sectors==null ? 0 : sectors.Count; } }

    public TrackSpline SplineAtSector(int sectorIndex)
    { return sectors[sectorIndex].spline; }

    public bool IsSectorOutgoing(int sectorIndex)
    { return !sectors[sectorIndex].isIncoming; }

    /// <summary>
    /// Inverse of ClosestTTo: the world point at t on the line through the hub center. For an
    /// incoming sector, PointAt(MinSectorT(i), i) is its connector position.
    /// </summary>
    public Vector3 PointAt(float t, int sectorIndex)
    {
        Sector sector = sectors[sectorIndex];

        return transform.TransformPoint(sector.Tangent * t);
    }

    public Vector3 TangentAt(int sectorIndex)
    {
        Sector sector = sectors[sectorIndex];

        return transform.TransformDirection(sector.Tangent);
    }

    /// <summary>
    /// The same for every sector, because the hub is flat in its own frame.
    /// </summary>
    public Vector3 UpAt()
    {
        return transform.TransformDirection(Vector3.up);
    }

    /// <summary>
    /// Callers here pass the unsigned |widthProp|, so one half of the profile serves both sides of
    /// the road.
    /// </summary>
    public float HeightAt(float widthProp)
    {
        return crossSection==null? 0: crossSection.Evaluate(widthProp);
    }

    /// <summary>
    /// Eleven positions across the road, from -1 to 1 according to the row loops' comments. They
    /// set both the vertex placement and the UV x.
    /// </summary>
    public float[] CrossSectionDistribution()
    {
        return (crossSection!=null) ?
            crossSection.GetDistribution(g_crossSectionResolution + 1) :
            TrackUtils.DefaultCrossSectionDistribution();
    }

    /// <summary>
    /// Gathers what a vehicle needs at t in one call: world point and tangent as in PointAt and
    /// TangentAt, the world side normal, and the width of the connected end node.
    /// </summary>
    public void InfoAt(float t, int sectorIndex, out Vector3 o_point, out Vector3 o_tangent, out Vector3 o_normal, out float o_width)
    {
        Sector sector = sectors[sectorIndex];

        Vector3 localTangent = sector.Tangent;

        Transform xf = this.transform;
        o_point = xf.TransformPoint(localTangent * t);
        o_tangent = xf.TransformDirection(localTangent);
        o_normal = xf.TransformDirection(sector.Normal);
        o_width = sector.Node.width;
    }

    /// <summary>
    /// Per-sector counts for the render mesh: 2 rows × 11 = 22 vertices and 10 quads × 6 = 60
    /// indices.
    /// </summary>
    static void SectorGeometryRequirements(out int o_numVertices, out int o_numIndices)
    {
        o_numVertices = 2 * (g_crossSectionResolution + 1); // two rows of vertices per sector
        o_numIndices = 6 * g_crossSectionResolution; // 2 tris per quad, 1 row of editor-specified quads
    }

    /// <summary>
    /// The lightmap layout adds a padding row: 3 × 11 = 33 vertices and 2 strips of 10 quads, which
    /// is 120 indices.
    /// </summary>
    static void SectorLightmapGeometryRequirements(out int o_numVertices, out int o_numIndices)
    {
        o_numVertices = 3 * (g_crossSectionResolution + 1); // three rows of vertices per sector
        o_numIndices = 12 * g_crossSectionResolution; // 2 tris per quad, 1 row of editor-specified quads + 1 row of padding
    }

    static void SectorCollisionGeometryRequirements(out int o_numVertices, out int o_numIndices)
    {
        o_numVertices = 2 * (g_crossSectionResolution+1); // two rows of vertices per sector
        o_numIndices = 6 * g_crossSectionResolution; // 2 tris per quad, one row of editor-specified quads
    }

    /// <summary>
    /// Counts follow AppendSectorSurroundCollisionGeometry: 8 wall and roof vertices plus the
    /// center, and 3 quads × 6 + 1 triangle × 3 = 21 indices.
    /// </summary>
    static void SectorSurroundCollisionGeometryRequirements(out int o_numVertices, out int o_numIndices)
    {
        o_numVertices = 9; // 2 internal rows, 1 center vertex
        o_numIndices = 21; // 3 columns of quads
    }

    /// <summary>
    /// Quad topology uses 4 indices per quad, so 40 indices for the 22 vertices.
    /// </summary>
    static void SectorGeometryRequirementsQuad(out int o_numVertices, out int o_numIndices)
    {
        o_numVertices = 2 * (g_crossSectionResolution + 1); // two rows of vertices per sector
        o_numIndices = 4 * g_crossSectionResolution; // 1 quad per column, one row of editor-specified quads
    }

    /// <summary>
    /// Writes one sector's two rows and their triangles at the given offsets. The caller must
    /// advance both offsets by the SectorGeometryRequirements counts between sectors.
    /// </summary>
    void AppendSectorGeometry(bool _applyTransform, Sector sector, Sector prevSector, int vertexOffset, int indexOffset,
                              Vector3[] o_vertices, Vector2[] o_uv, int[] o_triangles,
                              out Vector2 o_minXZ, out Vector2 o_maxXZ)
    {
        FillVertexData(
            _applyTransform,
            sector,
            prevSector,
            vertexOffset,
            o_vertices,
            o_uv,
            out o_minXZ,
            out o_maxXZ
        );

        FillTris(1, vertexOffset, indexOffset, o_triangles);
    }

    /// <summary>
    /// Three rows and two strips of triangles; the first strip covers the lightmap padding.
    /// </summary>
    void AppendSectorLightmapGeometry(bool _applyTransform, Sector sector, Sector prevSector, int vertexOffset, int indexOffset,
                                      Vector3[] o_vertices, int[] o_triangles,
                                      out Vector2 o_minXZ, out Vector2 o_maxXZ)
    {
        FillLightmapVertexData(
            _applyTransform,
            sector,
            prevSector,
            vertexOffset,
            o_vertices,
            out o_minXZ,
            out o_maxXZ
        );

        FillTris(2, vertexOffset, indexOffset, o_triangles);
    }

    void AppendSectorGeometryQuad(bool _applyTransform, Sector sector, Sector prevSector, int vertexOffset, int indexOffset,
                                  Vector3[] o_vertices, Vector2[] o_uv, int[] o_quads,
                                  out Vector2 o_minXZ, out Vector2 o_maxXZ)
    {
        FillVertexData(
            _applyTransform,
            sector,
            prevSector,
            vertexOffset,
            o_vertices,
            o_uv,
            out o_minXZ,
            out o_maxXZ
        );

        FillQuads(vertexOffset, indexOffset, o_quads);
    }

    /// <summary>
    /// Writes the inner row across the spline's end node, then the outer row. The outer row runs
    /// from this sector's division corner through the hub center to the previous sector's corner,
    /// so each sector is one strip of quads from the road end to the center. Positions are computed
    /// in hub-local space and transformed only when _applyTransform is set, while the returned XZ
    /// bounds stay local.
    /// </summary>
    void FillVertexData(bool _applyTransform, Sector sector, Sector prevSector, int vertexOffset,
                        Vector3[] o_vertices, Vector2[] o_uv,
                        out Vector2 o_minXZ, out Vector2 o_maxXZ)
    {
        int numVerticesPerRow = g_crossSectionResolution + 1;

        TrackNode node = sector.Node;
        // The node lives in the spline's local frame, so it is brought through world space into
        // hub-local space.
        Vector3 nodePos = transform.InverseTransformPoint(sector.spline.transform.TransformPoint(node.position));
        Vector3 nodeRight = transform.InverseTransformDirection(sector.spline.transform.TransformDirection(node.right));
        float width = node.width;

        Vector3 divisionDir = sector.DivisionDir;
        Vector3 prevDivisionDir = prevSector.DivisionDir;
        
        int vertexIndex = vertexOffset;

        Vector2 minXZ = new Vector2(float.MaxValue,float.MaxValue);
        Vector2 maxXZ = new Vector2(float.MinValue,float.MinValue);

        // Fill the inner row
        float[] crossSectionDistribution = CrossSectionDistribution();

        for(int i=0; i<numVerticesPerRow; ++i)
        {
            float widthProp = crossSectionDistribution[i]; // in [-1,1]
            float uvX = (widthProp*0.5f+0.5f); // in [0,1]
            // Squeezes u into [0.05, 0.95]: widthProp -1 gives 0.05, 0 gives 0.5 and 1 gives 0.95.
            uvX = uvX*0.9f + 0.05f;
            // Negating for outgoing sectors mirrors the row across the node, matching the opposite
            // facing that BuildSectors gives outgoing nodes. The outer row does not flip, so
            // vertex i of both rows lands on the same side and FillTris can join them column by
            // column.
            if(!sector.isIncoming)
            {
                widthProp = -widthProp; // flip height direction
            }

            float widthPropAbs = Mathf.Abs(widthProp); // unsigned
            float h = HeightAt(widthPropAbs);

            if(!sector.isIncoming)
            {
                uvX = 1.0f - uvX; // for trying to tile text
            }

            Vector3 pos = nodePos + widthProp * width * nodeRight + Vector3.up * h;

            minXZ = Vector2.Min(minXZ, new Vector2(pos.x, pos.z));
            maxXZ = Vector2.Max(maxXZ, new Vector2(pos.x, pos.z));

            if(o_vertices!=null)
                o_vertices[vertexIndex] = _applyTransform ? transform.TransformPoint(pos) : pos;

            if(o_uv!=null)
                o_uv[vertexIndex] = new Vector2(uvX, 0.0f);

            vertexIndex++;
        }

        // Fill the outer row
        for(int i=0; i<numVerticesPerRow; ++i)
        {
            float widthProp = crossSectionDistribution[i]; // in [-1,1]
            float uvX = (widthProp*0.5f+0.5f); // in [0,1]
            uvX = uvX*0.9f + 0.05f;
            float widthPropAbs = Mathf.Abs(widthProp); // unsigned
            float h = HeightAt(widthPropAbs);

            if(!sector.isIncoming)
            {
                uvX = 1.0f - uvX; // For tiling text
            }

            // Non-negative widthProp walks out along the previous sector's division line and
            // negative widthProp along this sector's, both scaled by |widthProp|, so widthProp 0
            // sits at the hub center. With divisionSize 11.55, widthProp -0.5 lands 5.78 units
            // along DivisionDir.
            Vector3 pos = widthProp>=0.0f ?
                prevDivisionDir * widthPropAbs * prevSector.divisionSize + Vector3.up * h :
                divisionDir * widthPropAbs * sector.divisionSize + Vector3.up * h;

            minXZ = Vector2.Min(minXZ, new Vector2(pos.x, pos.z));
            maxXZ = Vector2.Max(maxXZ, new Vector2(pos.x, pos.z));

            // Calculate the UV y coordinate for this vertex based on the 3D distance
            // from the previous vertex
            float uvY = Mathf.Round( (pos - o_vertices[vertexIndex-numVerticesPerRow]).magnitude * 0.2f );

            if(o_vertices!=null)
                o_vertices[vertexIndex] = _applyTransform ? transform.TransformPoint(pos) : pos;

            if(o_uv!=null)
                o_uv[vertexIndex] = new Vector2(uvX, uvY);

            vertexIndex++;
        }

        o_minXZ = minXZ;
        o_maxXZ = maxXZ;
    }

    /// <summary>
    /// Lays out three rows for the lightmap mesh: the inner row pushed c_defaultLightmapPadding
    /// further out along the connector, the inner row itself, and the outer row, all flipped as in
    /// FillVertexData. No UVs are written. The bounds are reset after the padding row, so only the
    /// last two rows count toward them.
    /// </summary>
    void FillLightmapVertexData(bool _applyTransform, Sector sector, Sector prevSector, int vertexOffset,
                                Vector3[] o_vertices,
                                out Vector2 o_minXZ, out Vector2 o_maxXZ)
    {
        int numVerticesPerRow = g_crossSectionResolution + 1;

        TrackNode node = sector.Node;
        Vector3 nodePos = transform.InverseTransformPoint(sector.spline.transform.TransformPoint(node.position));
        Vector3 nodeRight = transform.InverseTransformDirection(sector.spline.transform.TransformDirection(node.right));
        float width = node.width;

        Vector3 divisionDir = sector.DivisionDir;
        Vector3 prevDivisionDir = prevSector.DivisionDir;
        
        int vertexIndex = vertexOffset;

        // Fill the inner row (same as regular version)
        float[] crossSectionDistribution = CrossSectionDistribution();

        for(int i=0; i<numVerticesPerRow; ++i)
        {
            float widthProp = crossSectionDistribution[i]; // in [-1,1]
            if(!sector.isIncoming)
            {
                widthProp = -widthProp; // flip height direction
            }

            float widthPropAbs = Mathf.Abs(widthProp); // unsigned
            float h = HeightAt(widthPropAbs);

            Vector3 pos = nodePos + widthProp * width * nodeRight + Vector3.up * h;
            // Moves the padding row 6 units away from the hub, onto the spline beyond the
            // connector.
            pos += sector.ConnectorDir * c_defaultLightmapPadding;

            if(o_vertices!=null)
                o_vertices[vertexIndex] = _applyTransform ? transform.TransformPoint(pos) : pos;

            vertexIndex++;
        }

        Vector2 minXZ = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 maxXZ = new Vector2(float.MinValue, float.MinValue);

        // Copy the rest of the mesh
        for(int i=0; i<numVerticesPerRow; ++i)
        {
            float widthProp = crossSectionDistribution[i]; // in [-1,1]
            if(!sector.isIncoming)
            {
                widthProp = -widthProp; // flip height direction
            }

            float widthPropAbs = Mathf.Abs(widthProp); // unsigned
            float h = HeightAt(widthPropAbs);

            Vector3 pos = nodePos + widthProp * width * nodeRight + Vector3.up * h;

            minXZ = Vector2.Min(minXZ, new Vector2(pos.x, pos.z));
            maxXZ = Vector2.Max(maxXZ, new Vector2(pos.x, pos.z));

            if(o_vertices!=null)
                o_vertices[vertexIndex] = _applyTransform ? transform.TransformPoint(pos) : pos;

            vertexIndex++;
        }

        for(int i=0; i<numVerticesPerRow; ++i)
        {
            float widthProp = crossSectionDistribution[i]; // in [-1,1]
            float widthPropAbs = Mathf.Abs(widthProp); // unsigned
            float h = HeightAt(widthPropAbs);

            Vector3 pos = widthProp>=0.0f ?
                prevDivisionDir * widthPropAbs * prevSector.divisionSize + Vector3.up * h :
                divisionDir * widthPropAbs * sector.divisionSize + Vector3.up * h;

            minXZ = Vector2.Min(minXZ, new Vector2(pos.x, pos.z));
            maxXZ = Vector2.Max(maxXZ, new Vector2(pos.x, pos.z));

            if(o_vertices!=null)
                o_vertices[vertexIndex] = _applyTransform ? transform.TransformPoint(pos) : pos;

            vertexIndex++;
        }

        o_minXZ = minXZ;
        o_maxXZ = maxXZ;
    }

    /// <summary>
    /// Joins each row to the next one. Column i gives the triangles (i, i+11, i+1) and (i+1, i+11,
    /// i+12), so with vertexOffset 0 the first column writes 0, 11, 1 and 1, 11, 12. The index
    /// array needs room for numRows × 60 entries from indexOffset.
    /// </summary>
    void FillTris(int numRows, int vertexOffset, int indexOffset, int[] o_triangles)
    {
        int numIndices = numRows * g_crossSectionResolution * 6;

        int index = indexOffset;

        for(int row=0; row<numRows; ++row)
        {
            // Fill the triangles with a very boring and straight forward approach
            for(int i=0; i<g_crossSectionResolution; ++i)
            {
                o_triangles[index++] = vertexOffset + i;
                o_triangles[index++] = vertexOffset + i + (g_crossSectionResolution+1);
                o_triangles[index++] = vertexOffset + i + 1;
                o_triangles[index++] = vertexOffset + i + 1;
                o_triangles[index++] = vertexOffset + i + (g_crossSectionResolution+1);
                o_triangles[index++] = vertexOffset + i + (g_crossSectionResolution+1) + 1;
            }

            // Moves down one row so the next strip starts at the row just joined.
            vertexOffset += (g_crossSectionResolution+1);
        }
    }

    /// <summary>
    /// Writes one quad per column in the order inner i, outer i, outer i+1, inner i+1. This traces
    /// the same cycle as the two triangles FillTris makes for that column.
    /// </summary>
    void FillQuads(int vertexOffset, int indexOffset, int[] o_quads)
    {
        int numQuads = g_crossSectionResolution * 4;

        int index = indexOffset;

        for(int i=0; i<g_crossSectionResolution; ++i)
        {
            o_quads[index++] = vertexOffset + i;
            o_quads[index++] = vertexOffset + i + (g_crossSectionResolution+1);
            o_quads[index++] = vertexOffset + i + (g_crossSectionResolution+1) + 1;
            o_quads[index++] = vertexOffset + i + 1;
        }
    }

    /// <summary>
    /// Builds the same two rows as FillVertexData, in hub-local space and without UVs, and
    /// triangulates them as FillTris does. Returns the lowest cross-section height met in either
    /// row so the caller can seat the surround walls.
    /// </summary>
    float AppendSectorCollisionGeometry(Sector sector, Sector prevSector, int vertexOffset, int indexOffset,
                                Vector3[] o_vertices, int[] o_triangles)
    {
        int numVertices = 2 * (g_crossSectionResolution+1);
        int numIndices = g_crossSectionResolution * 6;

        float minHeight = float.MaxValue;

        TrackNode node = sector.Node;
        Vector3 nodePos = transform.InverseTransformPoint(sector.spline.transform.TransformPoint(node.position));
        Vector3 nodeRight = transform.InverseTransformDirection(sector.spline.transform.TransformDirection(node.right));
        float width = node.width;

        Vector3 divisionDir = sector.DivisionDir;
        Vector3 prevDivisionDir = prevSector.DivisionDir;

        int vertexIndex = vertexOffset;

        // Fill the inner row
        float[] crossSectionDistribution = CrossSectionDistribution();
        for(int i=0; i<=g_crossSectionResolution; ++i)
        {
            float widthProp = crossSectionDistribution[i]; // in [-1,1]
            if(!sector.isIncoming)
            {
                widthProp = -widthProp; // flip height direction
            }

            float widthPropAbs = Mathf.Abs(widthProp); // unsigned
            float h = HeightAt(widthPropAbs);
            minHeight = Mathf.Min(minHeight, h);

            Vector3 pos = nodePos + widthProp * width * nodeRight + Vector3.up * h;

            o_vertices[vertexIndex] = pos;

            vertexIndex++;
        }

        // Fill the outer row
        for(int i=0; i<=g_crossSectionResolution; ++i)
        {
            float widthProp = crossSectionDistribution[i]; // in [-1,1]
            float widthPropAbs = Mathf.Abs(widthProp); // unsigned
            float h = HeightAt(widthPropAbs);
            minHeight = Mathf.Min(minHeight, h);

            Vector3 pos = widthProp>=0.0f ?
                prevDivisionDir * widthPropAbs * prevSector.divisionSize + Vector3.up * h :
                divisionDir * widthPropAbs * sector.divisionSize + Vector3.up * h;

            o_vertices[vertexIndex] = pos;

            vertexIndex++;
        }

        int index = indexOffset;

        // Fill the triangles with a very boring and straight forward approach
        for(int i=0; i<g_crossSectionResolution; ++i)
        {
            o_triangles[index++] = vertexOffset + i;
            o_triangles[index++] = vertexOffset + i + (g_crossSectionResolution+1);
            o_triangles[index++] = vertexOffset + i + 1;
            o_triangles[index++] = vertexOffset + i + 1;
            o_triangles[index++] = vertexOffset + i + (g_crossSectionResolution+1);
            o_triangles[index++] = vertexOffset + i + (g_crossSectionResolution+1) + 1;
        }

        return minHeight;
    }

    /// <summary>
    /// Builds one sector's walls and roof for the surround collider. Vertices 0 to 3 are the inner
    /// row at the node's two edges, ordered bottom, top, top, bottom; 4 to 7 are the outer row at
    /// the two division corners in the same order; 8 is a point above the hub center. Bottoms sit
    /// at minHeight, and tops add m_roofHeight either to minHeight or, when roofFromMinHeight is
    /// off, to the cross-section height at that edge.
    /// </summary>
    void AppendSectorSurroundCollisionGeometry(
        float minHeight,
        Sector sector,
        Sector prevSector,
        int vertexOffset,
        int indexOffset,
        Vector3[] o_vertices,
        int[] o_triangles)
    {
        int numVertices = 9;
        int numIndices = 21;

        TrackNode node = sector.Node;
        Vector3 nodePos = transform.InverseTransformPoint(sector.spline.transform.TransformPoint(node.position));
        Vector3 nodeRight = transform.InverseTransformDirection(sector.spline.transform.TransformDirection(node.right));
        float width = node.width;

        float roofHeight = node.m_roofHeight;
        bool roofFromMinHeight = sector.spline.roofFromMinHeight;

        Vector3 divisionDir = sector.DivisionDir;
        Vector3 prevDivisionDir = prevSector.DivisionDir;

        int vertexIndex = vertexOffset;

        float maxHeight = 0.0f;

        // Fill the inner row of vertices
        for(int i=0; i<2; ++i)
        {
            // Only the two edges are sampled: i = 0 gives -1 and i = 1 gives 1.
            float widthProp = (float)i * 2.0f - 1.0f;

            if(!sector.isIncoming)
            {
                widthProp = -widthProp; // flip height direction
            }

            float widthPropAbs = Mathf.Abs(widthProp); // unsigned
            float h = HeightAt(widthPropAbs);

            Vector3 pos = nodePos + widthProp * width * nodeRight + Vector3.up * minHeight;

            Vector3 posH = new Vector3(pos.x, pos.y + (roofFromMinHeight ? 0.0f : (h-minHeight)) + roofHeight, pos.z);

            maxHeight = Mathf.Max(maxHeight, posH.y);

            // Within the row, the first edge goes bottom then top and the second goes top then
            // bottom, so the four vertices trace wall, roof, wall.
            if(i==1)
            {
                o_vertices[vertexIndex] = posH;
                vertexIndex++;
            }

            o_vertices[vertexIndex] = pos;
            vertexIndex++;

            if(i==0)
            {
                o_vertices[vertexIndex] = posH;
                vertexIndex++;
            }
        }

        // Fill the outer row
        for(int i=0; i<2; ++i)
        {
            float widthProp = (float)i * 2.0f - 1.0f;
            float widthPropAbs = Mathf.Abs(widthProp); // unsigned
            float h = HeightAt(widthPropAbs);

            // widthProp 1 uses the previous sector's division corner and -1 uses this sector's, as
            // in FillVertexData.
            Vector3 pos = widthProp>=0.0f ?
                prevDivisionDir * prevSector.divisionSize :
                divisionDir * sector.divisionSize;

            pos = pos * widthPropAbs + Vector3.up * minHeight;

            Vector3 posH = new Vector3(pos.x, pos.y + (roofFromMinHeight ? 0.0f : (h-minHeight)) + roofHeight, pos.z);

            maxHeight = Mathf.Max(maxHeight, posH.y);

            if(i==1)
            {
                o_vertices[vertexIndex] = posH;
                vertexIndex++;
            }

            o_vertices[vertexIndex] = pos;
            vertexIndex++;

            if(i==0)
            {
                o_vertices[vertexIndex] = posH;
                vertexIndex++;
            }
        }

        // Center vertex
        o_vertices[vertexIndex] = new Vector3(0.0f, maxHeight, 0.0f);
        vertexIndex++;

        int index = indexOffset;

        // Fill the triangles
        for(int y=0; y<3; ++y)
        {
            // Quad y joins inner vertices y and y+1 with outer vertices y+4 and y+5: y = 0 is the
            // first wall, 1 the roof and 2 the second wall.
            o_triangles[index++] = vertexOffset + y;
            o_triangles[index++] = vertexOffset + y + 1;
            o_triangles[index++] = vertexOffset + y + 4;
            o_triangles[index++] = vertexOffset + y + 1;
            o_triangles[index++] = vertexOffset + y + 5;
            o_triangles[index++] = vertexOffset + y + 4;
        }

        // After the shift, vertices 5 and 6 are the outer roof corners and 8 is the center, so the
        // last triangle closes the roof toward the middle of the hub.
        vertexOffset += 4;

        o_triangles[index++] = vertexOffset + 1;
        o_triangles[index++] = vertexOffset + 2;
        o_triangles[index++] = vertexOffset + 4;
    }

    /// <summary>
    /// Builds the hub's render mesh in hub-local space. The arrays are sized for every sector and
    /// filled by AppendGeometry from offset 0, then normals and bounds are recomputed.
    /// </summary>
    public void GenerateTrackGeometry(Mesh mesh)
    {
        int expectedVertices = 0;
        int expectedIndices = 0;

        int numVertices, numIndices;
        SectorGeometryRequirements(out numVertices, out numIndices);
        expectedVertices += numVertices * NumSectors;
        expectedIndices  += numIndices  * NumSectors;

        Vector3[] vertices   = new Vector3[expectedVertices];
        Vector2[] uv         = new Vector2[expectedVertices];
        Vector2[] uv2        = new Vector2[expectedVertices];
        int[] triangles = new int[expectedIndices];

        AppendGeometry(false, 0, 0, vertices, uv, uv2, triangles);

        mesh.vertices  = vertices;
        mesh.uv = uv;
        mesh.uv2 = uv2;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();
    }

    /// <summary>
    /// Builds the solid collision mesh sector by sector, pairing each sector with its predecessor
    /// for the shared corner. It returns the lowest height over all sectors; with no sectors that
    /// is float.MaxValue.
    /// </summary>
    public float GenerateTrackCollisionGeometry(Mesh mesh)
    {
        int expectedVertices = 0;
        int expectedIndices = 0;

        for(int i=0; i<sectors.Count; ++i)
        {
            int numVertices, numIndices;
            SectorCollisionGeometryRequirements(out numVertices, out numIndices);
            expectedVertices += numVertices;
            expectedIndices  += numIndices;
        }

        Vector3[] vertices   = new Vector3[expectedVertices];
        int[] triangles = new int[expectedIndices];

        int vertexOffset = 0;
        int indexOffset = 0;

        float minHeight = float.MaxValue;

        for(int i=0; i<sectors.Count; ++i)
        {
            int numVertices, numIndices;
            SectorCollisionGeometryRequirements(out numVertices, out numIndices);

            // The previous index wraps so sector 0 pairs with the last sector, closing the ring.
            int prevSectorIndex = MathUtils.Repeat(i-1, sectors.Count);

            float sectorHeight = AppendSectorCollisionGeometry(
                sectors[i],
                sectors[prevSectorIndex],
                vertexOffset,
                indexOffset,
                vertices,
                triangles);

            minHeight = Mathf.Min(minHeight, sectorHeight);

            vertexOffset += numVertices;
            indexOffset += numIndices;
        }

        mesh.vertices  = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();

        return minHeight;
    }

    /// <summary>
    /// Builds the walled surround for every sector at the floor height from
    /// GenerateTrackCollisionGeometry, at 9 vertices and 21 indices per sector.
    /// </summary>
    public void GenerateTrackSurroundCollisionGeometry(float minHeight, Mesh mesh)
    {
        int expectedVertices = 0;
        int expectedIndices = 0;

        for(int i=0; i<sectors.Count; ++i)
        {
            int numVertices, numIndices;
            SectorSurroundCollisionGeometryRequirements(out numVertices, out numIndices);
            expectedVertices += numVertices;
            expectedIndices  += numIndices;
        }

        Vector3[] vertices   = new Vector3[expectedVertices];
        int[] triangles = new int[expectedIndices];

        int vertexOffset = 0;
        int indexOffset = 0;

        for(int i=0; i<sectors.Count; ++i)
        {
            int numVertices, numIndices;
            SectorSurroundCollisionGeometryRequirements(out numVertices, out numIndices);

            int prevSectorIndex = MathUtils.Repeat(i-1, sectors.Count);

            AppendSectorSurroundCollisionGeometry(
                minHeight,
                sectors[i],
                sectors[prevSectorIndex],
                vertexOffset,
                indexOffset,
                vertices,
                triangles);

            vertexOffset += numVertices;
            indexOffset += numIndices;
        }

        mesh.vertices  = vertices;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();
    }

    /// <summary>
    /// Total render-mesh sizes for all sectors, so a caller can size shared arrays before calling
    /// AppendGeometry with its own offsets. With 3 sectors that is 66 vertices and 180 indices.
    /// </summary>
    public void GeometryRequirements(out int o_numVertices, out int o_numIndices)
    {
        int numVertices, numIndices;
        SectorGeometryRequirements(out numVertices, out numIndices);

        o_numVertices = numVertices * NumSectors;
        o_numIndices = numIndices * NumSectors;
    }

    /// <summary>
    /// Totals for the three-row lightmap layout: 33 vertices and 120 indices per sector.
    /// </summary>
    public void GeometryLightmapRequirements(out int o_numVertices, out int o_numIndices)
    {
        int numVertices, numIndices;
        SectorLightmapGeometryRequirements(out numVertices, out numIndices);

        o_numVertices = numVertices * NumSectors;
        o_numIndices = numIndices * NumSectors;
    }

    /// <summary>
    /// Totals matching AppendGeometryQuad: 22 vertices and 40 indices per sector.
    /// </summary>
    public void GeometryRequirementsQuad(out int o_numVertices, out int o_numIndices)
    {
        int numVertices, numIndices;
        SectorGeometryRequirementsQuad(out numVertices, out numIndices);

        o_numVertices = numVertices * NumSectors;
        o_numIndices = numIndices * NumSectors;
    }

    /// <summary>
    /// Writes every sector's rows and triangles one after another from the given offsets and
    /// collects hub-local XZ bounds. It then fills uv2 with a top-down planar map of those bounds,
    /// grown by c_defaultLightmapPadding. Example: bounds (-10,-20) to (30,20) grow to (-16,-26) to
    /// (36,26), the scale is 1/52 on both axes, and a vertex at (0,0) maps to about (0.31, 0.5).
    /// With at least one vertex, the padding keeps both extents at 12 units or more, so the scale
    /// never divides by zero.
    /// </summary>
    public void AppendGeometry(bool _applyTransform, int vertexOffset, int indexOffset,
                               Vector3[] o_vertices, Vector2[] o_uv, Vector2[] o_uv2, int[] o_triangles)
    {
        int numVertices, numIndices;
        SectorGeometryRequirements(out numVertices, out numIndices);

        Vector2 minXZ = new Vector2(float.MaxValue,float.MaxValue);
        Vector2 maxXZ = new Vector2(float.MinValue,float.MinValue);

        int localVertexOffset = vertexOffset;
        int localIndexOffset  = indexOffset;

        for(int i=0; i<sectors.Count; ++i)
        {
            Vector2 minSectorXZ, maxSectorXZ;
            int prevSector = MathUtils.Repeat(i-1, sectors.Count);
            AppendSectorGeometry(
                _applyTransform,
                sectors[i],
                sectors[prevSector],
                localVertexOffset,
                localIndexOffset,
                o_vertices, o_uv, o_triangles,
                out minSectorXZ, out maxSectorXZ);

            minXZ = Vector2.Min(minXZ, minSectorXZ);
            maxXZ = Vector2.Max(maxXZ, maxSectorXZ);

            localVertexOffset += numVertices;
            localIndexOffset  += numIndices;
        }

        minXZ -= new Vector2(c_defaultLightmapPadding, c_defaultLightmapPadding);
        maxXZ += new Vector2(c_defaultLightmapPadding, c_defaultLightmapPadding);

        int totalVertices = numVertices * sectors.Count;

        Vector2 extentsXZ = maxXZ - minXZ;
        Vector2 scaleXZ = new Vector2(1.0f/extentsXZ.x, 1.0f/extentsXZ.y);
        Vector2 offsetXZ = Vector2.Scale(-minXZ, scaleXZ);

        if(o_uv2!=null)
        {
            int localVertexIndex = vertexOffset;
            for(int i=0; i<totalVertices; ++i)
            {
                Vector2 posXZ = new Vector2(o_vertices[localVertexIndex].x, o_vertices[localVertexIndex].z);
                o_uv2[localVertexIndex] = Vector2.Scale(posXZ, scaleXZ) + offsetXZ;
                // Clamping keeps every coordinate inside the lightmap tile.
                o_uv2[localVertexIndex].x = Mathf.Clamp01(o_uv2[localVertexIndex].x);
                o_uv2[localVertexIndex].y = Mathf.Clamp01(o_uv2[localVertexIndex].y);
                localVertexIndex++;
            }
        }
    }

    // Like AppendGeometry, but doesn't generate UV2 set, and generates quad indices rather than triangle indices.
    // Used for generating tempcraft hub geometry
    public void AppendGeometryQuad(bool _applyTransform, int vertexOffset, int indexOffset,
                                   Vector3[] o_vertices, Vector2[] o_uv, int[] o_quads)
    {
        // The offsets advance by the per-sector quad counts; the XZ bounds returned for each
        // sector are not used here.
        int numVertices, numIndices;
        SectorGeometryRequirementsQuad(out numVertices, out numIndices);

        for(int i=0; i<sectors.Count; ++i)
        {
            Vector2 minSectorXZ, maxSectorXZ;
            int prevSector = MathUtils.Repeat(i-1, sectors.Count);
            AppendSectorGeometryQuad(
                _applyTransform,
                sectors[i],
                sectors[prevSector],
                vertexOffset,
                indexOffset,
                o_vertices, o_uv, o_quads,
                out minSectorXZ, out maxSectorXZ);

            vertexOffset += numVertices;
            indexOffset += numIndices;
        }
    }

    /// <summary>
    /// Rebuilds the sector ring and reattaches the splines. Each non-null spline end becomes a
    /// sector at its angle in hub-local XZ; an end on the hub's vertical axis is skipped because it
    /// has no angle. Fewer than two sectors clears the list and returns false, leaving Radius at 0.
    /// Otherwise the sectors are sorted, and each boundary angle and corner size is derived from
    /// the two neighbours around it. Each spline is then handed its sector index, and its end node
    /// is moved to the connector point, facing along the sector's tangent.
    /// </summary>
    public bool BuildSectors()
    {
        if(sectors == null)
            sectors = new List<Sector>();
        sectors.Clear();

        Radius = 0.0f;
        
        for(int i=0; i<incomingSplines.Count; ++i)
        {
            if(incomingSplines[i] != null)
            {
                Sector sector = new Sector();

                Vector3 localSplinePos = this.transform.InverseTransformPoint(incomingSplines[i].PointAtTail);

                if(Mathf.Abs(localSplinePos.x) < float.Epsilon && Mathf.Abs(localSplinePos.z) < float.Epsilon)
                    continue;

                float connectorAngle = MathUtils.AngleOnXZ(localSplinePos); // Degrees

                sector.spline = incomingSplines[i];
                sector.connectorDistance = sector.Node.width * 0.5f;
                sector.angleToSpline = connectorAngle;
                sector.isIncoming = true;
                sectors.Add(sector);
            }
        }

        for(int i=0; i<outgoingSplines.Count; ++i)
        {
            if(outgoingSplines[i] != null)
            {
                Sector sector = new Sector();

                Vector3 localSplinePos = this.transform.InverseTransformPoint(outgoingSplines[i].PointAtHead);

                if(Mathf.Abs(localSplinePos.x) < float.Epsilon && Mathf.Abs(localSplinePos.z) < float.Epsilon)
                    continue;

                float connectorAngle = MathUtils.AngleOnXZ(localSplinePos); // Degrees

                sector.spline = outgoingSplines[i];
                sector.connectorDistance = sector.Node.width * 0.5f;
                sector.angleToSpline = connectorAngle;
                sector.isIncoming = false;
                sectors.Add(sector);
            }
        }

        if(sectors.Count < 2)
        {
            sectors.Clear();
            return false;
        }

        sectors.Sort(new System.Comparison<Sector>(Sector.CompareByAngle));

        for(int sectorIndex=0; sectorIndex<sectors.Count; ++sectorIndex)
        {
            int nextSectorIndex = MathUtils.Repeat(sectorIndex+1, sectors.Count);

            float angleIn  = sectors[sectorIndex].angleToSpline; // Degrees
            float angleOut = sectors[nextSectorIndex].angleToSpline; // Degrees
            // Lets the last sector wrap past 360° to the first one; for example, 300° and 20°
            // become 300° and 380°.
            if(angleOut < angleIn) angleOut += 360.0f;

            float widthIn = sectors[sectorIndex].Node.width + m_bevel; // add tempcraft hub lengths
            float widthOut = sectors[nextSectorIndex].Node.width + m_bevel;

            // The wider road takes the larger share of the gap. Example with m_bevel 0: angleIn
            // 0°, angleOut 90° and widths 10 and 5 give lerpAmount 10/15 and a division at 60°.
            float lerpAmount = widthIn / (widthIn + widthOut);

            float divisionAngle = Mathf.Lerp(angleIn, angleOut, lerpAmount);
            sectors[sectorIndex].divisionAngle = divisionAngle;

            // Project the width of the incoming spline onto the direction towards the center
            // of the hub
            float angleDiffIn = Mathf.DeltaAngle(angleIn, divisionAngle) * Mathf.Deg2Rad;
            // A side line widthIn away from the connector axis meets the division line at widthIn
            // / tan(angle) along the axis. In the example that is 10 / tan(60°) ≈ 5.77, which
            // beats the initial 10 × 0.5 = 5.
            float halfWidthProjIn = widthIn / Mathf.Tan(angleDiffIn);
            // Each sector is raised here and once more as the next sector of its predecessor, so
            // its final distance is the larger of the two results.
            sectors[sectorIndex].connectorDistance = Mathf.Max(halfWidthProjIn, sectors[sectorIndex].connectorDistance);

            // Distance from the center to where that side line meets the division line: √(10² +
            // 5.77²) ≈ 11.55 in the example.
            float hypIn = Mathf.Sqrt(widthIn*widthIn + halfWidthProjIn*halfWidthProjIn); // tempCraft hack to bring in division edge closer to spline
            hypIn -= m_bevel; // remove tempcraft bevels

            // Project the width of the outgoing spline onto the direction towards the center
            // of the hub
            float angleDiffOut = Mathf.DeltaAngle(divisionAngle, angleOut) * Mathf.Deg2Rad;
            // Same for the neighbour, 30° away: 5 / tan(30°) ≈ 8.66 raises its distance above its
            // initial 2.5, and hypOut = √(25 + 75) = 10.
            float halfWidthProjOut  = widthOut / Mathf.Tan(angleDiffOut);
            sectors[nextSectorIndex].connectorDistance = Mathf.Max(halfWidthProjOut, sectors[nextSectorIndex].connectorDistance);

            float hypOut = Mathf.Sqrt(widthOut*widthOut + halfWidthProjOut*halfWidthProjOut);
            hypOut -= m_bevel; // remove tempcraft bevels

            // The corner takes the farther of the two results, 11.55 in the example, so it clears
            // both roads.
            sectors[sectorIndex].divisionSize = Mathf.Max(hypIn, hypOut);
        }

        for(int i=0; i<sectors.Count; ++i)
        {
            Sector sector = sectors[i];

            Quaternion invSplineRotation = Quaternion.Inverse(sector.spline.transform.rotation);

            if(sector.isIncoming)
            {
                // The index i passed here follows the sorted sector order, the same one
                // ClosestInfoTo and the other sector queries use.
                sector.spline.ConnectHubToTail(this, i);

                Vector3 connectorPosition = sector.ConnectorDir * sector.connectorDistance;
                Quaternion quat = Quaternion.LookRotation(sector.Tangent);

                TrackNode node = sector.Node;
                node.crossSection = crossSection;
                // Moves the spline's end node to the connector point and turns it to face along
                // Tangent. Both values are converted from hub space into the spline's own frame.
                node.position = sector.spline.transform.InverseTransformPoint(this.transform.TransformPoint(connectorPosition));
                node.rotation = invSplineRotation * this.transform.rotation * quat;
            }
            else
            {
                sector.spline.ConnectHubToHead(this, i);

                Vector3 connectorPosition = sector.ConnectorDir * sector.connectorDistance;
                Quaternion quat = Quaternion.LookRotation(sector.Tangent);

                TrackNode node = sector.Node;
                node.crossSection = crossSection;
                node.position = sector.spline.transform.InverseTransformPoint(this.transform.TransformPoint(connectorPosition));
                node.rotation = invSplineRotation * this.transform.rotation * quat;
            }
        }

        for(int i=0; i<sectors.Count; ++i)
        {
            // Radius ends as the farthest connector point from the hub center.
            Radius = Mathf.Max(Radius, sectors[i].connectorDistance);
        }

        return true;
    }

    /// <summary>
    /// Only swaps the two lists. The sectors and end nodes keep their old incoming and outgoing
    /// roles until BuildSectors runs again.
    /// </summary>
    public void OnReverseTrack()
    {
        CoreUtils.Swap<List<TrackSpline>>(ref incomingSplines, ref outgoingSplines);
    }

    /// <summary>
    /// Nulls every matching entry instead of removing it, so the other entries keep their indices;
    /// BuildSectors then skips the gap.
    /// </summary>
    public void DisconnectIncomingSpline(TrackSpline spline)
    {
        for(int i=0; i<incomingSplines.Count; ++i)
        {
            if(incomingSplines[i] == spline)
                incomingSplines[i] = null;
        }
    }

    /// <summary>
    /// Same as DisconnectIncomingSpline, for the outgoing list.
    /// </summary>
    public void DisconnectOutgoingSpline(TrackSpline spline)
    {
        for(int i=0; i<outgoingSplines.Count; ++i)
        {
            if(outgoingSplines[i] == spline)
                outgoingSplines[i] = null;
        }
    }

    /// <summary>
    /// Component looked up in Awake; it can be null.
    /// </summary>
    public TrackLighting Lighting { get { return m_lighting; } }
    public Collider SurroundCollider { get { return m_surroundCollider; } }
    public Collider TrackCollider { get { return m_trackCollider; } }

    /// <summary>
    /// Set by BuildSectors.
    /// </summary>
    public float Radius { get; private set; }
}
