/*
 * Replays a recorded ghost stream on a GhostVehicle, one recorded step per fixed step. Play checks
 * the header, resets the decoder, and reads the first frame's event data and first pose sample.
 * Each FixedUpdate then reads one more frame of event data, so events, grapple and track state are
 * applied one frame behind what was read. Poses were sampled on every second step, so odd steps
 * read a new sample and show the midpoint of the last two, while even steps show the latest
 * sample. Any IndexOutOfRangeException during playback ends it with a repeated frame.
 */
using UnityEngine;
using System;

public class GhostPlayer : MonoBehaviour
{
	public GhostPlayer()
	{
	}

	public bool Play(byte[] data)
	{
		m_bitStream = new BitInputStream(data);
		
		// The recorder writes 8192-128+1 here: the top six of the 13 bits being set marks a
		// versioned stream, and the low seven bits then give version 1.
		uint checkBits = m_bitStream.ReadUInt(13);
		if((checkBits & 8064) == 8064)
		{
			m_version = (int)checkBits & ~8064;
		}
		else
		{
			// If we dont have this bit pattern at the start, then this is an un-versioned file.
			m_bitStream.Reset();
			// The version selects the bitfield width used in ReadPerFrameData.
			m_version = 0;
		}

		// Reset
		m_numFrames = 0;
		// Both buffers start fresh, so a first frame without a bitfield inherits default values;
		// this matches the recorder's starting last bitfield of 0.
		m_currFrameData = new PerFrameData();
		m_nextFrameData = new PerFrameData();
		m_ghostEncoder.Reset();
		
		try
		{
			// Reads the first frame's data and the sample written with it, which primes
			// m_nextFrameData, m_rotation1 and m_position1 for the first FixedUpdate.
			ReadPerFrameData();
			ReadSubSampledData(true);
			return true;
		}
		catch(System.IndexOutOfRangeException)
		{
			m_bitStream = null;
			return false;
		}
	}
	
	public void Stop()
	{
		// The vehicle holds its last frame, and the null stream stops FixedUpdate from reading
		// further.
		m_vehicle.RepeatFrame();
		m_bitStream = null;
	}
	
	void Start()
	{
		m_vehicle = GetComponent<GhostVehicle>();
		// Samples are two fixed steps apart, so this is 1/(2*dt); with dt 0.02 it is 25, and a 1
		// unit move between samples gives 25 units per second.
		m_rcpDeltaTime = 0.5f/Time.fixedDeltaTime;
	}
	
	private void ReadPerFrameData()
	{
		// The two buffers are swapped rather than reallocated: what was read last step becomes
		// current, and the old current buffer is overwritten.
		PerFrameData temp = m_currFrameData;
		m_currFrameData = m_nextFrameData;
		m_nextFrameData = temp;

		// Needed every time
		bool hasBitfield = m_bitStream.ReadBool();
		// The recorder writes the bitfield only when it changed, so otherwise every flag and
		// looked-up object carries over. Because event flags live in the bitfield, a repeated
		// event still has its payload below.
		if(hasBitfield)
		{
			m_nextFrameData.bitfields.packed = m_bitStream.ReadUInt(GhostSerialisation.Bitfields.c_numBitsToRead[m_version]);
			
			int grapplePointIndex = m_nextFrameData.bitfields.grapplePointIndex;
			// A negative index means there is no grapple point.
			m_nextFrameData.grapplePoint = (grapplePointIndex >= 0) ? IndexedMonoBehaviour<GrapplePoint>.All[grapplePointIndex] : null;

			GhostSerialisation.FromTrackSplineIndex(out m_nextFrameData.trackSpline, out m_nextFrameData.trackHub, m_nextFrameData.bitfields.trackSplineIndex);
		}
		else
		{
			m_nextFrameData.bitfields.packed = m_currFrameData.bitfields.packed;
			m_nextFrameData.grapplePoint = m_currFrameData.grapplePoint;
			m_nextFrameData.trackSpline = m_currFrameData.trackSpline;
			m_nextFrameData.trackHub = m_currFrameData.trackHub;
		}

		// Payloads follow in the recorder's write order: lap time, pickup, obstacle, surround,
		// then vehicle collisions. Changing either side alone would desynchronise the stream.
		if(m_nextFrameData.bitfields.onLapEvent)
		{
			m_nextFrameData.lapTime = m_bitStream.ReadFloat();
		}
		if(m_nextFrameData.bitfields.onPickupEvent)
		{
			m_nextFrameData.onPickupIndex = m_bitStream.ReadInt(8);
		}
		if(m_nextFrameData.bitfields.onObstacleHit)
		{
			m_nextFrameData.onObstacleHitIndex = m_bitStream.ReadInt(8);
		}
		if(m_nextFrameData.bitfields.onSurroundCollision)
		{
			m_nextFrameData.onSurroundCollision_IsMajor = m_bitStream.ReadBool();
		}
		// The count is cleared on every frame because it is only read when the flag is set.
		m_nextFrameData.numVehicleCollisions = 0;
		if(m_nextFrameData.bitfields.onVehicleCollision)
		{
			// Two bits hold the count minus one, giving 1 to 4 collisions.
			int numVehicleCollisions = (int)m_bitStream.ReadUInt(2) + 1;
			m_nextFrameData.numVehicleCollisions = numVehicleCollisions;
			for(int i = 0; i != numVehicleCollisions; ++i)
			{
				m_nextFrameData.vehicleCollisionParams[i].point.x = m_bitStream.ReadFloat();
				m_nextFrameData.vehicleCollisionParams[i].point.y = m_bitStream.ReadFloat();
				m_nextFrameData.vehicleCollisionParams[i].point.z = m_bitStream.ReadFloat();
				m_nextFrameData.vehicleCollisionParams[i].normal.x = m_bitStream.ReadFloat();
				m_nextFrameData.vehicleCollisionParams[i].normal.y = m_bitStream.ReadFloat();
				m_nextFrameData.vehicleCollisionParams[i].normal.z = m_bitStream.ReadFloat();
				m_nextFrameData.vehicleCollisionParams[i].velocity.x = m_bitStream.ReadFloat();
				m_nextFrameData.vehicleCollisionParams[i].velocity.y = m_bitStream.ReadFloat();
				m_nextFrameData.vehicleCollisionParams[i].velocity.z = m_bitStream.ReadFloat();
				m_nextFrameData.vehicleCollisionParams[i].isMajor = m_bitStream.ReadBool();
				m_nextFrameData.vehicleCollisionParams[i].playAudio = m_bitStream.ReadBool();
			}
		}
	}
	
	private void ReadSubSampledData(bool _isFirst)
	{
		if(!_isFirst)
		{
			// The latest sample moves to the older slot before the new one is read.
			m_position0		 = m_position1;
			m_rotation0		 = m_rotation1;
			m_grappleForce0  = m_grappleForce1;
		}
		
		m_rotation1 = m_ghostEncoder.ReadRotation(m_bitStream);
		m_position1 = m_ghostEncoder.ReadPosition(m_bitStream);

		// This checks the next frame's data because the sample being read was written on the step
		// that data belongs to. With no grapple point the recorder wrote no force and reset its
		// encoder, so the reader does the same.
		if(m_nextFrameData.grapplePoint != null)
		{
			m_grappleForce1 = m_ghostEncoder.ReadGrappleForce(m_bitStream);
		}
		else
		{
			m_ghostEncoder.ResetGrappleForce();
			m_grappleForce1 = 0.0f;
		}

		if(_isFirst)
		{
			// On the first sample both slots hold the same value, so the velocity starts at zero.
			m_position0		= m_position1;
			m_rotation0		= m_rotation1;
			m_grappleForce0 = m_grappleForce1;
		}
		
		m_velocity = (m_position1 - m_position0) * m_rcpDeltaTime;
	}

	void FixedUpdate()
	{
		if(m_bitStream != null)
		{
			try
			{
				ReadPerFrameData();
				
				// Frame 0 shows the sample read in Play. Frame 1 reads the sample from recorded
				// step 2 and shows its midpoint with sample 0. Frame 2 shows sample 2 again, and
				// so on.
				if((m_numFrames & 1) == 1)
				{
					ReadSubSampledData(false);

					m_vehicle.NewFrame(	Vector3.Lerp(m_position0, m_position1, 0.5f),
										Quaternion.Lerp(m_rotation0, m_rotation1, 0.5f),
										m_velocity,
										m_currFrameData.grapplePoint,
										(m_currFrameData.grapplePoint != null) ? Mathf.Lerp(m_grappleForce0, m_grappleForce1, 0.5f) : 0.0f,
										m_currFrameData.trackSpline,
										m_currFrameData.trackHub,
										m_currFrameData.bitfields.waypoint,
										false);
				}
				else
				{
					// The last argument is true only on the first played frame.
					m_vehicle.NewFrame(	m_position1,
										m_rotation1,
										m_velocity,
										m_currFrameData.grapplePoint,
										m_grappleForce1,
										m_currFrameData.trackSpline,
										m_currFrameData.trackHub,
										m_currFrameData.bitfields.waypoint,
										m_numFrames == 0);
				}

				if(m_currFrameData.bitfields.onLapEvent)
				{
					m_vehicle.SendLapEvent(m_currFrameData.lapTime);
				}
				if(m_currFrameData.bitfields.onBoostEvent)
				{
					m_vehicle.SendBoostEvent();
				}
				if(m_currFrameData.bitfields.onCollectMiniReward)
				{
					m_vehicle.SendCollectMiniRewardEvent();
				}
				if(m_currFrameData.bitfields.onDeployMiniReward)
				{
					// The deploy event carries the drop flag itself, so a separate drop event is
					// sent only when there was no deploy.
					m_vehicle.SendDeployMiniRewardEvent(m_currFrameData.bitfields.onDropMiniReward);
				}
				else if(m_currFrameData.bitfields.onDropMiniReward)
				{
					m_vehicle.SendDropMiniRewardEvent();
				}
				if(m_currFrameData.bitfields.onPickupEvent)
				{
					PickupManager pickupManager = PickupManager.Get;
					if(pickupManager != null)
					{
						pickupManager.TriggerCollection(m_currFrameData.onPickupIndex);
					}
				}
				if(m_currFrameData.bitfields.onObstacleHit)
				{
					IndexedMonoBehaviour<TrackObstacle>.All[m_currFrameData.onObstacleHitIndex].TriggerCollision(m_vehicle);
				}
				if(m_currFrameData.bitfields.onSurroundCollision)
				{
					m_vehicle.SendSurroundCollisionEvent(m_currFrameData.onSurroundCollision_IsMajor);
				}
				if(m_currFrameData.bitfields.onTrackCollision)
				{
					m_vehicle.SendTrackCollisionEvent();
				}
				for(int i = 0; i != m_currFrameData.numVehicleCollisions; ++i)
				{
					m_vehicle.SendVehicleCollisionEvent(	m_currFrameData.vehicleCollisionParams[i].point,
															m_currFrameData.vehicleCollisionParams[i].normal,
															m_currFrameData.vehicleCollisionParams[i].velocity,
															m_currFrameData.vehicleCollisionParams[i].isMajor,
															m_currFrameData.vehicleCollisionParams[i].playAudio);
				}
				if(m_currFrameData.bitfields.onShieldEvent)
				{
					m_vehicle.SendShieldEvent();
				}
				if(m_currFrameData.bitfields.onDeathEvent)
				{
					m_vehicle.SendDeathEvent();
				}

				m_numFrames++;

			}
			catch(System.IndexOutOfRangeException)
			{
				// An IndexOutOfRangeException while reading or applying a frame ends playback the
				// same way Stop does.
				m_vehicle.RepeatFrame();
				m_bitStream = null;
			}
		}
	}
	
	/// <summary>
	/// Holds one frame's decoded flags and payloads. Two instances are swapped every frame, and the
	/// collision array is sized once to the maximum event count.
	/// </summary>
	private class PerFrameData
	{
		public GrapplePoint						grapplePoint;
		public TrackSpline						trackSpline;
		public TrackHub							trackHub;
		
		public GhostSerialisation.Bitfields		bitfields;

		public float							lapTime;

		public int								onPickupIndex;

		public int								onObstacleHitIndex;
		
		public bool								onSurroundCollision_IsMajor;
		
		public int								numVehicleCollisions;
		
		public GhostSerialisation.VehicleCollisionParams[]	vehicleCollisionParams = new GhostSerialisation.VehicleCollisionParams[GhostSerialisation.c_maxVehicleCollisionEvents];
	};

	private BitInputStream m_bitStream;
	/// <summary>
	/// This decoder state must advance exactly as the recorder's encoder did, one read for each
	/// write.
	/// </summary>
	private GhostEncoder m_ghostEncoder;
	
	private float m_rcpDeltaTime;
	
	private GhostVehicle m_vehicle;
	
	private int m_numFrames;

	private int m_version;

	/// <summary>
	/// Slot 0 holds the previous sample and slot 1 the latest; odd frames show the midpoint between
	/// them.
	/// </summary>
	private Vector3 m_position0;
	private Vector3 m_position1;
	private Quaternion m_rotation0;
	private Quaternion m_rotation1;
	
	private float m_grappleForce0;
	private float m_grappleForce1;
	
	private Vector3 m_velocity;

	private PerFrameData m_nextFrameData;
	private PerFrameData m_currFrameData;
};
