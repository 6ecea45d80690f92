using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The track, its splines and the world along it.
public class TrackTests : GameTest
{
	//=== helpers: the scene as the inspector fills it

	static TrackNode Node(float _x, float _z, float _yaw, float _tangentScale = 15f, float _width = 3f)
	{
		TrackNode node = new TrackNode();
		node.position = new Vector3(_x, 0f, _z);
		node.rotation = Quaternion.Euler(0f, _yaw, 0f);
		node.tangentScale = _tangentScale;
		node.width = _width;
		return node;
	}

	// Inactive: the caller activates it (Awake) once the scene is filled in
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

	// A new child of _parent with a component of type T (a Transform: just the child)
	static T Child<T>(Component _parent, string _name) where T : Component
	{
		GameObject go = new GameObject(_name);
		go.transform.parent = _parent.transform;
		return go.AddComponent<T>();
	}

	static void Near(Vector4 _expected, Vector4 _actual, float _tolerance = 1e-3f)
	{
		Assert.True((_expected - _actual).magnitude < _tolerance, "expected " + _expected.ToString("F4") + " got " + _actual.ToString("F4"));
	}

	static void Near(Vector3 _e, Vector3 _a, float _tolerance = 1e-3f) { Near((Vector4)_e, (Vector4)_a, _tolerance); }
	static void Near(Color _e, Color _a, float _tolerance = 1e-3f) { Near((Vector4)_e, (Vector4)_a, _tolerance); }
	static void Near(float _e, float _a, float _tolerance = 1e-3f) { Near(new Vector4(_e, 0f), new Vector4(_a, 0f), _tolerance); }

	TrackSpline m_s0, m_a, m_b;
	TrackHub m_hub1, m_hub2;

	// Two hubs: S0 the long way round from hub 2 (z = 100) into hub 1 (0), then A straight or B round the east to hub 2.
	void MakeCircuit()
	{
		m_s0 = Spline("S0", Node(0, 110, 0, 60), Node(-50, 150, 270, 80), Node(-100, 50, 180, 80), Node(-50, -50, 90, 80), Node(0, -10, 0, 60));
		m_a = Spline("A", Node(0, 10, 0, 40), Node(0, 50, 0, 40), Node(0, 90, 0, 40));
		m_b = Spline("B", Node(10, 0, 90, 60), Node(50, 50, 0, 60), Node(10, 100, 270, 60));
		m_hub1 = Hub("Hub1", Vector3.zero, new[] { m_s0 }, new[] { m_a, m_b });
		m_hub2 = Hub("Hub2", new Vector3(0f, 0f, 100f), new[] { m_a, m_b }, new[] { m_s0 });
		// The hubs awake first: they pull the splines' ends onto their connectors, then the splines measure themselves
		foreach (Component c in new Component[] { m_hub1, m_hub2, m_s0, m_a, m_b })
			c.gameObject.SetActive(true);
	}

	//=== Track spline maths

	[Fact]
	public void TrackUtilsMeasuresAStraightSpline()
	{
		TrackNode[] nodes = { Node(0, 0, 0, 40, 2), Node(0, 40, 0, 40, 6) };	// tangents as long as the segment: a uniform line
		nodes[1].m_roofHeight = 4f;

		Near(new Vector3(0f, 0f, 10f), TrackUtils.PointAtT(nodes, 0.25f));
		Near(new Vector3(0f, 0f, 40f), TrackUtils.TangentAtT(nodes, 0.25f));
		Near(Vector3.right, TrackUtils.NormalAtT(nodes, 0.25f));
		Near(Vector3.up, TrackUtils.UpAtT(nodes, 0.25f));
		Near(3f, TrackUtils.WidthAtT(nodes, 0.25f));
		Near(40f, TrackUtils.DsDtAtT(nodes, 0.6f));
		Near(0f, TrackUtils.CurveAtT(nodes, 0.6f));
		Near(40f, TrackUtils.SplineLength(nodes), 0.5f);
		Vector3 point, tangent, normal;
		float width, roofHeight;
		TrackUtils.InfoAtT(nodes, 0.75f, out point, out tangent, out normal, out width, out roofHeight);
		Near(5f, width);
		Near(3.5f, roofHeight);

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
		for (int i = 0; i < 11; ++i)
			Near(i * 0.2f - 1f, flat[i]);
		// A cross section spreads its own 11 points from edge to edge, and the distribution blends towards the flat node
		float[] own = (float[])ramp.GetDistribution(11).Clone();
		Assert.Equal(new float[] { -1f, 1f }, new float[] { own[0], own[10] });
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

	//=== Track build and query

	[Fact]
	public void CircuitBuildsItsGeometryAndJoinsAtItsHubs()
	{
		MakeCircuit();
		Engine.Frame();		// Start: meshes and colliders

		// Hub 1 takes S0 in from the south, sends A north and B east; its connectors half a width (3) from its centre
		Assert.Equal(3, m_hub1.NumSectors);
		Assert.Same(m_hub1, m_s0.HubAtTail);
		Assert.Same(m_hub1, m_a.HubAtHead);
		Near(new Vector3(0f, 0f, -3f), m_s0.PointAtTail);
		Near(new Vector3(0f, 0f, 3f), m_a.PointAtHead);
		Near(new Vector3(0f, 0f, 97f), m_a.PointAtTail);
		Assert.InRange(m_a.Length, 94f, 98f);		// 94 m, measured in steps of 0.01 t that overrun each tenth of a segment

		// A is straight: a row of 11 vertices every quarter t (9 rows), 10 quads between rows; a collision segment
		// per pair of nodes (5 rows each), with its surround (4 vertices a row, 3 quads between rows)
		Mesh mesh = m_a.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new int[] { 99, 480 }, new int[] { mesh.vertexCount, mesh.triangles.Length });
		Mesh segment = ((MeshCollider)m_a.TrackColliders[0]).sharedMesh;
		Assert.Equal(new int[] { 55, 240 }, new int[] { segment.vertexCount, segment.triangles.Length });
		Mesh surround = ((MeshCollider)m_a.SurroundColliders[1]).sharedMesh;
		Assert.Equal(new int[] { 20, 72 }, new int[] { surround.vertexCount, surround.triangles.Length });
		// The bends of B need more rows
		Assert.True(m_b.GetComponent<MeshFilter>().mesh.vertexCount > 99);

		// A hub: 2 rows of 11 vertices and 10 quads a sector; a 9-vertex surround a sector
		mesh = m_hub1.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new int[] { 66, 180 }, new int[] { mesh.vertexCount, mesh.triangles.Length });
		mesh = ((MeshCollider)m_hub1.SurroundCollider).sharedMesh;
		Assert.Equal(new int[] { 27, 63 }, new int[] { mesh.vertexCount, mesh.triangles.Length });
		// Its lightmap geometry (as the baking tools ask): a row of padding more
		int vertices, indices;
		m_hub1.GeometryLightmapRequirements(out vertices, out indices);
		Assert.Equal(new int[] { 99, 360 }, new int[] { vertices, indices });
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
	}

	[Fact]
	public void TrackTraverserFollowsTheCircuitThroughTheHubs()
	{
		MakeCircuit();
		Engine.Frame();
		TrackTraverser traverser = new TrackTraverser(new Vector3(0.5f, 0f, -30f));
		Assert.Same(m_s0, traverser.CurrentTrackSpline);

		// Moved a few metres at a time, as a vehicle moves between frames
		var path = new List<string>();
		for (float z = -28f; z <= 120f; z += 4f)
		{
			traverser.Move(new Vector3(0.3f, 0f, z));
			string on = traverser.CurrentTrackSpline != null ? traverser.CurrentTrackSpline.name : traverser.CurrentTrackHub.name;
			if (path.Count == 0 || path[path.Count - 1] != on)
				path.Add(on);
			if (z == 4f)		// a metre past A's connector: on A
				Near(m_a.ReParamStoT(1f), traverser.CurrentTrackSpline == m_a ? traverser.CurrentT : -1f, 0.01f);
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

		// With no track left: nowhere, with a wide flat default
		foreach (TrackSpline spline in new[] { m_s0, m_a, m_b })
			UnityEngine.Object.Destroy(spline.gameObject);
		Engine.Frame();
		traverser.Teleport(Vector3.zero);
		traverser.GetInfo(out point, out tangent, out normal, out width);
		Assert.Equal(new object[] { "Nowhere", 1000f, 0f }, new object[] { traverser.Location.ToString(), width, traverser.GetHeight(0.5f) });
	}

	static TrackEdgeData.KeyFrame Key(TrackEdgeType _type, float _t) { return new TrackEdgeData.KeyFrame { m_type = _type, m_t = _t }; }

	[Fact]
	public void EdgeDataLeavesAirOutOfTheTrackMesh()
	{
		TrackSpline spline = Spline("Jump", Node(0, 0, 0, 40), Node(0, 40, 0, 40));
		TrackEdgeData edges = spline.gameObject.AddComponent<TrackEdgeData>();
		edges.m_innerWallData = new[] { Key(TrackEdgeType.Air, 0.5f) };
		edges.m_outerWallData = new[] { Key(TrackEdgeType.Air, 0.6f) };
		spline.gameObject.SetActive(true);
		Engine.Frame();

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

	//=== Reverse track

	static GameObject DirectionalDecoration(string _name, params string[] _children)
	{
		ActivateForTrackDirection decoration = Make<ActivateForTrackDirection>(_name, Vector3.zero);
		decoration.gameObject.tag = "Reversible";
		foreach (string child in _children)
			Child<Transform>(decoration, child);
		return decoration.gameObject;
	}

	[Fact]
	public void ReverseTrackTurnsTheTrackAndEverythingOnItAround()
	{
		MakeCircuit();
		TrackEdgeData edges = m_a.gameObject.AddComponent<TrackEdgeData>();
		edges.m_innerWallData = new[] { Key(TrackEdgeType.Snow, 0.4f), Key(TrackEdgeType.Air, 1.5f) };
		edges.m_outerWallData = new TrackEdgeData.KeyFrame[0];
		edges.m_startOuterType = TrackEdgeType.Grass;
		TrackLightingTweak tweak = m_a.gameObject.AddComponent<TrackLightingTweak>();
		tweak.m_tweaks = new[] { new TrackLightingTweak.Tweak { m_startT = 0.2f, m_endT = 0.6f, m_height = 2f } };
		TrackLighting lighting = m_a.gameObject.AddComponent<TrackLighting>();
		FinishLine finish = Finish("Finish", new Vector3(-95f, 0f, 50f));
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
		Assert.Equal(new[] { m_a, m_b }, m_hub2.outgoingSplines.ToArray());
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

	//=== Track lighting

	const float c_hdr = 64f / 255f * 4f;	// alpha times 4

	[Fact]
	public void TrackLightingIsSampledAcrossAndAlongTheTrack()
	{
		// A straight 40 m lit spline along z, 4 m either side; its coarse lightmap is 2 x 2 samples: across (x) by along (y)
		TrackSpline spline = Spline("Lit", Node(0, 0, 0, 40, 4), Node(0, 40, 0, 40, 4));
		TrackLighting lighting = spline.gameObject.AddComponent<TrackLighting>();
		lighting.m_numCoarseSamplesX = lighting.m_numCoarseSamplesY = 2;
		lighting.m_coarseSamples = new Color32[] { new Color32(0, 0, 0, 64), new Color32(255, 0, 0, 64), new Color32(0, 255, 0, 64), new Color32(0, 0, 255, 64) };
		spline.gameObject.SetActive(true);
		Material lightmapped = new Material((Shader)null);
		lightmapped.SetTexture("_Lightmap", null);
		Texture2D lightmap = new Texture2D(4, 4);
		LightmapSettings.lightmaps = new LightmapData[] { new LightmapData { lightmapFar = lightmap } };
		GameObject lit = new GameObject("Lit object");
		lit.transform.position = new Vector3(4f, 0.5f, 10f);		// on the right edge, a quarter of the way along
		lit.AddComponent<MeshFilter>().mesh.vertices = new Vector3[3];
		lit.AddComponent<MeshRenderer>().sharedMaterial = lightmapped;
		ParticleSystem particles = Child<ParticleSystem>(lit.transform, "Particles");
		SharedParticleEmitter emitter = particles.gameObject.AddComponent<SharedParticleEmitter>();
		lit.AddComponent<ApplyTrackLighting>();
		LightmapSampler sampler = lit.AddComponent<LightmapSampler>();
		Engine.Frame();

		// Bilinear: (1, 0, 0) three quarters, (0, 0, 1) a quarter (along: by arc length, measured a little unevenly)
		Color expected = new Color(0.75f, 0f, 0.25f, 1f) * c_hdr;
		expected.a = 1f;
		Near(expected, TrackUtils.SampleTrackLighting(lit.transform.position), 0.02f);
		// ApplyTrackLighting tinted what it found below it: the mesh, the particles and the emitter
		Color sampled = TrackUtils.SampleTrackLighting(lit.transform.position);
		Near(sampled, lit.GetComponent<MeshFilter>().mesh.colors[2]);
		Near(sampled, particles.startColor);
		Near(sampled, emitter.m_colour);
		// The sampler reads the same, and points its own copy of the material at the lightmap
		sampler.UpdateForTrackSpline(spline, 0.25f);
		Near(sampled, sampler.CoarseLighting);
		Material copy = lit.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.NotSame(lightmapped, copy);
		Assert.Same(lightmap, copy.GetTexture("_Lightmap"));

		// Reversed: the right edge a quarter along is the left edge three quarters along
		lighting.SendMessage("OnReverseTrack");
		Near(new Color(0f, 0.75f, 0f) * c_hdr, TrackUtils.SampleTrackLighting(lit.transform.position), 0.02f);
		// Out of the height range, or without lighting: white
		Assert.Equal(Color.white, TrackUtils.SampleTrackLighting(new Vector3(0f, 5f, 20f), 2f));
		UnityEngine.Object.Destroy(lighting);
		Engine.Frame();
		Assert.Equal(Color.white, TrackUtils.SampleTrackLighting(lit.transform.position));
	}

	[Fact]
	public void LightmapGeometryFollowsTheTrackRaisedByTheTweak()
	{
		TrackNode[] nodes = { Node(0, 0, 0, 40, 4), Node(0, 40, 0, 40, 4) };
		TrackLightingTweak tweak = Make<TrackLightingTweak>("Tweak", Vector3.zero);
		tweak.m_tweaks = new[] { new TrackLightingTweak.Tweak { m_startT = 0.25f, m_endT = 0.75f, m_height = 1f } };
		float[] divisions = TrackUtils.SplineTangentialDivisions(nodes);
		int numVertices, numIndices;
		TrackUtils.SplineLightmapGeometryRequirements(divisions, out numVertices, out numIndices);
		Vector3[] vertices = new Vector3[numVertices];
		Vector2[] uv2 = new Vector2[numVertices];
		int[] triangles = new int[numIndices];
		Vector2 bounds;
		TrackUtils.AppendSplineLightmapGeometry(nodes, divisions, tweak, vertices, uv2, triangles, out bounds);

		// 5 rows of the track and a padding row at each end, 6 m beyond it
		Assert.Equal(new int[] { 77, 360 }, new int[] { numVertices, numIndices });
		Near(new Vector3(-4f, 0f, -6f), vertices[0]);
		Near(new Vector3(4f, 0f, 46f), vertices[76]);
		// The tweak lifts the middle of its range by its height, parabolically to nothing at its ends
		Near(1f, tweak.HeightAt(0.5f));
		Near(0.75f, tweak.HeightAt(0.375f));
		Near(1f, vertices[3 * 11 + 5].y);
		Near(0f, vertices[2 * 11 + 5].y);
		// uv2 runs along the track from the start padding to the end padding
		Near(0f, uv2[0].y);
		Near(bounds.y, uv2[76].y);
		Assert.Equal(76, triangles[359]);
	}

	[Fact]
	public void SceneryGetsMaterialsPerLightmapAndVertexColours()
	{
		Material material = new Material((Shader)null);
		GameObject root = new GameObject("Scenery");
		MeshRenderer[] renderers = new MeshRenderer[4];
		int[] lightmapIndices = { 0, 0, 1, -1 };
		for (int i = 0; i < 4; ++i)
		{
			renderers[i] = Child<MeshRenderer>(root.transform, "Part" + i);
			renderers[i].sharedMaterial = material;
			renderers[i].lightmapIndex = lightmapIndices[i];
		}
		root.AddComponent<LightmapBatchingHelper>();
		MeshFilter sign = Make<MeshFilter>("Sign", Vector3.zero);
		sign.mesh.vertices = new Vector3[3];
		sign.gameObject.AddComponent<AddColourToMesh>().m_colour = Color.cyan;
		Engine.Frame();

		Assert.NotSame(material, renderers[0].sharedMaterial);
		Assert.Same(renderers[0].sharedMaterial, renderers[1].sharedMaterial);
		Assert.NotSame(renderers[0].sharedMaterial, renderers[2].sharedMaterial);
		Assert.Same(material, renderers[3].sharedMaterial);		// not lightmapped: left alone
		// AddColourToMesh: every vertex its colour
		Assert.Equal(new Color[] { Color.cyan, Color.cyan, Color.cyan }, sign.mesh.colors);
	}

	//=== Finish line, start grid, lap waypoints and playable area

	static FinishLine Finish(string _name, Vector3 _position, int _priority = 0)
	{
		GameObject go = new GameObject(_name);
		go.tag = "Finish";
		go.transform.position = _position;
		FinishLine finish = go.AddComponent<FinishLine>();
		finish.m_spawnVehicles = false;
		finish.m_priority = _priority;
		return finish;
	}

	[Fact]
	public void FinishLineSitsOnTheTrackAndNumbersTheWaypoints()
	{
		MakeCircuit();
		GameObject grid = Engine.CreateAsset("Grid");
		MeshFilter gridMesh = Child<MeshFilter>(grid.transform, "GridMesh");
		gridMesh.mesh.vertices = new Vector3[] { Vector3.zero, new Vector3(0f, 8f, 0f), new Vector3(2f, 0f, 0f) };
		gridMesh.mesh.triangles = new int[] { 0, 1, 2 };		// bounds: 8 m long
		FinishLine ignored = Finish("Old finish", new Vector3(-99f, 3f, 50f));
		FinishLine finish = Finish("Finish", new Vector3(-99f, 3f, 50f), 1);		// outranks the other, which is switched off
		finish.m_gridPrefab = grid;
		Engine.Frame();

		Assert.False(ignored.gameObject.activeSelf);
		Assert.Same(finish, FinishLine.Get());
		Assert.Same(m_s0, finish.TrackSpline);
		Vector3 point, tangent, normal;
		float width;
		m_s0.InfoAtT(finish.TrackSplineT, out point, out tangent, out normal, out width);
		Near(-100f, point.x, 0.1f);
		// On the track, a metre up, facing along it (south here); the line drawn across its width
		Near(point + Vector3.up, finish.transform.position);
		Near(Vector3.back, finish.transform.forward, 0.01f);
		Assert.NotNull(finish.GetComponent<LineRenderer>());
		// The grid: half the width over 6 as its scale, half its scaled mesh length ahead of the line
		Transform gridCopy = finish.transform.FindChild("Grid(Clone)");
		Near(new Vector3(0.5f, 0.5f, 0.5f), gridCopy.localScale);
		Near(point + finish.transform.forward * 2f, gridCopy.position);
		// S0 lies on every lap: waypoint 0 of 2; A and B are alternatives: none
		Assert.Equal(2, finish.NumWaypoints);
		Assert.Equal(new int[] { 0, -1, -1 }, new int[] { m_s0.Waypoint, m_a.Waypoint, m_b.Waypoint });
	}

	[Theory]
	[InlineData(0f, -4f, "snapping to end limit", -2.5f)]		// a metre before hub 1: 2.5 m before the end
	[InlineData(0f, 103.5f, "snapping to start limit", 2.5f)]	// half a metre after hub 2: 2.5 m after the start
	public void FinishLineTooNearASplineEndIsMovedAlong(float _x, float _z, string _warning, float _s)
	{
		MakeCircuit();
		FinishLine finish = Finish("Finish", new Vector3(_x, 0f, _z));
		Engine.Frame();

		Assert.Contains(Engine.Logged, _l => _l.Contains(_warning));
		Near(_s < 0f ? m_s0.Length + _s : _s, m_s0.ReParamTtoS(finish.TrackSplineT), 0.01f);
	}

	// A grid on a straight track along z (3 m either side, cars kept within half of it), rows 4 m apart.
	[Theory]
	[InlineData(1, 0, true, false, 0f, 0f)]			// pole alone: the middle
	[InlineData(4, 0, true, false, -0.5f, 0f)]		// 2 columns: pole on the left...
	[InlineData(4, 3, true, false, 0.5f, -4f)]		// ... the 4th car right, a row behind
	[InlineData(4, 0, false, false, 0.5f, 0f)]		// the right is the better side: pole on the right
	[InlineData(4, 0, false, true, -0.5f, 0f)]		// reversed, the reverse side counts (left)
	[InlineData(6, 5, true, false, -0.3f, -4f)]		// 5 and more: 4 columns (the 6th car: 2nd column, 2nd row)
	public void StartGridPlacesEachCarInItsColumnAndRow(int _numPlayers, int _index, bool _leftAdvantageous, bool _reversed, float _x, float _z)
	{
		TrackSpline spline = Spline("Straight", Node(0, 0, 0, 40), Node(0, 40, 0, 40));
		spline.rumbleAvoidProp = 0.5f;
		spline.gameObject.SetActive(true);
		StartGrid grid = Make<StartGrid>("Grid", new Vector3(0f, 0f, 20f));
		grid.m_leftAdvantageous = _leftAdvantageous;
		grid.m_reverseLeftAdvantageous = true;
		Engine.Frame();
		if (_reversed)
			grid.SendMessage("OnReverseTrack");

		Vector3 position, start;
		Quaternion rotation, startRotation;
		float height;
		grid.GetLaunchTransform(_index, _numPlayers, out position, out rotation, out start, out startRotation, out height);
		Near(new Vector3(_x, 1f, 20f + _z), position);
		Near(Vector3.forward, rotation * Vector3.forward);
		Near(position + Vector3.forward * 2f, start);		// the winch point, 2 m ahead
	}

	[Fact]
	public void VehicleCountsALapOnlyOnceItHasPassedTheWaypointsInOrder()
	{
		MakeCircuit();
		FinishLine finish = Finish("Finish", new Vector3(-99f, 0f, 50f));
		Engine.Frame();
		GameObject car = new GameObject("Car");
		car.transform.position = m_s0.PointAtT(0.5f) + Vector3.up;
		car.AddComponent<Rigidbody>();
		PhysicsVehicle vehicle = car.AddComponent<PhysicsVehicle>();
		int laps = 0;
		vehicle.OnLapEvent += (_v, _time) => ++laps;
		Engine.Frame();

		Action<TrackSpline, float, float> drive = (_spline, _from, _to) =>
		{
			for (float t = _from; t <= _to; t += 0.1f)
			{
				car.rigidbody.position = _spline.PointAtT(t) + Vector3.up;
				Engine.Frame();
			}
		};
		// Over the line at the start: no lap yet; back round S0, A and past the line again: the first lap
		drive(m_s0, 0.5f, m_s0.MaxT);
		drive(m_a, 0f, m_a.MaxT);
		drive(m_s0, 0f, 1.5f);
		Assert.Equal(0, vehicle.NumLapsDone);
		drive(m_s0, 1.5f, finish.TrackSplineT + 0.2f);
		Assert.Equal(1, vehicle.NumLapsDone);
		// Round again, by B this time; but turning back at hub 1 undoes the waypoint passed there
		drive(m_s0, finish.TrackSplineT + 0.2f, m_s0.MaxT);
		for (float t = m_s0.MaxT; t >= 3f; t -= 0.1f)
		{
			car.rigidbody.position = m_s0.PointAtT(t) + Vector3.up;
			Engine.Frame();
		}
		drive(m_s0, 3f, m_s0.MaxT);
		drive(m_b, 0f, m_b.MaxT);
		drive(m_s0, 0f, finish.TrackSplineT + 0.2f);
		Assert.Equal(2, vehicle.NumLapsDone);
		Assert.Equal(2, laps);
	}

	[Fact]
	public void LapWaypointIsObsoleteAndPlayableAreaKeepsOnlyItsHeading()
	{
		Make<LapWaypoint>("Waypoint", Vector3.zero);
		GameObject area = new GameObject("Area");
		area.transform.rotation = Quaternion.Euler(20f, 75f, 10f);
		area.AddComponent<PlayableArea>();
		Engine.Frame();

		Assert.Contains(Engine.Logged, _l => _l.Contains("LapWaypoint is obselete"));
		Near(new Vector3(0f, 75f, 0f), area.transform.eulerAngles, 0.01f);
	}

	//=== Track objects

	// A car as the physics sees it: the vehicle at its root, a trigger capsule below; its own simulation switched off.
	static Collider Car(float _yaw, out PhysicsVehicle o_vehicle)
	{
		GameObject car = new GameObject("Car");
		car.transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
		car.AddComponent<Rigidbody>().rotation = car.transform.rotation;
		o_vehicle = car.AddComponent<PhysicsVehicle>();
		o_vehicle.enabled = false;
		return Child<CapsuleCollider>(car.transform, "Trigger");
	}

	static T Field<T>(object _o, string _name)
	{
		return (T)_o.GetType().GetField(_name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(_o);
	}

	static GameObject TriggerBox<T>(out T o_component) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.AddComponent<BoxCollider>().isTrigger = true;
		o_component = go.AddComponent<T>();
		return go;
	}

	[Theory]
	[InlineData(0f, 12f)]		// straight through: the full impulse
	[InlineData(60f, 6f)]		// at 60 degrees: half
	[InlineData(180f, 0f)]		// backwards: none
	public void BoostAndPowerBoxesPushCarsGoingTheirWay(float _yaw, float _impulse)
	{
		PhysicsVehicle vehicle;
		Collider car = Car(_yaw, out vehicle);
		int boosts = 0;
		vehicle.OnBoostEvent += () => ++boosts;
		BoostBox boost;
		TriggerBox(out boost).SendMessage("OnTriggerEnter", car);
		Assert.Equal(1, boosts);
		Near(_impulse, Field<float>(vehicle, "m_boostImpulse"));

		PowerBox power;
		GameObject powerGO = TriggerBox(out power);
		power.m_dischargeAll = false;
		powerGO.SendMessage("OnTriggerEnter", car);
		Assert.True(Field<bool>(vehicle, "m_triggerPowerBox"));
		Assert.False(Field<bool>(vehicle, "m_powerBoxDischargeAll"));

		// Anything else in the box (no vehicle at its root) is ignored
		TriggerBox(out boost).SendMessage("OnTriggerEnter", new GameObject("Crate").AddComponent<BoxCollider>());
		Assert.Equal(1, boosts);
	}

	[Fact]
	public void OilSlickAndObstacleSlowCarsForAWhile()
	{
		PhysicsVehicle vehicle;
		Collider car = Car(0f, out vehicle);
		OilSlick oil;
		GameObject oilGO = TriggerBox(out oil);
		oil.m_time = 0.2f;
		var slicks = new List<OilSlick>();
		vehicle.OnOilSlickEvent += slicks.Add;
		oilGO.SendMessage("OnTriggerEnter", car);
		Assert.Equal(new[] { oil }, slicks);
		Engine.Frame();
		Near(0.01f, vehicle.m_thrustScale);		// a hundredth of the thrust while it lasts
		Engine.Frames(10);
		Near(1f, vehicle.m_thrustScale);

		TrackObstacle obstacle;
		GameObject obstacleGO = TriggerBox(out obstacle);
		obstacle.m_intactVisualsPrefab = Engine.CreateAsset("Intact");
		obstacle.m_destroyedVisualsPrefab = Engine.CreateAsset("Wreck");
		obstacle.m_transitionEffectPrefab = Engine.CreateAsset("Smash");
		obstacle.m_transitionEffectPrefab.AddComponent<ParticleSystem>();
		obstacle.m_intactDragScalar = 60f;
		obstacle.m_destroyedDragScalar = 2f;
		Engine.Frame();
		int hits = 0;
		vehicle.OnObstacleHitEvent += _o => ++hits;
		vehicle.m_quadraticDrag = 0.01f;
		obstacleGO.SendMessage("OnTriggerEnter", car);
		Engine.Frame();
		Near(0.6f, vehicle.m_quadraticDrag);
		Assert.True(obstacle.transform.FindChild("Smash(Clone)").GetComponent<ParticleSystem>().isPlaying);
		Engine.Frames(6);		// 0.1 s on, the wreck replaces the intact obstacle; the drag is back
		Assert.False(obstacle.transform.FindChild("Intact(Clone)").gameObject.activeSelf);
		Assert.True(obstacle.transform.FindChild("Wreck(Clone)").gameObject.activeSelf);
		Near(0.01f, vehicle.m_quadraticDrag);
		// The wreck slows less
		obstacleGO.SendMessage("OnTriggerEnter", car);
		Engine.Frame();
		Near(0.02f, vehicle.m_quadraticDrag);
		Assert.Equal(2, hits);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void NightDecorationsShowOnlyAtNight(bool _night)
	{
		GameObject settings = new GameObject("SceneSettings");
		settings.AddComponent<RenderSettings>().m_night = _night;
		settings.AddComponent<SceneSettings>();
		GameObject lamp = new GameObject("Lamp");
		lamp.AddComponent<ActivateAtNight>();
		GameObject lights = new GameObject("Lights");
		MeshRenderer bulb = Child<MeshRenderer>(lights.transform, "Bulb");
		bulb.enabled = false;
		lights.AddComponent<EnableChildRenderersAtNight>();
		Engine.Frame();

		Assert.Equal(_night, lamp.activeSelf);
		Assert.Equal(_night, bulb.enabled);
		// Switched on again later, it checks again
		lamp.SetActive(true);
		Assert.Equal(_night, lamp.activeSelf);
	}

	[Fact]
	public void ActivateOnLaunchShowsWhatWasHiddenOnceTheRaceStarts()
	{
		GameObject gate = new GameObject("Gate");
		GameObject shown = Child<Transform>(gate.transform, "AlwaysShown").gameObject;
		GameObject flag = Child<Transform>(shown.transform, "Flag").gameObject;
		flag.SetActive(false);
		gate.AddComponent<ActivateOnLaunch>().m_delay = 0.5f;
		Engine.Frame();		// no race manager: the race starts now, the hidden parts show after the delay

		Assert.False(flag.activeSelf);
		Engine.Frames(15);
		Assert.True(flag.activeSelf);
		Assert.True(shown.activeSelf);
	}

	[Fact]
	public void BobUpAndDownAndRotateAroundMoveEveryFrame()
	{
		BobUpAndDown buoy = Make<BobUpAndDown>("Buoy", new Vector3(0f, 10f, 0f));
		buoy.m_minOffset = -1f;
		buoy.m_maxOffset = 1f;
		RotateAround fan = Make<RotateAround>("Fan", Vector3.zero);
		fan.m_rate = new Vector3(0f, 90f, 0f);
		Engine.Frame();
		float yaw = fan.transform.localEulerAngles.y;
		var heights = new List<float>();
		for (int i = 0; i < 30; ++i)
		{
			Engine.Frame();
			heights.Add(buoy.transform.position.y);
		}

		// Bobbing within its offsets, moving all the time
		Assert.All(heights, _y => Assert.InRange(_y, 9f - 1e-4f, 11f + 1e-4f));
		Assert.True(heights[29] != heights[0]);
		// Turning 90 degrees a second about y, from a random start
		Near(Mathf.Repeat(yaw + 90f, 360f), Mathf.Repeat(fan.transform.localEulerAngles.y, 360f), 0.1f);
		Near(Vector3.up, fan.transform.up);
	}

	[Fact]
	public void GrappleMastArrowGlowsWhileSomeoneGrapplesItsPoints()
	{
		GrapplePoint point = Make<GrapplePoint>("Mast", Vector3.zero);
		GrapplePoint extra = Make<GrapplePoint>("Mast2", Vector3.zero);
		GrappleMastArrow arrow = Make<GrappleMastArrow>("Arrow", Vector3.zero);
		arrow.m_grapplePoint = point.gameObject;
		arrow.m_extraGrapplePoints = new[] { extra.gameObject };
		Renderer[] renderers = new Renderer[2];
		string[] materials = { "GR_Arrows_Glow", "Mast_Metal" };
		for (int i = 0; i < 2; ++i)
		{
			renderers[i] = Child<MeshRenderer>(arrow, materials[i]);
			renderers[i].sharedMaterial = new Material((Shader)null) { name = materials[i] };
		}
		Engine.Frames(2);

		Assert.False(renderers[0].enabled);		// nobody grappling: the glow is off
		Assert.True(renderers[1].enabled);		// the rest is not the arrow's
		extra.NumGrapplingObjects = 1;
		Engine.Frame();
		Assert.True(renderers[0].enabled);
		extra.NumGrapplingObjects = 0;
		point.NumGrapplingObjects = 2;
		Engine.Frame();
		Assert.True(renderers[0].enabled);
	}
}
