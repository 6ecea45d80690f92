// Stand-in for the Unity engine (UnityEngine, Unity 4 API): physics types (Physics, Rigidbody, colliders, joints, collisions); values are kept, nothing is simulated.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

	public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

	public static class Physics
	{
		public const int kIgnoreRaycastLayer = 4;
		public const int kDefaultRaycastLayers = -5;
		public const int kAllLayers = -1;
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		// No solver: nothing is ever hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { hitInfo = default(RaycastHit); return false; }

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }
	}

	public class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
	}

	// The engine never makes one (no solver): a test builds it and passes it to OnCollisionEnter.
	public class Collision
	{
		GameObject m_gameObject;

		public Collision() { contacts = new ContactPoint[0]; }

		public Vector3 relativeVelocity { get; set; }
		public Rigidbody rigidbody { get; set; }
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; }
		public Vector3 impactForceSum { get; set; }

		public GameObject gameObject
		{
			get
			{
				if (m_gameObject != null) return m_gameObject;
				if (rigidbody != null) return rigidbody.gameObject;
				return collider != null ? collider.gameObject : null;
			}
			set { m_gameObject = value; }
		}
	}

	public class Rigidbody : Component
	{
		Vector3 m_velocity;
		Vector3 m_angularVelocity;
		Vector3 m_force, m_forceAcceleration, m_forceImpulse, m_forceVelocityChange;
		Vector3 m_torque, m_torqueAcceleration, m_torqueImpulse, m_torqueVelocityChange;
		int m_stepFrame = -1;
		float m_stepTime = float.NaN;

		public float mass = 1f;
		public bool isKinematic;
		public RigidbodyInterpolation interpolation;
		public Vector3 centerOfMass;
		public Vector3 inertiaTensor = new Vector3(1f, 1f, 1f);

		public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }
		public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		// Stand-in only: the forces and torques added during the current step (frame or fixed step), summed over all modes or by mode.
		public Vector3 AccumulatedForce { get { Step(); return m_force + m_forceAcceleration + m_forceImpulse + m_forceVelocityChange; } }
		public Vector3 GetAccumulatedForce(ForceMode mode) { Step(); return ForceOf(mode); }
		public void ClearAccumulated()
		{
			m_force = m_forceAcceleration = m_forceImpulse = m_forceVelocityChange = Vector3.zero;
			m_torque = m_torqueAcceleration = m_torqueImpulse = m_torqueVelocityChange = Vector3.zero;
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			Step();
			switch (mode)
			{
				case ForceMode.Acceleration: m_forceAcceleration += force; break;
				case ForceMode.Impulse: m_forceImpulse += force; break;
				case ForceMode.VelocityChange: m_forceVelocityChange += force; break;
				default: m_force += force; break;
			}
		}
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			Step();
			switch (mode)
			{
				case ForceMode.Acceleration: m_torqueAcceleration += torque; break;
				case ForceMode.Impulse: m_torqueImpulse += torque; break;
				case ForceMode.VelocityChange: m_torqueVelocityChange += torque; break;
				default: m_torque += torque; break;
			}
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) { return m_velocity + Vector3.Cross(m_angularVelocity, worldPoint - worldCenterOfMass); }

		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		Vector3 ForceOf(ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Acceleration: return m_forceAcceleration;
				case ForceMode.Impulse: return m_forceImpulse;
				case ForceMode.VelocityChange: return m_forceVelocityChange;
				default: return m_force;
			}
		}

		// A new frame or fixed step (Time.time moves on) starts the accumulation afresh.
		void Step()
		{
			int frame = Time.frameCount;
			float time = Time.time;
			if (frame != m_stepFrame || time != m_stepTime)
			{
				m_stepFrame = frame;
				m_stepTime = time;
				ClearAccumulated();
			}
		}
	}

	public class Collider : Component
	{
		public PhysicMaterial sharedMaterial;
		bool m_enabled = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool isTrigger { get; set; }

		// The Rigidbody on this object or the nearest parent.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
						return body;
				}
				return null;
			}
		}

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		internal Bounds LocalBounds(Vector3 center, Vector3 size)
		{
			Vector3 scale = transform.lossyScale;
			return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z)));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);

		public override Bounds bounds { get { return LocalBounds(center, size); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		public override Bounds bounds { get { return LocalBounds(center, new Vector3(radius * 2f, radius * 2f, radius * 2f)); } }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		public override Bounds bounds
		{
			get
			{
				float d = radius * 2f;
				float h = Mathf.Max(height, d);
				return LocalBounds(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
			}
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool smoothSphereCollisions;
	}

	public struct JointSpring
	{
		public float spring;
		public float damper;
		public float targetPosition;
	}

	public struct SoftJointLimit
	{
		public float limit;
	}

	public struct WheelFrictionCurve
	{
		public float extremumSlip { get; set; }
		public float extremumValue { get; set; }
		public float asymptoteSlip { get; set; }
		public float asymptoteValue { get; set; }
		public float stiffness { get; set; }
	}

	public struct WheelHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
	}

	public class WheelCollider : Collider
	{
		WheelHit m_groundHit;
		bool m_hasGroundHit;

		public Vector3 center;
		public float radius = 0.5f;
		public float suspensionDistance = 0.1f;
		public JointSpring suspensionSpring;
		public WheelFrictionCurve forwardFriction;
		public WheelFrictionCurve sidewaysFriction;
		public float mass = 1f;
		public float brakeTorque;
		public float steerAngle;

		// isGrounded: the setter is stand-in only (a test sets what the solver would report).
		public bool isGrounded { get; set; }

		public bool GetGroundHit(out WheelHit hit)
		{
			hit = m_hasGroundHit ? m_groundHit : default(WheelHit);
			return m_hasGroundHit;
		}

		// Stand-in only: the ground contact GetGroundHit reports (also sets isGrounded).
		public void SetGroundHit(WheelHit hit) { m_groundHit = hit; m_hasGroundHit = true; isGrounded = true; }

		public override Bounds bounds { get { return LocalBounds(center, new Vector3(radius * 2f, radius * 2f, radius * 2f)); } }
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 axis = new Vector3(1f, 0f, 0f);
	}

	public class ConfigurableJoint : Joint
	{
		public Vector3 secondaryAxis = new Vector3(0f, 1f, 0f);
		public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;
		public SoftJointLimit angularYLimit;
		public SoftJointLimit angularZLimit;
	}
}
