/*
 * Packs a vehicle's per-frame ghost state into small fixed-size values and unpacks it again: event
 * flags and small indices share one uint, position and rotation each become three shorts, and the
 * track location becomes one signed int. Each packed type turns back into the Unity value it came
 * from, so any change to a scale or bit layout must be made on both sides.
 */
using UnityEngine;

public static class GhostSerialisation {

	public const int c_numVersionBits = 13;
	public const uint c_versionTag = 8064u;
	public const uint c_version = 8065u;
	public const int c_maxVehicleCollisionEvents = 4;

	public static TrackHub s_theTrackHub;
	public static TrackSpline s_theTrackSpline = null;

	/// <summary>
	/// Encodes "on spline", "on hub" or "neither" in one int: a spline gives Index+1 (Index 2 gives
	/// 3), a hub gives -(Index+1) (Index 0 gives -1), and neither gives 0. If both are given, the
	/// spline wins.
	/// </summary>
	public static int ToTrackSplineIndex(TrackSpline ts, TrackHub th) {
		int index = 0;
		if (ts != null) {
			index = ts.Index + 1;
		} else if (th != null) {
			index = -(th.Index + 1);
		}
		return index;
	}

	/// <summary>
	/// Inverse of ToTrackSplineIndex: a positive value picks a spline, a negative one picks a hub,
	/// and 0 sets both outputs to null.
	/// </summary>
	public static void FromTrackSplineIndex(out TrackSpline ts, out TrackHub th, int trackSplineIndex) {
		ts = trackSplineIndex > 0 ? TrackSpline.All[trackSplineIndex - 1] : null;
		th = trackSplineIndex < 0 ? TrackHub.All[-trackSplineIndex - 1] : null;
	}

	public struct Bitfields {
		/// <summary>
		/// Matches the highest used bit, 22 (onShieldEvent), plus one.
		/// </summary>
		public const uint c_numBitsToWrite = 23u;

		public uint packed;

		public static uint[] c_numBitsToRead = new uint[] { 13u, 23u };

		public int grapplePointIndex {
			// Bits 0-3, stored with +1 so -1 becomes 0, which gives a range of -1 to 14. The
			// setter does not mask the value, so it must stay in that range or it will overwrite
			// neighbouring fields.
			get { return (int)(packed & 0xFu) - 1; }
			set { packed = (packed & ~0xFu) | (uint)(value + 1); }
		}

		public int trackSplineIndex {
			// Bits 4-6, stored with +3, which gives a range of -3 to 4.
			get { return (int)((packed & 0x70u) >> 4) - 3; }
			set { packed = (packed & ~0x70u) | (uint)((value + 3) << 4); }
		}

		public bool onLapEvent {
			// Bit 7. Bits 12-22 below are further single-bit event flags set and cleared the same
			// way.
			get { return (packed & 0x80u) != 0u; }
			set { packed = value ? packed | 0x80u : packed & ~0x80u; }
		}

		public int waypoint {
			// Bits 8-11, stored with +2, which gives a range of -2 to 13.
			get { return (int)((packed & 0xF00u) >> 8) - 2; }
			set { packed = (packed & ~0xF00u) | (uint)((value + 2) << 8); }
		}

		public bool onBoostEvent {
			get { return (packed & 0x1000u) != 0u; }
			set { packed = value ? packed | 0x1000u : packed & ~0x1000u; }
		}

		public bool onDeployMiniReward {
			get { return (packed & 0x2000u) != 0u; }
			set { packed = value ? packed | 0x2000u : packed & ~0x2000u; }
		}

		public bool onDropMiniReward {
			get { return (packed & 0x4000u) != 0u; }
			set { packed = value ? packed | 0x4000u : packed & ~0x4000u; }
		}

		public bool onCollectMiniReward {
			get { return (packed & 0x8000u) != 0u; }
			set { packed = value ? packed | 0x8000u : packed & ~0x8000u; }
		}

		public bool onPickupEvent {
			get { return (packed & 0x10000u) != 0u; }
			set { packed = value ? packed | 0x10000u : packed & ~0x10000u; }
		}

		public bool onObstacleHit {
			get { return (packed & 0x20000u) != 0u; }
			set { packed = value ? packed | 0x20000u : packed & ~0x20000u; }
		}

		public bool onSurroundCollision {
			get { return (packed & 0x40000u) != 0u; }
			set { packed = value ? packed | 0x40000u : packed & ~0x40000u; }
		}

		public bool onTrackCollision {
			get { return (packed & 0x80000u) != 0u; }
			set { packed = value ? packed | 0x80000u : packed & ~0x80000u; }
		}

		public bool onVehicleCollision {
			get { return (packed & 0x100000u) != 0u; }
			set { packed = value ? packed | 0x100000u : packed & ~0x100000u; }
		}

		public bool onDeathEvent {
			get { return (packed & 0x200000u) != 0u; }
			set { packed = value ? packed | 0x200000u : packed & ~0x200000u; }
		}

		public bool onShieldEvent {
			get { return (packed & 0x400000u) != 0u; }
			set { packed = value ? packed | 0x400000u : packed & ~0x400000u; }
		}
	}

	public struct Position {
		/// <summary>
		/// Fixed point with 1/256 unit steps, so each short covers about -128 to +128 units.
		/// </summary>
		const float c_packScale = 256.0f;
		const float c_unpackScale = 0.00390625f;

		public short x;
		public short y;
		public short z;

		public static implicit operator Position(Vector3 v) {
			Position p;
			p.x = (short)(v.x * c_packScale);
			p.y = (short)(v.y * c_packScale);
			p.z = (short)(v.z * c_packScale);
			return p;
		}

		public static implicit operator Vector3(Position p) {
			return new Vector3(p.x * c_unpackScale, p.y * c_unpackScale, p.z * c_unpackScale);
		}
	}

	public struct Rotation {
		/// <summary>
		/// The angle is limited to -180..180 degrees, and 180 times this scale is about 32767, so a
		/// half turn fills the short range.
		/// </summary>
		const float c_packScale = 182.0389f;
		const float c_unpackScale = 0.0054933317f;

		public short x;
		public short y;
		public short z;

		public static implicit operator Rotation(Quaternion q) {
			float angle;
			Vector3 axis;
			q.ToAngleAxis(out angle, out axis);
			// Folds angles above 180 onto the opposite turn so the scaled value stays within
			// ±32767.
			if (angle > 180.0f) {
				angle -= 360.0f;
			}
			axis *= angle * c_packScale;
			// Keeps rounding at exactly ±180 degrees from going past the short range before the
			// cast.
			axis.x = Mathf.Clamp(axis.x, -32767.0f, 32767.0f);
			axis.y = Mathf.Clamp(axis.y, -32767.0f, 32767.0f);
			axis.z = Mathf.Clamp(axis.z, -32767.0f, 32767.0f);

			Rotation r;
			r.x = (short)axis.x;
			r.y = (short)axis.y;
			r.z = (short)axis.z;
			return r;
		}

		public static implicit operator Quaternion(Rotation r) {
			Vector3 axis = new Vector3(r.x, r.y, r.z);
			Quaternion q = Quaternion.identity;
			float angle = axis.magnitude;
			// A zero vector means no rotation. This check also avoids dividing by a zero length.
			if (angle > 0.0f) {
				axis /= angle;
				angle *= c_unpackScale;
				q = Quaternion.AngleAxis(angle, axis);
			}
			return q;
		}
	}

	public struct VehicleCollisionParams {
		public Vector3 point;
		public Vector3 normal;
		public Vector3 velocity;
		public bool isMajor;
		public bool playAudio;
	}
}
