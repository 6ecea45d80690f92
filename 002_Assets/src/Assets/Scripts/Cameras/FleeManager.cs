/*
 * Runs a last-vehicle-standing mode on the RaceManager tagged RaceControl. At race launch it takes
 * the racer count, subscribes to every vehicle's death and broadcasts FleeManager_Go. Each death
 * reports that vehicle finished with the remaining count. Once one vehicle is left, it broadcasts
 * FleeManager_StopPursuit, finishes every surviving vehicle with 0 and sets the handbrake on
 * physics vehicles.
 */
using UnityEngine;
using System;

[AddComponentMenu("Gameplay/Flee/Manager")]
public class FleeManager : MonoBehaviour
{
	private RaceManager m_raceManager;
	private int         m_numVehiclesLeft;
	private int         m_numDead;	
	
	public bool m_displayTimer;
	
	// Use this for initialization
	void Start ()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent += OnRaceStart;
			
			m_raceManager.EnableTimer = m_displayTimer;
		}
	}
	
	void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent -= OnRaceStart;
		}
	}
	
	private void OnRaceStart(object _sender, EventArgs _args)
	{
		m_numVehiclesLeft = m_raceManager.NumRacers;
		
		for(int i = 0; i < m_raceManager.NumRacers; ++i)
		{
			Vehicle v = m_raceManager.GetVehicle(i);
			
			v.OnDeathEvent += OnVehicleDeath;
		}
		
		BroadcastMessage("FleeManager_Go");
	}
	
	private void OnVehicleDeath(GameObject _vehicleGO)
	{
		// The count drops before the report, so with 4 racers the first death reports 3, and the
		// third death leaves one survivor.
		m_numVehiclesLeft--;
		int index = m_raceManager.GetVehicleIndex(_vehicleGO);
		
		m_raceManager.VehicleFinished(index, m_numVehiclesLeft);
		
		if (m_numVehiclesLeft == 1)
		{
			// if only 1 vehicle left, then tell the player(s) that the pursuit is over
			BroadcastMessage("FleeManager_StopPursuit");
			
			for(int i = 0; i < m_raceManager.NumRacers; i++)
			{
				Vehicle vehicle = m_raceManager.GetVehicle(i);
				if (!vehicle.IsDead)
				{
					m_raceManager.VehicleFinished(i, 0);
					PhysicsVehicle pv = vehicle as PhysicsVehicle;
					if (pv != null)
					{
						pv.HandbrakeOn = true;
					}
				}
			}
		}
	}
	
	private void OnCollected()
	{
		BroadcastMessage("OnRespite", SendMessageOptions.RequireReceiver);
	}
}
