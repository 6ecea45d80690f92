// Stand-in for the Unity engine (UnityEngine, Unity 4 API): legacy networking (Network, NetworkView, BitStream, ...); loopback only. A server and a client may run in this one process; RPCs and state are delivered at once.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }

	public enum NetworkConnectionError
	{
		NoError = 0, RSAPublicKeyMismatch = 21, InvalidPassword = 23, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
		ConnectionBanned = 22, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1,
		CreateSocketOrThreadFailure = -2, IncorrectParameters = -3, EmptyConnectTarget = -4, InternalDirectConnectFailed = -5,
		NATTargetNotConnected = 69, NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
	}

	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }

	public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }

	public enum NetworkStateSynchronization { Off = 0, ReliableDeltaCompressed = 1, Unreliable = 2 }

	public struct NetworkPlayer
	{
		readonly int m_index;

		internal NetworkPlayer(int index) { m_index = index; }

		internal int index { get { return m_index; } }

		public string ipAddress { get { return "127.0.0.1"; } }
		public int port { get { return this == Network.player ? Network.s_port : 0; } }
		public string externalIP { get { return ipAddress; } }
		public int externalPort { get { return port; } }

		public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.m_index == rhs.m_index; }
		public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.m_index != rhs.m_index; }
		public override bool Equals(object other) { return other is NetworkPlayer && ((NetworkPlayer)other).m_index == m_index; }
		public override int GetHashCode() { return m_index.GetHashCode(); }
		public override string ToString() { return m_index.ToString(); }
	}

	public struct NetworkViewID
	{
		readonly int m_id;
		readonly NetworkPlayer m_owner;

		internal NetworkViewID(int id, NetworkPlayer owner) { m_id = id; m_owner = owner; }

		public static NetworkViewID unassigned { get { return default(NetworkViewID); } }

		public NetworkPlayer owner { get { return m_owner; } }
		public bool isMine { get { return m_id != 0 && m_owner == Network.player; } }

		public static bool operator ==(NetworkViewID lhs, NetworkViewID rhs) { return lhs.m_id == rhs.m_id && lhs.m_owner == rhs.m_owner; }
		public static bool operator !=(NetworkViewID lhs, NetworkViewID rhs) { return !(lhs == rhs); }
		public override bool Equals(object other) { return other is NetworkViewID && (NetworkViewID)other == this; }
		public override int GetHashCode() { return m_id ^ (m_owner.GetHashCode() << 16); }
		public override string ToString() { return m_id == 0 ? "Unassigned" : "AllocatedID: " + m_id; }
	}

	public struct NetworkMessageInfo
	{
		internal NetworkMessageInfo(double timestamp, NetworkPlayer sender, NetworkView networkView)
		{
			this.timestamp = timestamp;
			this.sender = sender;
			this.networkView = networkView;
		}

		public double timestamp { get; private set; }
		public NetworkPlayer sender { get; private set; }
		public NetworkView networkView { get; private set; }
	}

	// A real stream: what is serialized while writing reads back in the same order.
	public class BitStream
	{
		readonly bool m_isWriting;
		readonly MemoryStream m_stream;
		readonly BinaryWriter m_writer;
		readonly BinaryReader m_reader;

		// Stand-in only: an empty stream to write (true) or to read (false).
		public BitStream(bool isWriting) : this(isWriting, new byte[0]) { }

		BitStream(bool isWriting, byte[] data)
		{
			m_isWriting = isWriting;
			if (isWriting)
			{
				m_stream = new MemoryStream();
				m_writer = new BinaryWriter(m_stream);
			}
			else
			{
				m_stream = new MemoryStream(data, false);
				m_reader = new BinaryReader(m_stream);
			}
		}

		// Stand-in only: a reading stream over what another stream wrote.
		public static BitStream ForReading(BitStream written) { return new BitStream(false, written.ToArray()); }

		// Stand-in only: the bytes written so far (or the whole data of a reading stream).
		public byte[] ToArray() { return m_stream.ToArray(); }

		public bool isWriting { get { return m_isWriting; } }
		public bool isReading { get { return !m_isWriting; } }

		public void Serialize(ref short value) { if (m_isWriting) m_writer.Write(value); else value = Read().ReadInt16(); }
		public void Serialize(ref int value) { if (m_isWriting) m_writer.Write(value); else value = Read().ReadInt32(); }
		public void Serialize(ref float value) { Serialize(ref value, 0.00001f); }
		public void Serialize(ref float value, float maxDelta) { if (m_isWriting) m_writer.Write(value); else value = Read().ReadSingle(); }

		BinaryReader Read()
		{
			if (m_stream.Position >= m_stream.Length)
				throw new EndOfStreamException("BitStream: read past the end of the serialized data");
			return m_reader;
		}
	}

	public sealed class NetworkView : Behaviour
	{
		public NetworkViewID viewID;
		public Component observed;
		public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
		public int group;

		// Stand-in only: the peer of this process (its server or its client) whose scene holds this view.
		internal int m_peer = Network.s_local;

		public NetworkPlayer owner { get { return viewID.owner; } }

		public static NetworkView Find(NetworkViewID viewID) { return Network.FindView(viewID, Network.s_local); }

		// Delivered at once to the copies of this view on the receiving peers (buffered ones also to peers that connect later).
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered)
				Network.s_bufferedRPCs.Add(new Network.BufferedRPC(viewID, group, name, args, m_peer));
			foreach (int peer in Network.Receivers(mode, m_peer))
				Network.DeliverRPC(viewID, peer, name, args, m_peer);
		}

		// Stand-in only: runs the observed script's OnSerializeNetworkView with the stream, as a send (writing) or a receive (reading) would.
		public void SerializeObserved(BitStream stream)
		{
			MonoBehaviour script = observed as MonoBehaviour;
			if (script != null)
				NetworkMessages.Invoke(script, "OnSerializeNetworkView", new object[] { stream }, new NetworkMessageInfo(Network.time, stream.isReading ? owner : Network.player, this), false);
		}

		internal void Deliver(string name, object[] args, NetworkPlayer sender)
		{
			NetworkMessageInfo info = new NetworkMessageInfo(Network.time, sender, this);
			bool received = false;
			foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
				received |= NetworkMessages.Invoke(script, name, args ?? new object[0], info, false);
			if (!received)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
		}
	}

	// A process may run a server and a client at once, each as it would in its own process, joined on loopback: the scene holds
	// both peers' objects, and Network answers (peerType, player, isServer...) for the peer whose code runs. That is the client
	// while its connection, the RPCs and the state delivered to its views run; the server otherwise.
	public sealed class Network
	{
		internal sealed class BufferedRPC
		{
			public NetworkViewID viewID;
			public int group;
			public string name;
			public object[] args;
			public int peer;
			public Object prefab;
			public Vector3 position;
			public Quaternion rotation;
			public NetworkViewID[] viewIDs;

			public BufferedRPC(NetworkViewID _viewID, int _group, string _name, object[] _args, int _peer) { viewID = _viewID; group = _group; name = _name; args = _args; peer = _peer; }
		}

		const int c_serverIndex = 0;
		const int c_clientIndex = 1;

		static readonly NetworkPeerType[] s_peerTypes = new NetworkPeerType[2];
		internal static int s_local;
		static int s_lastViewID;
		internal static int s_port;
		internal static readonly List<BufferedRPC> s_bufferedRPCs = new List<BufferedRPC>();
		static readonly HashSet<int> s_sendingDisabledGroups = new HashSet<int>();

		// Stand-in only: raised when the code that runs switches between the server and the client of this process, so that a
		// host can swap what each process keeps to itself (statics).
		public static event System.Action<NetworkPlayer> PeerSwitched;

		public static NetworkPeerType peerType { get { return s_peerTypes[s_local]; } }
		public static bool isServer { get { return peerType == NetworkPeerType.Server; } }
		public static NetworkPlayer player { get { return new NetworkPlayer(s_local); } }
		public static NetworkPlayer[] connections
		{
			get
			{
				List<NetworkPlayer> players = new List<NetworkPlayer>();
				foreach (int peer in Receivers(RPCMode.Others, s_local))
					players.Add(new NetworkPlayer(peer));
				return players.ToArray();
			}
		}
		public static int maxConnections { get; set; }
		public static float sendRate { get; set; } = 15f;
		public static double time { get { return Time.time; } }

		internal static void ResetState()
		{
			s_peerTypes[c_serverIndex] = s_peerTypes[c_clientIndex] = NetworkPeerType.Disconnected;
			s_local = c_serverIndex;
			s_lastViewID = 0;
			s_port = 0;
			s_bufferedRPCs.Clear();
			s_sendingDisabledGroups.Clear();
			PeerSwitched = null;
			sendRate = 15f;
		}

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (peerType != NetworkPeerType.Disconnected || s_local != c_serverIndex)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			s_peerTypes[c_serverIndex] = NetworkPeerType.Server;
			s_port = listenPort;
			maxConnections = connections;
			NetworkMessages.SendToAll("OnServerInitialized");
			return NetworkConnectionError.NoError;
		}

		// Loopback only: any other address fails and connects nothing. With the server of this process running, the client of
		// this process joins it: it gets what was buffered, then OnConnectedToServer, and the server OnPlayerConnected.
		public static NetworkConnectionError Connect(string IP, int remotePort, string password = "")
		{
			bool join = isServer && s_peerTypes[c_clientIndex] == NetworkPeerType.Disconnected;
			if (peerType != NetworkPeerType.Disconnected && !join)
				return NetworkConnectionError.AlreadyConnectedToServer;
			if (string.IsNullOrEmpty(IP))
				return NetworkConnectionError.EmptyConnectTarget;
			if (!IsLoopback(IP))
			{
				NetworkMessages.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
				return NetworkConnectionError.ConnectionFailed;
			}
			s_peerTypes[c_clientIndex] = NetworkPeerType.Client;
			s_port = remotePort;
			if (!join)
			{
				SwitchTo(c_clientIndex);
				NetworkMessages.SendToAll("OnConnectedToServer");
				return NetworkConnectionError.NoError;
			}
			RunAs(c_clientIndex, () =>
			{
				foreach (BufferedRPC buffered in s_bufferedRPCs.ToArray())
				{
					if (buffered.prefab != null)
						InstantiateOn(c_clientIndex, buffered);
					else
						DeliverRPC(buffered.viewID, c_clientIndex, buffered.name, buffered.args, buffered.peer);
				}
				NetworkMessages.SendToAll("OnConnectedToServer");
			});
			NetworkMessages.SendToAll("OnPlayerConnected", new NetworkPlayer(c_clientIndex));
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect(int timeout = 200)
		{
			if (peerType == NetworkPeerType.Disconnected)
				return;
			s_peerTypes[c_serverIndex] = s_peerTypes[c_clientIndex] = NetworkPeerType.Disconnected;
			s_bufferedRPCs.Clear();
			s_sendingDisabledGroups.Clear();
			NetworkMessages.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			SwitchTo(c_serverIndex);
		}

		// On the server: drops the client of this process; the server gets OnPlayerDisconnected (and the client, if notified, OnDisconnectedFromServer).
		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			if (!isServer || target.index != c_clientIndex || s_peerTypes[c_clientIndex] == NetworkPeerType.Disconnected)
				return;
			s_peerTypes[c_clientIndex] = NetworkPeerType.Disconnected;
			if (sendDisconnectionNotification)
				RunAs(c_clientIndex, () => NetworkMessages.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected));
			NetworkMessages.SendToAll("OnPlayerDisconnected", target);
		}

		public static NetworkViewID AllocateViewID() { return new NetworkViewID(++s_lastViewID, player); }

		// Instantiates at once on every peer (buffered for peers that connect later); the copies' NetworkViews get the same new view IDs and the group.
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			BufferedRPC buffered = new BufferedRPC(NetworkViewID.unassigned, group, null, null, s_local);
			buffered.prefab = prefab;
			buffered.position = position;
			buffered.rotation = rotation;
			GameObject prefabGO = prefab as GameObject ?? (prefab is Component ? ((Component)prefab).gameObject : null);
			int numViews = prefabGO != null ? prefabGO.GetComponentsInChildren<NetworkView>().Length : 0;
			buffered.viewIDs = new NetworkViewID[numViews];
			for (int i = 0; i < numViews; i++)
				buffered.viewIDs[i] = AllocateViewID();
			if (numViews > 0)
				buffered.viewID = buffered.viewIDs[0];
			s_bufferedRPCs.Add(buffered);
			Object local = null;
			foreach (int peer in Receivers(RPCMode.All, s_local))
			{
				Object copy = null;
				RunAs(peer, () => copy = InstantiateOn(peer, buffered));
				if (peer == buffered.peer)
					local = copy;
			}
			return local;
		}

		static Object InstantiateOn(int _peer, BufferedRPC _buffered)
		{
			Object copy = Object.Instantiate(_buffered.prefab, _buffered.position, _buffered.rotation);
			GameObject go = copy as GameObject;
			if (go == null && copy is Component)
				go = ((Component)copy).gameObject;
			if (go != null)
			{
				NetworkView[] views = go.GetComponentsInChildren<NetworkView>();
				for (int i = 0; i < views.Length; i++)
				{
					views[i].viewID = _buffered.viewIDs[i];
					views[i].group = _buffered.group;
					views[i].m_peer = _peer;
				}
				NetworkMessageInfo info = new NetworkMessageInfo(time, new NetworkPlayer(_buffered.peer), views.Length > 0 ? views[0] : null);
				foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
					NetworkMessages.Invoke(script, "OnNetworkInstantiate", new object[0], info, false);
			}
			return copy;
		}

		public static void DestroyPlayerObjects(NetworkPlayer playerID)
		{
			foreach (Object found in Object.FindObjectsOfType(typeof(NetworkView)))
			{
				NetworkView view = found as NetworkView;
				if (view != null && view.m_peer == s_local && view.viewID != NetworkViewID.unassigned && view.viewID.owner == playerID)
					Object.Destroy(view.gameObject);
			}
		}

		public static void RemoveRPCs(NetworkPlayer playerID) { s_bufferedRPCs.RemoveAll(r => r.viewID.owner == playerID); }
		public static void RemoveRPCs(NetworkViewID viewID) { s_bufferedRPCs.RemoveAll(r => r.viewID == viewID); }

		// Stand-in only: one send of the synchronized state, as Unity makes sendRate times a second: each view whose state is
		// synchronized (not Off) serializes its observed script on its owner's peer, and its copies on the other peers read it.
		public static void SendStates()
		{
			foreach (Object found in Object.FindObjectsOfType(typeof(NetworkView)))
			{
				NetworkView view = found as NetworkView;
				if (view == null || view.stateSynchronization == NetworkStateSynchronization.Off || view.observed == null
					|| view.owner.index != view.m_peer || s_sendingDisabledGroups.Contains(view.group))
					continue;
				BitStream stream = null;
				foreach (int peer in Receivers(RPCMode.Others, view.m_peer))
				{
					NetworkView copy = FindView(view.viewID, peer);
					if (copy == null)
						continue;
					if (stream == null)
					{
						stream = new BitStream(true);
						RunAs(view.m_peer, () => view.SerializeObserved(stream));
					}
					RunAs(peer, () => copy.SerializeObserved(BitStream.ForReading(stream)));
				}
			}
		}

		internal static NetworkView FindView(NetworkViewID _viewID, int _peer)
		{
			foreach (Object found in Object.FindObjectsOfType(typeof(NetworkView)))
			{
				NetworkView view = found as NetworkView;
				if (view != null && view.viewID == _viewID && view.m_peer == _peer)
					return view;
			}
			return null;
		}

		// The peers of this process that an RPC in this mode from this peer reaches (a peer that is not connected reaches itself only).
		internal static List<int> Receivers(RPCMode _mode, int _sender)
		{
			List<int> peers = new List<int>();
			bool all = _mode == RPCMode.All || _mode == RPCMode.AllBuffered;
			bool others = all || _mode == RPCMode.Others || _mode == RPCMode.OthersBuffered;
			bool joined = s_peerTypes[c_serverIndex] == NetworkPeerType.Server && s_peerTypes[c_clientIndex] == NetworkPeerType.Client;
			if (all || (_mode == RPCMode.Server && _sender == c_serverIndex && s_peerTypes[_sender] == NetworkPeerType.Server))
				peers.Add(_sender);
			if (joined && (others || _mode == RPCMode.Server && _sender == c_clientIndex))
				peers.Add(c_serverIndex + c_clientIndex - _sender);
			return peers;
		}

		internal static void DeliverRPC(NetworkViewID _viewID, int _peer, string _name, object[] _args, int _sender)
		{
			NetworkView view = FindView(_viewID, _peer);
			if (view == null)
			{
				Debug.LogWarning("Could't invoke RPC function '" + _name + "' because the networkView '" + _viewID + "' doesn't exist");
				return;
			}
			RunAs(_peer, () => view.Deliver(_name, _args, new NetworkPlayer(_sender)));
		}

		static void RunAs(int _peer, System.Action _action)
		{
			int previous = s_local;
			SwitchTo(_peer);
			try { _action(); }
			finally { SwitchTo(previous); }
		}

		static void SwitchTo(int _peer)
		{
			if (s_local == _peer)
				return;
			s_local = _peer;
			if (PeerSwitched != null)
				PeerSwitched(player);
		}

		static bool IsLoopback(string address)
		{
			if (string.Equals(address, "localhost", System.StringComparison.OrdinalIgnoreCase))
				return true;
			System.Net.IPAddress parsed;
			return System.Net.IPAddress.TryParse(address, out parsed) && System.Net.IPAddress.IsLoopback(parsed);
		}
	}

	// Calls network messages and RPCs on scripts by name (any access), as the engine does.
	static class NetworkMessages
	{
		const BindingFlags c_flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static void SendToAll(string name, params object[] args)
		{
			NetworkMessageInfo info = new NetworkMessageInfo(Network.time, Network.player, null);
			foreach (Object found in Object.FindObjectsOfType(typeof(MonoBehaviour)))
			{
				MonoBehaviour script = found as MonoBehaviour;
				if (script != null)
					Invoke(script, name, args, info, true);
			}
		}

		// Matches the argument count (a trailing NetworkMessageInfo parameter is filled in); with _allowFewer, a method may take only the first arguments.
		public static bool Invoke(MonoBehaviour _target, string _name, object[] _args, NetworkMessageInfo _info, bool _allowFewer)
		{
			for (System.Type type = _target.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(c_flags))
				{
					if (method.Name != _name)
						continue;
					object[] callArgs = Arguments(method.GetParameters(), _args, _info, _allowFewer);
					if (callArgs == null)
						continue;
					try
					{
						method.Invoke(_target, callArgs);
					}
					catch (TargetInvocationException e)
					{
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
					return true;
				}
			}
			return false;
		}

		static object[] Arguments(ParameterInfo[] _parameters, object[] _args, NetworkMessageInfo _info, bool _allowFewer)
		{
			int count = _parameters.Length;
			object[] callArgs = new object[count];
			if (count == _args.Length + 1 && _parameters[count - 1].ParameterType == typeof(NetworkMessageInfo))
				callArgs[--count] = _info;
			else if (count > _args.Length || (count < _args.Length && !_allowFewer))
				return null;
			for (int i = 0; i < count; i++)
			{
				System.Type type = _parameters[i].ParameterType;
				object arg = _args[i];
				if (arg == null ? type.IsValueType : !type.IsInstanceOfType(arg))
					return null;
				callArgs[i] = arg;
			}
			return callArgs;
		}
	}
}
