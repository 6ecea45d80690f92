// Stand-in for the Unity engine (UnityEngine, Unity 4 API): legacy networking (Network, NetworkView, BitStream, ...); one process, loopback only, RPCs delivered locally.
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
		public string guid { get { return m_index.ToString(); } }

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

		internal int id { get { return m_id; } }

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

		public void Serialize(ref bool value) { if (m_isWriting) m_writer.Write(value); else value = Read().ReadBoolean(); }
		public void Serialize(ref char value) { if (m_isWriting) m_writer.Write((ushort)value); else value = (char)Read().ReadUInt16(); }
		public void Serialize(ref short value) { if (m_isWriting) m_writer.Write(value); else value = Read().ReadInt16(); }
		public void Serialize(ref int value) { if (m_isWriting) m_writer.Write(value); else value = Read().ReadInt32(); }
		public void Serialize(ref float value) { Serialize(ref value, 0.00001f); }
		public void Serialize(ref float value, float maxDelta) { if (m_isWriting) m_writer.Write(value); else value = Read().ReadSingle(); }
		public void Serialize(ref Quaternion value) { Serialize(ref value, 0.00001f); }

		public void Serialize(ref Quaternion value, float maxDelta)
		{
			Serialize(ref value.x);
			Serialize(ref value.y);
			Serialize(ref value.z);
			Serialize(ref value.w);
		}

		public void Serialize(ref Vector3 value) { Serialize(ref value, 0.00001f); }

		public void Serialize(ref Vector3 value, float maxDelta)
		{
			Serialize(ref value.x);
			Serialize(ref value.y);
			Serialize(ref value.z);
		}

		public void Serialize(ref NetworkPlayer value)
		{
			int index = value.index;
			Serialize(ref index);
			if (!m_isWriting)
				value = new NetworkPlayer(index);
		}

		public void Serialize(ref NetworkViewID viewID)
		{
			int id = viewID.id;
			NetworkPlayer owner = viewID.owner;
			Serialize(ref id);
			Serialize(ref owner);
			if (!m_isWriting)
				viewID = new NetworkViewID(id, owner);
		}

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

		public NetworkPlayer owner { get { return viewID.owner; } }
		public bool isMine { get { return viewID.isMine; } }

		public static NetworkView Find(NetworkViewID viewID)
		{
			foreach (Object found in Object.FindObjectsOfType(typeof(NetworkView)))
			{
				NetworkView view = found as NetworkView;
				if (view != null && view.viewID == viewID)
					return view;
			}
			return null;
		}

		// Delivered at once to the scripts on this GameObject when this process is a receiver (All, AllBuffered, Server on the server).
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered)
				Network.s_bufferedRPCs.Add(new Network.BufferedRPC(viewID, group, name, args));
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer))
				Deliver(name, args);
		}

		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			if (target == Network.player)
				Deliver(name, args);
		}

		public bool SetScope(NetworkPlayer player, bool relevancy) { return true; }

		// Stand-in only: runs the observed script's OnSerializeNetworkView with the stream, as a send (writing) or a receive (reading) would.
		public void SerializeObserved(BitStream stream)
		{
			MonoBehaviour script = observed as MonoBehaviour;
			if (script != null)
				NetworkMessages.Invoke(script, "OnSerializeNetworkView", new object[] { stream }, new NetworkMessageInfo(Network.time, Network.player, this), false);
		}

		void Deliver(string name, object[] args)
		{
			NetworkMessageInfo info = new NetworkMessageInfo(Network.time, Network.player, this);
			bool received = false;
			foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
				received |= NetworkMessages.Invoke(script, name, args ?? new object[0], info, false);
			if (!received)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
		}
	}

	public sealed class Network
	{
		internal struct BufferedRPC
		{
			public NetworkViewID viewID;
			public int group;
			public string name;
			public object[] args;

			public BufferedRPC(NetworkViewID _viewID, int _group, string _name, object[] _args) { viewID = _viewID; group = _group; name = _name; args = _args; }
		}

		const int c_serverIndex = 0;
		const int c_clientIndex = 1;

		static NetworkPeerType s_peerType = NetworkPeerType.Disconnected;
		static int s_lastViewID;
		internal static int s_port;
		internal static readonly List<BufferedRPC> s_bufferedRPCs = new List<BufferedRPC>();
		static readonly HashSet<int> s_sendingDisabledGroups = new HashSet<int>();

		public static NetworkPeerType peerType { get { return s_peerType; } }
		public static bool isServer { get { return s_peerType == NetworkPeerType.Server; } }
		public static bool isClient { get { return s_peerType == NetworkPeerType.Client; } }
		public static NetworkPlayer player { get { return new NetworkPlayer(isClient ? c_clientIndex : c_serverIndex); } }
		public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }
		public static int maxConnections { get; set; }
		public static float sendRate { get; set; } = 15f;
		public static bool isMessageQueueRunning { get; set; } = true;
		public static int minimumAllocatableViewIDs { get; set; } = 100;
		public static string incomingPassword { get; set; } = "";
		public static double time { get { return Time.time; } }

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (s_peerType != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			s_peerType = NetworkPeerType.Server;
			s_port = listenPort;
			maxConnections = connections;
			NetworkMessages.SendToAll("OnServerInitialized");
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError InitializeServer(int connections, int listenPort) { return InitializeServer(connections, listenPort, false); }

		// Loopback only: any other address fails and connects nothing.
		public static NetworkConnectionError Connect(string IP, int remotePort, string password = "")
		{
			if (s_peerType != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToServer;
			if (string.IsNullOrEmpty(IP))
				return NetworkConnectionError.EmptyConnectTarget;
			if (!IsLoopback(IP))
			{
				NetworkMessages.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
				return NetworkConnectionError.ConnectionFailed;
			}
			s_peerType = NetworkPeerType.Client;
			s_port = remotePort;
			NetworkMessages.SendToAll("OnConnectedToServer");
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string[] IPs, int remotePort, string password = "")
		{
			for (int i = 0; IPs != null && i < IPs.Length; i++)
			{
				if (IsLoopback(IPs[i]))
					return Connect(IPs[i], remotePort, password);
			}
			return Connect(IPs != null && IPs.Length > 0 ? IPs[0] : null, remotePort, password);
		}

		public static void Disconnect(int timeout = 200)
		{
			if (s_peerType == NetworkPeerType.Disconnected)
				return;
			s_peerType = NetworkPeerType.Disconnected;
			s_bufferedRPCs.Clear();
			s_sendingDisabledGroups.Clear();
			NetworkMessages.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification) { }

		public static NetworkViewID AllocateViewID() { return new NetworkViewID(++s_lastViewID, player); }

		// Instantiates at once; the copy's NetworkViews get new view IDs and the group.
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			Object copy = Object.Instantiate(prefab, position, rotation);
			GameObject go = copy as GameObject;
			if (go == null && copy is Component)
				go = ((Component)copy).gameObject;
			if (go != null)
			{
				NetworkView first = null;
				foreach (NetworkView view in go.GetComponentsInChildren<NetworkView>())
				{
					view.viewID = AllocateViewID();
					view.group = group;
					if (first == null)
						first = view;
				}
				NetworkMessageInfo info = new NetworkMessageInfo(time, player, first);
				foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
					NetworkMessages.Invoke(script, "OnNetworkInstantiate", new object[0], info, false);
			}
			return copy;
		}

		public static void Destroy(NetworkViewID viewID)
		{
			NetworkView view = NetworkView.Find(viewID);
			if (view != null)
				Object.Destroy(view.gameObject);
		}

		public static void Destroy(GameObject gameObject)
		{
			if (gameObject != null)
				Object.Destroy(gameObject);
		}

		public static void DestroyPlayerObjects(NetworkPlayer playerID)
		{
			foreach (Object found in Object.FindObjectsOfType(typeof(NetworkView)))
			{
				NetworkView view = found as NetworkView;
				if (view != null && view.viewID != NetworkViewID.unassigned && view.viewID.owner == playerID)
					Object.Destroy(view.gameObject);
			}
		}

		public static void RemoveRPCs(NetworkPlayer playerID) { s_bufferedRPCs.RemoveAll(r => r.viewID.owner == playerID); }
		public static void RemoveRPCs(NetworkPlayer playerID, int group) { s_bufferedRPCs.RemoveAll(r => r.viewID.owner == playerID && r.group == group); }
		public static void RemoveRPCs(NetworkViewID viewID) { s_bufferedRPCs.RemoveAll(r => r.viewID == viewID); }
		public static void RemoveRPCsInGroup(int group) { s_bufferedRPCs.RemoveAll(r => r.group == group); }

		public static void SetSendingEnabled(int group, bool enabled)
		{
			if (enabled)
				s_sendingDisabledGroups.Remove(group);
			else
				s_sendingDisabledGroups.Add(group);
		}

		public static void SetSendingEnabled(NetworkPlayer player, int group, bool enabled) { }
		public static void SetReceivingEnabled(NetworkPlayer player, int group, bool enabled) { }
		public static void SetLevelPrefix(int prefix) { }
		public static int GetAveragePing(NetworkPlayer player) { return 0; }
		public static int GetLastPing(NetworkPlayer player) { return 0; }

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
