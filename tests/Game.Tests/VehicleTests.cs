using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The minimum race world built in code, as the level and the prefabs would hold it: RaceScenes' loop of track (radius
// 60; t runs 0..8 and wraps) with a grapple point at its centre and the finish line at t 0.5, the prefabs and assets
// Resources serves, and a race run by the game's RaceManager.
public static class RaceScene
{
	public const float c_radius = 60f;

	// A grapple point at the loop's centre as the level holds one: GrapplePoint and AIGrapplePoint awoken together.
	public static AIGrapplePoint AddGrapplePoint(TrackSpline _spline, float _start, float _end, float _aiMinT, float _aiMaxT)
	{
		GameObject go = new GameObject("GrapplePoint");
		go.SetActive(false);
		go.transform.parent = _spline.transform;
		AIGrapplePoint ai = go.AddComponent<AIGrapplePoint>();
		GrapplePoint gp = go.GetComponent<GrapplePoint>();
		gp.startProp = _start;
		gp.endProp = _end;
		ai.m_minT = _aiMinT;
		ai.m_maxT = _aiMaxT;
		go.SetActive(true);
		return ai;
	}

	public static GameObject Prefab(string _path, params Type[] _components)
	{
		GameObject go = Engine.CreateAsset(_path);
		foreach (Type t in _components)
		{
			go.AddComponent(t);
		}
		Engine.RegisterResource(_path, go);
		return go;
	}

	static GameObject EmitterPrefab(string _name)
	{
		GameObject go = Engine.CreateAsset(_name);
		go.AddComponent<ParticleEmitter>();
		go.AddComponent<ParticleAnimator>();
		go.AddComponent<ParticleRenderer>();
		go.AddComponent<ParticleSys>();
		return go;
	}

	// What Resources serves a race (RaceScenes' vehicle prefab, popups, AI and snow-spray atlas) with the skid mixer's
	// sounds and curves, the grapple steam and the visuals' grapple gun, shaders and particles that these tests look at.
	public static void RegisterResources()
	{
		RaceScenes.RegisterVehicles();
		SkidMixer skid = Prefab("Prefabs/Audio/SkidMixer", typeof(SkidMixer)).GetComponent<SkidMixer>();
		skid.m_speedVolumeCurve = AnimationCurve.Linear(0f, 0f, 40f, 1f);
		skid.m_speedPitchCurve = AnimationCurve.Linear(0f, 1f, 40f, 2f);
		skid.m_skidCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		skid.m_humanPlayerBalance = 0.75f;
		skid.m_normal = AudioClip.Create("Normal", 44100, 1, 44100, true, false);
		skid.m_cornering = AudioClip.Create("Cornering", 44100, 1, 44100, true, false);
		skid.m_normalVolumeScale = skid.m_normalPitchScale = skid.m_corneringVolumeScale = skid.m_corneringPitchScale = 1f;
		Engine.RegisterResource("Materials/GrappleSteam", new Material(Shader.Find("Steam")));
		GameObject visuals = Prefab("Prefabs/VehicleVisualsA", typeof(VehicleVisuals));
		VehicleVisuals vv = visuals.GetComponent<VehicleVisuals>();
		vv.m_launchSteamPrefab = EmitterPrefab("LaunchSteam");
		vv.m_snowBlastPrefab = EmitterPrefab("SnowBlast");
		vv.m_collisionPrefab = vv.m_sparksPrefab = vv.m_miniRewardSparksPrefab = vv.m_miniRewardSparksReversedPrefab = EmitterPrefab("Sparks");
		vv.m_grappleGunOffset = new Vector3(0.5f, 0.3f, 1f);
		vv.m_ghostShader = Shader.Find("Ghost");
		vv.m_alphaShader = Shader.Find("Alpha");
		GameObject chassis = new GameObject("Chassis", typeof(MeshFilter), typeof(MeshRenderer), typeof(SendVisibilityUpwards));
		chassis.transform.parent = visuals.transform;
		chassis.renderer.sharedMaterial = new Material(Shader.Find("Opaque"));
		foreach (string path in VehicleFactory.c_visualsPrefabPaths)
		{
			Engine.RegisterResource(path, visuals);
		}
	}

	// Track, finish line (with start grid), playable area, main camera and the grapple point at the loop's centre.
	public static TrackSpline MakeTrack(float _areaSize = 150f)
	{
		Time.fixedDeltaTime = Engine.DefaultDeltaTime;
		RegisterResources();
		TrackSpline spline = RaceScenes.BuildTrack(c_radius, 0.5f, _areaSize);
		AddGrapplePoint(spline, 1f, 7.5f, 1f, 7.5f);
		return spline;
	}

	// A race run by the game's RaceManager: humans and AIs by bit mask (bit = colour), vehicles made by VehicleFactory.
	public static RaceManager MakeRace(int _humanMask, int _aiMask, AIDifficulty _difficulty, float _areaSize = 150f, params GameObject[] _raceControlPrefabs)
	{
		MakeTrack(_areaSize);
		new GameObject("UIController").tag = "UIController";
		new GameObject().AddComponent<MusicPlayer>();
		GameObject control = new GameObject("RaceControl");
		control.tag = "RaceControl";
		RaceManager race = control.AddComponent<RaceManager>();
		race.m_touchInputManager = control.AddComponent<TouchInputManager>();
		race.m_touchInputManager.Event_ConfigureForHumanPlayers(_humanMask);
		race.DynamicCamera = Prefab("DynamicCamera", typeof(Camera), typeof(DynamicCamera));
		race.DynamicCamera.tag = "MainCamera";
		Engine.Frame();
		RaceEvent evt = ScriptableObject.CreateInstance<RaceEvent>();
		evt.name = "TestRace";
		evt.m_humanMask = _humanMask;
		evt.m_aiMask = _aiMask;
		evt.m_numLaps = 3;
		evt.m_aiDifficulty = _difficulty;
		evt.m_raceControlPrefabs = _raceControlPrefabs;
		race.PrepareRace(evt, null, true);
		Engine.Frames(5);
		return race;
	}
}

public class VehicleTests : GameTest
{
	// A human vehicle made by the factory on the loop at t=0, its controller on the given controller id.
	static PhysicsVehicle Human(int _controllerID)
	{
		RaceScene.MakeTrack();
		PhysicsVehicle v = (PhysicsVehicle)VehicleFactory.Create(VehicleFactory.Type.Default, 0, 0, new Vector3(60f, 1f, 0f), Quaternion.identity);
		VehicleFactory.AddHumanController(v, new TouchRegion(new Rect(0f, 0f, 1f, 1f)), _controllerID);
		Engine.Frame();
		return v;
	}

	//=== driving: Vehicle, PhysicsVehicle, VehicleController

	[Fact]
	public void AHumanGrapplesWithTheButtonAndCompletesALap()
	{
		RaceManager race = RaceScene.MakeRace(1, 0, AIDifficulty.Medium);
		race.RaceEvent_StartRace(true);
		PhysicsVehicle v = (PhysicsVehicle)race.GetVehicle(0);
		List<string> events = new List<string>();
		float grappleT = 0f, lapTime = 0f, force = 0f;
		v.OnGrappleEvent += gp => { events.Add("grapple " + gp.name); grappleT = v.CurrentT; };
		v.OnGrappleReleaseEvent += gp => events.Add("release");
		v.OnLapEvent += (veh, time) => { events.Add("lap"); lapTime = time; };
		Engine.Frame();
		float startT = v.CurrentT;

		// Pressed before the grapple area (t 1..7.5): it latches on entering the area.
		Input.SetButton("Grapple", true);
		float t = RaceScenes.Drive(v, v.CurrentTrackSpline.ClosestTTo(v.Position), 0f, 30f, 35);
		t = RaceScenes.Drive(v, t, 3f, 30f, 10, f => force = Mathf.Max(force, v.GrappleForce));
		Input.SetButton("Grapple", false);
		int frames = 46;
		RaceScenes.Drive(v, t, 0f, 30f, 400, f => { if (!events.Contains("lap")) frames++; });

		Assert.True(startT < 1f, "grid behind the grapple area: " + startT);
		Assert.Equal(new string[] { "grapple GrapplePoint", "release", "lap" }, events);
		Assert.InRange(grappleT, 1f, 1.1f);
		Assert.InRange(force, 60f, 110f);
		Assert.Equal(1, v.NumLapsDone);
		Assert.InRange(lapTime, (frames - 2) * Time.fixedDeltaTime, frames * Time.fixedDeltaTime);
		Assert.Null(v.GrapplePoint);
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(-1, "Grapple", false, true)]
	[InlineData(1, "Grapple_P2", false, true)]
	[InlineData(1, "Grapple", false, false)]
	[InlineData(-1, "Grapple", true, false)]
	public void TheControllerPressesOnItsOwnButton(int _controllerID, string _button, bool _suppress, bool _pressed)
	{
		PhysicsVehicle v = Human(_controllerID);
		VehicleController controller = v.GetComponent<VehicleController>();
		controller.SuppressControls = _suppress;
		int downs = 0, ups = 0;
		controller.OnButtonDownEvent += (o, e) => downs++;
		controller.OnButtonUpEvent += (o, e) => ups++;
		Input.SetButton(_button, true);
		Engine.Frame();
		Assert.Equal(_pressed, v.IsPressing);
		Input.SetButton(_button, false);
		Engine.Frame();
		Assert.False(v.IsPressing);
		int expected = _pressed || _suppress ? 1 : 0;
		Assert.Equal(new int[] { expected, expected }, new int[] { downs, ups });
	}

	[Fact]
	public void TheHandbrakeHoldsUntilLaunchWhichBoostsAndThrustsHarder()
	{
		PhysicsVehicle v = Human(-1);
		v.HandbrakeOn = true;
		RaceScenes.Place(v, 1f, 0f, 0f);
		v.ButtonDown();
		Engine.Frame();
		Assert.Equal(Vector3.zero, v.RigidBody.AccumulatedForce);
		Assert.False(v.IsGrappling);
		Assert.Equal(0.05f, v.GetWheel(VehicleTypes.Wheel.BL).brakeTorque);
		v.ButtonUp();

		v.RaceEvent_Launch();
		Engine.Frame();
		Vector3 forward = v.Forward;
		Assert.False(v.HandbrakeOn);
		Assert.Equal(0f, v.GetWheel(VehicleTypes.Wheel.BL).brakeTorque);
		Assert.Equal(new Vector3(forward.x * 8f, -4f, forward.z * 8f), v.RigidBody.GetAccumulatedForce(ForceMode.Impulse));
		Assert.Equal(36f, Vector3.Dot(v.RigidBody.GetAccumulatedForce(ForceMode.Force), forward), 3);
		Engine.Frames(25);
		Assert.Equal(12f, Vector3.Dot(v.RigidBody.GetAccumulatedForce(ForceMode.Force), v.Forward), 3);
	}

	[Fact]
	public void DrivingBackwardsLosesWaypointsAndFacingBackwardsRespawns()
	{
		PhysicsVehicle v = Human(-1);
		RaceScenes.Drive(v, 1f, 0f, -30f, 60);
		Assert.Equal(-2, v.LastWaypoint);
		Assert.InRange(v.CurrentT, 7f, 8f);
		Assert.Equal(0, v.NumLapsDone);

		Vector3 tangent = v.TrackTangent;
		float y = v.Position.y;
		v.RigidBody.rotation = Quaternion.LookRotation(-tangent);
		Engine.Frames(70);
		Assert.Equal(y, v.Position.y);
		Engine.Frames(10);
		Assert.Equal(y + 2f, v.Position.y, 3);
		Assert.Equal(Vector3.zero, v.Velocity);
		Assert.True(Vector3.Dot(v.Forward, tangent) > 0.99f);
	}

	//=== grapple and rope: GrapplePoint, Rope, grapple force, GrappleSteamRenderer

	[Fact]
	public void TheRopeRunsFromTheGunToThePointAndTheSteamPuffsOnce()
	{
		UnityEngine.Random.seed = 12;
		PhysicsVehicle v = Human(-1);
		float t = RaceScenes.Drive(v, 1.1f, 0f, 30f, 2);
		Input.SetButton("Grapple", true);
		t = RaceScenes.Drive(v, t, 0f, 30f, 2);
		GrappleSteamRenderer steam = GrappleSteamRenderer.Get();
		Assert.True(v.IsGrappling);
		Assert.True(steam.IsActive(0));
		t = RaceScenes.Drive(v, t, 0f, 30f, 5);
		Assert.False(steam.IsActive(0));
		Assert.False(steam.enabled);
		Assert.NotNull(Camera.main.GetComponent<BypassRenderer>());

		LineMesh rope = (LineMesh)UnityEngine.Object.FindObjectOfType(typeof(LineMesh));
		Vector3[] verts = rope.AccessVertices();
		Vector3 gun = v.Visuals.transform.TransformPoint(v.Visuals.m_grappleGunOffset);
		Vector3 start = (verts[0] + verts[1]) * 0.5f, end = (verts[30] + verts[31]) * 0.5f;
		Assert.True((start - gun).magnitude < 0.5f, start + " gun " + gun);
		Assert.InRange(new Vector2(end.x, end.z).magnitude, 0.5f, 1.2f);
		Assert.InRange((verts[16] - start).magnitude / (end - start).magnitude, 0.45f, 0.6f);

		// Pulled taut, the rope step straightens out the slack it was thrown with.
		RaceScenes.Drive(v, t, 3f, 30f, 20);
		verts = rope.AccessVertices();
		gun = v.Visuals.transform.TransformPoint(v.Visuals.m_grappleGunOffset);
		Vector3 mid = (verts[16] + verts[17]) * 0.5f - gun, along = -gun.normalized;
		Assert.InRange((mid - along * Vector3.Dot(mid, along)).magnitude, 0f, 0.1f);
	}

	[Theory]
	[InlineData(0f, 0f, 0f, 60f, 60.1f, 50f, 70f)]
	[InlineData(100f, 0f, 0f, 60f, 60.1f, 0f, 0f)]
	[InlineData(0f, 0.01f, 0f, 50f, 55f, 200f, 230f)]
	[InlineData(0f, 0.01f, 58f, 58f, 58f, 100f, 120f)]
	[InlineData(0f, 0f, 70f, 70f, 70f, -200f, -180f)]
	public void TheGrappleForceFollowsThePointsRadiusWindAndMinimumLength(float _forceRadius, float _windRate, float _minLength, float _ropeMin, float _ropeMax, float _forceMin, float _forceMax)
	{
		PhysicsVehicle v = Human(-1);
		GrapplePoint gp = (GrapplePoint)UnityEngine.Object.FindObjectOfType(typeof(GrapplePoint));
		gp.grappleForceRadius = _forceRadius;
		gp.windRate = _windRate;
		gp.minGrappleLength = _minLength;
		float t = RaceScenes.Drive(v, 1.1f, 0f, 30f, 2);
		Input.SetButton("Grapple", true);
		t = RaceScenes.Drive(v, t, 0f, 30f, 2);
		t = RaceScenes.Drive(v, t, 2f, 30f, 10);
		Assert.True(v.IsGrappling);
		Assert.InRange(v.GrappleDistOverride, _ropeMin, _ropeMax);
		Assert.InRange(v.GrappleForce, _forceMin, _forceMax);
	}

	[Theory]
	[InlineData(false, 30f, false)]
	[InlineData(true, 30f, true)]
	[InlineData(true, -5f, false)]
	public void TheGrappleLetsGoPastTheAreaUnlessEndlessAndWhenGoingBackwards(bool _noEnd, float _speedAfter, bool _grappling)
	{
		PhysicsVehicle v = Human(-1);
		GrapplePoint gp = (GrapplePoint)UnityEngine.Object.FindObjectOfType(typeof(GrapplePoint));
		gp.endProp = 1.5f;
		gp.m_noEnd = _noEnd;
		int releases = 0;
		v.OnGrappleReleaseEvent += p => releases++;
		float t = RaceScenes.Drive(v, 1.1f, 0f, 30f, 2);
		Input.SetButton("Grapple", true);
		t = RaceScenes.Drive(v, t, 0f, 30f, 2);
		Assert.True(v.IsGrappling);
		Assert.Equal(1, gp.NumGrapplingObjects);
		RaceScenes.Drive(v, t, 0f, _speedAfter, 30);
		Assert.Equal(_grappling, v.IsGrappling);
		Assert.Equal(_grappling ? 0 : 1, releases);
		Assert.Equal(_grappling ? 1 : 0, gp.NumGrapplingObjects);
	}

	//=== upgrades and pickups

	[Fact]
	public void TheBoostUpgradeBoostsOnceThenRecharges()
	{
		RaceScene.Prefab("Prefabs/Upgrades/Boost", typeof(BoostUpgrade));
		PhysicsVehicle v = Human(-1);
		int boosts = 0;
		v.OnBoostEvent += () => boosts++;
		Vehicle.IUpgrade boost = v.SetUpgrade(0, Vehicle.Upgrade.Boost);
		Assert.True(v.HasUpgrade(Vehicle.Upgrade.Boost));
		Assert.True(boost.CanBeActivated);
		boost.Activate();
		Engine.Frame();
		Vector3 forward = v.Forward;
		Assert.Equal(new Vector3(forward.x * 24f, -4f, forward.z * 24f), v.RigidBody.GetAccumulatedForce(ForceMode.Impulse));
		Assert.False(boost.CanBeActivated);
		boost.Activate();
		Engine.Frames(59);
		Assert.Equal(1, boosts);
		Assert.Equal(0.5f, boost.Charge, 2);
		Engine.Frames(61);
		Assert.True(boost.CanBeActivated);
		v.HandbrakeOn = true;
		Assert.False(boost.CanBeActivated);
	}

	[Fact]
	public void ASecondUpgradeInAFilledSlotIsRefused()
	{
		RaceScene.Prefab("Prefabs/Upgrades/Boost", typeof(BoostUpgrade));
		PhysicsVehicle v = Human(-1);
		Assert.NotNull(v.SetUpgrade(1, Vehicle.Upgrade.Boost));
		Assert.Null(v.SetUpgrade(1, Vehicle.Upgrade.Heavy));
		Assert.Contains("Error: Upgrade slot already set", Engine.Logged);
		Assert.False(v.HasUpgrade(Vehicle.Upgrade.Heavy));
		Assert.Null(v.SetUpgrade(2, Vehicle.Upgrade.Heavy));
		Assert.Equal(1.5f, v.RigidBody.mass);
		Assert.Equal(2, v.UseUpgrade(Vehicle.Upgrade.Heavy));
		Assert.False(v.HasUpgrade(Vehicle.Upgrade.Heavy));
	}

	[Theory]
	[InlineData(2f)]
	[InlineData(-2f)]
	public void TheHarpoonTethersToTheRacerAheadUntilItFallsBehind(float _side)
	{
		RaceScene.Prefab("Prefabs/Upgrades/Harpoon", typeof(HarpoonUpgrade));
		RaceManager race = RaceScene.MakeRace(1, 6, AIDifficulty.Medium);
		race.RaceEvent_StartRace(true);
		PhysicsVehicle me = (PhysicsVehicle)race.GetVehicle(0), other = (PhysicsVehicle)race.GetVehicle(1);
		Vehicle.IUpgrade harpoon = me.SetUpgrade(0, Vehicle.Upgrade.Harpoon);
		Action<float, float> place = (_ahead, _across) =>
		{
			for (int f = 0; f < 12; ++f)
			{
				RaceScenes.Place(me, 2f, 0f, 0f);
				RaceScenes.Place(other, 2f + _ahead / 49f, _across, 0f);
				RaceScenes.Place((PhysicsVehicle)race.GetVehicle(2), 2.5f, 0f, 0f);
				Engine.Frame();
			}
		};
		place(-3f, 0f);
		harpoon.Activate();
		Assert.Equal(1f, harpoon.Charge);

		place(4f, _side);
		harpoon.Activate();
		Assert.Equal(0f, harpoon.Charge);
		Engine.Frame();
		Vector3 tangent = me.TrackTangent;
		Vector3 pull = me.RigidBody.GetAccumulatedForce(ForceMode.Acceleration);
		Assert.Equal(20f, pull.magnitude, 3);
		Assert.True(Vector3.Dot(pull, tangent) > 5f, "alongside: pulled forwards " + pull);
		Assert.Equal(0f, Vector3.Dot(pull, other.Position - me.Position), 2);
		Assert.Equal(-pull, other.RigidBody.GetAccumulatedForce(ForceMode.Acceleration));

		place(7.5f, 0f);
		pull = me.RigidBody.GetAccumulatedForce(ForceMode.Acceleration);
		Assert.True(Vector3.Dot(pull.normalized, (other.Position - me.Position).normalized) > 0.99f, "ahead: pulled towards it " + pull);
		place(-1f, _side);
		Assert.Equal(Vector3.zero, me.RigidBody.GetAccumulatedForce(ForceMode.Acceleration));
		Assert.Equal(Vector3.zero, other.RigidBody.GetAccumulatedForce(ForceMode.Acceleration));
	}

	static Pickup MakePickup(Transform _parent, Vector3 _position)
	{
		GameObject go = new GameObject("Pickup", typeof(SphereCollider));
		go.transform.parent = _parent;
		go.transform.position = _position;
		new GameObject("Visuals").transform.parent = go.transform;
		Pickup pickup = go.AddComponent<Pickup>();
		pickup.m_visualsPrefab = Engine.CreateAsset("PickupVisuals");
		return pickup;
	}

	[Fact]
	public void TheMagnetOnlyPullsPickupsBesideTheVehicleWhileActive()
	{
		GameObject magnetPrefab = RaceScene.Prefab("Prefabs/Upgrades/ActivatedMagnet", typeof(SphereCollider), typeof(MagnetUpgrade));
		magnetPrefab.GetComponent<MagnetUpgrade>().m_manualActivation = true;
		PhysicsVehicle v = Human(-1);
		RaceScenes.Place(v, 2f, 0f, 0f);
		MagnetUpgrade magnet = (MagnetUpgrade)v.SetUpgrade(0, Vehicle.Upgrade.ActivatedMagnet);
		Collider magnetCollider = magnet.GetComponent<Collider>();
		Vector3 pos = v.Position;
		Pickup beside = MakePickup(null, pos + v.Right * 6f), ahead = MakePickup(null, pos + v.Forward * 6f);
		Engine.Frames(2);
		beside.SendMessage("OnTriggerEnter", magnetCollider);
		Engine.Frames(5);
		Assert.Equal(6f, (beside.transform.position - pos).magnitude, 3);

		magnet.Activate();
		Assert.False(magnet.CanBeActivated);
		beside.SendMessage("OnTriggerEnter", magnetCollider);
		ahead.SendMessage("OnTriggerEnter", magnetCollider);
		Engine.Frame();
		Assert.Equal(6f - 20f / 30f, (beside.transform.position - pos).magnitude, 3);
		Engine.Frames(3);
		Assert.InRange((beside.transform.position - pos).magnitude, 2f, 4f);
		Assert.Equal(6f, (ahead.transform.position - pos).magnitude, 3);
		Assert.Equal(1f - 4f / 90f, magnet.Charge, 3);

		int collected = 0;
		beside.OnCollected += p => collected++;
		beside.SendMessage("OnTriggerEnter", v.GetComponentInChildren<CapsuleCollider>());
		Engine.Frame();
		Assert.Equal(1, collected);
		Assert.True(beside == null);
		Assert.Equal(v.Rotation, beside.CollectedRotation);
		Engine.Frames(174);
		Assert.False(magnet.CanBeActivated);
		Engine.Frames(2);
		Assert.True(magnet.CanBeActivated);
		Assert.Equal(1f, magnet.Charge);
	}

	[Theory]
	[InlineData(false, false, true)]
	[InlineData(true, false, false)]
	[InlineData(true, true, true)]
	public void TheRepulsorPushesOtherVehiclesSidewaysWhileOn(bool _manual, bool _activate, bool _pushes)
	{
		GameObject prefab = RaceScene.Prefab(_manual ? "Prefabs/Upgrades/ActivatedRepulsor" : "Prefabs/Upgrades/PassiveRepulsor", typeof(SphereCollider), typeof(RepulsorUpgrade));
		prefab.GetComponent<RepulsorUpgrade>().m_manualActivation = _manual;
		new GameObject("Glow", typeof(ParticleSystem)).transform.parent = prefab.transform;
		PhysicsVehicle v = Human(-1);
		PhysicsVehicle other = (PhysicsVehicle)VehicleFactory.Create(VehicleFactory.Type.Default, 1, 1, new Vector3(42f, 1f, 42f), Quaternion.identity);
		Vehicle.IUpgrade upgrade = v.SetUpgrade(0, _manual ? Vehicle.Upgrade.ActivatedRepulsor : Vehicle.Upgrade.PassiveRepulsor);
		RepulsorUpgrade repulsor = v.GetComponentInChildren<RepulsorUpgrade>();
		Assert.Equal(_manual, upgrade != null);
		Engine.Frame();
		if (_activate)
		{
			upgrade.Activate();
		}
		Collider collider = repulsor.GetComponent<Collider>();
		Collider otherCollider = other.GetComponentInChildren<CapsuleCollider>();
		GameObject glow = repulsor.GetComponentsInChildren<ParticleSystem>(true)[0].gameObject;
		Assert.Equal(_pushes, collider.enabled);
		Assert.Equal(_pushes, glow.activeSelf);
		if (collider.enabled)
		{
			repulsor.SendMessage("OnTriggerStay", otherCollider);
			Assert.Equal(new Vector3(-100f, 0f, 0f), other.RigidBody.AccumulatedForce);
		}
		Engine.Frames(91);
		Assert.Equal(_pushes && !_manual, collider.enabled);
		Assert.Equal(_manual && _activate ? 0.3f : 1f, repulsor.Charge, 2);
	}

	[Fact]
	public void CollectingEveryPickupFinishesThePickupRace()
	{
		RaceScene.Prefab("Prefabs/Popups/PickupPopup", typeof(PositionPopup));
		GameObject collectedFx = RaceScene.Prefab("Prefabs/PickupCollected");
		new GameObject("Sparks", typeof(ParticleEmitter)).transform.parent = collectedFx.transform;
		GameObject pickups = RaceScene.Prefab("Pickups", typeof(PickupManager));
		for (int i = 0; i < 3; ++i)
		{
			MakePickup(pickups.transform, new Vector3(0f, 0f, 60f - i * 120f));
		}
		RaceManager race = RaceScene.MakeRace(1, 0, AIDifficulty.Medium, 150f, pickups);
		race.CurrentRace.m_objective = RaceEvent.ObjectiveType.Pickups;
		race.CurrentRace.m_maxDuration = 60f;
		race.RaceEvent_StartRace(true);
		Engine.Frames(3);
		PhysicsVehicle v = (PhysicsVehicle)race.GetVehicle(0);
		List<int> indices = new List<int>();
		v.OnPickupEvent += i => indices.Add(i);
		Collider vehicleCollider = v.GetComponentInChildren<CapsuleCollider>();
		int completed = 0;
		race.OnRaceCompleteEvent += (o, e) => completed++;
		Pickup[] all = UnityEngine.Object.FindObjectsOfType(typeof(Pickup)) as Pickup[];
		Assert.Equal(3, all.Length);
		foreach (Pickup p in all)
		{
			Assert.Null(v.GetComponent<VehicleAIController>());
			p.SendMessage("OnTriggerEnter", vehicleCollider);
			Engine.Frame();
		}
		string[] popups = Array.ConvertAll(UnityEngine.Object.FindObjectsOfType(typeof(PositionPopup)) as PositionPopup[], p => p.GetComponent<SpriteText>().Text);
		Assert.Equal(new string[] { "1/3 ", "ID_Popup_FinalCog", "ID_Popup_Finished" }, popups);
		Assert.Equal(new int[] { 2, 1, 0 }, indices.ToArray());
		Assert.NotNull(v.GetComponent<VehicleAIController>());
		Assert.Equal(0, race.GetVehicleRacePosition(0));
		Assert.Equal(1, completed);
		Assert.Empty(Engine.Exceptions);
	}

	//=== factory, stats and visuals

	[Fact]
	public void TheFactoryBuildsVehiclesAndGhostsFromWhatResourcesServes()
	{
		RaceScene.MakeTrack();
		GameObject styleE = RaceScene.Prefab("Prefabs/VehicleVisualsE", typeof(VehicleVisuals));
		new GameObject("Chassis", typeof(MeshRenderer), typeof(SendVisibilityUpwards)).transform.parent = styleE.transform;
		styleE.GetComponentInChildren<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Opaque"));
		VehicleFactory.SetStyle(2, 4);
		Assert.Equal("Prefabs/VehicleVisualsE", VehicleFactory.GetVisualsPrefabPath(2));

		Vehicle v = VehicleFactory.Create("Sport", 2, 3, new Vector3(60f, 1f, 0f), Quaternion.identity);
		Assert.Contains("Error: No such vehicle type 'Sport'", Engine.Logged);
		Assert.Equal("Default(Clone)", v.name);
		Assert.Equal(new int[] { 2, 3 }, new int[] { v.PlayerIndex, v.ColourIndex });
		Assert.Equal("Prefabs/VehicleVisualsE(Clone)", v.Visuals.name);
		Assert.Equal(v.transform, v.Visuals.transform.parent);

		Assert.Null(VehicleFactory.CreateGhost(1, 1, Vector3.zero, Quaternion.identity));
		Assert.Contains("Error: No Ghost prefab", Engine.Logged);
		RaceScene.Prefab("Prefabs/Vehicles/Ghost", typeof(GhostVehicle));
		GhostVehicle ghost = VehicleFactory.CreateGhost(1, 1, new Vector3(-60f, 1f, 0f), Quaternion.identity);
		ghost.IsGhost = true;
		Engine.Frame();
		Assert.Equal(1, ghost.ColourIndex);
		Assert.Same(ghost.Visuals, ghost.GetComponentInChildren<VehicleVisuals>());
		Assert.Equal("Ghost", ghost.Visuals.GetComponentInChildren<MeshRenderer>().sharedMaterial.shader.name);
		Assert.Null(ghost.Visuals.GetComponent<ShadowBlob>());
		Assert.NotNull(v.Visuals.GetComponent<ShadowBlob>());
	}

	[Theory]
	[InlineData(false, AIDifficulty.Hard)]
	[InlineData(true, AIDifficulty.Easy)]
	public void TheFactoryGivesHumansAButtonUnlessAIsDriveThem(bool _aiControlHumans, AIDifficulty _difficulty)
	{
		RaceScene.MakeTrack();
		PersistentState state = PersistentState.Get();
		state.m_aiControlHumans = _aiControlHumans;
		state.aiDifficulty = _difficulty;
		Vehicle human = VehicleFactory.Create(VehicleFactory.Type.NotSet, 0, 0, new Vector3(60f, 1f, 0f), Quaternion.identity);
		VehicleFactory.AddHumanController(human, new TouchRegion(new Rect(0f, 0f, 1f, 1f)), 2);
		Vehicle ai = VehicleFactory.Create(VehicleFactory.Type.Default, 1, 1, new Vector3(-60f, 1f, 0f), Quaternion.identity);
		VehicleFactory.AddAIController(ai, AIDifficulty.Hard, true);
		Engine.Frame();

		VehicleController button = human.GetComponent<VehicleController>();
		VehicleAIController humanAI = human.GetComponent<VehicleAIController>();
		Assert.Equal(_aiControlHumans, button == null);
		Assert.Equal(_aiControlHumans, !human.IsLocalHuman);
		if (button != null)
		{
			Assert.Equal("Grapple", button.buttonName);
			Assert.Equal(2, button.controllerID);
		}
		else
		{
			Assert.Equal(_difficulty, humanAI.m_difficulty);
			Assert.True(humanAI.DynamicDifficulty);
			Assert.False(humanAI.NoMistakes);
		}
		VehicleAIController aiController = ai.GetComponent<VehicleAIController>();
		Assert.Equal(AIDifficulty.Hard, aiController.m_difficulty);
		Assert.True(aiController.DynamicDifficulty);
		Assert.True(aiController.NoMistakes);
		Assert.False(ai.IsLocalHuman);
		Assert.Equal(0.3f, ai.Visuals.VolumeScale);
		Assert.Equal(_aiControlHumans ? 0.3f : 1f, human.Visuals.VolumeScale);
		Assert.Equal(0.25f, ai.Visuals.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetFloat("_UOffset"));
	}

	[Fact]
	public void VehicleStatsCountThisLapAndRollItIntoTheRaceTotals()
	{
		RaceScene.Prefab("Prefabs/Upgrades/Boost", typeof(BoostUpgrade));
		PhysicsVehicle v = Human(-1);
		GrapplePoint gp = (GrapplePoint)UnityEngine.Object.FindObjectOfType(typeof(GrapplePoint));
		float t = RaceScenes.Drive(v, 1.1f, 0f, 30f, 2);
		VehicleStats stats = v.gameObject.AddComponent<VehicleStats>();
		Input.SetButton("Grapple", true);
		t = RaceScenes.Drive(v, t, 0f, 30f, 2);
		Input.SetButton("Grapple", false);
		v.SetUpgrade(0, Vehicle.Upgrade.Boost).Activate();
		Collision wall = new Collision();
		wall.gameObject = new GameObject("Wall");
		v.SendMessage("OnCollisionEnter", wall);
		t = RaceScenes.Drive(v, t, 0f, 40f, 10);
		Assert.Equal(new int[] { 1, 1, 1, 1 }, new int[] { stats.NumGrapplesFiredThisLap, stats.NumBoostsHitThisLap, stats.NumOtherCollisionsThisLap, stats.NumGrapplePointsUsedThisLap });
		Assert.Equal(1 << gp.GlobalIndex, stats.GrapplePointsUsedMask);
		Assert.Equal(40f, stats.MaxSpeedThisLap, 0);
		Assert.Equal(2f + 10f * 40f / 30f, stats.DistanceTravelledThisLap, 1);

		RaceScenes.Drive(v, t, 0f, 40f, 300);
		Assert.Equal(1, v.NumLapsDone);
		Assert.Equal(new int[] { 0, 0, 0, 1, 1, 1 }, new int[] { stats.NumGrapplesFiredThisLap, stats.NumBoostsHitThisLap, stats.NumOtherCollisionsThisLap, stats.NumGrapplesFired, stats.NumBoostsHit, stats.NumOtherCollisions });
		Assert.True(stats.DistanceTravelled > 300f);
		Assert.Equal(40f, stats.MaxSpeed, 0);
	}

	[Fact]
	public void ShadowsLieOnTheTrackOrOnTheCarsOwnLevelOffIt()
	{
		TrackSpline spline = RaceScene.MakeTrack();
		GameObject light = new GameObject("Light");
		light.tag = "MainLight";
		light.transform.rotation = Quaternion.Euler(50f, 90f, 0f);
		GameObject car = new GameObject("Car");
		car.transform.position = new Vector3(0f, 0.5f, 62f);
		car.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
		Shadow shadow = car.AddComponent<Shadow>();
		Engine.Frame();
		Mesh mesh = GameObject.Find("__ShadowManager").GetComponent<MeshFilter>().sharedMesh;
		for (int frame = 0; frame < 4; ++frame)
		{
			bool onTrack = frame < 2;
			shadow.SetTrackData(onTrack ? spline : null, 2f, null, 0);
			Engine.Frame();
			Vector3[] quad = mesh.vertices;
			Assert.Equal(4, quad.Length);
			foreach (Vector3 corner in quad)
			{
				Assert.Equal(onTrack ? 0.1f : 0.5f, corner.y, 3);
			}
			Assert.Equal(onTrack ? 1.8f : 0.8f, (quad[0].x + quad[3].x) * 0.5f, 1);
			Assert.Equal(62f, (quad[0].z + quad[3].z) * 0.5f, 3);
			Assert.Equal(5f, quad[0].z - quad[1].z, 3);
		}
		Assert.Equal(212, mesh.colors32[0].a);
	}

	[Fact]
	public void BoneLinkMovesEachTargetBoneOntoItsSource()
	{
		GameObject rig = new GameObject("Rig");
		GameObject body = new GameObject("Body");
		body.transform.parent = rig.transform;
		GameObject[] bones = new GameObject[4];
		string[] names = { "WheelL", "WheelR", "ArchL", "ArchR" };
		for (int i = 0; i < 4; ++i)
		{
			bones[i] = new GameObject(names[i]);
			bones[i].transform.parent = i < 2 ? rig.transform : body.transform;
			bones[i].transform.position = new Vector3(i, i, i);
		}
		BoneLink link = body.AddComponent<BoneLink>();
		link.m_searchFromParent = true;
		link.m_srcName = new string[] { "WheelL", "WheelR" };
		link.m_dstName = new string[] { "ArchL", "ArchR" };
		link.m_offset = Vector3.up;
		Engine.Frame();
		bones[1].transform.position = new Vector3(5f, 0f, 5f);
		Engine.Frame();
		Assert.Equal(new Vector3(0f, 1f, 0f), bones[2].transform.position);
		Assert.Equal(new Vector3(5f, 1f, 5f), bones[3].transform.position);
	}

	//=== skid marks and skid audio

	[Fact]
	public void HardGrapplingOnAVisibleVehicleLaysASkidMarkThatFadesBackToThePool()
	{
		PhysicsVehicle v = Human(-1);
		v.Visuals.GetComponentInChildren<SendVisibilityUpwards>().SendMessage("OnBecameVisible");
		Assert.True(v.Visuals.IsVisible);
		float t = RaceScenes.Drive(v, 1.1f, 0f, 30f, 2);
		Input.SetButton("Grapple", true);
		t = RaceScenes.Drive(v, t, 0f, 30f, 10);
		Func<int> activeMarks = () => Array.FindAll(UnityEngine.Object.FindObjectsOfType(typeof(SkidMark)) as SkidMark[], m => m.IsActive).Length;
		List<int> marks = new List<int>();
		t = RaceScenes.Drive(v, t, 3f, 30f, 20, f => marks.Add(activeMarks()));
		Input.SetButton("Grapple", false);
		RaceScenes.Drive(v, t, 0f, 30f, 20, f => marks.Add(activeMarks()));
		Assert.Equal(new int[] { 0, 0, 0, 0, 1 }, marks.GetRange(0, 5).ToArray());
		Assert.Equal(36, marks.FindAll(m => m == 1).Count);
		Engine.Frames(160);
		Assert.Equal(0, activeMarks());
		SkidMarkManager manager = SkidMarkManager.Get();
		for (int i = 0; i < 8; ++i)
		{
			Assert.NotNull(manager.GetFreeSkidMark());
		}
		Assert.Null(manager.GetFreeSkidMark());
	}

	[Fact]
	public void TheSkidMixerBlendsTheVehiclesSpeedsAndSkidsIntoTwoSources()
	{
		PhysicsVehicle v = Human(-1);
		PhysicsVehicle ai = (PhysicsVehicle)VehicleFactory.Create(VehicleFactory.Type.Default, 1, 1, new Vector3(-60f, 1f, 0f), Quaternion.identity);
		VehicleFactory.AddAIController(ai, AIDifficulty.Medium, true);
		Engine.Frame();
		SkidMixer mixer = SkidMixer.Get();
		AudioSource normal = mixer.transform.Find("Normal").audio, cornering = mixer.transform.Find("Cornering").audio;
		for (int f = 0; f < 4; ++f)
		{
			RaceScenes.Place(v, 1f, 0f, 20f);
			RaceScenes.Place(ai, 5f, 0f, 40f);
			Engine.Frame();
		}
		Assert.True(normal.isPlaying && cornering.isPlaying);
		// No skid. Human at 20 m/s: curve volume 0.5, pitch 1.5, weight 0.75 * 0.5; AI at 40 m/s: 1, 2, weight 0.25 * 1.
		Assert.Equal((0.5f * 0.375f + 0.25f) / 0.625f, normal.volume, 3);
		Assert.Equal((1.5f * 0.375f + 2f * 0.25f) / 0.625f, normal.pitch, 3);
		Assert.Equal(0f, cornering.volume, 3);
		Assert.Equal(1.75f, cornering.pitch, 3);
		Assert.True((normal.transform.position - (v.Visuals.Position * 0.375f + ai.Visuals.Position * 0.25f) / 0.625f).magnitude < 0.1f);

		UnityEngine.Object.Destroy(ai.gameObject);
		RaceScenes.Drive(v, 1f, 0f, 20f, 4);
		Assert.Equal(1.5f, cornering.pitch, 3);
		UnityEngine.Object.Destroy(v.gameObject);
		Engine.Frame();
		Assert.False(normal.isPlaying || cornering.isPlaying);
	}
}
