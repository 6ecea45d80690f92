using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// Particles, streamers, line/trail/batched meshes, render and scene settings, shadows.
public class RenderTests : GameTest
{
	//=== helpers

	const BindingFlags c_all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	static FieldInfo FieldOf(Type _t, string _name)
	{
		for (Type t = _t; t != null; t = t.BaseType)
			if (t.GetField(_name, c_all) != null)
				return t.GetField(_name, c_all);
		throw new MissingFieldException(_t.Name, _name);
	}

	static object Field(object _o, string _name) { return FieldOf(_o.GetType(), _name).GetValue(_o); }
	static void SetField(object _o, string _name, object _value) { FieldOf(_o.GetType(), _name).SetValue(_o, _value); }
	static object Static(Type _t, string _name) { return FieldOf(_t, _name).GetValue(null); }
	static void SetStatic(Type _t, string _name, object _v) { FieldOf(_t, _name).SetValue(null, _v); }

	static void Near(Vector4 _expected, Vector4 _actual)
	{
		Assert.True((_expected - _actual).magnitude <= 1e-4f, "expected " + _expected + " got " + _actual);
	}

	static GameObject Go(string _name, GameObject _parent, Vector3 _position)
	{
		GameObject go = new GameObject(_name);
		if (_parent != null)
			go.transform.parent = _parent.transform;
		go.transform.position = _position;
		return go;
	}

	static Camera MakeCamera(Vector3 _position)
	{
		GameObject go = Go("Main Camera", null, _position);
		go.tag = "MainCamera";
		return go.AddComponent<Camera>();
	}

	static Material MakeMaterial(string _shader) { return new Material(Shader.Find(_shader)); }

	// What the bypass renderer on the camera was asked to draw this frame: requests and index counts
	static int DrawCount(Camera _camera) { return (int)Field(_camera.GetComponent<BypassRenderer>(), "m_numActiveMeshes"); }
	static uint DrawnIndices(Camera _camera) { return (ushort)Field(((Array)Field(_camera.GetComponent<BypassRenderer>(), "m_activeMeshes")).GetValue(0), "indexCount"); }
	static Vector3[] MeshVertices(object _owner) { return (Vector3[])Field(Field(_owner, "m_mesh"), "m_vertices"); }
	static ParticleSysParticle[] Particles(ParticleSys _sys) { return (ParticleSysParticle[])Field(_sys, "m_particles"); }
	static int ParticleCount(ParticleSys _sys) { return (int)Field(_sys, "m_numParticles"); }

	// A legacy particle object as the artists set it up: emitter, animator and renderer with a material
	static GameObject MakeParticleObject(string _name)
	{
		GameObject go = new GameObject(_name);
		go.AddComponent<ParticleEmitter>().emit = false;
		go.AddComponent<ParticleAnimator>().doesAnimateColor = false;
		go.AddComponent<ParticleRenderer>().sharedMaterial = MakeMaterial("Particles/Additive");
		return go;
	}

	static ParticleSys MakeParticleSys(GameObject _go, int _maxParticles)
	{
		ParticleSys sys = _go.GetComponent<ParticleSys>();
		if (sys == null)
			sys = _go.AddComponent<ParticleSys>();
		sys.m_maxParticles = _maxParticles;
		sys.m_combineColours = true;
		Engine.Frame(0.25f);
		return sys;
	}

	//=== particles

	[Fact]
	public void ParticleSysMovesAgesAndBuildsBillboards()
	{
		Camera camera = MakeCamera(Vector3.zero);
		ParticleSys sys = MakeParticleSys(MakeParticleObject("Sparks"), 4);
		sys.Emit(new Vector3(0, 0, 10), new Vector3(4, 0, 0), 2.0f, 1.0f, Color.red, 0.0f, 0.0f);
		sys.Emit(new Vector3(0, 5, 10), Vector3.zero, 1.0f, 0.4f, Color.green, 0.0f, 0.0f);
		Engine.Frame(0.25f);

		Vector3[] v = MeshVertices(sys);
		Assert.Equal(1, DrawCount(camera));
		Assert.Equal(12u, DrawnIndices(camera));
		Near(new Vector3(0, 1, 10), v[0]);
		Near(new Vector3(2, -1, 10), v[3]);
		Near(new Vector3(-0.5f, 5.5f, 10), v[4]);
		Assert.Equal(Color.red, ((Color[])Field(Field(sys, "m_mesh"), "m_colours"))[3]);

		// The second one dies after 0.4 s, the first after 1 s
		Engine.Frame(0.25f);
		Assert.Equal(6u, DrawnIndices(camera));
		Near(new Vector3(3, 1, 10), v[1]);
		Engine.Frames(2, 0.25f);
		Assert.Equal(0, DrawCount(camera));
	}

	[Fact]
	public void ParticleSysEmitsFromItsEmitterAddingTheRigidbodyVelocity()
	{
		MakeCamera(Vector3.zero);
		GameObject car = new GameObject("Car");
		car.AddComponent<Rigidbody>().velocity = new Vector3(10, 0, 0);
		GameObject exhaust = MakeParticleObject("Exhaust");
		exhaust.transform.parent = car.transform;
		exhaust.transform.rotation = Quaternion.Euler(0, 90, 0);
		ParticleEmitter emitter = exhaust.particleEmitter;
		emitter.emit = true;
		emitter.minEmission = emitter.maxEmission = 2;
		emitter.minEnergy = emitter.maxEnergy = 10;
		emitter.worldVelocity = new Vector3(0, 1, 0);
		emitter.localVelocity = new Vector3(0, 0, 1);
		emitter.emitterVelocityScale = 0.5f;
		ParticleSys sys = exhaust.AddComponent<ParticleSys>();
		Engine.Frames(4, 0.25f);

		// Room for maxEnergy * maxEmission + 1; the local emitter and renderer are switched off; one every half second
		Assert.Equal(21, sys.m_maxParticles);
		Assert.False(emitter.enabled);
		Assert.False(exhaust.GetComponent<ParticleRenderer>().enabled);
		Assert.Equal(3, ParticleCount(sys));
		Near(new Vector3(6, 1, 0), Particles(sys)[0].m_vel);
	}

	[Theory]
	[InlineData(ParticleRenderMode.Stretch, ParticleSys.OverrideRenderMode.NoOverride)]
	[InlineData(ParticleRenderMode.Billboard, ParticleSys.OverrideRenderMode.SolidStretch)]
	public void StretchedParticlesRunAlongTheirVelocity(ParticleRenderMode _mode, ParticleSys.OverrideRenderMode _override)
	{
		MakeCamera(Vector3.zero);
		GameObject go = MakeParticleObject("Streaks");
		ParticleRenderer pr = go.GetComponent<ParticleRenderer>();
		pr.particleRenderMode = _mode;
		pr.velocityScale = 0.5f;
		pr.lengthScale = 2.0f;
		go.AddComponent<ParticleSys>().m_overrideRenderMode = _override;
		ParticleSys sys = MakeParticleSys(go, 2);
		sys.Emit(new Vector3(0, 0, 10), new Vector3(4, 0, 0), 2.0f, 1.0f, Color.white, 0.0f, 0.0f);
		Engine.Frame(0.25f);

		// Half length = speed * velocityScale / 2 + lengthScale * half size = 3, half width = half size
		Vector3[] v = MeshVertices(sys);
		Near(new Vector3(4, -1, 10), v[0]);
		Near(new Vector3(-2, -1, 10), v[1]);
		Near(new Vector3(4, 1, 10), v[2]);
	}

	[Fact]
	public void AnimatedParticlesStepThroughColoursAndSpriteFrames()
	{
		MakeCamera(Vector3.zero);
		GameObject go = MakeParticleObject("Puffs");
		ParticleAnimator animator = go.GetComponent<ParticleAnimator>();
		animator.doesAnimateColor = true;
		animator.colorAnimation = new Color[] { Color.red, Color.green, Color.blue, Color.white, Color.black };
		go.GetComponent<ParticleRenderer>().uvAnimationXTile = 2;
		go.GetComponent<ParticleRenderer>().uvAnimationYTile = 2;
		ParticleSys sys = MakeParticleSys(go, 1);
		sys.Emit(new Vector3(0, 0, 10), Vector3.zero, 1.0f, 1.0f, Color.white, 0.0f, 0.0f);

		// A quarter of its life: second colour, second frame (top right); half: third colour, third frame (bottom left)
		Engine.Frame(0.25f);
		Color[] colours = (Color[])Field(sys, "m_colours");
		Vector2[] uvs = (Vector2[])Field(sys, "m_texCoords");
		Assert.Equal(Color.green, colours[0]);
		Assert.Equal(new Vector2(0.5f, 1.0f), uvs[0]);
		Assert.Equal(new Vector2(1.0f, 0.5f), uvs[3]);
		Engine.Frame(0.25f);
		Assert.Equal(Color.blue, colours[3]);
		Assert.Equal(new Vector2(0.0f, 0.5f), uvs[0]);
	}

	[Fact]
	public void ParticlesWithIdsKeepTheirIdsWhenOthersDie()
	{
		MakeCamera(Vector3.zero);
		GameObject go = MakeParticleObject("Rewards");
		go.AddComponent<ParticleSys>().MaintainIds();
		ParticleSys sys = MakeParticleSys(go, 3);
		Assert.Equal(0, sys.Emit(Vector3.zero, Vector3.zero, 1.0f, 0.3f, Color.white, 0.0f, 0.0f));
		Assert.Equal(1, sys.Emit(Vector3.zero, Vector3.zero, 1.0f, 1.0f, Color.white, 0.0f, 0.0f));
		Assert.Equal(2, sys.Emit(Vector3.zero, Vector3.zero, 1.0f, 1.0f, Color.white, 0.0f, 0.0f));
		Assert.Equal(-1, sys.Emit(Vector3.zero, Vector3.zero, 1.0f, 1.0f, Color.white, 0.0f, 0.0f));

		// Particle 0 dies: the last one moves into its slot and its id follows it
		Engine.Frames(2, 0.25f);
		Assert.Equal(2, ParticleCount(sys));
		Assert.False(sys.SetParticleData(0, Vector3.one));
		Assert.True(sys.SetParticleData(2, new Vector3(7, 0, 0)));
		Assert.Equal(new Vector3(7, 0, 0), Particles(sys)[0].m_pos);
	}

	[Fact]
	public void MultiEmitterEmitsItsRateIntoALocalEmitterAndReplayClearsIt()
	{
		GameObject go = Go("Dust", null, new Vector3(1, 2, 3));
		ParticleEmitter emitter = go.AddComponent<ParticleEmitter>();
		emitter.emit = false;
		emitter.useWorldSpace = false;
		emitter.minEmission = emitter.maxEmission = 10;
		emitter.localVelocity = new Vector3(0, 0, 2);
		go.AddComponent<ActivateOnLaunchParticles>();
		ParticleMultiEmitter multi = go.AddComponent<ParticleMultiEmitter>();
		multi.m_emitter = emitter;
		multi.m_colour = Color.yellow;

		// 2.5 a frame: 2, then 3 with the carried half; positions and velocities in the emitter's space
		Engine.Frame(0.25f);
		Assert.Equal(2, emitter.particleCount);
		Engine.Frame(0.25f);
		Particle[] particles = emitter.particles;
		Assert.Equal(5, particles.Length);
		Assert.Equal(Color.yellow, particles[4].color);
		Assert.Equal(Vector3.zero, particles[4].position);
		Assert.Equal(new Vector3(0, 0, 2), particles[4].velocity);

		// What ActivateOnLaunch broadcasts on a replay clears the particles
		go.BroadcastMessage("ActivateOnLaunch_Replay");
		Assert.Equal(0, emitter.particleCount);
	}

	[Fact]
	public void SharedParticleEmittersShareOneEmitterPerPrefab()
	{
		GameObject sparks = Engine.CreateAsset("Sparks");
		sparks.AddComponent<ParticleEmitter>().minEmission = sparks.particleEmitter.maxEmission = 4;
		GameObject smoke = Engine.CreateAsset("Smoke");
		smoke.AddComponent<ParticleEmitter>();
		new GameObject("A").AddComponent<SharedParticleEmitter>().m_prefab = sparks;
		Go("B", null, new Vector3(0, 0, 50)).AddComponent<SharedParticleEmitter>().m_prefab = sparks;
		new GameObject("C").AddComponent<SharedParticleEmitter>().m_prefab = smoke;
		Engine.Frame(0.25f);

		Transform shared = GameObject.Find("/__SharedParticleSystems").transform;
		Assert.Equal(2, shared.childCount);
		ParticleEmitter sparksEmitter = SharedParticles.Get().GetEmitter(sparks);
		Assert.False(sparksEmitter.emit);
		Assert.Null(SharedParticles.Get().GetEmitter(null));
		Assert.Equal(2, shared.childCount);

		// 4 a second each: A and B each put one particle a frame into the one sparks emitter, at their own places
		Particle[] particles = sparksEmitter.particles;
		Assert.Equal(2, particles.Length);
		Assert.Equal(new Vector3(0, 0, 50), particles[1].position);
	}

	[Theory]
	[InlineData(20.0f, true, 4)]
	[InlineData(2.0f, true, 0)]
	[InlineData(20.0f, false, 0)]
	public void SharedParticleTriggerBurstsForFastBodies(float _speed, bool _withRigidbody, int _expected)
	{
		GameObject prefab = Engine.CreateAsset("Splash");
		prefab.AddComponent<ParticleEmitter>().minEmission = prefab.particleEmitter.maxEmission = 4;
		GameObject puddle = new GameObject("Puddle");
		puddle.AddComponent<BoxCollider>().isTrigger = true;
		SharedParticleTrigger trigger = puddle.AddComponent<SharedParticleTrigger>();
		trigger.m_prefab = prefab;
		trigger.m_speedThreshold = 5.0f;
		trigger.m_minInterval = 0.5f;
		Engine.Frame(0.25f);

		GameObject car = new GameObject("Car");
		BoxCollider body = car.AddComponent<BoxCollider>();
		if (_withRigidbody)
			car.AddComponent<Rigidbody>().velocity = new Vector3(0, 0, _speed);
		puddle.SendMessage("OnTriggerEnter", body);

		// A burst, then the trigger rests for m_minInterval
		Assert.Equal(_expected, SharedParticles.Get().GetEmitter(prefab).particleCount);
		Assert.Equal(_expected == 0, puddle.collider.enabled);
		Engine.Frames(2, 0.25f);
		Assert.True(puddle.collider.enabled);
	}

	[Theory]
	[InlineData(PlatformSettings.ParticleDetail.Low, 5.0f, 8.0f)]
	[InlineData(PlatformSettings.ParticleDetail.Medium, 10.0f, 9.0f)]
	[InlineData(PlatformSettings.ParticleDetail.High, 20.0f, 10.0f)]
	public void EmissionRatesFollowTheParticleDetail(PlatformSettings.ParticleDetail _detail, float _rate, float _scaledEmission)
	{
		object saved = Static(typeof(PlatformSettings), "s_particleEffects");
		SetStatic(typeof(PlatformSettings), "s_particleEffects", _detail);
		try
		{
			GameObject shuriken = new GameObject("Confetti");
			ParticleEmissionRate rate = shuriken.AddComponent<ParticleEmissionRate>();
			rate.m_lowRate = 5;
			rate.m_mediumRate = 10;
			rate.m_highRate = 20;
			GameObject legacy = new GameObject("Snow");
			legacy.AddComponent<ParticleEmitter>().minEmission = legacy.particleEmitter.maxEmission = 10;
			legacy.AddComponent<ParticleEmissionRateScale>();
			Engine.Frame();

			Assert.Equal(_rate, shuriken.particleSystem.emissionRate);
			Assert.Equal(_scaledEmission, legacy.particleEmitter.minEmission, 4);
			Assert.Equal(_scaledEmission, legacy.particleEmitter.maxEmission, 4);
		}
		finally
		{
			SetStatic(typeof(PlatformSettings), "s_particleEffects", saved);
		}
	}

	[Fact]
	public void PaintEmitterBurstsGloopIntoTheParticleSys()
	{
		MakeCamera(Vector3.zero);
		GameObject particles = MakeParticleObject("PaintParticles");
		ParticleSys sys = MakeParticleSys(particles, 40);
		GameObject tin = new GameObject("PaintTin");
		Go("Bone1", Go("PaintGloop", tin, Vector3.zero), new Vector3(0, 1, 5));
		PaintEmitter paint = tin.AddComponent<PaintEmitter>();
		paint.m_particleEmitter = particles.particleEmitter;
		paint.m_colour = Color.magenta;
		Engine.Frame(0.25f);

		tin.SendMessage("EmitPressedEffect");

		Assert.Equal(32, ParticleCount(sys));
		ParticleSysParticle p = Particles(sys)[31];
		Assert.True((p.m_pos - new Vector3(0, 1, 5)).magnitude <= 0.1f);
		Assert.True(p.m_vel.y > 0.0f);
		Assert.Equal(Color.magenta, ((Color[])Field(sys, "m_colours"))[31 * 4]);
	}

	[Theory]
	[InlineData(RaceEvent.ObjectiveType.RacePosition, true)]
	[InlineData(RaceEvent.ObjectiveType.TimeTrial, false)]
	public void FinishParticlesPlayInTheWinnersColour(RaceEvent.ObjectiveType _objective, bool _plays)
	{
		GameObject control = new GameObject("RaceControl");
		control.tag = "RaceControl";
		RaceManager raceManager = control.AddComponent<RaceManager>();
		ParticleSystem system = new GameObject("Fireworks").AddComponent<ParticleSystem>();
		system.playOnAwake = false;
		system.gameObject.AddComponent<FinishParticleSystem>();
		Engine.Frame();

		// The race as PrepareRace and the race leave it: two racers, the second one first past the line
		RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
		race.m_objective = _objective;
		Type infoType = typeof(RaceManager).GetNestedType("VehicleInfo", BindingFlags.NonPublic);
		Array infos = Array.CreateInstance(infoType, 2);
		for (int i = 0; i < 2; ++i)
		{
			GameObject car = new GameObject("Car" + i);
			car.SetActive(false);
			car.AddComponent<GhostVehicle>().ColourIndex = i + 1;
			object info = Activator.CreateInstance(infoType, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { car }, null);
			infoType.GetProperty("RacePosition").SetValue(info, 1 - i);
			infos.SetValue(info, i);
		}
		SetField(raceManager, "m_currentRace", race);
		SetField(raceManager, "m_numHumans", 1);
		SetField(raceManager, "m_numAIs", 1);
		SetField(raceManager, "m_vehicles", infos);
		((EventHandler)Field(raceManager, "OnRaceCompleteEvent")).Invoke(raceManager, EventArgs.Empty);

		Assert.Equal(_plays, system.isPlaying);
		Assert.Equal(_plays ? raceManager.GetVehicle(1).BrightColour : Color.white, system.startColor);
	}

	//=== streamers

	static Streamers MakeStreamers(Vector3 _position, int _numStreamers, int _numParticles)
	{
		GameObject go = Go("Streamers", null, _position);
		go.AddComponent<MeshRenderer>().sharedMaterial = MakeMaterial("Streamers");
		Streamers streamers = go.AddComponent<Streamers>();
		streamers.m_numStreamers = _numStreamers;
		streamers.m_numParticlesPerStreamer = _numParticles;
		streamers.m_renderInGUI = false;
		streamers.m_streamerColours = new Color[] { new Color(1, 0.5f, 0, 1) };
		return streamers;
	}

	[Fact]
	public void StreamersFlyUpAsRibbonsHeldAtTheirSegmentLength()
	{
		Camera camera = MakeCamera(new Vector3(0, 0, -50));
		Streamers streamers = MakeStreamers(new Vector3(0, 5, 0), 3, 4);
		Engine.Frames(10, 1.0f / 30.0f);

		Assert.Equal(Vector3.zero, streamers.transform.position);
		Assert.Equal(1, DrawCount(camera));
		Assert.Equal((uint)(3 * 3 * 6), DrawnIndices(camera));
		Vector3[] v = MeshVertices(streamers);
		Assert.Equal(3 * 4 * 2, v.Length);
		for (int i = 0; i < v.Length; i += 2)
		{
			// Each particle a ribbon's width across, heads risen from the start, each no further than a segment from the one before
			Assert.Equal(streamers.m_streamerWidth, (v[i + 1] - v[i]).magnitude, 3);
			if (i % 8 == 0)
				Assert.True(v[i].y + v[i + 1].y > 10.0f);
			else
				Assert.True(((v[i] + v[i + 1]) - (v[i - 2] + v[i - 1])).magnitude * 0.5f <= streamers.m_segmentDistance + 1e-3f);
		}
		Assert.Equal(new ColourRGBA32(255, 128, 0, 255), ((ColourRGBA32[])Field(Field(streamers, "m_mesh"), "m_colour32s"))[23]);
	}

	[Fact]
	public void GuiStreamersDrawThroughACopyOfTheUiCamera()
	{
		MakeStreamers(Vector3.zero, 2, 3).m_renderInGUI = true;
		Engine.Frames(2);

		// No UI yet: a streamer camera is made but nothing is drawn
		Camera streamerCamera = GameObject.Find("Streamer Camera").camera;
		Assert.Null(streamerCamera.GetComponent<BypassRenderer>());
		Assert.Empty(Engine.Exceptions);

		Camera uiCamera = new GameObject("UI Camera").AddComponent<Camera>();
		uiCamera.depth = 5;
		uiCamera.orthographic = true;
		new GameObject("UI").AddComponent<UIManager>().uiCameras = new EZCameraSettings[] { new EZCameraSettings { camera = uiCamera } };
		Engine.Frame();

		Assert.True(streamerCamera.orthographic);
		Assert.Equal(4.0f, streamerCamera.depth);
		Assert.Equal((uint)(2 * 2 * 6), DrawnIndices(streamerCamera));
	}

	//=== line, trail and batched meshes

	static Mesh RenderedMesh(Component _line)
	{
		_line.SendMessage("OnWillRenderObject");
		return _line.GetComponent<MeshFilter>().sharedMesh;
	}

	[Fact]
	public void LineMeshUploadsItsLineWhenRenderedThenSleeps()
	{
		LineMesh line = LineMesh.Create(Vector3.zero, new Rect(0, 0, 1, 1), Color.white, 3);
		Assert.Equal(12, line.GetComponent<MeshFilter>().sharedMesh.triangles.Length);
		Assert.False(line.renderer.castShadows);
		line.SetLine(new Vector3(0, 0, 0), new Vector3(0, 0, 10), 0.5f, Color.red, Color.blue);
		line.SetUVSlide(0.5f);
		Engine.Frame();

		// Points along the line pushed out sideways by the half width, colours blended, uvs slid by half a point,
		// bounds from the end points, padded
		Mesh mesh = RenderedMesh(line);
		Assert.Equal(new Vector3(-0.5f, 0, 5), mesh.vertices[2]);
		Assert.Equal(new Vector3(0.5f, 0, 10), mesh.vertices[5]);
		Assert.Equal(new Color32(127, 0, 127, 255), mesh.colors32[3]);
		Assert.Equal(new float[] { 1.0f, 0.25f, 0.0f }, new float[] { mesh.uv[1].y, mesh.uv[2].y, mesh.uv[4].y });
		Assert.Equal(new Vector3(2, 1, 11), mesh.bounds.size);
		Assert.True(line.enabled);
		Engine.Frame();
		Assert.False(line.enabled);

		line.SetPoint(0, new Vector3(0, 3, 0), Color.green);
		Assert.True(line.enabled);
		line.Destroy();
		Engine.Frame();
		Assert.True(line == null);
	}

	[Fact]
	public void LineMeshAnimatorPlaysAtlasFramesWhileVisible()
	{
		SimpleAtlas atlas = ScriptableObject.CreateInstance<SimpleAtlas>();
		atlas.m_atlasResolution = 256;
		atlas.m_tileWidth = atlas.m_tileHeight = 64;
		atlas.m_tilesX = atlas.m_tilesY = 4;
		atlas.m_flipY = true;
		atlas.m_animations = new SimpleAtlas.Animation[] { new SimpleAtlas.Animation { m_beginFrame = 5, m_endFrame = 7, m_frameRate = 4 } };
		TrailMesh spray = TrailMesh.Create(Vector3.zero, atlas.GetFrameUVRect(0), Color.white, 3);
		LineMeshAnimator animator = spray.gameObject.AddComponent<LineMeshAnimator>();
		animator.SetAtlas(atlas);
		animator.PlayAnimation(0);

		// Frame 5 of a flipped 4x4 atlas, laid across the trail
		Mesh mesh = RenderedMesh(spray);
		Assert.Equal(new Vector2(0.25f, 0.5f), mesh.uv[0]);
		Assert.Equal(new Vector2(0.5f, 0.75f), mesh.uv[5]);

		// Nothing moves until the renderer is seen; then 4 frames a second, looping over frames 5 and 6, until unseen
		Engine.Frames(3, 0.25f);
		Assert.Equal(0.25f, RenderedMesh(spray).uv[0].x);
		spray.SendMessage("OnBecameVisible");
		Engine.Frame(0.25f);
		Assert.Equal(new Vector2(0.5f, 0.5f), RenderedMesh(spray).uv[0]);
		Engine.Frame(0.25f);
		Assert.Equal(0.25f, RenderedMesh(spray).uv[0].x);
		spray.SendMessage("OnBecameInvisible");
		Engine.Frame(0.25f);
		Assert.Equal(0.25f, RenderedMesh(spray).uv[0].x);
	}

	[Fact]
	public void TrailMeshAddsAPointPerSegmentTravelled()
	{
		TrailMesh trail = TrailMesh.Create(Vector3.zero, new Rect(0, 0, 1, 1), Color.white, 4);
		Color32 colour = new Color32(10, 20, 30, 255);
		trail.UpdateHeadSpatial(null, new Vector3(0, 0, 3.5f), new Vector3(1, 0, 0), colour, 1.0f);

		// The head follows the point (3.5), the points at 2 and 1 went in behind it, the start further back; the point
		// at 3 goes in with the next segment; the uvs slide by the half segment left over
		Mesh mesh = RenderedMesh(trail);
		Assert.Equal(new Vector3(-1, 0, 3.5f), mesh.vertices[0]);
		Assert.Equal(new Vector3(1, 0, 2), mesh.vertices[3]);
		Assert.Equal(new Vector3(-1, 0, 1), mesh.vertices[4]);
		Assert.Equal(Vector3.zero, mesh.vertices[7]);
		Assert.Equal(colour, mesh.colors32[4]);
		Assert.Equal(new Color32(255, 255, 255, 255), mesh.colors32[6]);
		Near(new Vector3(0, 0, 3), trail.Position);
		Assert.Equal(0.5f, mesh.uv[2].y, 4);

		trail.SetAlpha(0.5f);
		Assert.Equal(127, RenderedMesh(trail).colors32[7].a);
	}

	[Fact]
	public void TrailMeshStaysVisibleWhileItsTailIsInView()
	{
		// A camera whose only view limit is the plane x = -22, looking towards -x
		GameObject cameraObject = Go("DynamicCamera", null, new Vector3(-22, 0, 0));
		cameraObject.SetActive(false);
		DynamicCamera camera = cameraObject.AddComponent<DynamicCamera>();
		SetField(camera, "m_transform", cameraObject.transform);
		SetField(camera, "m_clipPlanes", new Vector3[] { new Vector3(-1, 0, 0), Vector3.zero, Vector3.zero, Vector3.zero });

		// A trail from its head at x = 0 back to its tail at x = -30: only its last part is in view
		TrailMesh trail = TrailMesh.Create(Vector3.zero, new Vector3(-30, 0, 0), new Vector3(0, 0, 1), new Rect(0, 0, 1, 1), Color.white, 4);
		trail.UpdateHeadSpatial(camera, new Vector3(0.5f, 0, 0), new Vector3(0, 0, 1), Color.white, 1.0f);
		Assert.True(trail.gameObject.activeSelf);

		// One wholly out of view is switched off
		TrailMesh away = TrailMesh.Create(new Vector3(10, 0, 0), Vector3.zero, new Vector3(0, 0, 1), new Rect(0, 0, 1, 1), Color.white, 4);
		away.UpdateHeadSpatial(camera, new Vector3(10.5f, 0, 0), new Vector3(0, 0, 1), Color.white, 1.0f);
		Assert.False(away.gameObject.activeSelf);
	}

	[Fact]
	public void BatchedLinesShareOneMeshAndCloseUpWhenOneGoes()
	{
		BatchedLineRenderer batch = new GameObject("Ropes").AddComponent<BatchedLineRenderer>();
		batch.m_material = MakeMaterial("Rope");
		BatchedLineRenderer.Line a = batch.CreateLine(Vector3.zero, new Vector3(0, 0, 4), new Vector3(1, 0, 0), new Rect(0, 0, 1, 1), Color.white, 3);
		BatchedLineRenderer.Line b = batch.CreateLine(new Vector3(5, 0, 0), new Rect(0, 0, 1, 1), Color.white, 2);
		Engine.Frame();
		Mesh mesh = batch.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new int[] { 10, 18 }, new int[] { mesh.vertexCount, mesh.triangles.Length });
		// Points run from the end back to the start; a point's width is across its neighbours
		Assert.Equal(new Vector3(0, 0, 4), a.GetPoint(0));
		b.SetLine(new Vector3(5, 0, 0), new Vector3(5, 0, 10), 0.5f, Color.red);
		a.SetPoint(1, new Vector3(0, 2, 2), 1.0f, Color.green);
		Engine.Frame();
		Assert.Equal(new Vector3(4.5f, 0, 10), mesh.vertices[6]);
		Assert.Equal(new Vector3(1, 2, 2), mesh.vertices[2]);
		Assert.Equal(Color.red, mesh.colors[9]);

		// Removing the first line moves the second to the front, its triangles with it; twice is harmless
		a.Destroy();
		a.Destroy();
		Engine.Frame();
		Assert.Equal(new int[] { 0, 1, 2, 2, 1, 3 }, mesh.triangles);
		Assert.Equal(new Vector3(5.5f, 0, 0), mesh.vertices[3]);

		// Lines outlive their renderer harmlessly
		UnityEngine.Object.Destroy(batch.gameObject);
		Engine.Frame();
		b.Destroy();
		Assert.Equal(0, b.PointCount);
	}



	[Fact]
	public void MeshBatcherStaticallyBatchesTaggedMeshesAFrameLater()
	{
		GameObject scenery = new GameObject("Scenery");
		scenery.tag = "BatchOnStartup";
		GameObject rock = Go("Rock", scenery, Vector3.zero);
		rock.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		MeshRenderer rockRenderer = rock.AddComponent<MeshRenderer>();
		GameObject loose = new GameObject("Loose");
		loose.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		MeshRenderer looseRenderer = loose.AddComponent<MeshRenderer>();
		MeshBatcher batcher = new GameObject("Batcher").AddComponent<MeshBatcher>();
		Engine.Frame();
		batcher.Batch();
		Assert.Null(GameObject.Find("Startup Batch Object"));

		Engine.Frame();
		Assert.NotNull(GameObject.Find("Startup Batch Object"));
		Assert.True(rockRenderer.isPartOfStaticBatch);
		Assert.False(looseRenderer.isPartOfStaticBatch);
	}

	//=== render and scene settings

	static GameObject MakeParticlePrefab(string _name)
	{
		GameObject prefab = Engine.CreateAsset(_name);
		prefab.AddComponent<ParticleEmitter>().emit = false;
		prefab.AddComponent<ParticleAnimator>();
		prefab.AddComponent<ParticleRenderer>().sharedMaterial = MakeMaterial("Particles/" + _name);
		return prefab;
	}

	static Light MakeLight(string _name, Vector3 _position, Color _colour, float _intensity)
	{
		Light light = Go(_name, null, _position).AddComponent<Light>();
		light.color = _colour;
		light.intensity = _intensity;
		return light;
	}

	static void MakeMainLight(Color _colour, float _intensity, Quaternion _rotation)
	{
		Light light = MakeLight("Sun", Vector3.zero, _colour, _intensity);
		light.gameObject.tag = "MainLight";
		light.transform.rotation = _rotation;
	}

	// The scene's settings object, its components all there before they wake, as in a loaded scene
	static RenderSettings MakeSceneSettings()
	{
		GameObject go = new GameObject("SceneSettings");
		go.SetActive(false);
		go.AddComponent<SceneSettings>();
		RenderSettings settings = go.AddComponent<RenderSettings>();
		go.SetActive(true);
		return settings;
	}

	[Fact]
	public void RenderSettingsSetsTheShaderGlobalsAndRunsTheSharedParticleSystems()
	{
		GameObject prefab = Engine.CreateAsset("SceneSettings");
		prefab.AddComponent<SceneSettings>();
		RenderSettings prefabSettings = prefab.AddComponent<RenderSettings>();
		Engine.RegisterResource("Prefabs/SceneSettings", prefab);
		prefabSettings.m_sparkPrefab = MakeParticlePrefab("Sparks");
		prefabSettings.m_miniRewardPrefab = MakeParticlePrefab("Rewards");
		prefabSettings.m_skyAmbientColor = new Color(0, 0, 1, 0);
		prefabSettings.m_skyAmbientIntensity = 0.5f;
		MakeMainLight(new Color(1, 0.5f, 0, 1), 2.0f, Quaternion.Euler(30, 45, 0));
		MakeCamera(new Vector3(1, 2, 3));

		// Loaded from Resources the first time it is asked for, then the same one
		RenderSettings settings = SceneSettings.RenderSettings;
		Assert.Same(settings.gameObject, SceneSettings.GetGameObject());
		Engine.Frames(2, 0.25f);

		// The light, the highlight (the light turned down to at least 60 degrees), ambient and light colours
		Near(Quaternion.Euler(30, 45, 0) * Vector3.forward, Shader.GetGlobalVector("g_lightDir"));
		Vector3 highlight = Quaternion.Euler(60, 45, 0) * Vector3.forward;
		Near(highlight, settings.HighlightDirection);
		Assert.Equal(2.0f / 1.7f / Mathf.Abs(highlight.y), Shader.GetGlobalVector("g_highlightDirection").w, 4);
		Near(new Vector4(0.2f, 0.2f, 0.7f, 1.0f), Shader.GetGlobalVector("g_ambientLight"));
		Near(new Vector4(4.0f / 1.7f, 2.0f / 1.7f, 0.0f, 4.0f / 1.7f), Shader.GetGlobalVector("g_mainLightColour"));
		// Wind phases wrap at 1: two quarter seconds
		Near(new Vector4(0.0f, 0.9f, 0.175f, 0.1f), Shader.GetGlobalVector("g_windData"));
		Near(new Vector4(1, 2, 3, 1), Shader.GetGlobalVector("g_cameraPos"));

		// Sparks and mini rewards go to their own particle systems
		settings.EmitSparkParticle(new Vector3(0, 1, 0), new Vector3(0, 5, 0));
		ParticleSys sparks = GameObject.Find("SparkParticleSystem").GetComponent<ParticleSys>();
		Assert.Equal(1, ParticleCount(sparks));
		Assert.Equal(0.075f, Particles(sparks)[0].m_halfSize, 5);
		Assert.Equal(0, settings.EmitMiniRewardParticle(Vector3.zero, Vector3.zero, 1.0f, 2.0f));
		Assert.True(settings.SetMiniRewardParticleData(0, new Vector3(4, 4, 4)));

		// Blob shadow data reaches the shader on the next frame
		settings.SetBlobShadowData(2, 0.5f, 0.8f);
		Engine.Frame(0.25f);
		Assert.Equal(0.5f, Shader.GetGlobalVector("g_blobShadowGlow").z);
		Assert.Equal(0.3f, Shader.GetGlobalVector("g_blobShadowAlpha").z, 5);

		UnityEngine.Object.Destroy(settings.gameObject);
		Engine.Frame();
		Assert.Equal(Vector4.zero, Shader.GetGlobalVector("g_windData"));
	}

	[Fact]
	public void RenderSettingsWithoutLightOrParticlePrefabs()
	{
		RenderSettings settings = new GameObject("SceneSettings").AddComponent<RenderSettings>();
		Engine.Frame();

		// The light falls straight down; nothing to emit into
		Near(new Vector4(0, -1, 0, 0), Shader.GetGlobalVector("g_lightDir"));
		Near(new Vector4(0, -1, 0, 2.0f / 1.7f), Shader.GetGlobalVector("g_highlightDirection"));
		settings.EmitSparkParticle(Vector3.zero, Vector3.up);
		Assert.Equal(-1, settings.EmitMiniRewardParticle(Vector3.zero, Vector3.zero, 1.0f, 1.0f));
		Assert.False(settings.SetMiniRewardParticleData(0, Vector3.zero));
		Assert.Null(GameObject.Find("SparkParticleSystem"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void RenderOrderPalettesAndAntiAliasing()
	{
		// Children are drawn in name order, just before their shader's queue
		GameObject signs = new GameObject("Signs");
		signs.AddComponent<RenderOrderManager>();
		foreach (string name in new string[] { "B", "C", "A" })
		{
			Go(name, signs, Vector3.zero).AddComponent<MeshRenderer>().sharedMaterial = MakeMaterial("Sign");
		}
		Engine.Frame();
		Assert.Equal(1997, GameObject.Find("A").renderer.sharedMaterial.renderQueue);
		Assert.Equal(1999, GameObject.Find("C").renderer.sharedMaterial.renderQueue);

		// An empty palette gives magenta
		ColourPaletteComponent palette = new GameObject("Palette").AddComponent<ColourPaletteComponent>();
		palette.m_colourPalette = ScriptableObject.CreateInstance<ColourPalette>();
		Assert.Equal(new Color(1, 0, 1), palette.RandomColour);

		ScreenSettings.AntiAliasingMode = 4;
		ScreenSettings.Apply();
		Assert.Equal(4, QualitySettings.antiAliasing);
		ScreenSettings.AntiAliasingMode = 0;
	}

	[Fact]
	public void MaterialUVScrollerScrollsItsOwnCopy()
	{
		Material water = MakeMaterial("Water");
		GameObject river = new GameObject("River");
		river.AddComponent<MeshRenderer>().sharedMaterial = water;
		GameObject bank = Go("Bank", river, Vector3.zero);
		Material mud = MakeMaterial("Mud");
		bank.AddComponent<MeshRenderer>().sharedMaterial = mud;
		MaterialUVScroller scroller = river.AddComponent<MaterialUVScroller>();
		scroller.m_material = water;
		scroller.m_scrollRate = new Vector2(0.5f, -0.25f);
		scroller.m_initialOffset = new Vector2(0.25f, 0);
		Engine.Frames(6, 0.25f);

		Material copy = river.renderer.sharedMaterial;
		Assert.NotSame(water, copy);
		Assert.Same(mud, bank.renderer.sharedMaterial);
		Assert.Equal(Vector2.zero, water.mainTextureOffset);
		// 0.25 + 0.75 and -0.375, wrapped into [0, 1)
		Assert.Equal(new Vector2(0.0f, 0.625f), copy.mainTextureOffset);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void LightShaftsAndCloudsFollowThePlatformSettings(bool _enabled)
	{
		object savedShafts = Static(typeof(PlatformSettings), "s_enableLightShafts");
		object savedClouds = Static(typeof(PlatformSettings), "s_enableClouds");
		SetStatic(typeof(PlatformSettings), "s_enableLightShafts", _enabled);
		SetStatic(typeof(PlatformSettings), "s_enableClouds", _enabled);
		try
		{
			MakeMainLight(new Color(1, 1, 0.5f, 1), 2.0f, Quaternion.Euler(40, 90, 0));
			GameObject clouds = new GameObject("Clouds");
			Go("Cloud", clouds, Vector3.zero);
			clouds.AddComponent<Clouds>();
			LightShaft[] shafts = new LightShaft[2];
			for (int i = 0; i < 2; ++i)
			{
				GameObject go = new GameObject("Shaft" + i);
				go.AddComponent<MeshRenderer>();
				shafts[i] = go.AddComponent<LightShaft>();
				shafts[i].m_intensity = 0.5f;
			}
			shafts[1].m_colourFromLight = false;
			shafts[1].m_colour = Color.red;
			Engine.Frame();

			Assert.Equal(_enabled, GameObject.Find("/Clouds/Cloud") != null);
			Assert.Equal(_enabled, shafts[0].GetComponent<MeshFilter>() != null);
			if (!_enabled)
				return;
			// A 9 x 7 grid, brightest in the middle of the third slice: light colour x intensity x 0.5, or its own colour
			Mesh mesh = shafts[0].GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(63, mesh.vertexCount);
			Assert.Equal(8 * 6 * 6, mesh.triangles.Length);
			Assert.Equal(new Color(1, 1, 0.5f, 1), mesh.colors[2 * 9 + 4]);
			Assert.Equal(new Color(0.5f, 0, 0, 1), shafts[1].GetComponent<MeshFilter>().sharedMesh.colors[2 * 9 + 4]);
			// The far end lies m_length along the light's heading; all shafts batched
			Near(new Vector3(30, 0, 0), mesh.vertices[6 * 9 + 4]);
			Assert.True(shafts[1].renderer.isPartOfStaticBatch);
		}
		finally
		{
			SetStatic(typeof(PlatformSettings), "s_enableLightShafts", savedShafts);
			SetStatic(typeof(PlatformSettings), "s_enableClouds", savedClouds);
		}
	}

	[Fact]
	public void StaticFlaresAndFansAreBatchedOnceAllHaveStarted()
	{
		Material flareMaterial = MakeMaterial("Flare");
		Light red = MakeLight("RedLamp", new Vector3(1, 2, 3), Color.red, 16.0f);
		red.range = 50.0f;
		red.spotAngle = 60.0f;
		red.transform.rotation = Quaternion.Euler(0, 90, 0);
		red.gameObject.AddComponent<MeshRenderer>().sharedMaterial = flareMaterial;
		red.gameObject.AddComponent<StaticLightFlare>();
		red.gameObject.AddComponent<StaticSpotlightFan>();
		// The second flare sits on a child of its light
		Light white = MakeLight("WhiteLamp", new Vector3(-5, 0, 0), Color.white, 8.0f);
		GameObject child = Go("Flare", white.gameObject, new Vector3(-5, 1, 0));
		child.AddComponent<MeshRenderer>().sharedMaterial = flareMaterial;
		child.AddComponent<StaticLightFlare>().m_radiusScale = 2.0f;
		Engine.Frame();

		// One batch, 4 vertices a flare at its place: half the light colour a little desaturated, alpha radius / 32
		Mesh flares = GameObject.Find("StaticLightFlare Batch Object").GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(new int[] { 0, 2, 1, 1, 2, 3, 4, 6, 5, 5, 6, 7 }, flares.triangles);
		Assert.Equal(new Vector3(1, 2, 3), flares.vertices[3]);
		Near(new Vector4(0.5f, 0.2f, 0.2f, 0.5f), flares.colors[0]);
		Assert.Equal(new Vector3(-5, 1, 0), flares.vertices[4]);
		Near(new Vector4(0.5f, 0.5f, 0.5f, 0.5f), flares.colors[4]);

		// A fan of 8 rim points round a centre; colour x intensity x 0.075 desaturated; rim alpha range * 0.2 / cos(half angle) / 32
		Mesh fans = GameObject.Find("StaticSpotlightFan Batch Object").GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(new int[] { 9, 21 }, new int[] { fans.vertexCount, fans.triangles.Length });
		Assert.Equal(50.0f * 0.2f / Mathf.Cos(30.0f * Mathf.Deg2Rad) / 32.0f, fans.colors[1].a, 4);
		Assert.Equal(1.2f, fans.colors[1].r, 4);
		Near(new Vector4(1, 0, 0, -1), fans.tangents[0]);
		Near(new Vector3(Mathf.Cos(-30.0f * Mathf.Deg2Rad), 0, Mathf.Sin(-30.0f * Mathf.Deg2Rad)), fans.normals[1]);
	}

	[Fact]
	public void LightAttachmentsBuildOneBatchOfCables()
	{
		GameObject post = new GameObject("Post");
		post.AddComponent<MeshRenderer>().sharedMaterial = MakeMaterial("Cable");
		LightAttachment a = post.AddComponent<LightAttachment>();
		a.m_attachment = Go("Bulb", null, new Vector3(10, 0, 0));
		// Without an attachment it is left out
		new GameObject("Spare").AddComponent<LightAttachment>();
		Engine.Frame();

		// A triangular tube of half width 0.15 from the post to 0.1 short of the bulb
		Mesh mesh = GameObject.Find("LightAttachment Batch Object").GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(6, mesh.vertexCount);
		Assert.Equal(18, mesh.triangles.Length);
		Near(new Vector3(0, 0, -0.15f), mesh.vertices[0]);
		Near(new Vector3(9.9f, 0, -0.15f), mesh.vertices[3]);
		Near(new Vector3(0, 0, -1), mesh.normals[0]);
		Assert.Equal(new Vector2(0.5f, 1), mesh.uv[4]);
	}

	[Fact]
	public void ObscuredZonesShowTheVehiclesObscuredRendererWhileInsideAny()
	{
		GameObject car = new GameObject("Car");
		GhostVehicle vehicle = car.AddComponent<GhostVehicle>();
		BoxCollider body = car.AddComponent<BoxCollider>();
		GameObject visualsObject = Go("Visuals", car, Vector3.zero);
		GameObject outline = Go("Outline", visualsObject, Vector3.zero);
		outline.AddComponent<MeshRenderer>();
		outline.AddComponent<ObscuredRenderer>();
		outline.AddComponent<SendVisibilityUpwards>();
		VehicleVisuals visuals = visualsObject.AddComponent<VehicleVisuals>();
		vehicle.SetVisualsGO(visualsObject);
		GameObject tunnel = new GameObject("Tunnel");
		tunnel.AddComponent<ObscuredRenderingZone>();
		GameObject bridge = new GameObject("Bridge");
		bridge.AddComponent<ObscuredRenderingZone>();
		Assert.False(outline.renderer.enabled);

		// Zones may overlap: shown until the car has left both; something not a vehicle changes nothing
		tunnel.SendMessage("OnTriggerEnter", body);
		Assert.True(outline.renderer.enabled);
		bridge.SendMessage("OnTriggerEnter", body);
		tunnel.SendMessage("OnTriggerExit", body);
		Assert.True(outline.renderer.enabled);
		bridge.SendMessage("OnTriggerExit", body);
		Assert.False(outline.renderer.enabled);
		tunnel.SendMessage("OnTriggerEnter", new GameObject("Rock").AddComponent<BoxCollider>());
		Assert.False(outline.renderer.enabled);
		Assert.Empty(Engine.Exceptions);

		// The outline's visibility is passed up to the visuals
		outline.SendMessage("OnBecameVisible");
		Assert.True(visuals.IsVisible);
		outline.SendMessage("OnBecameInvisible");
		Assert.False(visuals.IsVisible);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void LowResBlurRendersSmallAndPresentsTheBlur(bool _withShader)
	{
		GameObject go = new GameObject("BlurCamera");
		go.SetActive(false);
		Camera camera = go.AddComponent<Camera>();
		LowResBlur blur = go.AddComponent<LowResBlur>();
		if (_withShader)
			blur.m_blurShader = Shader.Find("Hidden/BlurEffectConeTap");
		blur.m_depth = LowResBlur.Depth.Depth16;
		GameObject present = new GameObject("Present");
		present.AddComponent<MeshRenderer>().sharedMaterial = MakeMaterial("Unlit");
		present.SetActive(!_withShader);
		blur.m_presentRenderer = present.renderer;
		go.SetActive(true);

		// Without its shader it switches itself and the present quad off
		Assert.Equal(_withShader, blur.enabled);
		Assert.Equal(_withShader, present.activeSelf);
		Assert.Equal(_withShader, camera.targetTexture != null);
		if (!_withShader)
			return;
		// A quarter of the 1280 x 720 screen, blurred at half that again
		Assert.Equal(new int[] { 320, 180, 16 }, new int[] { camera.targetTexture.width, camera.targetTexture.height, camera.targetTexture.depth });
		Texture final = present.renderer.material.mainTexture;
		Assert.Equal(new int[] { 160, 90 }, new int[] { final.width, final.height });
		go.SendMessage("OnPostRender");
		Assert.Empty(Engine.Exceptions);
	}


	[Fact]
	public void ScreenCaptureTakesOneRequestAtATimeAndAnswersAfterTheNextImage()
	{
		GameObject go = new GameObject("Camera");
		go.AddComponent<Camera>();
		ScreenCapture capture = go.AddComponent<ScreenCapture>();
		Assert.Same(capture, ScreenCapture.Get);
		Assert.False(capture.enabled);

		Texture2D result = null;
		Assert.False(capture.PerformCapture(0, 32, false, t => result = t));
		Assert.True(capture.PerformCapture(64, 32, true, t => result = t));
		Assert.True(capture.enabled);
		Assert.False(capture.PerformCapture(64, 32, true, t => { }));

		// The camera hands the finished image to OnRenderImage
		MethodInfo onRenderImage = typeof(ScreenCapture).GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.NonPublic);
		onRenderImage.Invoke(capture, new object[] { new RenderTexture(1280, 720, 24), null });
		Assert.Equal(new int[] { 64, 32 }, new int[] { result.width, result.height });
		Assert.Equal(TextureFormat.ARGB32, result.format);
		Assert.False(capture.enabled);
		Assert.True(capture.PerformCapture(16, 16, false, t => result = t));
	}

	//=== shadows

	static Shadow MakeShadowCaster(string _name, Vector3 _position, float _yaw, int _index)
	{
		GameObject car = Go(_name, null, _position);
		car.transform.rotation = Quaternion.Euler(0, _yaw, 0);
		Shadow shadow = car.AddComponent<Shadow>();
		shadow.Index = _index;
		return shadow;
	}

	[Fact]
	public void ShadowsAreProjectedOntoTheGroundUnderTheirCarEachFrame()
	{
		MakeSceneSettings();
		MakeMainLight(Color.white, 1.0f, Quaternion.Euler(50, 0, 0));
		Shadow a = MakeShadowCaster("CarA", new Vector3(5, 1, 5), 90.0f, 1);
		Shadow b = MakeShadowCaster("CarB", new Vector3(-5, 3, 0), 0.0f, 0);
		Engine.Frame();
		Mesh mesh = GameObject.Find("/__ShadowManager").GetComponent<MeshFilter>().sharedMesh;

		// What VehicleVisuals does each frame off the track
		for (int frame = 0; frame < 2; ++frame)
		{
			a.SetTrackData(null, -1.0f, null, -1);
			b.SetTrackData(null, -1.0f, null, -1);
			Engine.Frame();
		}

		// Each corner of the caster's quad is carried along the light onto the plane at the car's height
		Vector3 lightDir = Quaternion.Euler(Shadow.s_lightVerticalAngle, 0, 0) * Vector3.forward;
		Vector3[] v = mesh.vertices;
		Assert.Equal(new int[] { 0, 1, 2, 2, 1, 3, 4, 5, 6, 6, 5, 7 }, mesh.triangles);
		Vector3 corner = new Vector3(5, 1, 5) + new Vector3(-Shadow.s_casterHalfWidth, 0, 0) + Vector3.Cross(lightDir, Vector3.right).normalized * Shadow.s_casterYMax - lightDir * Shadow.s_casterHalfWidth;
		Near(corner - lightDir * ((corner.y - 1.0f) / lightDir.y), v[0]);
		for (int i = 0; i < 4; ++i)
		{
			Assert.Equal(1.0f, v[i].y, 4);
			Assert.Equal(3.0f, v[4 + i].y, 4);
		}

		// A quarter turn from the light is angle frame 16 of 64, half way to 17: row 1 of object 1's rows
		Assert.Equal(new Vector2(0.0f, 1.0f - 5.0f / 16.0f), mesh.uv[0]);
		Assert.Equal(new Vector2(1.0f / 16.0f, 1.0f - 5.0f / 16.0f), mesh.uv2[0]);
		Assert.Equal(127, mesh.colors32[0].a);

		// A car that moves takes its shadow with it; one not drawn this frame leaves no quad
		a.transform.position += new Vector3(0, 0, 10);
		a.SetTrackData(null, -1.0f, null, -1);
		Engine.Frame();
		Near(v[0] + new Vector3(0, 0, 10), mesh.vertices[0]);
		Assert.Equal(Vector3.zero, mesh.vertices[5]);
	}

	[Fact]
	public void ShadowManagerGoesWithTheLastShadowAndHiddenCarsCastNone()
	{
		MakeSceneSettings();
		Shadow a = MakeShadowCaster("CarA", Vector3.zero, 0.0f, 0);
		Shadow b = MakeShadowCaster("CarB", Vector3.zero, 0.0f, 1);
		Engine.Frame();
		GameObject managerObject = GameObject.Find("/__ShadowManager");

		// A car whose chassis is not seen casts no shadow; one with render disabled neither
		a.Renderer = a.gameObject.AddComponent<MeshRenderer>();
		b.RenderEnable = false;
		a.SetTrackData(null, -1.0f, null, -1);
		b.SetTrackData(null, -1.0f, null, -1);
		Engine.Frame();
		Assert.All(managerObject.GetComponent<MeshFilter>().sharedMesh.vertices, v => Assert.Equal(Vector3.zero, v));

		UnityEngine.Object.Destroy(a.gameObject);
		Engine.Frame();
		Assert.NotNull(GameObject.Find("/__ShadowManager"));
		UnityEngine.Object.Destroy(b.gameObject);
		Engine.Frame();
		Assert.Null(GameObject.Find("/__ShadowManager"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ShadowBlobLiesUnderTheCarAndFeedsTheShaderItsGlow()
	{
		Material blobMaterial = MakeMaterial("ShadowBlob");
		Engine.RegisterResource("Materials/ShadowBlob", blobMaterial);
		MakeSceneSettings();
		GameObject car = Go("Car", null, new Vector3(3, 0, 4));
		ShadowBlob blob = car.AddComponent<ShadowBlob>();
		blob.Index = 7;
		Engine.Frame();

		// Index 7 is clamped to the last blob, whose vertex alpha is 1
		GameObject blobObject = GameObject.Find("ShadowBlob");
		Assert.Equal(new Vector3(3, 0, 4), blobObject.transform.position);
		Mesh mesh = blobObject.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(1.0f, mesh.colors[0].a);
		Assert.Equal(new Vector3(ShadowBlob.s_halfWidth, ShadowBlob.s_heightOffset, ShadowBlob.s_halfLength), mesh.vertices[1]);
		Assert.Same(blobMaterial, blobObject.renderer.sharedMaterial);

		blob.SetPosition(new Vector3(0, 1, 0));
		blob.SetTrackData(Vector3.up, Vector3.right);
		blob.SetAlpha(0.5f);
		blob.SetGlowData(0.2f);
		Engine.Frame();
		Assert.Equal(new Vector3(0, 1, 0), blobObject.transform.position);
		Near(Vector3.right, blobObject.transform.forward);
		Assert.Equal(0.2f, Shader.GetGlobalVector("g_blobShadowGlow").w, 5);
		Assert.Equal(0.75f * 0.8f * 0.5f, Shader.GetGlobalVector("g_blobShadowAlpha").w, 5);

		blob.enabled = false;
		Assert.False(blobObject.activeSelf);
		UnityEngine.Object.Destroy(car);
		Engine.Frames(2);
		Assert.True(blobObject == null);
	}
}
