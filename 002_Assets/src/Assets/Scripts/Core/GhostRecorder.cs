/*
 * Records the vehicle into a bit stream that GhostPlayer reads back. Vehicle events raised between
 * physics steps only set latched fields. Each FixedUpdate packs those latches into a bitfield,
 * writes it only when it differs from the last one written, writes each active event's payload and
 * clears the latches. Rotation, position and grapple force go through a GhostEncoder on even steps
 * only. BeginRecord writes the header and starts recording, and the write order here must match
 * the read order in GhostPlayer.
 */
using UnityEngine;
using System.IO;

public class GhostRecorder : MonoBehaviour {

	public const int c_initialBufferSize = 65536;
	
	Rigidbody m_rigidbody;
	Vehicle m_vehicle;
	
	bool m_record;
	int m_numFrames;
	
	BitOutputStream m_bitStream;
	GhostEncoder m_ghostEncoder;
	
	bool m_onLapEvent;
	bool m_onBoostEvent;
	bool m_onDeployMiniReward;
	bool m_onDropMiniReward;
	bool m_onCollectMiniReward;
	bool m_onDeathEvent;
	bool m_onShieldEvent;
	float m_lapTime;
	
	/// <summary>
	/// -1 means no pickup this step; an index of 0 or more acts as both the flag and the payload.
	/// </summary>
	int m_onPickupIndex = -1;
	
	int m_onObstacleHitIndex = -1;
	
	/// <summary>
	/// The last packed bitfield written. Starting it at 0 lines up with the player's default
	/// previous frame.
	/// </summary>
	uint m_lastBitfield;
	
	int m_numVehicleCollisions;
	GhostSerialisation.VehicleCollisionParams[] m_vehicleCollisionParams = new GhostSerialisation.VehicleCollisionParams[GhostSerialisation.c_maxVehicleCollisionEvents];
	bool m_onTrackCollision;
	bool m_onSurroundCollision;
	bool m_onSurroundCollision_IsMajor;
	
	public string m_saveFile = "TestRecording.bytes";
	/// <summary>
	/// When positive, recording starts in Start, and the stream is saved to m_saveFile after this
	/// many fixed steps.
	/// </summary>
	public int m_saveAfter = 0;

	void Awake()
	{
		m_rigidbody = rigidbody;
		m_vehicle = GetComponent<Vehicle>();
		
		// Handlers only latch values; FixedUpdate consumes and clears them on the next step.
		m_vehicle.OnLapEvent                += OnLapEvent;
		m_vehicle.OnBoostEvent				+= OnBoostEvent;
		m_vehicle.OnDeployMiniReward		+= OnDeployMiniReward;
		m_vehicle.OnDropMiniReward			+= OnDropMiniReward;
		m_vehicle.OnCollectMiniReward		+= OnCollectMiniReward;
		m_vehicle.OnPickupEvent             += OnPickup;
		m_vehicle.OnObstacleHitEvent        += OnObstacleHit;
		m_vehicle.OnSurroundCollisionEvent	+= OnSurroundCollision;
		m_vehicle.OnTrackCollisionEvent		+= OnTrackCollision;
		m_vehicle.OnVehicleCollisionEvent	+= OnVehicleCollision;
		m_vehicle.OnDeathEvent				+= OnDeathEvent;
		m_vehicle.OnShieldEvent				+= OnShield;
	}
	
	void OnDestroy()
	{
		m_vehicle.OnLapEvent				-= OnLapEvent;
		m_vehicle.OnBoostEvent				-= OnBoostEvent;
		m_vehicle.OnDeployMiniReward		-= OnDeployMiniReward;
		m_vehicle.OnDropMiniReward			-= OnDropMiniReward;
		m_vehicle.OnCollectMiniReward		-= OnCollectMiniReward;
		m_vehicle.OnPickupEvent             -= OnPickup;
		m_vehicle.OnObstacleHitEvent        -= OnObstacleHit;
		m_vehicle.OnSurroundCollisionEvent	-= OnSurroundCollision;
		m_vehicle.OnTrackCollisionEvent		-= OnTrackCollision;
		m_vehicle.OnVehicleCollisionEvent	-= OnVehicleCollision;
		m_vehicle.OnDeathEvent				-= OnDeathEvent;
		m_vehicle.OnShieldEvent				-= OnShield;
	}
	
	void Start()
	{
		if(m_saveAfter > 0)
		{
			BeginRecord();
		}
	}
	
	public void BeginRecord()
	{
		m_record = true;
		m_numFrames = 0;
		m_lastBitfield = 0;
		m_onPickupIndex = -1;
		m_onObstacleHitIndex = -1;
		
		m_bitStream = new BitOutputStream(16384);
		// This header is what marks the stream as versioned; GhostPlayer reads version 1 from it.
		m_bitStream.Write((uint)(8192 - 128 + 1), 13);
		// The reset means the first sample is coded against identity rotation and zero positions,
		// as the player's reset encoder expects.
		m_ghostEncoder.Reset();
	}
	
	public void EndRecordIn(float _time)
	{
		// Invoke looks the method up by name, so the string must stay equal to EndRecord's name.
		Invoke("EndRecord", _time);
	}
	
	public void EndRecord()
	{
		m_record = false;
	}
	
	/// <summary>
	/// Converts to byte array.
	/// </summary>
	/// <returns>
	/// An array of bytes.
	/// </returns>
	public byte[] ToByteArray()
	{
        // Returns null before the first BeginRecord.
        return m_bitStream != null ? m_bitStream.ToByteArray() : null;
	}

	void FixedUpdate()
	{
		if(!m_record) return;
		
		GhostSerialisation.Bitfields bitfields;
		bitfields = new GhostSerialisation.Bitfields();
		GrapplePoint grapplePoint = m_vehicle.GrapplePoint;
		// -1 stands for no grapple point; the player maps negative indices back to null.
		bitfields.grapplePointIndex = (grapplePoint != null) ? grapplePoint.Index : -1;
		bitfields.trackSplineIndex = GhostSerialisation.ToTrackSplineIndex(m_vehicle.CurrentTrackSpline, m_vehicle.CurrentTrackHub);
		bitfields.waypoint = m_vehicle.LastWaypoint;
		bitfields.onLapEvent = m_onLapEvent;
		bitfields.onBoostEvent = m_onBoostEvent;
		bitfields.onDeployMiniReward = m_onDeployMiniReward;
		bitfields.onDropMiniReward = m_onDropMiniReward;
		bitfields.onCollectMiniReward = m_onCollectMiniReward;
		bitfields.onPickupEvent = m_onPickupIndex >= 0;
		bitfields.onObstacleHit = m_onObstacleHitIndex >= 0;
		bitfields.onSurroundCollision = m_onSurroundCollision;
		bitfields.onTrackCollision	= m_onTrackCollision;
		bitfields.onVehicleCollision = m_numVehicleCollisions > 0;
		bitfields.onDeathEvent = m_onDeathEvent;
		bitfields.onShieldEvent = m_onShieldEvent;
		// Event flags are inside the bitfield, so steps where events start or stop rewrite it,
		// while a quiet stretch costs one bit per step.
		bool hasBitfield = m_lastBitfield != bitfields.packed;
		
		m_bitStream.Write(hasBitfield);
		if(hasBitfield)
		{
			// The width must match GhostPlayer's bitfield width for the version written in the
			// header.
			m_bitStream.Write(bitfields.packed, 23);
			m_lastBitfield = bitfields.packed;
		}
			
		// The payload order must match GhostPlayer.ReadPerFrameData.
		if(m_onLapEvent)
		{
			m_onLapEvent = false;
			m_bitStream.Write(m_lapTime);
		}
		if(m_onPickupIndex >= 0)
		{
			m_bitStream.Write(m_onPickupIndex, 8);
			m_onPickupIndex = -1;
		}
		if(m_onObstacleHitIndex >= 0)
		{
			m_bitStream.Write(m_onObstacleHitIndex, 8);
			m_onObstacleHitIndex = -1;
		}
		if(m_onSurroundCollision)
		{
			m_bitStream.Write(m_onSurroundCollision_IsMajor);
			m_onSurroundCollision = false;
			m_onSurroundCollision_IsMajor = false;
		}
		if(m_numVehicleCollisions > 0)
		{
			// The count is stored minus one, in two bits.
			m_bitStream.Write((uint)(m_numVehicleCollisions - 1), 2);
			for(int i = 0; i != m_numVehicleCollisions; ++i)
			{
				m_bitStream.Write(m_vehicleCollisionParams[i].point.x);
				m_bitStream.Write(m_vehicleCollisionParams[i].point.y);
				m_bitStream.Write(m_vehicleCollisionParams[i].point.z);
				m_bitStream.Write(m_vehicleCollisionParams[i].normal.x);
				m_bitStream.Write(m_vehicleCollisionParams[i].normal.y);
				m_bitStream.Write(m_vehicleCollisionParams[i].normal.z);
				m_bitStream.Write(m_vehicleCollisionParams[i].velocity.x);
				m_bitStream.Write(m_vehicleCollisionParams[i].velocity.y);
				m_bitStream.Write(m_vehicleCollisionParams[i].velocity.z);
				m_bitStream.Write(m_vehicleCollisionParams[i].isMajor);
				m_bitStream.Write(m_vehicleCollisionParams[i].playAudio);
			}
			m_numVehicleCollisions = 0;
		}
		
		// Flags with no payload are cleared only after being packed above.
		m_onBoostEvent = false;
		m_onDeployMiniReward = false;
		m_onDropMiniReward = false;
		m_onCollectMiniReward = false;
		m_onTrackCollision = false;
		m_onDeathEvent = false;
		m_onShieldEvent = false;
		
		// Sampling happens on even steps, and the player interpolates the odd ones.
		if((m_numFrames & 1) == 0)
		{
			// Only sample every second frame for the remaining values
			m_ghostEncoder.WriteRotation(m_bitStream, m_rigidbody.rotation);
			m_ghostEncoder.WritePosition(m_bitStream, m_rigidbody.position);
			// A grapple force is written only when there is a grapple point; otherwise the
			// encoder's force is zeroed so the next grapple starts from 0, which the player
			// mirrors.
			if(grapplePoint != null)
			{
				m_ghostEncoder.WriteGrappleForce(m_bitStream, m_vehicle.GrappleForce);
			}
			else
			{
				m_ghostEncoder.ResetGrappleForce();
			}
		}
		
		m_numFrames++;
		
		if(m_saveAfter > 0)
		{
			m_saveAfter--;
			// Once the countdown reaches zero, recording stops and the whole stream is written out
			// once.
			if(m_saveAfter == 0)
			{
				EndRecord();
				// FileMode.Create overwrites any existing file.
				using(FileStream fileStream = File.Open(m_saveFile, FileMode.Create, FileAccess.Write))
				{
					byte[] bytes = ToByteArray();
					fileStream.Write(bytes, 0, bytes.Length);
				}
			}
		}
	}
	
	void OnLapEvent(Vehicle _vehicle, float _lapTime)
	{
		m_lapTime = _lapTime;
		m_onLapEvent = true;
	}
	
	void OnBoostEvent()
	{
		m_onBoostEvent = true;
	}
		
	void OnDeployMiniReward(bool _depleteAll)
	{
		m_onDeployMiniReward = true;
		// Deploy stores depleteAll in the drop flag, which the player passes into its deploy
		// event.
		m_onDropMiniReward = _depleteAll;
	}
	
	void OnDropMiniReward()
	{
		m_onDropMiniReward = true;
	}
	
	void OnCollectMiniReward()
	{
		m_onCollectMiniReward = true;
	}
	
	void OnPickup(int _index)
	{
		// Only the last pickup in a step is kept, and the same holds for obstacle hits.
		m_onPickupIndex = _index;
	}
	
	void OnObstacleHit(TrackObstacle _obstacle)
	{
		m_onObstacleHitIndex = _obstacle.Index;
	}
	
	void OnVehicleCollision(Vector3 point, Vector3 normal, Vector3 velocity, bool isMajor, bool playAudio)
	{
		// Collisions beyond the maximum within one step are dropped.
		if(m_numVehicleCollisions < GhostSerialisation.c_maxVehicleCollisionEvents)
		{
			int index = m_numVehicleCollisions++;
			m_vehicleCollisionParams[index].point = point;
			m_vehicleCollisionParams[index].normal = normal;
			m_vehicleCollisionParams[index].velocity = velocity;
			m_vehicleCollisionParams[index].isMajor = isMajor;
			m_vehicleCollisionParams[index].playAudio = playAudio;
		}
	}
	
	void OnSurroundCollision(bool isMajor)
	{
		m_onSurroundCollision = true;
		// Several surround collisions in one step merge into one event, which is major if any of
		// them was.
		m_onSurroundCollision_IsMajor |= isMajor;
	}
	
	void OnTrackCollision()
	{
		m_onTrackCollision = true;
	}
	
	void OnDeathEvent(GameObject go)
	{
		m_onDeathEvent = true;
		FixedUpdate(); // Death may have destroyed the object. Capture could be missed.
		// Of two consecutive steps one is even, so a pose sample is written after the death flag.
		FixedUpdate();
	}
	
	void OnShield()
	{
		m_onShieldEvent = true;
	}
}
