using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The LAN race. A server and a client run in this process, joined on loopback (the stand-in's Network);
// each peer has its own vehicle and a ghost of the other's, fed by the state the other sends.
public class NetworkTests : GameTest
{
	NetworkServer m_server;
	readonly List<Vehicle> m_vehicles = new List<Vehicle>();
	Vehicle[] m_driven = new Vehicle[0];
	float[] m_speeds;

	// As NetworkManager's buttons do: "Start Server", then, as the client, "Connect" to the address it shows.
	NetworkManager StartServerAndClient()
	{
		GhostScene.BuildTrack();
		GameObject clientPrefab = Engine.CreateAsset("NetworkClient");
		clientPrefab.AddComponent<NetworkView>();
		clientPrefab.AddComponent<NetworkClient>();
		NetworkManager manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
		manager.m_networkClientPrefab = clientPrefab;
		Engine.Frame();

		// NetworkClient.s_server is the server process's own: the client process has none.
		Network.PeerSwitched += _player => NetworkClient.s_server = Network.isServer ? m_server : null;
		Assert.Equal(NetworkConnectionError.NoError, Network.InitializeServer(32, manager.m_listenPort, false));
		m_server = NetworkClient.s_server;
		Assert.Equal(NetworkConnectionError.NoError, Network.Connect(manager.m_remoteIP, manager.m_remotePort));
		m_vehicles.AddRange(Object.FindObjectsOfType(typeof(Vehicle)).Cast<Vehicle>().OrderBy(_v => _v.PlayerIndex).ThenBy(_v => _v is GhostVehicle));
		return manager;
	}

	static NetworkView View(Vehicle _vehicle) { return _vehicle.GetComponent<NetworkView>(); }

	// From now on Run drives these vehicles round the track at these speeds, each tracing the line it drives.
	void Drive(Vehicle[] _vehicles, params float[] _speeds)
	{
		m_driven = _vehicles;
		m_speeds = _speeds;
		foreach (Vehicle vehicle in _vehicles)
			vehicle.gameObject.AddComponent<GhostScene.Tracer>();
	}

	void Run(int _frames, bool _send)
	{
		for (int i = 0; i < _frames; ++i)
		{
			RaceScenes.Drive(m_driven, m_speeds);
			if (_send)
				Network.SendStates();
		}
	}

	// A state as LocalNetworkGhost writes it (the pose packed as GhostSerialisation packs it).
	static BitStream State(int _frameIndex, Vector3 _position, short _grapplePointIndex, short _trackSplineIndex)
	{
		BitStream stream = new BitStream(true);
		GhostSerialisation.Position position = _position;
		short zero = 0;
		float force = 10f;
		stream.Serialize(ref _frameIndex);
		stream.Serialize(ref position.x);
		stream.Serialize(ref position.y);
		stream.Serialize(ref position.z);
		for (int i = 0; i < 3; ++i)
			stream.Serialize(ref zero);
		stream.Serialize(ref _grapplePointIndex);
		stream.Serialize(ref _trackSplineIndex);
		if (_grapplePointIndex >= 0)
			stream.Serialize(ref force);
		return BitStream.ForReading(stream);
	}

	// The frame index of the state this view sends now.
	static int FrameIndex(NetworkView _view)
	{
		BitStream sent = new BitStream(true);
		_view.SerializeObserved(sent);
		int frameIndex = 0;
		BitStream.ForReading(sent).Serialize(ref frameIndex);
		return frameIndex;
	}

	// How far the ghost is from the nearest of the last poses its vehicle drove through.
	static float OffPath(Vehicle _ghost, Vehicle _vehicle)
	{
		List<Vector3> path = _vehicle.GetComponent<GhostScene.Tracer>().m_path;
		return path.Skip(path.Count - 12).Min(_p => (_p - _ghost.Position).magnitude);
	}

	[Fact]
	public void ServerAndClientEachDriveTheirVehicleAndSeeTheOthersGhost()
	{
		StartServerAndClient();

		// Players 0 (the server's, driven by the AI) and 1 (the client's, by its controls), each with a ghost on the other peer.
		Assert.Equal(4, m_vehicles.Count);
		Vehicle serverVehicle = m_vehicles[0], serverGhost = m_vehicles[1], clientVehicle = m_vehicles[2], clientGhost = m_vehicles[3];
		Assert.Equal(new[] { 0, 0, 1, 1 }, m_vehicles.Select(_v => _v.PlayerIndex));
		Assert.NotNull(serverVehicle.GetComponent<VehicleAIController>());
		Assert.Equal("Grapple0", clientVehicle.GetComponent<VehicleController>().buttonName);
		Assert.NotNull(serverVehicle.GetComponent<LocalNetworkGhost>());
		Assert.NotNull(serverGhost.GetComponent<RemoteNetworkGhost>());
		Assert.IsType<GhostVehicle>(clientGhost);
		Assert.Equal(View(serverVehicle).viewID, View(serverGhost).viewID);
		Assert.Equal(View(clientVehicle).viewID, View(clientGhost).viewID);
		Assert.Equal(Network.player, View(serverVehicle).owner);
		Assert.Equal(Network.connections.Single(), View(clientVehicle).owner);

		Drive(new[] { serverVehicle, clientVehicle }, 30f, 20f);
		List<Vector3> path = serverGhost.gameObject.AddComponent<GhostScene.Tracer>().m_path;
		Run(60, true);

		// Each ghost drives its vehicle's line a few steps behind (the jitter buffer), on the same track spline.
		Assert.InRange(OffPath(serverGhost, serverVehicle), 0f, 0.05f);
		Assert.InRange(OffPath(clientGhost, clientVehicle), 0f, 0.05f);
		Assert.InRange((serverGhost.Position - serverVehicle.Position).magnitude, 2f, 12f);
		Assert.Equal(TrackSpline.All[0], clientGhost.CurrentTrackSpline);
		// Once its buffer has filled, it moves on by its vehicle's step every fixed step.
		Assert.All(path.Skip(6).Select((_p, _i) => (_p - path[_i + 5]).magnitude), _d => Assert.InRange(_d, 0.95f, 1.05f));
	}

	[Fact]
	public void GhostCarriesOnThroughALostStateThenHoldsAndRejoins()
	{
		StartServerAndClient();
		Vehicle serverVehicle = m_vehicles[0], serverGhost = m_vehicles[1];
		Drive(new[] { serverVehicle }, 30f);
		Run(30, true);

		// Nothing arrives: the ghost plays what it has buffered, then carries on in a straight line, then holds.
		Vector3 before = serverGhost.Position;
		Run(6, false);
		Assert.InRange((serverGhost.Position - before).magnitude, 5f, 15f);
		Run(30, false);
		Vector3 held = serverGhost.Position;
		Run(5, false);
		Assert.Equal(held, serverGhost.Position);
		TrackSpline track = TrackSpline.All[0];
		Assert.InRange((track.PointAtT(track.ClosestTTo(held)) + Vector3.up - held).magnitude, 2f, 100f);

		// The state arrives again: the ghost goes back onto its vehicle's line.
		Run(10, true);
		Assert.InRange(OffPath(serverGhost, serverVehicle), 0f, 0.05f);

		// A state far ahead of the last (the sender's hitch) starts the ghost's timeline again: it holds until it has
		// buffered enough states, then goes on from there.
		View(serverGhost).SerializeObserved(State(FrameIndex(View(serverVehicle)) + 12, serverVehicle.Position, -1, 1));
		Run(1, true);
		held = serverGhost.Position;
		Run(3, true);
		Assert.Equal(held, serverGhost.Position);
		Run(20, true);
		Assert.InRange(OffPath(serverGhost, serverVehicle), 0f, 0.05f);
	}

	// States that arrive late, some after later ones (delivered by hand, as SendStates would, with these delays in frames).
	[Fact]
	public void GhostSmoothsStatesThatArriveLateAndOutOfOrder()
	{
		StartServerAndClient();
		Vehicle serverVehicle = m_vehicles[0], serverGhost = m_vehicles[1];
		Drive(new[] { serverVehicle }, 30f);
		Run(20, true);
		List<Vector3> path = serverGhost.gameObject.AddComponent<GhostScene.Tracer>().m_path;
		int[] delays = { 0, 1, 0, 0, 2, 0, 1, 0 };
		List<KeyValuePair<int, BitStream>> inFlight = new List<KeyValuePair<int, BitStream>>();
		for (int frame = 0; frame < 44; ++frame)
		{
			Run(1, false);
			BitStream sent = new BitStream(true);
			View(serverVehicle).SerializeObserved(sent);
			inFlight.Add(new KeyValuePair<int, BitStream>(frame + delays[frame % delays.Length], sent));
			foreach (KeyValuePair<int, BitStream> arrived in inFlight.Where(_s => _s.Key == frame).ToArray())
				View(serverGhost).SerializeObserved(BitStream.ForReading(arrived.Value));
		}
		// The jitter buffer puts them in order (a late one replaces the guess made without it): the ghost moves on by its
		// vehicle's step every fixed step, along its line (within the chord of a curve between the states it has).
		Assert.All(path.Skip(1).Select((_p, _i) => (_p - path[_i]).magnitude), _d => Assert.InRange(_d, 0.95f, 1.05f));
		List<Vector3> driven = serverVehicle.GetComponent<GhostScene.Tracer>().m_path;
		Assert.All(path, _p => Assert.InRange(driven.Min(_d => (_d - _p).magnitude), 0f, 0.12f));
	}

	// State the ghost refuses (a grapple point or track spline that does not exist), sent between good states: the ghost does not go there.
	[Theory]
	[InlineData(0, 1)]
	[InlineData(-1, 9)]
	[InlineData(-1, -1)]
	public void GhostRefusesStateThatNamesWhatIsNotThere(short _grapplePointIndex, short _trackSplineIndex)
	{
		StartServerAndClient();
		Vehicle serverVehicle = m_vehicles[0], serverGhost = m_vehicles[1];
		Drive(new[] { serverVehicle }, 30f);
		Run(20, true);

		View(serverGhost).SerializeObserved(State(FrameIndex(View(serverVehicle)) + 2, new Vector3(100f, 1f, 100f), _grapplePointIndex, _trackSplineIndex));

		for (int i = 0; i < 20; ++i)
		{
			Run(1, true);
			Assert.InRange(OffPath(serverGhost, serverVehicle), 0f, 0.05f);
		}
	}

	// The client leaves: the server frees its player slot and drops the client's objects from its scene.
	[Fact]
	public void ServerFreesTheSlotOfAClientThatLeaves()
	{
		StartServerAndClient();
		NetworkPlayer client = Network.connections.Single();
		NetworkViewID clientVehicleID = View(m_vehicles[2]).viewID;
		Network.CloseConnection(client, false);
		Engine.Frame();

		Assert.Empty(Network.connections);
		Assert.Contains("Player disconnected from 127.0.0.1:0", Engine.Logged);
		Assert.Null(NetworkView.Find(clientVehicleID));
		Assert.True(m_vehicles[3] == null);
		Assert.True(m_vehicles[2] != null && m_vehicles[0] != null && m_vehicles[1] != null);
		Assert.Equal(1, m_server.AllocatePlayer(Network.AllocateViewID()));
	}
}
