using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Issue 11: the track, its splines and the world along it.
public class TrackTests : GameTest
{
	//=== helpers: nodes, splines and hubs as the inspector fills them

	static TrackNode Node(float _x, float _z, float _yaw, float _tangentScale = 15f, float _width = 3f)
	{
		TrackNode node = new TrackNode();
		node.position = new Vector3(_x, 0f, _z);
		node.rotation = Quaternion.Euler(0f, _yaw, 0f);
		node.tangentScale = _tangentScale;
		node.width = _width;
		return node;
	}

	// An inactive spline: the caller activates it (Awake) once the scene is filled in
	static TrackSpline Spline(string _name, params TrackNode[] _nodes)
	{
		GameObject go = new GameObject(_name);
		go.tag = "TrackSpline";
		go.SetActive(false);
		TrackSpline spline = go.AddComponent<TrackSpline>();
		spline.nodes = _nodes;
		return spline;
	}

	static TrackSpline ActiveSpline(string _name, params TrackNode[] _nodes)
	{
		TrackSpline spline = Spline(_name, _nodes);
		spline.gameObject.SetActive(true);
		return spline;
	}

	static TrackHub Hub(string _name, Vector3 _position, TrackSpline[] _incoming, TrackSpline[] _outgoing)
	{
		GameObject go = new GameObject(_name);
		go.tag = "TrackHub";
		go.SetActive(false);
		go.transform.position = _position;
		TrackHub hub = go.AddComponent<TrackHub>();
		hub.incomingSplines = new List<TrackSpline>(_incoming);
		hub.outgoingSplines = new List<TrackSpline>(_outgoing);
		return hub;
	}

	static T Make<T>(string _name, Vector3 _position) where T : Component
	{
		GameObject go = new GameObject(_name);
		go.transform.position = _position;
		return go.AddComponent<T>();
	}

	static void Near(Vector3 _expected, Vector3 _actual, float _tolerance = 1e-3f)
	{
		Assert.True((_expected - _actual).magnitude < _tolerance, "expected " + _expected.ToString("F4") + " got " + _actual.ToString("F4"));
	}

	static void Near(float _expected, float _actual, float _tolerance = 1e-3f)
	{
		Assert.True(Mathf.Abs(_expected - _actual) < _tolerance, "expected " + _expected.ToString("F4") + " got " + _actual.ToString("F4"));
	}

	TrackSpline m_s0, m_a, m_b;
	TrackHub m_hub1, m_hub2;

	// A circuit of two hubs: S0, the long way round from hub 2 (z = 100) west and south into hub 1 (the origin), then either
	// A straight north or B round the east, from hub 1 to hub 2.
	void MakeCircuit()
	{
		m_s0 = Spline("S0", Node(0, 110, 0, 60), Node(-50, 150, 270, 80), Node(-100, 50, 180, 80), Node(-50, -50, 90, 80), Node(0, -10, 0, 60));
		m_a = Spline("A", Node(0, 10, 0, 40), Node(0, 50, 0, 40), Node(0, 90, 0, 40));
		m_b = Spline("B", Node(10, 0, 90, 60), Node(50, 50, 0, 60), Node(10, 100, 270, 60));
		m_hub1 = Hub("Hub1", Vector3.zero, new[] { m_s0 }, new[] { m_a, m_b });
		m_hub2 = Hub("Hub2", new Vector3(0f, 0f, 100f), new[] { m_a, m_b }, new[] { m_s0 });
		// The hubs awake first: they pull the splines' end nodes onto their connectors, then the splines measure themselves
		foreach (Component c in new Component[] { m_hub1, m_hub2, m_s0, m_a, m_b })
			c.gameObject.SetActive(true);
	}

	//=== 1. Track spline maths

	[Fact]
	public void TrackUtilsMeasuresAStraightSpline()
	{
		TrackNode[] nodes = { Node(0, 0, 0, 40, 2), Node(0, 40, 0, 40, 6) };	// tangents as long as the segment: a uniform line
		nodes[1].m_roofHeight = 4f;

		Near(new Vector3(0f, 0f, 10f), TrackUtils.PointAtT(nodes, 0.25f));
		Near(new Vector3(0f, 0f, 40f), TrackUtils.TangentAtT(nodes, 0.25f));
		Near(Vector3.zero, TrackUtils.TangentDTAtT(nodes, 0.25f));
		Near(Vector3.right, TrackUtils.NormalAtT(nodes, 0.25f));
		Near(Vector3.up, TrackUtils.UpAtT(nodes, 0.25f));
		Near(3f, TrackUtils.WidthAtT(nodes, 0.25f));
		Near(40f, TrackUtils.DsDtAtT(nodes, 0.6f));
		Near(0f, TrackUtils.CurveAtT(nodes, 0.6f));
		Near(40f, TrackUtils.SplineLength(nodes), 0.5f);
		Near(6f, TrackUtils.MaxSplineWidth(nodes));
		Vector3 point, tangent, normal;
		float width, roofHeight;
		TrackUtils.InfoAtT(nodes, 0.75f, out point, out tangent, out normal, out width, out roofHeight);
		Near(new Vector3(0f, 0f, 30f), point);
		Near(Vector3.right, normal);
		Near(5f, width);
		Near(3.5f, roofHeight);
		Near(0.75f, TrackUtils.ClosestTToPoint(nodes, new Vector3(2f, 1f, 30f), 0.5f, 0.5f, 0f, 1f));

		// A straight line needs a division only every c_maxDivisionT
		Assert.Equal(new float[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, TrackUtils.SplineTangentialDivisions(nodes));
	}

	[Theory]
	[InlineData(-90f, 1f)]		// turning left: positive
	[InlineData(90f, -1f)]		// turning right: negative
	public void CurveIsSignedByTheTurnAndTheCurveFollowsIt(float _endYaw, float _sign)
	{
		float side = Mathf.Sign(_endYaw);
		TrackNode[] nodes = { Node(0, 0, 0, 30), Node(20 * side, 20, _endYaw, 30) };
		Assert.Equal(_sign, Mathf.Sign(TrackUtils.CurveAtT(nodes, 0.5f)));
		Assert.InRange(Mathf.Abs(TrackUtils.CurveAtT(nodes, 0.5f)), 1f, 2f);	// a quarter turn over one unit of t
		// The normal still points to the right of the heading, and a bend needs more divisions than a straight
		Vector3 tangent = TrackUtils.TangentAtT(nodes, 0.5f);
		Near(Vector3.Cross(Vector3.up, tangent).normalized, TrackUtils.NormalAtT(nodes, 0.5f));
		Assert.True(TrackUtils.SplineTangentialDivisions(nodes).Length > 5);
	}

	[Fact]
	public void CrossSectionsShapeTheHeightAcrossTheTrack()
	{
		TrackCrossSection ramp = ScriptableObject.CreateInstance<TrackCrossSection>();
		ramp.curve = new AnimationCurve(new Keyframe(-1f, 0f, 1f, 1f), new Keyframe(1f, 2f, 1f, 1f));	// height 1 + w
		TrackNode[] nodes = { Node(0, 0, 0, 40), Node(0, 40, 0, 40) };
		nodes[0].crossSection = ramp;		// the far node has none: flat

		Near(1.5f, TrackUtils.HeightAtT(nodes, 0.25f, 1f, false));		// 2 blended a quarter of the way to 0
		Near(0f, TrackUtils.HeightAtT(nodes, 0.25f, 1f, true) );		// reversed: the other edge
		Near(0.75f, TrackUtils.HeightAtT(nodes, 0.25f, 0f, false));
		ramp.symmetric = true;
		Near(1.5f, TrackUtils.HeightAtT(nodes, 0.25f, -1f, false));
		ramp.symmetric = false;
		ramp.mirror = true;
		Near(0f, TrackUtils.HeightAtT(nodes, 0f, 1f, false));

		// Both nodes flat: the default distribution, 11 points evenly across
		float[] flat = TrackUtils.CrossSectionDistributionAtT(new TrackNode[] { Node(0, 0, 0), Node(0, 10, 0) }, 0.5f);
		Assert.Equal(11, flat.Length);
		for (int i = 0; i < 11; ++i)
			Near(i * 0.2f - 1f, flat[i]);
		// A cross section spreads its own 11 points from edge to edge, and the distribution blends towards the flat node
		float[] own = (float[])ramp.GetDistribution(11).Clone();
		Near(-1f, own[0]);
		Near(1f, own[10]);
		float[] blended = TrackUtils.CrossSectionDistributionAtT(nodes, 0.5f);
		for (int i = 0; i < 11; ++i)
			Near((own[i] + (i * 0.2f - 1f)) * 0.5f, blended[i]);
	}

	[Theory]
	[InlineData(3f, 0f, 25f, 0.625f)]		// beside the track
	[InlineData(0f, 0f, 70f, 1f)]			// past its end: the upper bound
	[InlineData(0f, 0f, -9f, 0f)]			// before its start: the lower bound
	public void ClosestTToPointStaysWithinItsBounds(float _x, float _y, float _z, float _expected)
	{
		TrackNode[] nodes = { Node(0, 0, 0, 40), Node(0, 40, 0, 40) };
		Near(_expected, TrackUtils.ClosestTToPoint(nodes, new Vector3(_x, _y, _z), 0.5f, 0.3f, 0f, 1f), 0.02f);
	}

	//=== 2. Track build and query

	[Fact]
	public void CircuitBuildsItsGeometryAndJoinsAtItsHubs()
	{
		MakeCircuit();
		Engine.Frame();		// Start: meshes and colliders

		// Hub 1 took S0 in from the south and sends A north and B east; each connector sits half a width (3) from its centre
		Assert.Equal(3, m_hub1.NumSectors);
		Assert.Same(m_hub1, m_s0.HubAtTail);
		Assert.Same(m_hub1, m_a.HubAtHead);
		Assert.Same(m_hub2, m_a.HubAtTail);
		Assert.Same(m_hub2, m_s0.HubAtHead);
		Near(new Vector3(0f, 0f, -3f), m_s0.PointAtTail);
		Near(new Vector3(0f, 0f, 3f), m_a.PointAtHead);
		Near(new Vector3(3f, 0f, 0f), m_b.PointAtHead);
		Near(new Vector3(0f, 0f, 97f), m_a.PointAtTail);
		Assert.InRange(m_a.Length, 94f, 98f);		// 94 m, measured in steps of 0.01 t that overrun each tenth of a segment
		Near(3f, m_hub1.Radius);

		// A runs straight: a row of 11 vertices every quarter t (9 rows), 10 quads between rows; one collision segment per pair
		// of nodes (5 rows each), each with its surround (4 vertices a row, 3 quads between rows)
		Mesh mesh = m_a.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new int[] { 99, 480 }, new int[] { mesh.vertexCount, mesh.triangles.Length });
		Assert.Equal(2, m_a.TrackColliders.Length);
		Mesh segment = ((MeshCollider)m_a.TrackColliders[0]).sharedMesh;
		Assert.Equal(new int[] { 55, 240 }, new int[] { segment.vertexCount, segment.triangles.Length });
		Mesh surround = ((MeshCollider)m_a.SurroundColliders[1]).sharedMesh;
		Assert.Equal(new int[] { 20, 72 }, new int[] { surround.vertexCount, surround.triangles.Length });
		Assert.Equal(new string[] { "TrackSegment0", "TrackSegment1", "SurroundSegment0", "SurroundSegment1" },
			Array.ConvertAll(m_a.GetComponentsInChildren<MeshCollider>(), _c => _c.name));
		// The bends of B need more rows
		Assert.True(m_b.GetComponent<MeshFilter>().mesh.vertexCount > 99);

		// A hub: 2 rows of 11 vertices and 10 quads a sector, for the mesh and its collision; a 9-vertex surround a sector
		mesh = m_hub1.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new int[] { 66, 180 }, new int[] { mesh.vertexCount, mesh.triangles.Length });
		mesh = ((MeshCollider)m_hub1.TrackCollider).sharedMesh;
		Assert.Equal(new int[] { 66, 180 }, new int[] { mesh.vertexCount, mesh.triangles.Length });
		mesh = ((MeshCollider)m_hub1.SurroundCollider).sharedMesh;
		Assert.Equal(new int[] { 27, 63 }, new int[] { mesh.vertexCount, mesh.triangles.Length });
		// Lightmap geometry, as the baking tools ask for it
		int vertices, indices;
		m_hub1.GeometryLightmapRequirements(out vertices, out indices);
		Assert.Equal(new int[] { 99, 360 }, new int[] { vertices, indices });
		TrackUtils.SplineLightmapGeometryRequirements(TrackUtils.SplineTangentialDivisions(m_a.nodes), out vertices, out indices);
		Assert.Equal(new int[] { 121, 600 }, new int[] { vertices, indices });
	}

	[Fact]
	public void TrackLocationDistancesRunForwardRoundTheCircuit()
	{
		MakeCircuit();
		Engine.Frame();
		TrackLocation onS0 = new TrackLocation(m_s0, 3.5f);
		TrackLocation onA = new TrackLocation(m_a, 0.5f);
		TrackLocation onB = new TrackLocation(m_b, 1.5f);
		TrackLocation onHub = new TrackLocation(m_hub1, 1f, m_a.HubSectorAtHead);
		float toHub1 = m_s0.Length - m_s0.ReParamTtoS(3.5f);
		float sA = m_a.ReParamTtoS(0.5f);

		// Through hub 1: in along S0's sector (3), out along the next spline's (3)
		Near(toHub1 + 6f + sA, TrackUtils.ForwardDistance(onS0, onA));
		Near(toHub1 + 6f + m_b.ReParamTtoS(1.5f), TrackUtils.ForwardDistance(onS0, onB));
		Near(toHub1 + 6f + sA, TrackUtils.BackwardDistance(onA, onS0));
		Near(-(toHub1 + 6f + sA), TrackUtils.MinDistance(onA, onS0));		// back is shorter than on round the lap
		Near(toHub1 + 6f + sA, TrackUtils.MinDistance(onS0, onA));
		// From a hub location, and to one
		Near(2f + sA, TrackUtils.ForwardDistance(onHub, onA));
		Near(toHub1 + 3f + 1f, TrackUtils.ForwardDistance(onS0, onHub));
		// Behind on the same spline: once round the lap, the short way through A
		Near(m_a.Length - sA + 6f + m_s0.Length + 6f + m_a.ReParamTtoS(0.2f), TrackUtils.ForwardDistance(onA, new TrackLocation(m_a, 0.2f)));
		// A lap: the shortest way back to the same place; from B it has to take B
		Near(m_s0.Length + m_a.Length + 12f, TrackUtils.TrackLength(onS0));
		Near(m_s0.Length + m_b.Length + 12f, TrackUtils.TrackLength(onB));

		// Nowhere (a location on no spline or hub) is no distance
		Assert.True(float.IsNaN(TrackUtils.ForwardDistance(new TrackLocation(), onA)));
		Assert.True(float.IsNaN(TrackUtils.TrackLength(new TrackLocation())));
		Assert.Equal("Nowhere", new TrackLocation().ToString());
	}

	[Fact]
	public void TrackTraverserFollowsTheCircuitThroughTheHubs()
	{
		MakeCircuit();
		Engine.Frame();
		TrackTraverser traverser = new TrackTraverser(new Vector3(0.5f, 0f, -30f));
		Assert.Same(m_s0, traverser.CurrentTrackSpline);
		Near(m_s0.ClosestTTo(new Vector3(0.5f, 0f, -30f)), traverser.CurrentT, 0.01f);

		// Moved a few metres at a time, as a vehicle moves between frames
		var path = new List<string>();
		for (float z = -28f; z <= 120f; z += 4f)
		{
			traverser.Move(new Vector3(0.3f, 0f, z));
			string on = traverser.CurrentTrackSpline != null ? traverser.CurrentTrackSpline.name : traverser.CurrentTrackHub.name;
			if (path.Count == 0 || path[path.Count - 1] != on)
				path.Add(on);
		}
		Assert.Equal(new[] { "S0", "Hub1", "A", "Hub2", "S0" }, path);
		Near(0.25f, traverser.CurrentT, 0.03f);

		// On a hub the traverser answers from the hub's sector
		traverser.Move(new Vector3(0.3f, 0f, 98f));		// back into hub 2, on A's sector
		Assert.Same(m_hub2, traverser.CurrentTrackHub);
		Assert.Same(m_a, m_hub2.SplineAtSector(traverser.CurrentHubSector));
		Near(-2f, traverser.CurrentT);
		Vector3 point, tangent, normal;
		float width;
		traverser.GetInfo(out point, out tangent, out normal, out width);
		Near(Vector3.forward, tangent);
		Near(Vector3.right, normal);
		Near(3f, width);
		Near(Vector3.up, traverser.GetUp());

		// Far from any track (all gone): nowhere, with a wide flat default
		foreach (TrackSpline spline in new[] { m_s0, m_a, m_b })
			UnityEngine.Object.Destroy(spline.gameObject);
		Engine.Frame();
		traverser.Teleport(Vector3.zero);
		Assert.Equal("Nowhere", traverser.Location.ToString());
		traverser.GetInfo(out point, out tangent, out normal, out width);
		Assert.Equal(1000f, width);
		Assert.Equal(0f, traverser.GetHeight(0.5f));
	}

	[Fact]
	public void EdgeDataLeavesAirOutOfTheTrackMesh()
	{
		TrackSpline spline = Spline("Jump", Node(0, 0, 0, 40), Node(0, 40, 0, 40));
		TrackEdgeData edges = spline.gameObject.AddComponent<TrackEdgeData>();
		edges.m_innerWallData = new[] { new TrackEdgeData.KeyFrame { m_type = TrackEdgeType.Air, m_t = 0.5f } };
		edges.m_outerWallData = new[] { new TrackEdgeData.KeyFrame { m_type = TrackEdgeType.Air, m_t = 0.6f } };
		spline.gameObject.SetActive(true);
		Engine.Frame();

		Assert.Equal(TrackEdgeType.None, edges.GetOuterWallType(0.6f));
		Assert.Equal(TrackEdgeType.Air, edges.GetOuterWallType(0.61f));
		// Rows are kept where the track turns to air (both edges) even on a straight: 0.6 and 0.65 beside the quarters
		Assert.Equal(new float[] { 0f, 0.25f, 0.5f, 0.6f, 0.65f, 0.9f, 1f }, TrackUtils.SplineTangentialDivisions(spline.nodes, edges));
		// The rows from 0.65 on are air: their 2 x 60 indices are left as degenerate zeros at the end
		int[] triangles = spline.GetComponent<MeshFilter>().mesh.triangles;
		Assert.Equal(360, triangles.Length);
		Assert.Equal(3 * 11 + 9 + 11 + 1, triangles[239]);		// the far corner of the 4th row's last quad
		Assert.All(new ArraySegment<int>(triangles, 240, 120), _i => Assert.Equal(0, _i));
	}

	[Fact]
	public void HubIgnoresASplineEndingAtItsCentreAndNeedsTwoSectors()
	{
		TrackSpline toCentre = ActiveSpline("ToCentre", Node(0, -40, 0), Node(0, 0, 0));
		TrackSpline away = ActiveSpline("Away", Node(0, 10, 0), Node(0, 50, 0));
		TrackHub hub = Hub("Hub", Vector3.zero, new[] { toCentre }, new[] { away });
		hub.gameObject.SetActive(true);
		Engine.Frame();

		// One sector is no junction: none are kept, nothing is joined or moved, and the hub builds empty meshes
		Assert.Equal(0, hub.NumSectors);
		Assert.Null(away.HubAtHead);
		Assert.Null(toCentre.HubAtTail);
		Near(new Vector3(0f, 0f, 10f), away.PointAtHead);
		Assert.Equal(0, hub.GetComponent<MeshFilter>().mesh.vertexCount);
		Assert.Empty(Engine.Exceptions);

		// A spline left without nodes gets the default: 100 m straight along z
		TrackSpline blank = ActiveSpline("Blank", null);
		Assert.Equal(2, blank.nodes.Length);
		Near(new Vector3(0f, 0f, -50f), blank.PointAtHead);
		Near(new Vector3(0f, 0f, 50f), blank.PointAtTail);
	}

	//=== 3. Reverse track

	static GameObject DirectionalDecoration(string _name, params string[] _children)
	{
		GameObject go = new GameObject(_name);
		go.tag = "Reversible";
		foreach (string child in _children)
			new GameObject(child).transform.parent = go.transform;
		go.AddComponent<ActivateForTrackDirection>();
		return go;
	}

	[Fact]
	public void ReverseTrackTurnsTheTrackAndEverythingOnItAround()
	{
		MakeCircuit();
		TrackEdgeData edges = m_a.gameObject.AddComponent<TrackEdgeData>();
		edges.m_innerWallData = new[] { new TrackEdgeData.KeyFrame { m_type = TrackEdgeType.Snow, m_t = 0.5f }, new TrackEdgeData.KeyFrame { m_type = TrackEdgeType.Air, m_t = 1.5f } };
		edges.m_outerWallData = new TrackEdgeData.KeyFrame[0];
		edges.m_startOuterType = TrackEdgeType.Grass;
		TrackLightingTweak tweak = m_a.gameObject.AddComponent<TrackLightingTweak>();
		tweak.m_tweaks = new[] { new TrackLightingTweak.Tweak { m_startT = 0.2f, m_endT = 0.6f, m_height = 2f } };
		TrackLighting lighting = m_a.gameObject.AddComponent<TrackLighting>();
		FinishLine finish = Make<FinishLine>("Finish", new Vector3(-95f, 0f, 50f));
		finish.gameObject.tag = "Finish";
		finish.m_spawnVehicles = false;
		finish.m_bestLapTime = 61f;
		finish.m_bestLapTimeRev = 64f;
		GameObject both = DirectionalDecoration("Both", "Forward", "Reverse");
		GameObject forwardOnly = DirectionalDecoration("ForwardOnly", "Forward");
		TrackEdgeType[] inner = Array.ConvertAll(new float[] { 0.2f, 1f, 1.8f }, _t => edges.GetInnerWallType(_t));
		Vector3 tail = m_a.PointAtTail;
		float length = m_a.Length;

		GameObject reverser = new GameObject("ReverseTrack");
		reverser.AddComponent<ReverseTrack>();		// Awake: TrackUtils.ReverseTrack
		Engine.Frame();

		// The spline runs the other way, as long as before
		Near(tail, m_a.PointAtHead);
		Near(Vector3.back, m_a.TangentAtHead.normalized);
		Near(length, m_a.Length);
		Near(length, m_a.ReParamTtoS(m_a.MaxT));
		Assert.Equal(new[] { m_a, m_b }, m_hub2.outgoingSplines.ToArray());
		Assert.Equal(new[] { m_s0 }, m_hub1.outgoingSplines.ToArray());
		// The walls swap sides and run backwards; the lighting tweaks follow; the lighting samples run backwards
		Assert.Equal(inner, Array.ConvertAll(new float[] { 1.8f, 1f, 0.2f }, _t => edges.GetOuterWallType(_t)));
		Assert.Equal(TrackEdgeType.Grass, edges.GetInnerWallType(1f));
		Near(2f, tweak.HeightAt(1.6f));
		Near(0f, tweak.HeightAt(0.4f));
		Assert.True(lighting.Reversed);
		Assert.Equal(64f, finish.BestLapTime);
		// The decorations for this direction are shown, the others hidden, also where this direction has none
		Assert.True(both.transform.FindChild("Reverse").gameObject.activeSelf);
		Assert.False(both.transform.FindChild("Forward").gameObject.activeSelf);
		Assert.False(forwardOnly.transform.FindChild("Forward").gameObject.activeSelf);
		// Its work done, the reverser is gone
		Assert.True(reverser == null);
		Assert.Empty(Engine.Exceptions);
	}
}
