/*
 * Tracks connected players on the host and gives each one a player index from a 32-bit occupancy
 * mask. AllocatePlayer claims the lowest clear bit and records the owner and view ID.
 * OnPlayerDisconnected frees every entry belonging to that player, removes their buffered RPCs and
 * destroys their network objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class NetworkServer : MonoBehaviour {
	struct Player {
		public NetworkPlayer player;
		public NetworkViewID clientViewID;
		public int index;
	};

	int m_playerMask = 0;
	List<Player> m_players = new List<Player>();

	public int AllocatePlayer(NetworkViewID clientViewID) {
		int playerIndex = BitUtils.LowestZeroBitIndex(m_playerMask);
		m_playerMask |= 1 << (playerIndex & 31);

		Player playerDesc;
		playerDesc.player = clientViewID.owner;
		playerDesc.index = playerIndex;
		playerDesc.clientViewID = clientViewID;
		m_players.Add(playerDesc);

		return playerIndex;
	}

	public void OnPlayerDisconnected(NetworkPlayer player) {
		Debug.Log("Player disconnected from " + player.ipAddress + ":" + player.port);

		// Iterating backwards keeps the remaining indices valid while RemoveAt shifts later
		// entries down.
		for (int i = m_players.Count; i-- > 0; ) {
			if (m_players[i].player == player) {
				Network.RemoveRPCs(m_players[i].clientViewID);
				m_playerMask &= ~(1 << (m_players[i].index & 31));
				m_players.RemoveAt(i);
			}
		}

		Network.RemoveRPCs(player);
		Network.DestroyPlayerObjects(player);
	}
}
