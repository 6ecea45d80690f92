/*
 * Draws a connection panel and handles the legacy networking callbacks. While disconnected it
 * offers Connect, using the edited IP and port, or Start Server, which allows up to 32 connections
 * on the listen port. Once connected it shows the local and external addresses and a Disconnect
 * button. Starting a server and connecting as a client both end in OnConnectedToServer. That
 * method network-instantiates a client prefab, gives the host's copy a NetworkServer and spawns a
 * vehicle. Losing the connection reloads the current level and clears the shared server reference.
 */
using UnityEngine;

public class NetworkManager : MonoBehaviour {

	public GameObject m_networkClientPrefab;
	public TextAsset m_ghostRecording;
	public string m_remoteIP = "127.0.0.1";
	public int m_remotePort = 25000;
	public int m_listenPort = 25000;

	void Awake() {
		Network.sendRate = 30.0f;
	}

	void OnGUI() {
		GUILayout.Space(10);

		GUILayout.BeginHorizontal();
		GUILayout.Space(10);

		if (Network.peerType == NetworkPeerType.Disconnected) {
			// The row opened above is closed and a new one started, so the buttons and fields sit
			// on their own line below the top spacing.
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(10);

			GUILayout.BeginVertical();
			if (GUILayout.Button ("Connect")) {
				// connect to remote host
				Network.Connect(m_remoteIP, m_remotePort);
			}
			if (GUILayout.Button ("Start Server")) {
				// listen on specified port
				Network.InitializeServer(32, m_listenPort, false);
			}
			GUILayout.EndVertical();
			m_remoteIP = GUILayout.TextField(m_remoteIP, GUILayout.MinWidth(100));
			int remotePort;
			// The port text is parsed again every frame. Input that is not a valid integer is
			// ignored and the previous port is kept.
			if (int.TryParse(GUILayout.TextField(m_remotePort.ToString()), out remotePort)) {
				m_remotePort = remotePort;
			}
		} else {
			GUILayout.Label("Local IP/port: " + Network.player.ipAddress + "/" + Network.player.port);
			GUILayout.Label(" - External IP/port: " + Network.player.externalIP + "/" + Network.player.externalPort);

			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			if (GUILayout.Button ("Disconnect")) {
				// disconnect from host
				Network.Disconnect(200);
			}
		}

		GUILayout.FlexibleSpace();

		GUILayout.EndHorizontal();
	}

	void OnServerInitialized() {
		Debug.Log("==> Local IP/port is " + Network.player.ipAddress + "/" + Network.player.port + ". Use this on clients to connect directly.");
		// Calling this directly makes the host create its client object and vehicle the same way a
		// connecting client does.
		OnConnectedToServer();
	}
 
	void OnPlayerConnected(NetworkPlayer player) {
		Debug.Log("Player connected from " + player.ipAddress + ":" + player.port);
	}

	void OnPlayerDisconnected(NetworkPlayer player) {
		Debug.Log("Player disconnected from " + player.ipAddress + ":" + player.port);
	}

	void OnConnectedToServer() {
		Debug.Log("OnConnectedToServer");

		GameObject client = Network.Instantiate(m_networkClientPrefab, Vector3.zero, Quaternion.identity, 0) as GameObject;
		NetworkClient clientComponent = client.GetComponent<NetworkClient>();

		if (Network.isServer) {
			// Only the host's client object gets a NetworkServer, and it is reachable through the
			// static s_server.
			NetworkClient.s_server = client.AddComponent<NetworkServer>();
		}

		clientComponent.SpawnVehicle(Network.AllocateViewID());
	}

	void OnDisconnectedFromServer() {
		Debug.Log("OnDisconnectedFromServer");

		Application.LoadLevel(Application.loadedLevel);
		NetworkClient.s_server = null;
	}
}
