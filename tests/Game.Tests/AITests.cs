using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AITests : GameTest
{
	// The loop with its grapple point replaced by one with AI windows (area t 0.5..7.5, AI range 1..7.5), and an AI
	// vehicle made the way FinishLine.SpawnAIVehicle makes one: a fixed difficulty.
	static PhysicsVehicle FixedAI(AIDifficulty _difficulty, bool _aiPoint, out AIGrapplePoint o_point)
	{
		TrackSpline spline = RaceScene.MakeTrack();
		UnityEngine.Object.DestroyImmediate(spline.GetComponentInChildren<GrapplePoint>().gameObject);
		o_point = RaceScene.AddGrapplePoint(spline, 0.5f, 7.5f, 1f, 7.5f);
		if (!_aiPoint)
		{
			UnityEngine.Object.DestroyImmediate(o_point);
		}
		PhysicsVehicle v = (PhysicsVehicle)VehicleFactory.Create(VehicleFactory.Type.Default, 1, 1, new Vector3(60f, 1f, 0f), Quaternion.identity);
		VehicleAIController ai = v.gameObject.AddComponent<VehicleAIController>();
		ai.m_difficulty = _difficulty;
		ai.DynamicDifficulty = false;
		Engine.Frame();
		return v;
	}

	//=== AI racing

	[Theory]
	[InlineData(AIDifficulty.Easy, 1.325f, 7.175f)]
	[InlineData(AIDifficulty.Medium, 1f, 7.5f)]
	[InlineData(AIDifficulty.Hard, 0.675f, 7.5f)]
	[InlineData(AIDifficulty.Optimal, 0.5f, 7.5f)]
	public void AnAIGrapplesInsideItsDifficultysWindow(AIDifficulty _difficulty, float _innerStart, float _innerEnd)
	{
		AIGrapplePoint point;
		PhysicsVehicle v = FixedAI(_difficulty, true, out point);
		AIGrapplePoint.Data data = point.GetData(_difficulty);
		Assert.Equal(_innerStart, data.m_innerStartT, 3);
		Assert.Equal(_innerEnd, data.m_innerEndT, 3);
		Assert.Equal(new float[] { 1.65f, 6.85f }, new float[] { (float)Math.Round(data.m_outerStartT, 3), (float)Math.Round(data.m_outerEndT, 3) });
		float pressT = -1f, releaseT = -1f;
		v.OnGrappleEvent += gp => pressT = v.CurrentT;
		v.OnGrappleReleaseEvent += gp => releaseT = v.CurrentT;
		// On the inner edge of the track the window runs from the inner start to the inner end.
		RaceScenes.Drive(v, 0.1f, -8f, 30f, 350);
		Assert.InRange(pressT, _innerStart, _innerStart + 0.08f);
		Assert.InRange(releaseT, _innerEnd, _innerEnd + 0.08f);
		Assert.Equal(12f * (_difficulty == AIDifficulty.Easy ? 0.85f : _difficulty == AIDifficulty.Medium ? 0.925f : 1f), v.m_forwardForce, 3);
	}

	[Theory]
	[InlineData(false, 30f)]
	[InlineData(true, 1.5f)]
	public void AnAIDoesNotGrappleWithoutAWindowOrBelowWalkingPace(bool _aiPoint, float _speed)
	{
		AIGrapplePoint point;
		PhysicsVehicle v = FixedAI(AIDifficulty.Optimal, _aiPoint, out point);
		int grapples = 0;
		v.OnGrappleEvent += gp => grapples++;
		RaceScenes.Drive(v, 1.2f, 0f, _speed, 40);
		Assert.True(v.CurrentT > 1.2f);
		Assert.Equal(0, grapples);
		Assert.False(v.IsPressing);
	}

	[Fact]
	public void ARacingAIUsesTheOptimalWindowFirstAndLetsGoWhenBumped()
	{
		AIGrapplePoint point;
		PhysicsVehicle v = FixedAI(AIDifficulty.Easy, true, out point);
		UnityEngine.Object.Destroy(v.GetComponent<VehicleAIController>());
		Engine.Frame();
		VehicleFactory.AddAIController(v, AIDifficulty.Easy, false);
		PhysicsVehicle other = (PhysicsVehicle)VehicleFactory.Create(VehicleFactory.Type.Default, 2, 2, new Vector3(-60f, 1f, 0f), Quaternion.identity);
		Engine.Frame();
		float pressT = -1f;
		int releases = 0;
		v.OnGrappleEvent += gp => pressT = v.CurrentT;
		v.OnGrappleReleaseEvent += gp => releases++;
		float t = RaceScenes.Drive(v, 0.1f, -8f, 30f, 30);
		Assert.InRange(pressT, 0.5f, 0.58f);
		Assert.True(v.IsGrappling);

		Collision bump = new Collision();
		bump.rigidbody = other.RigidBody;
		bump.relativeVelocity = new Vector3(5f, 0f, 0f);
		v.SendMessage("OnCollisionEnter", bump);
		RaceScenes.Drive(v, t, -8f, 30f, 2);
		Assert.False(v.IsGrappling);
		Assert.Equal(1, releases);
	}

	[Theory]
	[InlineData(AIDifficulty.Hard, 1, 3, AIDifficulty.Hard)]
	[InlineData(AIDifficulty.Medium, 0, 2, AIDifficulty.Easy)]
	[InlineData(AIDifficulty.Optimal, 0, 3, AIDifficulty.Optimal)]
	[InlineData(AIDifficulty.Hard, 0, 1, AIDifficulty.Hard)]
	public void TheFirstOfSeveralAIsRacesOneDifficultyWorse(AIDifficulty _difficulty, int _aiIndex, int _numAIs, AIDifficulty _expected)
	{
		Assert.Equal(_expected, AIUtils.GetAIRacerDifficulty(_difficulty, _aiIndex, _numAIs));
	}

	//=== rubber-banding

	// Two AIs (the first one difficulty worse: Easy and Medium) race a lap, grappling in their windows; GlobalAI
	// measures the field every 2 s and each AI's speed is set from its difficulty moved by the banding on the lap.
	[Theory]
	[InlineData(-1, 0, 0.85f, 0.85f)]
	[InlineData(1, 0, 1f, 1f)]
	[InlineData(0, 0, 0.85f, 0.925f)]
	[InlineData(-1, 4, 1f, 1f)]
	public void GlobalAISlowsTheAIsWhenTheHumanTrailsAndHurriesThemWhenItLeads(int _human, int _scheduleBias, float _scale0, float _scale1)
	{
		RaceManager race = RaceScene.MakeRace(_human == 0 ? 0 : 1, 6, AIDifficulty.Medium);
		if (_scheduleBias != 0)
		{
			RaceAISchedule schedule = ScriptableObject.CreateInstance<RaceAISchedule>();
			schedule.m_keyFrames = new RaceAISchedule.KeyFrame[] { new RaceAISchedule.KeyFrame { m_globalAIBias = _scheduleBias } };
			race.CurrentRace.m_aiSchedule = schedule;
		}
		race.RaceEvent_StartRace(true);
		Engine.Frame();
		int first = _human == 0 ? 0 : 1;
		PhysicsVehicle[] ais = { (PhysicsVehicle)race.GetVehicle(first), (PhysicsVehicle)race.GetVehicle(first + 1) };
		Assert.Equal(new AIDifficulty[] { AIDifficulty.Easy, AIDifficulty.Medium }, Array.ConvertAll(ais, a => a.GetComponent<VehicleAIController>().m_difficulty));
		if (_human != 0)
		{
			// Leading: the human laps first and is more than two 60 m segments ahead while the AIs race.
			// Trailing: the human just crosses the line (on the grid behind it, it counts as a lap ahead).
			PhysicsVehicle human = (PhysicsVehicle)race.GetVehicle(0);
			RaceScenes.Drive(human, 0.45f, 0f, 40f, _human > 0 ? 400 : 10);
			Assert.Equal(_human > 0 ? 1 : 0, human.NumLapsDone);
		}
		int grapples = 0;
		ais[1].OnGrappleEvent += gp => grapples++;
		float[] t = { 0.4f, 0.4f };
		for (int f = 0; f < 400; ++f)
		{
			for (int i = 0; i < 2; ++i)
			{
				t[i] = Mathf.Repeat(t[i] + 30f * Time.fixedDeltaTime / ais[i].CurrentTrackSpline.DsDtAtT(t[i]), 8f);
				RaceScenes.Place(ais[i], t[i], i * 3f - 1.5f, 30f);
			}
			Engine.Frame();
		}
		Assert.Equal(1, grapples);
		Assert.Equal(new int[] { 1, 1 }, new int[] { ais[0].NumLapsDone, ais[1].NumLapsDone });
		Assert.Equal(12f * _scale0, ais[0].m_forwardForce, 3);
		Assert.Equal(12f * _scale1, ais[1].m_forwardForce, 3);
	}

	[Theory]
	[InlineData(AIDifficulty.Easy, -0.5f)]
	[InlineData(AIDifficulty.Medium, -1f / 6f)]
	[InlineData(AIDifficulty.Hard, 1f / 6f)]
	[InlineData(AIDifficulty.Optimal, 0.5f)]
	public void TheObsoleteRaceLineRunsInsideForEasyAndOutsideForOptimal(AIDifficulty _difficulty, float _scale)
	{
		TrackSpline spline = RaceScene.MakeTrack();
		AIRaceLine line = spline.gameObject.AddComponent<AIRaceLine>();
		Engine.Frame();
		Assert.Contains("Warning: AIRaceLine is obselete", Engine.Logged);
		Assert.Equal(9, line.GetNodes(_difficulty).Length);
		Vector3 point = line.PointAt(2f, _difficulty);
		Assert.Equal(RaceScene.c_radius + 8f * spline.CurveAtT(2f) * _scale, new Vector2(point.x, point.z).magnitude, 2);
		line.SetNodes(_difficulty, new AIRaceLine.Node[0]);
		Assert.Equal(Vector3.zero, line.PointAt(2f, _difficulty));
	}

	//=== flee mode

	// The flee race: the FleeManager comes with the race control prefabs, the pursuer (with its visuals) under it,
	// starting at t 7.2, behind the grid.
	static FleePursuer FleeRace(out RaceManager o_race, SpeedSchedule _schedule = null)
	{
		GameObject manager = RaceScene.Prefab("Prefabs/Flee", typeof(FleeManager));
		GameObject pursuer = new GameObject("Pursuer", typeof(Rigidbody), typeof(SphereCollider), typeof(FleePursuer));
		pursuer.transform.parent = manager.transform;
		pursuer.transform.position = new Vector3(RaceScene.c_radius * Mathf.Cos(-0.2f * Mathf.PI), 0f, RaceScene.c_radius * Mathf.Sin(-0.2f * Mathf.PI));
		pursuer.GetComponent<FleePursuer>().m_speedSchedule = _schedule;
		GameObject visuals = new GameObject("Visuals", typeof(FleePursuerVisuals));
		visuals.transform.parent = pursuer.transform;
		FleePursuerVisuals fv = visuals.GetComponent<FleePursuerVisuals>();
		fv.m_enginePitchScale = 1f;
		fv.m_enginePitchOffset = 0.5f;
		new GameObject("Smoke", typeof(ParticleSystem)).transform.parent = visuals.transform;
		new GameObject("Jaws", typeof(Animation)).transform.parent = visuals.transform;
		o_race = RaceScene.MakeRace(1, 6, AIDifficulty.Medium, 150f, manager);
		o_race.CurrentRace.m_objective = RaceEvent.ObjectiveType.LastStanding;
		return (FleePursuer)UnityEngine.Object.FindObjectOfType(typeof(FleePursuer));
	}

	// Holds the vehicles still at t 1, 1.5, 2 (physics' part) and lets the pursuer's trigger meet each it reaches.
	static void Chase(RaceManager _race, FleePursuer _pursuer, int _frames)
	{
		for (int f = 0; f < _frames; ++f)
		{
			for (int i = 0; i < _race.NumRacers; ++i)
			{
				PhysicsVehicle v = (PhysicsVehicle)_race.GetVehicle(i);
				if (!v.IsDead)
				{
					RaceScenes.Place(v, 1f + i * 0.5f, 0f, 0f);
				}
			}
			Engine.Frame();
			for (int i = 0; i < _race.NumRacers; ++i)
			{
				PhysicsVehicle v = (PhysicsVehicle)_race.GetVehicle(i);
				if (!v.IsDead && (v.Position - _pursuer.Position).magnitude < 6f)
				{
					_pursuer.SendMessage("OnTriggerEnter", v.GetComponentInChildren<CapsuleCollider>());
				}
			}
		}
	}

	[Fact]
	public void ThePursuerCatchesTheRacersOneByOneUntilTheLastStands()
	{
		RaceManager race;
		FleePursuer pursuer = FleeRace(out race);
		FleePursuerVisuals visuals = pursuer.GetComponentInChildren<FleePursuerVisuals>();
		List<int> deaths = new List<int>();
		for (int i = 0; i < 3; ++i)
		{
			int index = i;
			race.GetVehicle(i).OnDeathEvent += go => deaths.Add(index);
		}
		Engine.Frames(10);
		Assert.Equal(0f, pursuer.TrackForwardSpeed);
		race.RaceEvent_StartRace(true);
		Engine.Frames(2);
		Assert.True(visuals.GetComponentInChildren<ParticleSystem>().isPlaying);
		Chase(race, pursuer, 30);
		Assert.Equal(10f + 10f / 30f, pursuer.TrackForwardSpeed, 2);
		Assert.Equal(0.5f + pursuer.EnginePitch, visuals.audio.pitch, 3);
		Chase(race, pursuer, 300);

		Assert.Equal(new int[] { 0, 1 }, deaths.ToArray());
		Assert.False(race.GetVehicle(0).gameObject.activeSelf);
		Assert.Equal(new int[] { 2, 1, 0 }, new int[] { race.GetVehicleRacePosition(0), race.GetVehicleRacePosition(1), race.GetVehicleRacePosition(2) });
		Assert.True(((PhysicsVehicle)race.GetVehicle(2)).HandbrakeOn);
		Assert.Equal(0f, pursuer.TrackForwardSpeed);
		Assert.False(visuals.GetComponentInChildren<ParticleSystem>().isPlaying);
		Assert.False(visuals.audio.isPlaying);
	}

	[Fact]
	public void AChomperShieldSavesOnceAndOnlyRacersAheadAreCaught()
	{
		RaceManager race;
		FleePursuer pursuer = FleeRace(out race);
		PhysicsVehicle human = (PhysicsVehicle)race.GetVehicle(0);
		human.SetUpgrade(0, Vehicle.Upgrade.ChomperShield);
		int shields = 0, boosts = 0;
		human.OnShieldEvent += () => shields++;
		human.OnBoostEvent += () => boosts++;
		race.RaceEvent_StartRace(true);
		Collider collider = human.GetComponentInChildren<CapsuleCollider>();
		while ((human.Position - pursuer.Position).magnitude > 6f)
		{
			RaceScenes.Place(human, 1f, 0f, 0f);
			Engine.Frame();
		}
		float speed = pursuer.TrackForwardSpeed;
		pursuer.SendMessage("OnTriggerEnter", collider);
		pursuer.SendMessage("OnTriggerEnter", collider);
		Assert.False(human.IsDead);
		Assert.Equal(new int[] { 1, 1 }, new int[] { shields, boosts });
		Assert.False(human.HasUpgrade(Vehicle.Upgrade.ChomperShield));
		Engine.Frame();
		Assert.Equal(speed - 10f / 30f, pursuer.TrackForwardSpeed, 3);

		Action<float> placeAndTouch = _metres =>
		{
			RaceScenes.Place(human, pursuer.CurrentT + _metres / 49f, 0f, 0f);
			Engine.Frames(3);
			pursuer.SendMessage("OnTriggerEnter", collider);
		};
		Engine.Frames(13);
		placeAndTouch(-10f);
		Assert.False(human.IsDead);
		placeAndTouch(10f);
		Assert.True(human.IsDead);
		Assert.Equal(1, shields);
	}

	[Theory]
	[InlineData("Loop", 0f, 0.5f)]
	[InlineData("Loop", 1f, 1f)]
	[InlineData("OtherTrack", 0f, 1f)]
	public void TheSpeedScheduleScalesThePursuerOnItsSpline(string _spline, float _normalisedSpeed, float _factor)
	{
		SpeedSchedule schedule = ScriptableObject.CreateInstance<SpeedSchedule>();
		schedule.m_splineData = new SpeedSchedule.SplineData[] { new SpeedSchedule.SplineData { m_name = _spline, m_segmentLength = 50f, m_normalisedSpeeds = new float[] { _normalisedSpeed, _normalisedSpeed, _normalisedSpeed } } };
		RaceManager race;
		FleePursuer pursuer = FleeRace(out race, schedule);
		TrackSpline spline = pursuer.CurrentTrackSpline;
		race.RaceEvent_StartRace(true);
		float start = spline.ReParamTtoS(pursuer.CurrentT);
		Engine.Frames(45);
		float speed = pursuer.TrackForwardSpeed;
		float expected = _factor * speed * (speed / (10f / 30f) + 1f) / 30f * 0.5f;
		// Distance along the spline (its length runs 4% over the circle's the pursuer moves on).
		Assert.InRange((spline.ReParamTtoS(pursuer.CurrentT) - start) / expected, 1.03f, 1.06f);
	}
}
