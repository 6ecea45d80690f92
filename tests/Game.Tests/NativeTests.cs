using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The game's native library GrappleRacerNative against the managed twins that the repo holds.
public class NativeTests : GameTest
{
	const BindingFlags c_private = BindingFlags.Instance | BindingFlags.NonPublic;

	static TrackNode Node(Vector3 _position, Quaternion _rotation, float _tangentScale, float _width)
	{
		TrackNode node = new TrackNode();
		node.position = _position;
		node.rotation = _rotation;
		node.tangentScale = _tangentScale;
		node.width = _width;
		return node;
	}

	static void Near(Vector3 _expected, Vector3 _actual)
	{
		Assert.True((_expected - _actual).magnitude < 1e-3f, "expected " + _expected.ToString("F5") + " got " + _actual.ToString("F5"));
	}

	static void Near(Color _expected, Color _actual)
	{
		Assert.True(((Vector4)_expected - (Vector4)_actual).magnitude < 1e-3f, "expected " + _expected.ToString("F5") + " got " + _actual.ToString("F5"));
	}

	static void Near(float _expected, float _actual)
	{
		Assert.True(Mathf.Abs(_expected - _actual) < 1e-3f, "expected " + _expected.ToString("F5") + " got " + _actual.ToString("F5"));
	}

	// Before its Start a TrackSpline answers from its local nodes through TrackUtils (managed) and the transform;
	// from Start on it answers from its world-space TrackNodeCache[] through the native TrackUtils_*AtT.
	[Fact]
	public void TrackSplineNativeWorldPathFindsTheManagedLocalPathsPoints()
	{
		GameObject go = new GameObject("Spline");
		go.tag = "TrackSpline";
		go.SetActive(false);
		go.transform.position = new Vector3(10f, 2f, 5f);
		go.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
		TrackSpline spline = go.AddComponent<TrackSpline>();
		spline.disableRendering = true;
		spline.nodes = new TrackNode[]
		{
			Node(Vector3.zero, Quaternion.identity, 15f, 3f),
			Node(new Vector3(0f, 1f, 20f), Quaternion.Euler(0f, 0f, 20f), 15f, 4f),	// banked
			Node(new Vector3(20f, 0f, 40f), Quaternion.Euler(0f, 90f, 0f), 25f, 6f),
		};
		go.SetActive(true);

		float[] ts = { -0.3f, 0f, 0.4f, 0.7f, 1f, 1.3f, 1.99f, 2f, 2.4f };
		Vector3 probe = go.transform.TransformPoint(new Vector3(3f, 1f, 25f));
		Func<float, object[]> query = _t =>
		{
			Vector3 point, tangent, normal;
			float width;
			spline.InfoAtT(_t, out point, out tangent, out normal, out width);
			return new object[] { spline.PointAtT(_t), spline.TangentAtT(_t), spline.TangentDTAtT(_t), spline.UpAtT(_t), spline.NormalAtT(_t),
				spline.DsDtAtT(_t), spline.CurveAtT(_t), point, tangent, normal, width, spline.PointAtT(_t, 0.5f) };
		};
		object[][] managed = Array.ConvertAll(ts, _t => query(_t));
		float managedClosest = spline.ClosestTTo(probe);

		Engine.Frame();		// Start: InitSplineCache
		Assert.NotNull(typeof(TrackSpline).GetField("m_nodeCacheWS", c_private).GetValue(spline));

		for (int i = 0; i < ts.Length; ++i)
		{
			object[] native = query(ts[i]);
			for (int k = 0; k < native.Length; ++k)
			{
				if (native[k] is Vector3)
					Near((Vector3)managed[i][k], (Vector3)native[k]);
				else
					Near((float)managed[i][k], (float)native[k]);
			}
		}
		Near(managedClosest, spline.ClosestTTo(probe));
		Assert.InRange(managedClosest, 1.1f, 1.4f);

		// Both agree with the world itself: at the unbanked head the track starts at the node, runs along the transform's
		// forward and its normal points to the track's right
		Near(go.transform.position, spline.PointAtT(0f));
		Near(go.transform.forward * 15f, spline.TangentAtT(0f));
		Near(go.transform.right, spline.NormalAtT(0f));
		Near(Vector3.up, spline.UpAtT(0f));
	}

	// Each native call below reads and writes every field of a struct passed by ref; the managed twin computes the same
	// from C# fields, so a field that C finds at another offset (or a struct of another size) gives another answer.
	[Fact]
	public void NativeStructLayoutsMatchTheManagedComputation()
	{
		// TrackNodeCache (position, tangent, up, width) through TrackUtils_InfoAtT, against TrackUtils.InfoAtT over the nodes
		TrackNode[] nodes =
		{
			Node(new Vector3(1f, 2f, 3f), Quaternion.Euler(10f, 20f, 30f), 12f, 2f),
			Node(new Vector3(8f, -1f, 30f), Quaternion.Euler(-5f, 60f, -25f), 18f, 5f),
			Node(new Vector3(30f, 4f, 41f), Quaternion.Euler(0f, 100f, 10f), 9f, 7f),
		};
		TrackNodeCache[] caches = Array.ConvertAll(nodes, _n => new TrackNodeCache(_n.position, _n.tangent, _n.up, _n.width));
		foreach (float t in new float[] { 0.25f, 1.5f, 1.9f })
		{
			Vector3 mp, mt, mn, np, nt, nn;
			float mw, nw;
			TrackUtils.InfoAtT(nodes, t, out mp, out mt, out mn, out mw);
			TrackUtilsBase.InfoAtT(caches, t, out np, out nt, out nn, out nw);
			Near(mp, np);
			Near(mt, nt);
			Near(mn, nn);
			Near(mw, nw);
			Near(TrackUtils.UpAtT(nodes, t), TrackUtilsBase.UpAtT(caches, t));
		}

		// ReParamNode (s, t, dsdt, dtds): the arc-length table of a spline against the lengths summed in C#
		TrackSpline spline = MakeSpline(nodes);
		TrackSpline firstSegment = MakeSpline(new TrackNode[] { nodes[0], nodes[1] });
		Near(firstSegment.Length, spline.ReParamTtoS(1f));
		Near(1f, spline.ReParamStoT(firstSegment.Length));
		Near(spline.Length, spline.ReParamTtoS(2f));
		Near(2f, spline.ReParamStoT(spline.Length));

		// ParticleSysParticle: ParticleSys_UpdateParticles against the managed loop ParticleSys runs when it keeps ids
		ParticleSys native = MakeParticleSys(false);
		ParticleSys managed = MakeParticleSys(true);
		Engine.Frame();		// Start: the particle arrays
		foreach (ParticleSys ps in new ParticleSys[] { native, managed })
		{
			ps.Emit(new Vector3(1f, 2f, 3f), new Vector3(4f, -5f, 6f), 0.8f, 2f, Color.red, 30f, 90f);
			ps.Emit(new Vector3(-1f, 0f, 7f), new Vector3(0f, 3f, -2f), 1.2f, 0.05f, Color.green, 0f, 45f);	// dies: the last moves in
			ps.Emit(new Vector3(5f, 5f, 5f), new Vector3(-1f, 1f, 0.5f), 0.4f, 3f, Color.blue, 200f, -120f);
			typeof(ParticleSys).GetMethod("LateUpdate_UpdateParticles", c_private).Invoke(ps, new object[] { 0.1f });
		}
		Assert.Equal(2, (int)typeof(ParticleSys).GetField("m_numParticles", c_private).GetValue(native));
		ParticleSysParticle[] np2 = (ParticleSysParticle[])typeof(ParticleSys).GetField("m_particles", c_private).GetValue(native);
		ParticleSysParticle[] mp2 = (ParticleSysParticle[])typeof(ParticleSys).GetField("m_particles", c_private).GetValue(managed);
		for (int i = 0; i < 2; ++i)
		{
			Near(mp2[i].m_pos, np2[i].m_pos);
			Near(mp2[i].m_vel, np2[i].m_vel);
			Near(mp2[i].m_rotation, np2[i].m_rotation);
			Near(mp2[i].m_angularVelocity, np2[i].m_angularVelocity);
			Near(mp2[i].m_energy, np2[i].m_energy);
			Near(mp2[i].m_startEnergyRecip, np2[i].m_startEnergyRecip);
			Near(mp2[i].m_halfSize, np2[i].m_halfSize);
			Near(mp2[i].m_rightX, np2[i].m_rightX);
			Near(mp2[i].m_rightY, np2[i].m_rightY);
			Assert.Equal(mp2[i].m_colour, np2[i].m_colour);
		}
		Near(new Vector3(1.3732f, 1.4402f, 3.5598f), np2[0].m_pos);		// pos + (vel + force dt) damping^dt dt
		// ... and ParticleSys_BuildColours, the animator's colours over life (here grey k/4: the life itself) times the particle's colour
		typeof(ParticleSys).GetMethod("LateUpdate_BuildColours", c_private).Invoke(native, null);
		Color[] colours = (Color[])typeof(ParticleSys).GetField("m_colours", c_private).GetValue(native);
		for (int i = 0; i < 2; ++i)
		{
			float life = 1f - mp2[i].m_energy * mp2[i].m_startEnergyRecip;
			Near(mp2[i].m_colour * life, colours[i * 4 + 3]);
		}
		Near(Color.red * 0.05f, colours[0]);

		// RopeUpdateParams: Rope.Update (native RopeUpdate) against Rope.Update_CSharp
		int seed = UnityEngine.Random.seed;
		Rope nativeRope = new Rope(6);
		Rope managedRope = new Rope(6);
		foreach (Rope rope in new Rope[] { nativeRope, managedRope })
		{
			UnityEngine.Random.seed = 7;
			rope.Init(new Vector3(0f, 0f, 0f), new Vector3(3f, 0f, 1f), new Vector3(10f, 0f, 4f));
		}
		Vector3 pos0 = new Vector3(0.5f, 0f, 0.2f);
		Vector3 pos1 = new Vector3(11f, 0f, 5f);
		for (int step = 0; step < 3; ++step)
		{
			nativeRope.Update(400f, pos0, ref pos1, 0.7f);
			typeof(Rope).GetMethod("Update_CSharp", c_private).Invoke(managedRope, new object[] { 400f * 0.00125f, pos0, pos1, 0.7f });
		}
		Near((float)typeof(Rope).GetField("m_restLength", c_private).GetValue(managedRope), (float)typeof(Rope).GetField("m_restLength", c_private).GetValue(nativeRope));
		Vector2[] nativePositions = (Vector2[])typeof(Rope).GetField("m_positions", c_private).GetValue(nativeRope);
		Vector2[] managedPositions = (Vector2[])typeof(Rope).GetField("m_positions", c_private).GetValue(managedRope);
		for (int i = 0; i < nativePositions.Length; ++i)
			Near((Vector3)managedPositions[i], (Vector3)nativePositions[i]);
		UnityEngine.Random.seed = seed;
	}

	static TrackSpline MakeSpline(TrackNode[] _nodes)
	{
		GameObject go = new GameObject("Spline");
		go.SetActive(false);
		TrackSpline spline = go.AddComponent<TrackSpline>();
		spline.nodes = _nodes;
		go.SetActive(true);
		return spline;
	}

	static ParticleSys MakeParticleSys(bool _maintainIds)
	{
		ParticleSys ps = new GameObject("Particles").AddComponent<ParticleSys>();
		ps.m_maxParticles = 4;
		ps.m_combineColours = true;
		ParticleAnimator animator = ps.gameObject.AddComponent<ParticleAnimator>();
		animator.colorAnimation = new Color[] { Color.white * 0f, Color.white * 0.25f, Color.white * 0.5f, Color.white * 0.75f, Color.white };
		animator.damping = 0.5f;
		animator.sizeGrow = 0.5f;
		animator.force = new Vector3(0f, -10f, 0f);
		if (_maintainIds)
			ps.MaintainIds();
		return ps;
	}
}
