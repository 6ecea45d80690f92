/*
 * Turns a serialized list of local-space track nodes into a spline that can be queried by
 * parameter t, which runs from 0 at the head node to nodes.Length - 1 at the tail, with integer
 * values landing on nodes. Init supplies default nodes when needed and builds a table of
 * arc-length samples that lets callers convert between distance s and t. Start then caches grapple
 * points and a world-space copy of every node, builds the render mesh, and builds one track and
 * one surround collider per segment. Once that cache exists, the query methods read from it.
 * Before that, they evaluate the local nodes and transform the result to world space. Hub links at
 * the head and tail let a traverser move between splines.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Track Spline.
/// </summary>
[AddComponentMenu("Track/Track Spline")]
public class TrackSpline : IndexedMonoBehaviour<TrackSpline>
{
    /// <summary>
    /// Number of nodes Init creates when none are serialized, the fewest that still form one
    /// segment.
    /// </summary>
    public const int c_minNodes = 2;
    /// <summary>
    /// Target arc length between reparameterisation samples: each segment is split into ceil(length
    /// / 10) equal steps of t, so a 35-unit segment gets 4 samples.
    /// </summary>
    const float c_reParamNodeFrequency = 10.0f;

    TrackLighting m_lighting;
    TrackEdgeData m_edgeData;
    /// <summary>
    /// Samples of (s, t) in increasing order with their derivatives, rebuilt whole by
    /// SetupLengthAndReParam and read by ReParamStoT and ReParamTtoS.
    /// </summary>
    ReParamNode[] m_reParamNodes;
    GrapplePoint[] m_grapplePoints;
    Collider[] m_surroundColliders;
    Collider[] m_trackColliders;
    /// <summary>
    /// World-space node copies, one per node with the same index, built once in Start; while this
    /// is null every query falls back to the local nodes.
    /// </summary>
    TrackNodeCache[] m_nodeCacheWS;
    /// <summary>
    /// Toggled by OnReverseTrack and passed to the geometry and height builders.
    /// </summary>
    bool m_reversedTrack;
    public TrackSpline()
    {
    }

    /// <summary>
    /// Serialized nodes are kept; only a null array is replaced by a straight 100-unit spline along
    /// local z from -50 to 50, so the reparameterisation below always has nodes to walk.
    /// </summary>
    void Init()
    {
        if(nodes == null ){
            nodes = new TrackNode[c_minNodes];
            nodes[0] = new TrackNode();
            nodes[0].position = Vector3.forward * -50.0f;
            nodes[0].forward = Vector3.forward;
            nodes[1] = new TrackNode();
            nodes[1].position = Vector3.forward * 50.0f;
            nodes[1].forward = Vector3.forward;
        }
        m_lighting = GetComponent<TrackLighting>();
        m_edgeData = GetComponent<TrackEdgeData>();
        SetupLengthAndReParam();
    }
    //--------------------------------------------------
    public void SetupLengthAndReParam()
    {
        // For each segment i, the arc length accumulated so far becomes s, and a sample is
        // recorded at the start of every step with t = i + local t. The last node then adds one
        // closing sample with s = Length. For example, a 25-unit segment gets ceil(2.5) = 3 steps,
        // with samples at t = i, i + 1/3 and i + 2/3.
        Length = 0.0f;
        var reParamNodes = new List<ReParamNode>();
        for (int i = 0;i < nodes.Length; ++i)
        {
            if(i < nodes.Length - 1)
            {
                var nodeA = nodes[i];
                var nodeB = nodes[i+1];
                var posA = nodeA.position;
                var tanA = nodeA.tangent;
                var posB = nodeB.position;
                var tanB = nodeB.tangent;
                //------------------------------
                var length = TrackUtils.SplineLength(posA, tanA, posB, tanB, 0.0f, 1.0f);
                var s = Length;
                var t = 0.0f;
                
                // A segment of zero length gives zero steps and therefore adds no samples.
                var numSegments = Mathf.CeilToInt(length / c_reParamNodeFrequency);
                var reParamScale = (1.0f / numSegments);
                
                for (int j = 0; j < numSegments; ++j)
                {
                    var reParamNode = new ReParamNode();
                    reParamNode.s = s;
                    reParamNode.t = t + i;
                    reParamNodes.Add(reParamNode);
                    
                    // Each step is measured on its own because, on a curve, equal steps of t do
                    // not cover equal arc length.
                    var segLength = TrackUtils.SplineLength(posA, tanA, posB, tanB, t, t + reParamScale);
                    s += segLength;
                    t += reParamScale;

                }
                // s started from the previous Length, so Length becomes the running total along
                // the whole spline.
                Length = s;
            }
            else
            {
                // The tail node gets exactly one sample, so the table ends at (Length, MaxT).
                var reParamNode = new ReParamNode();
                reParamNode.s = Length;
                reParamNode.t = i;
                reParamNodes.Add(reParamNode);
            }
        }
        var lastIndex = reParamNodes.Count - 1;
        // The derivatives use central differences over neighbouring samples. At the two ends the
        // neighbour index clamps onto the sample itself, which gives a one-sided difference. For
        // example, with samples (0, 0), (10, 0.5) and (20, 1), the middle sample gets dsdt = 20 /
        // 1 = 20.
        for (int i = 0;i < reParamNodes.Count; ++i)
        {
            var iM1 = Math.Max(0, i-1);
            var iP1 = Math.Min(lastIndex, i+1);
            var nodeM1 = reParamNodes[iM1];
            var nodeP1 = reParamNodes[iP1];
            var dS = (nodeP1.s - nodeM1.s);
            var dT = (nodeP1.t - nodeM1.t);
            var reParamNode = reParamNodes[i];
            // The reciprocal is stored next to dsdt, so both directions of conversion have a slope
            // at hand.
            reParamNode.dsdt = (dS/dT);
            reParamNode.dtds = (dT/dS);
            reParamNodes[i] = reParamNode;
        }
        m_reParamNodes = reParamNodes.ToArray();
    }
    //--------------------------------------------------
    void Awake()
    {
        base.Awake();
        Init();
    }
    //--------------------------------------------------
    void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor, so a fresh
        // component gets the default nodes and a valid table.
        Init();
    }
    //--------------------------------------------------
    void Start()
    {
        base.Start();
        // Grapple points and the world-space cache are set up before any geometry, and from here
        // on every cached query returns world-space values.
        GetGrapplePoints();
        InitSplineCache();
        if(!disableRendering){
            var meshFilter = gameObject.AddComponent<MeshFilter>();
            GenerateTrackGeometry(meshFilter.mesh);

            var meshRenderer = gameObject.AddComponent<MeshRenderer>();
            if(material != null){
                meshRenderer.sharedMaterial = material;
            }
            
            var lighting = GetComponent<TrackLighting>();
            // A lightmap is applied only when the stored index lies within the lightmaps currently
            // loaded.
            if(lighting != null && lighting.lightmapIndex < LightmapSettings.lightmaps.Length){
                meshRenderer.lightmapIndex = lighting.lightmapIndex;
                meshRenderer.lightmapTilingOffset = lighting.lightmapTilingOffset;
            }
        }
        // Collision is built even when rendering is disabled.
        InitCollisionGeometry();
    }
    //--------------------------------------------------
    public bool IsInGrappleArea(GrapplePoint gp, float t)
    {
        if(gp == null){
            return false;
        }
        // Both ends are inclusive, and t is compared directly with startProp and endProp.
        return t >= gp.startProp && t <= gp.endProp;
    }
    //--------------------------------------------------
    void GetGrapplePoints()
    {
        m_grapplePoints = GetComponentsInChildren<GrapplePoint>();
    }
    //--------------------------------------------------
    void InitSplineCache()
    {
        var transform = this.transform;
        m_nodeCacheWS = new TrackNodeCache[nodes.Length];
        for (int i = 0; i < m_nodeCacheWS.Length; ++i)
        {
            m_nodeCacheWS[i] = new TrackNodeCache(transform, nodes[i].position, nodes[i].tangent, nodes[i].up, nodes[i].width);
        }
    }
    //--------------------------------------------------
    public void GenerateTrackGeometry(Mesh mesh)
    {
        var edgeData = EdgeData;
        
        // The mesh is built from the local-space nodes because it sits on this object and is drawn
        // through its transform.
        float[] tDivisions = TrackUtils.SplineTangentialDivisions(nodes, edgeData);
        
        int numVertices;
        int numTriangles;
        TrackUtils.SplineGeometryRequirements(tDivisions, out numVertices, out numTriangles);
        
        Vector3[] verts = new Vector3[numVertices];
        Vector2[] uvs = new Vector2[numVertices];
        Vector2[] uv2s = new Vector2[numVertices];
        int[] tris = new int[numTriangles];
        
        // The edge data decides which geometry overload is used.
        if(edgeData != null) {
            TrackUtils.AppendSplineGeometry(null, nodes, edgeData, tDivisions, 0, 0, verts, uvs, uv2s, tris, m_reversedTrack);
        } else {
            TrackUtils.AppendSplineGeometry(null, nodes, tDivisions, 0, 0, verts, uvs, uv2s, tris, m_reversedTrack);
        }
        
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.uv2 = uv2s;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();
    }
    //--------------------------------------------------
    void InitCollisionGeometry()
    {
        // If the object already has a MeshCollider, no segment colliders are built and both
        // collider arrays stay null.
        MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
        if(meshCollider == null){
            // Lowest height over all track segments. The track pass has to finish before the
            // surround pass so that every surround segment gets the same value.
            float surroundHullM_minHeight = float.MaxValue;
            //------------------------------
            m_trackColliders = new Collider[nodes.Length - 1];
            
            var trackLayer = LayerMask.NameToLayer("Track");
            PhysicMaterial trackPhysicMaterial = (PhysicMaterial)Resources.Load("PhysicsMaterials/Track");

            // There is one child per segment. Its identity local transform makes the local-space
            // segment mesh line up with the parent.
            for (int i = 0; i != nodes.Length - 1; ++i) 
            {
                var child = new GameObject("TrackSegment" + i);
                child.layer = trackLayer;
                child.transform.parent = transform;
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                child.transform.localScale = Vector3.one;
                
                var segmentMesh = new Mesh();
                surroundHullM_minHeight = Mathf.Min(surroundHullM_minHeight, GenerateTrackCollisionGeometry(i, i + 1, segmentMesh));
                
                meshCollider = child.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = segmentMesh;
                meshCollider.sharedMaterial = trackPhysicMaterial;
                m_trackColliders[i] = meshCollider;
            }
            //------------------------------
            m_surroundColliders = new Collider[nodes.Length - 1];

            var surroundLayer = LayerMask.NameToLayer("TrackSurround");
            PhysicMaterial surroundPhysicMaterial = (PhysicMaterial)Resources.Load("PhysicsMaterials/Surround");
            
            for (int i = 0; i != nodes.Length - 1; ++i) 
            {
                var child = new GameObject("SurroundSegment" + i);
                child.layer = surroundLayer;
                child.transform.parent = transform;
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                child.transform.localScale = Vector3.one;
                
                var segmentMesh = new Mesh();
                GenerateTrackSurroundCollisionGeometry(surroundHullM_minHeight, i, i + 1, segmentMesh);
                
                meshCollider = child.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = segmentMesh;
                meshCollider.sharedMaterial = surroundPhysicMaterial;
                meshCollider.smoothSphereCollisions = true;
                m_surroundColliders[i] = meshCollider;

                // Debug option: the surround mesh is also made visible with a debug material.
                if(PhysicsVehicle.DebugSurroundColliders)
                {
                    var meshFilter = child.AddComponent<MeshFilter>();
                    meshFilter.sharedMesh = segmentMesh;
                    var meshRenderer = child.AddComponent<MeshRenderer>();
                    meshRenderer.sharedMaterial = (Material)Resources.Load("Materials/DebugCollider");
                }
            }
        }
    }
    //--------------------------------------------------
    public float GenerateTrackCollisionGeometry(int startNode, int endNode, Mesh mesh)
    {
        // Copies the inclusive node range, for example two nodes for the pair (i, i + 1), so the
        // segment is built as a stand-alone spline.
        var nodes = new TrackNode[1 + endNode - startNode];
        Array.Copy(this.nodes, startNode, nodes, 0, nodes.Length);
        // Collision meshes are sampled at a fixed interval of t rather than with the edge-data
        // divisions used for rendering.
        var interval = 0.05f;
        float[] tDivisions = TrackUtils.SplineTangentialDivisions(nodes, interval, null);
        
        int numVertices;
        int numTriangles;
        TrackUtils.SplineCollisionGeometryRequirements(tDivisions, out numVertices, out numTriangles);
        
        Vector3[] verts = new Vector3[numVertices];
        int[] tris = new int[numTriangles];
        
        // The lowest height of this segment's geometry is returned to InitCollisionGeometry.
        float minHeight = TrackUtils.AppendSplineCollisionGeometry(nodes, tDivisions, 0, 0, verts, tris, m_reversedTrack);

        mesh.vertices = verts;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();

        return minHeight;
    }
    //--------------------------------------------------
    public void GenerateTrackSurroundCollisionGeometry(float minHeight, int startNode, int endNode, Mesh mesh)
    {
        var nodes = new TrackNode[1 + endNode - startNode];
        Array.Copy(this.nodes, startNode, nodes, 0, nodes.Length);
        var interval = 0.05f;
        float[] tDivisions = TrackUtils.SplineTangentialDivisions(nodes, interval, null);
        
        int numVertices;
        int numTriangles;
        TrackUtils.SplineSurroundCollisionGeometryRequirements(tDivisions, out numVertices, out numTriangles);
        
        Vector3[] verts = new Vector3[numVertices];
        int[] tris = new int[numTriangles];
        
        // The shared minimum height and the roofFromMinHeight flag shape the surround hull.
        TrackUtils.AppendSplineSurroundCollisionGeometry(roofFromMinHeight, minHeight, nodes, tDivisions, 0, 0, verts, tris, m_reversedTrack);
        mesh.vertices = verts;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();
    }
    //--------------------------------------------------
    public GrapplePoint GrapplePointAt(float t)
    {
        // Among the grapple areas that contain t, picks the one whose start lies closest below t.
        // For example, with ranges [1, 3] and [2, 4] at t = 2.5, the gaps are 1.5 and 0.5, so the
        // second wins; on a tie the first found is kept. The array is filled in Start.
        GrapplePoint gp = null;
        float startGap = float.MaxValue;
        for (int i = 0; i != m_grapplePoints.Length; ++i)
        {
            GrapplePoint point = m_grapplePoints[i];
            if (IsInGrappleArea(point, t))
            {
                float startTo = t - point.startProp;
                if (startTo < startGap){
                    gp = point;
                    startGap = startTo;
                }
            }
        }
        return gp;
    }
    //--------------------------------------------------
    public float ReParamStoT(float s)
    {
        // s is clamped to [0, Length] before the table lookup.
        return TrackUtilsBase.ReParamStoT(m_reParamNodes, Mathf.Clamp(s, 0.0f, Length));
    }
    //--------------------------------------------------
    public float ReParamTtoS(float t)
    {
        return TrackUtilsBase.ReParamTtoS(m_reParamNodes, Mathf.Clamp(t, 0.0f, MaxT));
    }
    //--------------------------------------------------
    public float MaxT
    {
        get{
            // The index of the last node, for example 3 for four nodes.
            return nodes.Length - 1;
        }
    }
    //--------------------------------------------------
    public float ClosestTTo(Vector3 point)
    {
        // Coarse pass: for each segment, the point is projected onto the world-space chord between
        // the two nodes. The spline is evaluated at that t, and the nearest result becomes the
        // hint for the refining overload, which searches the whole range with a spread of 1.
        float hintT = 0.0f;
        float closestGap = float.MaxValue;
        for (int i = 0;i < nodes.Length - 1; ++i)
        {
            // Check if this point is between this segment.
            var nodeA = nodes[i];
            var nodeB = nodes[i+1];
            var worldA = transform.TransformPoint(nodeA.position);
            var worldB = transform.TransformPoint(nodeB.position);
            var forward = (worldB - worldA).normalized;
            var proj0 = Vector3.Dot(forward, worldA);
            var proj1 = Vector3.Dot(forward, worldB);
            var projP = Vector3.Dot(forward, point);
            // Fraction of the point's projection between the two ends, for example proj0 = 0,
            // proj1 = 10 and projP = 4 give 0.4; the clamp keeps it inside the segment.
            var segmentT = Mathf.Clamp01(Mathf.InverseLerp(proj0, proj1, projP));
            var splineT = i + segmentT;
            var pointAtSegment = PointAtT(splineT);
            
            var dist = (point - pointAtSegment).sqrMagnitude;
            if(dist < closestGap)
            {
                hintT = splineT;
                closestGap = dist;
            }
        }
        // The hint is kept 0.01 inside each end of the spline.
        hintT = Mathf.Clamp(hintT, 0.01f, (MaxT - 0.01f));
        return ClosestTTo(point, hintT, 1.0f, 0.0f, MaxT);
    }
    //--------------------------------------------------
    public float ClosestTTo(Vector3 _point, float _tHint, float _tHintSpread, float lowerBound, float upperBound)
    {
        // The cache already holds world-space data, so the point is used as given; without the
        // cache the point is first moved into local space to match the nodes.
        if(m_nodeCacheWS != null)
        {
            return TrackUtilsBase.ClosestTToPoint(m_nodeCacheWS, _point, _tHint, _tHintSpread, lowerBound, upperBound);
        }
        else
        {
            var localPosition = transform.InverseTransformPoint(_point);
            return TrackUtils.ClosestTToPoint(nodes, localPosition, _tHint, _tHintSpread, lowerBound, upperBound);
        }
    }
    //--------------------------------------------------
    public Vector3 PointAtT(float t)
    {
        if(m_nodeCacheWS != null)
        {
            return TrackUtilsBase.PointAtT(m_nodeCacheWS, t);
        }
        else
        {
            var position = TrackUtils.PointAtT(nodes, t);
            return transform.TransformPoint(position);
        }
    }
    //--------------------------------------------------
    public Vector3 PointAtT(float _t, float _wOffset)
    {
        if(m_nodeCacheWS != null)
        {
            Vector3 resultPosition;
            Vector3 resultTangent;
            Vector3 resultUp;
            float resultWidth;
            TrackUtilsBase.InfoAtT(m_nodeCacheWS, _t, out resultPosition, out resultTangent, out resultUp, out resultWidth);
            // Offsets along the third vector from InfoAtT by width × _wOffset, for example 10
            // units for width 20 and offset 0.5.
            return resultPosition + resultUp * (resultWidth * _wOffset);
        }
        else
        {
            Vector3 resultPosition;
            Vector3 resultTangent;
            Vector3 resultUp;
            float resultWidth;

            TrackUtils.InfoAtT(nodes, _t, out resultPosition, out resultTangent, out resultUp, out resultWidth);
            var offsetPoint = resultPosition + resultUp * (resultWidth * _wOffset);
            return transform.TransformPoint(offsetPoint);
        }
    }
    //--------------------------------------------------
    public Vector3 TangentAtT(float t)
    {
        if(m_nodeCacheWS != null)
        {
            return TrackUtilsBase.TangentAtT(m_nodeCacheWS, t);
        }
        else
        {
            var tangent = TrackUtils.TangentAtT(nodes, t);
            return transform.TransformDirection(tangent);
        }
    }
    //--------------------------------------------------
    public Vector3 TangentDTAtT(float t)
    {
        if(m_nodeCacheWS != null)
        {
            return TrackUtilsBase.TangentDTAtT(m_nodeCacheWS, t);
        }
        else
        {
            var tangentDT = TrackUtils.TangentDTAtT(nodes, t);
            return transform.TransformDirection(tangentDT);
        }
    }
    //--------------------------------------------------
    public Vector3 UpAtT(float t)
    {
        if(m_nodeCacheWS != null)
        {
            return TrackUtilsBase.UpAtT(m_nodeCacheWS, t);
        }
        else
        {
            var up = TrackUtils.UpAtT(nodes, t);
            return transform.TransformDirection(up);
        }
    }
    //--------------------------------------------------
    public Vector3 NormalAtT(float t)
    {
        if(m_nodeCacheWS != null)
        {
            return TrackUtilsBase.NormalAtT(m_nodeCacheWS, t);
        }
        else
        {
            var normal = TrackUtils.NormalAtT(nodes, t);
            return transform.TransformDirection(normal);
        }
    }
    //--------------------------------------------------
    public float WidthAtT(float _t)
    {
        // Always read from the local nodes, and no transform is applied to the width.
        return TrackUtils.WidthAtT(nodes, _t);
    }
    //--------------------------------------------------
    public float HeightAt(float t, float widthProp)
    {
        // Read from the local nodes, with the reversed flag passed on.
        return TrackUtils.HeightAtT(nodes, t, widthProp, m_reversedTrack);
    }
    //--------------------------------------------------
    public float DsDtAtT(float t)
    {
        if(m_nodeCacheWS != null)
        {
            return TrackUtilsBase.DsDtAtT(m_nodeCacheWS, t);
        }
        else
        {
            return TrackUtils.DsDtAtT(nodes, t);
        }
    }
    //--------------------------------------------------
    public float CurveAtT(float _t)
    {
        if(m_nodeCacheWS != null)
        {
            return TrackUtilsBase.CurveAtT(m_nodeCacheWS, _t);
        }
        else
        {
            return TrackUtils.CurveAtT(nodes, _t);
        }
    }
    //--------------------------------------------------
    public void InfoAtT(float t, out Vector3 o_point, out Vector3 o_tangent, out Vector3 o_normal, out float o_width)
    {
        if(m_nodeCacheWS != null)
        {
            TrackUtilsBase.InfoAtT(m_nodeCacheWS, t, out o_point, out o_tangent, out o_normal, out o_width);
        }
        else
        {
            // In the fallback, the point and both directions are moved into world space, and the
            // width is left as it is.
            TrackUtils.InfoAtT(nodes, t, out o_point, out o_tangent, out o_normal, out o_width);
            {
                var transform = this.transform;
                o_point = transform.TransformPoint(o_point);
                o_tangent = transform.TransformDirection(o_tangent);
                o_normal = transform.TransformDirection(o_normal);
            }
        }
    }
    //--------------------------------------------------
    public void OnReverseTrack()
    {
        // Reverses the node order and turns each node a half turn about its local Y, so each node
        // faces along the new direction of travel. It then flips the reversed flag and rebuilds
        // Length and the reparameterisation table.
        var numNodes = nodes.Length;
        var reversedNodes = new TrackNode[numNodes];
        for (int i = 0; i < numNodes; ++i)
        {
            var node = nodes[numNodes - (i + 1)];
            // LookRotation(-forward) is a 180° turn about Y, and multiplying on the right applies
            // it in the node's own frame.
            node.rotation = node.rotation * Quaternion.LookRotation(-Vector3.forward);
            reversedNodes[i] = node;
        }
        nodes = reversedNodes;
        m_reversedTrack = !m_reversedTrack;
        SetupLengthAndReParam();
    }
    //--------------------------------------------------
    public void ConnectHubToHead(TrackHub hub, int hubSector)
    {
        // If a different hub held the head, that hub is told to drop this spline as outgoing
        // before the new link is stored; reconnecting the same hub only updates the sector.
        if(HubAtHead != null && HubAtHead != hub){
            HubAtHead.DisconnectOutgoingSpline(this);
        }
        HubAtHead = hub;
        HubSectorAtHead = hubSector;
    }
    //--------------------------------------------------
    public void ConnectHubToTail(TrackHub hub, int hubSector)
    {
        // The tail counterpart: a different previous hub is told to drop this spline as incoming.
        if(HubAtTail != null && HubAtTail != hub){
            HubAtTail.DisconnectIncomingSpline(this);
        }
        HubAtTail = hub;
        HubSectorAtTail = hubSector;
    }
    //--------------------------------------------------
    public int ClosestNodeIndex(float t)
    {
        // Nearest node, for example t = 2.6 gives 3, clamped to a valid index.
        return MathUtils.Clamp(Mathf.RoundToInt(t), 0, nodes.Length - 1);
    }
    //--------------------------------------------------
    public int BeforeNodeIndex(float t)
    {
        // Clamped to the start of the last segment, so t = MaxT still names a real segment, for
        // example 2 with four nodes.
        return MathUtils.Clamp(Mathf.FloorToInt(t), 0, nodes.Length - 2);
    }
    //--------------------------------------------------
    public int AfterNodeIndex(float t)
    {
        // Never below 1, so t = 0 gives node 1. At an interior whole t, for example 2, this
        // returns the same index as BeforeNodeIndex.
        return MathUtils.Clamp(Mathf.CeilToInt(t), 1, nodes.Length - 1);
    }
    //--------------------------------------------------
    public TrackNode NodeAtHead
    {
        get{
            return nodes[0];
        }
    }
    //--------------------------------------------------
    public Vector3 PointAtHead
    {
        get{
            // Computed from the local node through the transform on every call, not from the
            // cache.
            return transform.TransformPoint(nodes[0].position);
        }
    }
    //--------------------------------------------------
    public Vector3 TangentAtHead
    {
        get{
            return transform.TransformDirection(nodes[0].tangent);
        }
    }
    //--------------------------------------------------
    public TrackNode NodeAtTail
    {
        get{
            return nodes[nodes.Length-1];
        }
    }
    //--------------------------------------------------
    public Vector3 PointAtTail
    {
        get{
            return transform.TransformPoint(nodes[nodes.Length-1].position);
        }
    }
    //--------------------------------------------------
    public Vector3 TangentAtTail
    {
        get{
            return transform.TransformDirection(nodes[nodes.Length-1].tangent);
        }
    }
    //--------------------------------------------------
    public TrackLighting Lighting
    {
        get{
            return m_lighting;
        }
    }
    //--------------------------------------------------
    public TrackEdgeData EdgeData
    {
        get{
            return m_edgeData;
        }
    }
    //--------------------------------------------------
    public int Waypoint{get;set;}
    /// <summary>
    /// Set by SetupLengthAndReParam from local-space node positions, so the transform's scale is
    /// not included.
    /// </summary>
    public float Length{get; private set;}
    /// <summary>
    /// Local-space nodes, serialized with the component.
    /// </summary>
    public TrackNode[] nodes;
    public Material material;
    public float rumbleAreaProp;
    public float rumbleAvoidProp;
    public bool disableRendering;
    /// <summary>
    /// Passed to the surround collision builder.
    /// </summary>
    public bool roofFromMinHeight;
    public TrackHub HubAtHead{get; private set;}
    public int HubSectorAtHead{get; private set;}
    public TrackHub HubAtTail{get; private set;}
    public int HubSectorAtTail{get; private set;}
    public Collider[] SurroundColliders 
    {
        get{
            return m_surroundColliders;
        }
    }
    public Collider[] TrackColliders 
    {
        get{
            return m_trackColliders;
        }
    }
    //--------------------------------------------------
    public static TrackSpline FindClosestToPoint(Vector3 _point)
    {
        // Any vertical offset is accepted.
        return FindClosestToPoint(_point, float.MaxValue);
    }
    //--------------------------------------------------
    public static TrackSpline FindClosestToPoint(Vector3 _point, float _yRange)
    {
        // Only objects tagged "TrackSpline" are considered. Each one runs a full ClosestTTo, and
        // the winner is the nearest in 3D whose vertical offset is within _yRange. It returns null
        // if none qualify.
        var objects = GameObject.FindGameObjectsWithTag("TrackSpline");
        float closestGap = float.MaxValue;
        TrackSpline closestSpline = null;
        for (int i = 0; i < objects.Length; ++i)
        {
            var spline = objects[i].GetComponent<TrackSpline>();
            if(spline != null)
            {
                var t = spline.ClosestTTo(_point);
                var pointOnSpline = spline.PointAtT(t);
                var splineDiff = pointOnSpline - _point;
                var dist = splineDiff.magnitude;
                if(dist < closestGap && Mathf.Abs(splineDiff.y) <= _yRange)
                {
                    closestGap = dist;
                    closestSpline = spline;
                }
            }
        }
        return closestSpline;
    }
}
//--------------------------------------------------
public struct TrackNodeCache
{
    /// <summary>
    /// Immutable per-node snapshot. The transform constructor stores world-space position and
    /// directions while leaving the width unscaled.
    /// </summary>
    public readonly Vector3 m_position;
    public readonly Vector3 m_tangent;
    public readonly Vector3 m_up;
    public readonly float m_width;

    public TrackNodeCache(Vector3 _position, Vector3 _tangent, Vector3 _up, float _width)
    {
        m_position = _position;
        m_tangent = _tangent;
        m_up = _up;
        m_width = _width;
    }

    public TrackNodeCache(Transform _transform, Vector3 _position, Vector3 _tangent, Vector3 _up, float _width)
    {
        m_position = _transform.TransformPoint(_position);
        m_tangent = _transform.TransformDirection(_tangent);
        m_up = _transform.TransformDirection(_up);
        m_width = _width;
    }
}
