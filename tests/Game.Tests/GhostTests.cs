using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Bit encoding, ghost recording and replay, the turn-based match (the LAN race is in NetworkTests.cs).
public class GhostTests : GameTest
{
	//=== bit encoding

	[Fact]
	public void BitStreamsReadBackEveryWidthAcrossWordBoundaries()
	{
		System.Random random = new System.Random(10);
		List<KeyValuePair<uint, uint>> written = new List<KeyValuePair<uint, uint>>();
		BitOutputStream output = new BitOutputStream(4);
		for (int pass = 0; pass < 3; ++pass)
		{
			for (uint bits = 1; bits <= 32; ++bits)
			{
				uint value = (uint)random.Next() ^ ((uint)random.Next() << 16);
				value = bits == 32 ? value : value & ((1u << (int)bits) - 1u);
				output.Write(value, bits);
				written.Add(new KeyValuePair<uint, uint>(value, bits));
			}
			output.Write(0xDEADBEEFu);
			written.Add(new KeyValuePair<uint, uint>(0xDEADBEEFu, 0));	// 0: a whole word, Write(uint)
		}
		output.Write(-3, 4);
		output.Write(true);
		output.Write(1.5f);
		output.Write((ushort)40000);
		output.Write((short)-12345);
		output.Write((sbyte)-7);
		byte[] bytes = output.ToByteArray();

		// Whole words, big-endian: the first bit written is the top bit of the first byte.
		Assert.Equal(0, bytes.Length % 4);
		Assert.Equal(written[0].Key, (uint)bytes[0] >> 7);
		BitInputStream input = new BitInputStream(bytes);
		foreach (KeyValuePair<uint, uint> pair in written)
			Assert.Equal(pair.Key, pair.Value == 0 ? input.ReadUInt() : input.ReadUInt(pair.Value));
		Assert.Equal(-3, input.ReadInt(4));
		Assert.True(input.ReadBool());
		Assert.Equal(1.5f, input.ReadFloat());
		Assert.Equal((ushort)40000, input.ReadUShort());
		Assert.Equal((short)-12345, input.ReadShort());
		Assert.Equal((sbyte)-7, input.ReadSByte());
		// Past the end: the exception GhostPlayer catches to stop.
		Assert.Throws<IndexOutOfRangeException>(() => { for (int i = 0; i < 2; ++i) input.ReadUInt(32); });
	}

	[Fact]
	public void GhostEncoderReadsPosesBackWithinItsQuantisation()
	{
		// A lap with speed changes, banking, a grapple whose force passes the 255 cap, and a respawn (a jump and a half turn).
		List<Vector3> positions = new List<Vector3>();
		List<Quaternion> rotations = new List<Quaternion>();
		List<float> forces = new List<float>();
		float angle = 0f;
		for (int i = 0; i < 200; ++i)
		{
			angle += (0.5f + i * 0.01f) * Mathf.Deg2Rad * 5f;
			Vector3 position = new Vector3(Mathf.Sin(angle) * 60f, Mathf.Sin(i * 0.1f) * 3f, -Mathf.Cos(angle) * 60f);
			Quaternion rotation = Quaternion.Euler(Mathf.Sin(i * 0.2f) * 10f, angle * Mathf.Rad2Deg + 90f, Mathf.Cos(i * 0.3f) * 20f);
			if (i >= 150)
			{
				position += new Vector3(0f, 2f, 0f);
				rotation = rotation * Quaternion.Euler(0f, 180f, 0f);
			}
			positions.Add(position);
			rotations.Add(rotation);
			forces.Add(i >= 40 && i < 100 ? (i - 40) * 6f : -1f);
		}

		GhostEncoder encoder = new GhostEncoder();
		encoder.Reset();
		BitOutputStream output = new BitOutputStream(16384);
		for (int i = 0; i < positions.Count; ++i)
		{
			encoder.WriteRotation(output, rotations[i]);
			encoder.WritePosition(output, positions[i]);
			if (forces[i] >= 0f)
				encoder.WriteGrappleForce(output, forces[i]);
			else
				encoder.ResetGrappleForce();
		}
		byte[] bytes = output.ToByteArray();

		GhostEncoder decoder = new GhostEncoder();
		decoder.Reset();
		BitInputStream input = new BitInputStream(bytes);
		for (int i = 0; i < positions.Count; ++i)
		{
			Quaternion rotation = decoder.ReadRotation(input);
			Vector3 position = decoder.ReadPosition(input);
			Assert.InRange(Quaternion.Angle(rotations[i], rotation), 0f, 2.5f);
			Assert.InRange(Mathf.Abs(position.x - positions[i].x), 0f, 1f / 32f + 1e-4f);
			Assert.InRange(Mathf.Abs(position.y - positions[i].y), 0f, 1f / 32f + 1e-4f);
			Assert.InRange(Mathf.Abs(position.z - positions[i].z), 0f, 1f / 32f + 1e-4f);
			if (forces[i] >= 0f)
				Assert.InRange(Mathf.Abs(decoder.ReadGrappleForce(input) - Mathf.Min(255f, forces[i])), 0f, 2f);
			else
				decoder.ResetGrappleForce();
		}
		// Delta and Exp-Golomb coding: far less than the 28 raw bytes a sample.
		Assert.InRange(bytes.Length, 1, positions.Count * 8);
	}

	[Theory]
	[InlineData(12.3f, -4.56f, 100.9f, 30f, 0f, 0f)]
	[InlineData(-127.9f, 0.004f, 64f, 0f, 179f, 0f)]
	[InlineData(0f, 0f, 0f, 270f, 45f, -60f)]
	public void GhostSerialisationPacksPoseWithinItsQuantisation(float _x, float _y, float _z, float _pitch, float _yaw, float _roll)
	{
		Vector3 position = new Vector3(_x, _y, _z);
		Vector3 unpacked = (GhostSerialisation.Position)position;
		Assert.InRange((unpacked - position).magnitude, 0f, Mathf.Sqrt(3f) / 256f);

		Quaternion rotation = Quaternion.Euler(_pitch, _yaw, _roll);
		Quaternion unrotated = (GhostSerialisation.Rotation)rotation;
		Assert.InRange(Quaternion.Angle(rotation, unrotated), 0f, 0.01f);
	}

	[Fact]
	public void GhostSerialisationBitfieldsAndTrackIndicesRoundTrip()
	{
		GhostSerialisation.Bitfields bitfields = new GhostSerialisation.Bitfields();
		bitfields.grapplePointIndex = 14;
		bitfields.trackSplineIndex = -3;
		bitfields.waypoint = 13;
		bitfields.onLapEvent = true;
		bitfields.onShieldEvent = true;
		Assert.InRange(bitfields.packed, 0u, (1u << (int)GhostSerialisation.Bitfields.c_numBitsToWrite) - 1u);
		Assert.Equal(new[] { 14, -3, 13 }, new[] { bitfields.grapplePointIndex, bitfields.trackSplineIndex, bitfields.waypoint });
		bitfields.grapplePointIndex = -1;
		bitfields.trackSplineIndex = 4;
		bitfields.waypoint = -2;
		bitfields.onShieldEvent = false;
		bitfields.onDeathEvent = true;
		Assert.Equal(new[] { -1, 4, -2 }, new[] { bitfields.grapplePointIndex, bitfields.trackSplineIndex, bitfields.waypoint });
		Assert.True(bitfields.onLapEvent && bitfields.onDeathEvent);
		Assert.False(bitfields.onShieldEvent || bitfields.onBoostEvent || bitfields.onVehicleCollision);

		// Splines count up from 1, hubs down from -1, 0 is neither (indices sorted by name).
		foreach (string name in new[] { "SplineB", "SplineA" })
			new GameObject(name).AddComponent<TrackSpline>();
		GameObject hubGO = new GameObject("Hub");
		TrackHub hub = hubGO.AddComponent<TrackHub>();
		TrackSpline splineB = TrackSpline.All[1];
		Assert.Equal("SplineB", splineB.name);
		Assert.Equal(2, GhostSerialisation.ToTrackSplineIndex(splineB, null));
		Assert.Equal(-1, GhostSerialisation.ToTrackSplineIndex(null, hub));
		Assert.Equal(0, GhostSerialisation.ToTrackSplineIndex(null, null));
		TrackSpline spline;
		TrackHub foundHub;
		GhostSerialisation.FromTrackSplineIndex(out spline, out foundHub, 2);
		Assert.True(spline == splineB && foundHub == null);
		GhostSerialisation.FromTrackSplineIndex(out spline, out foundHub, -1);
		Assert.True(spline == null && foundHub == hub);
	}

	//=== record and replay a ghost

	[Fact]
	public void RaceManagerHandsTheRecordingOnAndTheGhostReplaysTheLap()
	{
		RaceManager raceManager = GhostScene.Build();
		RaceEvent race = GhostScene.MakeCampaign("Loop").m_tours[0].m_races[0];
		race.m_humanMask = 1 << Settings.PlayerColour;
		List<float> lapTimes = new List<float>();
		raceManager.OnAddRaceResult += (_position, _name, _player, _colour, _behind, _time, _best, _points) => lapTimes.Add(_best);
		Assert.True(GhostScene.RunRace(raceManager, race));
		Vehicle racer = raceManager.GetVehicle(0);
		Assert.True(GhostScene.RunToEnd(raceManager, 30f));
		Assert.Single(lapTimes);

		// What GameManager hands on to show the replay.
		byte[] ghostData = raceManager.GetGhostData(0);
		Assert.Equal(8065u, new BitInputStream(ghostData).ReadUInt(13));
		RaceEvent replay = UnityEngine.Object.Instantiate(race) as RaceEvent;
		replay.m_humanMask = 0;
		replay.m_aiMask = 1 << racer.ColourIndex;
		replay.m_playerData = new RaceEvent.PlayerData[4];
		replay.m_playerData[racer.ColourIndex].m_ghostData = ghostData;
		replay.m_playerData[racer.ColourIndex].m_name = raceManager.GetPlayerName(0);
		replay.m_playerData[racer.ColourIndex].m_localPlayer = true;
		raceManager.PrepareToReplayRace();
		Engine.Frame();
		Assert.True(GhostScene.RunRace(raceManager, replay));
		GhostVehicle ghost = raceManager.GetVehicle(0) as GhostVehicle;
		Assert.NotNull(ghost.GetComponent<GhostPlayer>());

		// Each fixed step, the ghost moves on along the recorded line (within centimetres of the track's centre line, even between
		// the poses recorded every second step), round the lap (the loop's circle); then it sends the lap it recorded.
		List<Vector3> path = ghost.gameObject.AddComponent<GhostScene.Tracer>().m_path;
		Assert.True(Engine.RunUntil(() => lapTimes.Count == 2, 300));
		Assert.Equal(lapTimes[0], lapTimes[1]);
		TrackSpline track = TrackSpline.All[0];
		float[] steps = path.Skip(1).Select((_p, _i) => (_p - path[_i]).magnitude).Where(_d => _d > 0.01f).ToArray();
		Assert.All(steps, _d => Assert.InRange(_d, 0.9f, 1.1f));
		Assert.InRange(steps.Sum(), 2f * Mathf.PI * RaceScenes.c_trackRadius - 4f, 2f * Mathf.PI * RaceScenes.c_trackRadius);
		Assert.All(path, _p => Assert.InRange((track.PointAtT(track.ClosestTTo(_p)) + Vector3.up - _p).magnitude, 0f, 0.1f));
	}

	[Fact]
	public void GhostReplaysTheEventsItRecorded()
	{
		GhostRecorder recorder = StartRecording();
		Vehicle vehicle = recorder.GetComponent<Vehicle>();
		List<string> recorded = Listen(vehicle);
		float t = 0.1f;
		Action[] events =
		{
			() => vehicle.SendBoostEvent(),
			() => { vehicle.SendSurroundCollisionEvent(true); vehicle.SendSurroundCollisionEvent(false); },
			() => vehicle.SendTrackCollisionEvent(),
			() => { vehicle.SendVehicleCollisionEvent(new Vector3(1f, 2f, 3f), Vector3.up, new Vector3(0.5f, 0f, 9f), true, false); vehicle.SendVehicleCollisionEvent(Vector3.one, Vector3.right, Vector3.zero, false, true); },
			() => vehicle.SendDeployMiniRewardEvent(true),
			() => vehicle.SendDeployMiniRewardEvent(false),
			() => vehicle.SendDropMiniRewardEvent(),
			() => vehicle.SendCollectMiniRewardEvent(),
			() => vehicle.SendShieldEvent(),
		};
		foreach (Action fire in events)
		{
			fire();
			t = RaceScenes.Drive(vehicle, t, 0f, 30f, 2);
		}
		vehicle.SendDeathEvent();
		byte[] data = recorder.ToByteArray();

		GhostVehicle ghost = VehicleFactory.CreateGhost(1, 1, vehicle.Position, Quaternion.identity);
		VehicleFactory.AddGhostController(ghost);
		List<string> replayed = Listen(ghost);
		Engine.Frame();
		Assert.True(ghost.GetComponent<GhostPlayer>().Play(data));
		Assert.True(Engine.RunUntil(() => !ghost.gameObject.activeSelf, 100));

		// One surround collision a frame, major if any was; every vehicle collision of a frame, each with its contact.
		Assert.Equal(new[] { "boost", "surround True", "surround False", "track" }, recorded.Take(4));
		Assert.Equal(new[] { "boost", "surround True", "track" }, replayed.Take(3));
		Assert.Equal(recorded.Skip(4), replayed.Skip(3));
		Assert.Equal(11, replayed.Count);
		Assert.True(ghost.IsDead);
	}

	// A ghost cut short: its player stops where the data ends, and the engine sees no exception.
	[Theory]
	[InlineData(4, false)]
	[InlineData(40, true)]
	public void GhostStopsWhereItsDataEnds(int _numBytes, bool _played)
	{
		GhostRecorder recorder = StartRecording();
		Vehicle vehicle = recorder.GetComponent<Vehicle>();
		RaceScenes.Drive(vehicle, 0.1f, 0f, 50f, 50);
		byte[] data = recorder.ToByteArray();
		Assert.InRange(data.Length, 60, 400);	// 40 bytes cut it short

		GhostVehicle ghost = VehicleFactory.CreateGhost(1, 1, vehicle.Position, Quaternion.identity);
		VehicleFactory.AddGhostController(ghost);
		Engine.Frame();
		Vector3 start = ghost.Position;
		Assert.Equal(_played, ghost.GetComponent<GhostPlayer>().Play(data.Take(_numBytes).ToArray()));
		Engine.Frames(30);
		Vector3 stopped = ghost.Position;
		Engine.Frames(5);
		Assert.Equal(stopped, ghost.Position);
		Assert.Equal(_played, stopped != start);
		Assert.DoesNotContain(Engine.Exceptions, _e => _e.StackTrace.Contains("GhostPlayer"));
	}

	//=== turn-based match

	// The turn-based match as the game starts one, from the title screen of the booted game, with these races picked.
	static TurnBasedMatchManager StartMatch(RaceCampaign _campaign, params int[] _picks)
	{
		Boot.Start();
		Assert.True(Engine.RunUntil(Boot.IsTitleScreenUp, 200));
		RaceScenes.Register();
		TitleScreenGUI title = UnityEngine.Object.FindObjectOfType(typeof(TitleScreenGUI)) as TitleScreenGUI;
		title.m_turnBasedCampaign = _campaign;
		RaceScenes.StartTurnBasedMatch(title, _picks);
		return GameObject.FindWithTag("RaceControl").GetComponent<TurnBasedMatchManager>();
	}

	[Fact]
	public void LocalMatchTakesTurnsGivesPositionsAndReplaysTheRace()
	{
		RaceCampaign campaign = GhostScene.MakeCampaign("Loop", "Loop2");
		TurnBasedMatchManager matches = StartMatch(campaign, 0, 1);
		RaceManager raceManager = matches.GetComponent<RaceManager>();
		GhostScene.BuildTrack();
		string[] ids = TurnBasedMatchManager.s_playerIDs;
		float[] speeds = { 40f, 55f };
		for (int turn = 0; turn < 2; ++turn)
		{
			Assert.Equal(ids[turn], matches.CurrentPlayerID);
			RaceEvent race = TurnBasedUtils.CreateTurn(matches.CurrentMatchData.CurrentRace, campaign, true);
			raceManager.PrepareToReplayRace();
			Engine.Frame();
			Assert.True(GhostScene.RunRace(raceManager, race));
			Assert.True(GhostScene.RunToEnd(raceManager, speeds[turn]));
		}

		// Both have raced the first event (two laps, the track selection's medium race length): the faster is first, the next event waits for player 1.
		TurnBasedMatchData match = matches.CurrentMatchData;
		TurnBasedMatchData.RaceEventData first = match.GetRaceData(0);
		TurnBasedMatchData.PlayerResultsData result1 = first.FindResultsForPlayer(ids[0]);
		TurnBasedMatchData.PlayerResultsData result2 = first.FindResultsForPlayer(ids[1]);
		Assert.Equal(TurnBasedRaceState.CompleteWithGhost, first.RaceState);
		Assert.Equal(TurnBasedRaceState.WaitingLocalPlayer, match.GetRaceData(1).RaceState);
		Assert.Equal(2, match.Sequence);
		Assert.Equal(ids[0], matches.CurrentPlayerID);
		Assert.Equal(2, result1.Position);
		Assert.Equal(1, result2.Position);
		Assert.InRange(result2.RaceTime, 1f, result1.RaceTime * 0.8f);

		// The replay races both recorded ghosts, which finish in their recorded order and times.
		RaceEvent replay = TurnBasedUtils.CreateReplay(first, campaign, true);
		List<string> finishers = new List<string>();
		raceManager.OnAddRaceResult += (_position, _name, _player, _colour, _behind, _time, _best, _points) => finishers.Add(_name + " " + _best);
		raceManager.PrepareToReplayRace();
		Engine.Frame();
		Assert.True(GhostScene.RunRace(raceManager, replay));
		Assert.True(GhostScene.RunToEnd(raceManager, 0f));
		Assert.Equal(new[] { "Player2 " + result2.BestLap, "Player1 " + result1.BestLap }, finishers);
		Assert.InRange(result1.BestLap, result1.RaceTime * 0.4f, result1.RaceTime * 0.6f);
	}

	// The results of each turn as RaceManager hands them on (its OnGhostRecorded), without racing.
	[Fact]
	public void MatchSortsResultsByTimeAndRefusesWhatItCannotTake()
	{
		RaceCampaign campaign = GhostScene.MakeCampaign("A", "A", "B");
		TurnBasedMatchManager matches = StartMatch(campaign, 0, 1, 2);
		RaceManager raceManager = matches.GetComponent<RaceManager>();
		TurnBasedMatchData match = matches.CurrentMatchData;
		Assert.Equal(2, match.NumRaces);
		Assert.Contains("Error: Race event already exists", Engine.Logged);
		// The track selection once more: a match that has its races takes no other sequence.
		Application.LoadLevel("AsyncMatchSelection");
		Engine.Frames(2);
		PipeGUI_TournamentTrackSelection tracks = UnityEngine.Object.FindObjectOfType(typeof(PipeGUI_TournamentTrackSelection)) as PipeGUI_TournamentTrackSelection;
		tracks.SetTour(campaign.m_tours[0]);
		tracks.m_trackList.GetItem(2).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>().OnSelected();
		tracks.SendMessage("OnNextSelected");
		Assert.Contains("Error: Unable to set race sequence", Engine.Logged);
		Assert.Equal(2, match.NumRaces);
		Assert.Null(TurnBasedUtils.CreateReplay(match.CurrentRace, campaign, true));
		Assert.Null(TurnBasedUtils.CreateTurn(new TurnBasedMatchData(matches, "x").AddRaceEventData("C"), campaign, true));

		Action<Vehicle, RaceCampaignSave.RaceEventSaveData, byte[]> ghostRecorded = (Action<Vehicle, RaceCampaignSave.RaceEventSaveData, byte[]>)
			typeof(RaceManager).GetField("OnGhostRecorded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(raceManager);
		match.FindPlayerData(TurnBasedMatchManager.s_playerIDs[1]).VehicleStyleIndex = 5;		// as the other device sent it
		float[] times = { 5f, 4f, 3f, 6f, 2f };
		for (int i = 0; i < times.Length; ++i)
		{
			RaceCampaignSave.RaceEventSaveData saveData = new RaceCampaignSave.RaceEventSaveData();
			saveData.InitSaveData(null, campaign.m_tours[0].m_races[0]);
			saveData.UpdateSave(new RaceCampaignSave.VehicleRaceSummary { FinishPosition = 1, BestLap = times[i] / 2f, TotalTime = times[i] });
			ghostRecorded(null, saveData, new byte[] { (byte)i });
		}

		match = matches.CurrentMatchData;
		Assert.Equal(5, match.FindPlayerData(TurnBasedMatchManager.s_playerIDs[1]).VehicleStyleIndex);		// kept through every turn
		int[] positions = { 2, 1, 1, 2 };
		for (int i = 0; i < 4; ++i)
		{
			TurnBasedMatchData.PlayerResultsData result = match.GetRaceData(i / 2).FindResultsForPlayer(TurnBasedMatchManager.s_playerIDs[i % 2]);
			Assert.Equal(times[i], result.RaceTime);
			Assert.Equal(positions[i], result.Position);
			Assert.Equal((byte)i, result.GhostData[0]);
		}
		// All raced: the match has ended and takes no fifth result.
		Assert.Null(match.CurrentRace);
		Assert.Equal(TurnBasedMatchState.Ended, match.MatchState);
		Assert.Equal(4, match.Sequence);
		Assert.Contains("Error: Async: No race to add ghost data", Engine.Logged);
		RaceEvent replay = TurnBasedUtils.CreateReplay(match.GetRaceData(1), campaign, true);
		Assert.Equal(2, BitUtils.BitCount(replay.m_aiMask));
		Assert.Equal(2, replay.m_playerData.Count(_p => _p.m_ghostData != null));
	}

	[Fact]
	public void MatchDataWritesAndReadsItsByteForm()
	{
		TurnBasedMatchData match = MakeMatchData(40000, 30000);
		byte[] bytes = match.ToByteArray();

		Assert.Equal("TBMD", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
		Assert.Equal(2, BitConverter.ToInt32(bytes, 4));
		Assert.Equal(0xC4FEF00Du, BitConverter.ToUInt32(bytes, bytes.Length - 4));
		TurnBasedMatchData read = TurnBasedMatchData.FromByteArray(match.Manager, bytes);
		Assert.Equal("match-10", read.MatchID);
		Assert.Equal(3, read.Sequence);
		Assert.Equal(match.ToString(), read.ToString());
		Assert.Equal(new[] { "00000001", "00000002" }, Enumerable.Range(0, read.NumPlayers).Select(_i => read.GetPlayer(_i).PlayerID));
		Assert.Equal(5, read.FindPlayerData("00000002").VehicleStyleIndex);
		// Over the 61440 byte cap, the first race's ghosts were dropped.
		Assert.Null(read.GetRaceData(0).GetResultData(0).GhostData);
		Assert.Equal(30000, read.GetRaceData(1).GetResultData(0).GhostDataSize);
		Assert.Equal(7, read.GetRaceData(1).GetResultData(0).GhostData[29999]);
	}

	// Mistakes in the byte form: read nothing, and say why.
	[Theory]
	[InlineData("fourcc", "Error: TurnBasedMatchData: Bad header")]
	[InlineData("version", "Error: TurnBasedMatchData: Invalid version")]
	[InlineData("ghostsize", "Error: System.Exception: Ghost data size out of range")]
	[InlineData("truncated", "Error: System.IO.EndOfStreamException")]
	public void MatchDataRefusesBadBytes(string _mistake, string _logged)
	{
		byte[] bytes = MakeMatchData(4, 3).ToByteArray();
		switch (_mistake)
		{
			case "fourcc": bytes[0] = (byte)'X'; break;
			case "version": bytes[4] = 3; break;
			case "ghostsize":
				int at = Enumerable.Range(0, bytes.Length - 7).First(_i => BitConverter.ToInt32(bytes, _i) == 3 && bytes[_i + 4] == 7);
				BitConverter.GetBytes(61441).CopyTo(bytes, at);
				break;
			case "truncated": bytes = bytes.Take(bytes.Length - 6).ToArray(); break;
		}
		Assert.Null(TurnBasedMatchData.FromByteArray(null, bytes));
		Assert.Contains(Engine.Logged, _line => _line.StartsWith(_logged));
	}

	// A match as Game Center's would be: an ID, two players, two completed races with ghosts of these sizes (filled with 7s).
	static TurnBasedMatchData MakeMatchData(int _ghostSize1, int _ghostSize2)
	{
		TurnBasedMatchManager manager = new GameObject("RaceControl").AddComponent<TurnBasedMatchManager>();
		manager.FindMatch();
		TurnBasedMatchData match = new TurnBasedMatchData(manager, "match-10");
		for (int i = 0; i < 2; ++i)
		{
			TurnBasedMatchData.PlayerData player = match.AddPlayerData(TurnBasedMatchManager.s_playerIDs[i]);
			player.Name = TurnBasedMatchManager.s_playerNames[i];
			player.TBPlayerIndex = i;
			player.VehicleStyleIndex = 4 + i;
		}
		int[] ghostSizes = { _ghostSize1, _ghostSize2 };
		for (int race = 0; race < 2; ++race)
		{
			TurnBasedMatchData.RaceEventData raceData = match.AddRaceEventData("Race" + race);
			raceData.NumLaps = 3;
			raceData.Reversed = race == 1;
			raceData.TBRaceState = TurnBasedMatchData.TBRaceState.Completed;
			TurnBasedMatchData.PlayerResultsData result = raceData.AddPlayerResultsData(TurnBasedMatchManager.s_playerIDs[race]);
			result.Position = 1;
			result.RaceTime = 61.5f + race;
			result.BestLap = 20.25f;
			result.GhostData = Enumerable.Repeat((byte)7, ghostSizes[race]).ToArray();
		}
		match.IncrementSequence();
		match.IncrementSequence();
		match.IncrementSequence();
		return match;
	}

	// A vehicle on the track at t 0.1, recording its ghost, as RaceManager sets one up and launches it.
	static GhostRecorder StartRecording()
	{
		GhostScene.BuildTrack();
		Vehicle vehicle = VehicleFactory.Create(VehicleFactory.Type.Default, 0, 0, TrackSpline.All[0].PointAtT(0.1f) + Vector3.up, Quaternion.identity);
		VehicleFactory.AddGhostRecorder(vehicle);
		Engine.Frame();
		GhostRecorder recorder = vehicle.GetComponent<GhostRecorder>();
		recorder.BeginRecord();
		return recorder;
	}

	static List<string> Listen(Vehicle _vehicle)
	{
		List<string> heard = new List<string>();
		_vehicle.OnBoostEvent += () => heard.Add("boost");
		_vehicle.OnSurroundCollisionEvent += _major => heard.Add("surround " + _major);
		_vehicle.OnTrackCollisionEvent += () => heard.Add("track");
		_vehicle.OnVehicleCollisionEvent += (_point, _normal, _velocity, _major, _audio) => heard.Add("vehicle " + _point + _normal + _velocity + _major + _audio);
		_vehicle.OnDeployMiniReward += _all => heard.Add("deploy " + _all);
		_vehicle.OnDropMiniReward += () => heard.Add("drop");
		_vehicle.OnCollectMiniReward += () => heard.Add("collect");
		_vehicle.OnShieldEvent += () => heard.Add("shield");
		_vehicle.OnDeathEvent += _go => heard.Add("death");
		return heard;
	}
}

// The minimum scene a race needs, made in code: RaceScenes' loop with its finish line, the prefabs that VehicleFactory
// and the vehicles' visuals load (the vehicle tests' RaceScene, and the ghost), and the race control. A fixed step a
// frame, as RaceScenes.Drive moves a vehicle once a frame.
static class GhostScene
{
	// Traces a vehicle's position each fixed step (after its scripts).
	public class Tracer : MonoBehaviour
	{
		public readonly List<Vector3> m_path = new List<Vector3>();
		void FixedUpdate() { m_path.Add(GetComponent<Vehicle>().Position); }
	}

	// The track, the finish line, the prefabs and the race control; the frame that starts them has run.
	public static RaceManager Build()
	{
		BuildTrack();
		GameObject raceControl = new GameObject("RaceControl");
		raceControl.tag = "RaceControl";
		TouchInputManager touch = raceControl.AddComponent<TouchInputManager>();
		RaceManager raceManager = raceControl.AddComponent<RaceManager>();
		raceManager.m_touchInputManager = touch;
		raceManager.DynamicCamera = FinishLine.Get().DynamicCamera;
		raceControl.AddComponent<TurnBasedMatchManager>();
		Engine.Frame();
		return raceManager;
	}

	// The track with its finish line (and the finish line's dynamic camera), the UIController and music player that a race
	// looks for, and the prefabs the vehicles load.
	public static void BuildTrack()
	{
		Time.fixedDeltaTime = Engine.DefaultDeltaTime;
		RaceScenes.BuildTrack();
		FinishLine.Get().DynamicCamera = RaceScene.Prefab("DynamicCamera", typeof(Camera), typeof(DynamicCamera));
		FinishLine.Get().DynamicCamera.tag = "MainCamera";
		new GameObject("UIController").tag = "UIController";
		new GameObject("__MusicPlayer");
		RaceScene.RegisterResources();
		RaceScene.Prefab("Prefabs/Vehicles/Ghost", typeof(GhostVehicle));
	}

	// A turn-based campaign: one tour of one-lap time trials on the loop, with these names.
	public static RaceCampaign MakeCampaign(params string[] _names)
	{
		RaceEvent[] races = Array.ConvertAll(_names, _name => RaceScenes.MakeRace(_name, "Loop", RaceEvent.ObjectiveType.TimeTrial, 1, 1));
		return RaceScenes.MakeCampaign("TurnBased", RaceCampaign.Type.TurnBased, RaceCampaign.EventUnlockType.None, RaceScenes.MakeTour("Tour", 0, races));
	}

	// What GameManager does to run a race: configure the touch regions, prepare with a fresh save, start it; runs to its launch.
	public static bool RunRace(RaceManager _raceManager, RaceEvent _race)
	{
		_raceManager.BroadcastMessage("Event_ConfigureForHumanPlayers", _race.m_humanMask, SendMessageOptions.DontRequireReceiver);
		RaceCampaignSave.RaceEventSaveData saveData = new RaceCampaignSave.RaceEventSaveData();
		saveData.InitSaveData(null, _race);
		_raceManager.PrepareRace(_race, saveData, true);
		Engine.Frame();
		bool launched = false;
		EventHandler onLaunch = (_sender, _arguments) => launched = true;
		_raceManager.OnRaceLaunchEvent += onLaunch;
		_raceManager.BroadcastMessage("RaceEvent_StartRace", true);
		Engine.RunUntil(() => launched, 400);
		_raceManager.OnRaceLaunchEvent -= onLaunch;
		return launched;
	}

	// Drives the humans at this speed to the end of the race's end sequence (the ghosts have stopped recording, the
	// replay data is ready).
	public static bool RunToEnd(RaceManager _raceManager, float _speed)
	{
		bool ready = false;
		Action onReady = () => ready = true;
		_raceManager.OnReplayDataReady += onReady;
		float[] speeds = Enumerable.Repeat(_speed, _raceManager.NumHumans).ToArray();
		for (int frame = 0; frame < 1200 && !ready; ++frame)
			RaceScenes.Drive(_raceManager, speeds);
		_raceManager.OnReplayDataReady -= onReady;
		return ready;
	}
}
