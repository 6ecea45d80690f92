/*
 * Spawns networked vehicles. A client's SpawnVehicle call is forwarded to the server, the server
 * gives it a player index, and a buffered ClientSpawnVehicle broadcast then builds the vehicle on
 * every machine. The owner gets a controlled vehicle and the camera, while everyone else gets a
 * ghost fed by unreliable state sync.
 */
using UnityEngine;

public class NetworkClient : MonoBehaviour {

	public static NetworkServer s_server;

	NetworkView m_netView;

	void Awake() {
		m_netView = GetComponent<NetworkView>();

		// disable update/fixedupdate
		enabled = false;
	}

	// called on server by another client
	[RPC] public void SpawnVehicle(NetworkViewID viewID) {
		// On the server, the player slot is allocated against this component's view ID. The
		// buffered broadcast also replays the spawn to clients that join later.
		if (s_server != null) {
			int playerIndex = s_server.AllocatePlayer(m_netView.viewID);
			m_netView.RPC("ClientSpawnVehicle", RPCMode.AllBuffered, viewID, playerIndex);
		} else {
			// On a client, the same RPC is re-sent to the server, which then takes the branch
			// above.
			m_netView.RPC("SpawnVehicle", RPCMode.Server, viewID);
		}
	}

	// called on all clients
	[RPC] public void ClientSpawnVehicle(NetworkViewID viewID, int playerIndex) {		
		FinishLine finishLine = FinishLine.Get();
		Vector3 startPos = finishLine.transform.position;
		Quaternion startRot = finishLine.transform.rotation;

		GameObject vehicle;
		if (viewID.isMine) {
			Vehicle localVehicle = VehicleFactory.Create(VehicleFactory.Type.Default, playerIndex, playerIndex, startPos, startRot);
			vehicle = localVehicle.gameObject;
			GameObject cam = Instantiate(FinishLine.Get().DynamicCamera) as GameObject;
			DynamicCamera cameraScript = cam.GetComponent<DynamicCamera>();
			// Removes the scene's default camera so only the new dynamic camera follows the local
			// vehicle.
			Destroy(GameObject.FindWithTag("MainCamera"));
			cameraScript.TrackObject(localVehicle, true);
		} else {
			vehicle = VehicleFactory.CreateGhost(playerIndex, playerIndex, startPos, startRot).gameObject;
		}

		NetworkView netView = vehicle.AddComponent<NetworkView>();
		// Reusing the sender's view ID links this vehicle's view across all machines.
		netView.viewID = viewID;
		netView.stateSynchronization = NetworkStateSynchronization.Unreliable;

		if (viewID.isMine) {
			Vehicle vehicleScript = vehicle.GetComponent<Vehicle>();
			
			// A vehicle owned by the server is driven by AI. A client's own vehicle gets player
			// input instead.
			if (Network.isServer) {
				VehicleFactory.AddAIController(vehicleScript, AIDifficulty.Hard, false);
			} else {
				VehicleController vc = vehicle.AddComponent<VehicleController>();
				vc.buttonName = "Grapple0";
			}

			// The owner's observed component sends its state, and the ghost on each other machine
			// receives it through RemoteNetworkGhost.
			netView.observed = vehicle.AddComponent<LocalNetworkGhost>();
		} else {
			netView.observed = vehicle.AddComponent<RemoteNetworkGhost>();
		}
	}
}
