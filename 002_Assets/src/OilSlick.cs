/*
 * Trigger volume that passes itself to a vehicle when a collider whose root object has a
 * PhysicsVehicle enters. If a bank and visuals exist, it also plays a random clip scaled by the
 * vehicle's volume.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class OilSlick : MonoBehaviour {
	
	private AudioPlayer m_audioPlayer;
	
	public AudioBank m_audioBank;
	public float m_time;
	
	void Awake() {
		m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
	}
	
	void OnTriggerEnter(Collider collider) {
		PhysicsVehicle vehicle = collider.transform.root.GetComponent<PhysicsVehicle>();
		if (vehicle != null) {
			vehicle.OilSlick(this);
			if (m_audioBank != null && vehicle.Visuals != null) {
				m_audioPlayer.PlayRandomClip(m_audioBank, vehicle.Visuals.VolumeScale, 1.0f);
			}
		}
	}
}
