/*
 * Sends the local vehicle's state on each network serialization tick: a frame counter advanced
 * once per physics step, rigidbody position and rotation, grapple point and track spline indices,
 * then grapple force only when a grapple point is attached. RemoteNetworkGhost reads these fields
 * in this same order, so changing one side means changing the other.
 */
using UnityEngine;

public class LocalNetworkGhost : MonoBehaviour {

	Rigidbody m_rigidbody;
	Vehicle m_vehicle;
	int m_frameIndex;

	void Awake() {
		m_rigidbody = rigidbody;
		m_vehicle = GetComponent<Vehicle>();
	}

	void FixedUpdate() {
		m_frameIndex++;
	}

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
		stream.Serialize(ref m_frameIndex);

		GhostSerialisation.Position position = m_rigidbody.position;
		stream.Serialize(ref position.x);
		stream.Serialize(ref position.y);
		stream.Serialize(ref position.z);

		GhostSerialisation.Rotation rotation = m_rigidbody.rotation;
		stream.Serialize(ref rotation.x);
		stream.Serialize(ref rotation.y);
		stream.Serialize(ref rotation.z);

		// -1 means no grapple point is attached; the receiver checks this sign to decide whether a
		// grapple force follows.
		short grapplePointIndex = (short)(m_vehicle.GrapplePoint != null ? m_vehicle.GrapplePoint.Index : -1);
		stream.Serialize(ref grapplePointIndex);

		short trackSplineIndex = (short)GhostSerialisation.ToTrackSplineIndex(m_vehicle.CurrentTrackSpline, m_vehicle.CurrentTrackHub);
		stream.Serialize(ref trackSplineIndex);

		if (grapplePointIndex >= 0) {
			float grappleForce = m_vehicle.GrappleForce;
			stream.Serialize(ref grappleForce);
		}
	}
}
