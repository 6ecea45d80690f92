/*
 * Pulls pickups toward the vehicle. OnEnter records each new pickup once, and every Update moves
 * the trapped records toward the vehicle at a growing speed. OnExit drops only untrapped records,
 * while a pickup's OnCollected event removes its record. With manual activation, Activate starts
 * an active window and then a recharge period, which gate OnEnter and drive Charge.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagnetUpgrade : MonoBehaviour, Vehicle.IUpgrade
{
	/// <summary>
	/// Equality compares only the pickup, so Contains treats two records for the same pickup as
	/// equal whatever their speed or trapped state.
	/// </summary>
	private struct PickupInfo : System.IEquatable<MagnetUpgrade.PickupInfo>
	{
		public Pickup m_pickup;
		public float m_speed;
		public bool m_trapped;

		public PickupInfo(Pickup _pickup)
		{
			m_pickup = _pickup;
			m_speed = 0f;
			m_trapped = false;
		}

		public bool Equals(MagnetUpgrade.PickupInfo _other)
		{
			return m_pickup == _other.m_pickup;
		}
	}

	private float m_activeTimeRemaining;
	private float m_rechargeTimeRemaining;
	private bool m_processing;
	private List<MagnetUpgrade.PickupInfo> m_pickups = new List<MagnetUpgrade.PickupInfo>(32);

	public bool m_manualActivation;
	public float m_startingSpeed = 20f;
	public float m_speedScalar = 2f;
	public float m_activeTime = 3f;
	public float m_rechargeTime = 3f;

	// Use this for initialization
	private void Start ()
	{
	}
	
	// Update is called once per frame
	private void Update ()
	{
		// The timers count down only when manual activation is on.
		if(m_manualActivation == true)
		{
			if(m_activeTimeRemaining > 0f)
			{
				m_activeTimeRemaining -= Time.deltaTime;
			}

			if(m_rechargeTimeRemaining > 0f)
			{
				m_rechargeTimeRemaining -= Time.deltaTime;
			}
		}



		m_processing = true;

		Vector3 vehiclePos = transform.position;
		Vector3 vehicleDir = transform.forward;

		for(int i = 0; i < m_pickups.Count; ++i)
		{
			MagnetUpgrade.PickupInfo pickupInfo = m_pickups[i];
			Transform pickupTransform = pickupInfo.m_pickup.transform;

			Vector3 pickupPos = pickupTransform.position;
			Vector3 pickupDir = (vehiclePos - pickupPos).normalized;

			if(pickupInfo.m_trapped == false)
			{
				float dot = Vector3.Dot(-pickupDir, vehicleDir);
				// A pickup is trapped once it is more than about 26 degrees off the vehicle's
				// forward axis, ahead or behind, since the cosine of 26 degrees is about 0.9.
				if(Mathf.Abs(dot) < 0.9f)
				{
					pickupInfo.m_trapped = true;
					pickupInfo.m_speed = m_startingSpeed;
				}
			}
			
			if(pickupInfo.m_trapped == true)
			{
				pickupPos += pickupDir * (pickupInfo.m_speed * Time.deltaTime);
				pickupTransform.position = pickupPos;
				// Speed grows in proportion to itself: with a scalar of 2 and a 0.1 s frame, 20
				// becomes 24.
				pickupInfo.m_speed += m_speedScalar * pickupInfo.m_speed * Time.deltaTime;
			}

			// PickupInfo is a struct, so the changed copy must be stored back in the list.
			m_pickups[i] = pickupInfo;
		}

		m_processing = false;
	}

	public void OnEnter(Pickup _pickup)
	{
		// Under manual activation, pickups that enter outside the active window are ignored.
		if(m_manualActivation == true && m_activeTimeRemaining <= 0f)
		{
			return;
		}

		MagnetUpgrade.PickupInfo pickupInfo = new MagnetUpgrade.PickupInfo(_pickup);

		if(m_pickups.Contains(pickupInfo) == false)
		{
			_pickup.OnCollected += OnCollected;
			m_pickups.Add(pickupInfo);
		}
	}
	
	public void OnExit(Pickup _pickup)
	{
		// Trapped pickups stay in the list after leaving the trigger.
		int numRemoved = m_pickups.RemoveAll((MagnetUpgrade.PickupInfo elem) => { return elem.m_pickup == _pickup && elem.m_trapped == false; });

		if(numRemoved == 1)
		{
			_pickup.OnCollected -= OnCollected;
		}
	}

	public bool Expended
	{
		get {return false;}
	}

	public bool CanBeActivated
	{
		get { return m_rechargeTimeRemaining <= 0f; }
	}

	public float Charge
	{
		get 
		{
			float charge;

			// With an active time of 3 and a recharge time of 3, the recharge timer starts at 6.
			// After 1 s, Charge is 2/3 and draining. After 4 s, it is 1 - 2/3 = 1/3.
			if(m_rechargeTimeRemaining <= 0f)
			{
				charge = 1f;
			}
			else if(m_activeTimeRemaining > 0f)
			{
				charge = m_activeTimeRemaining / m_activeTime;
			}
			else
			{
				charge = 1f - (m_rechargeTimeRemaining / m_rechargeTime);
			}

			return Mathf.Clamp01(charge); 
		}
	}

	public void Activate()
	{
		m_activeTimeRemaining = m_activeTime;
		m_rechargeTimeRemaining = m_activeTime + m_rechargeTime;
	}

	private void OnCollected(Pickup _pickup)
	{
		m_pickups.RemoveAll((MagnetUpgrade.PickupInfo elem) => { return elem.m_pickup == _pickup; });
	}
}
