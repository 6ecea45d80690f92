// Stand-in for the Unity engine (UnityEngine, Unity 4 API): physics types (Physics, Rigidbody, colliders, joints, collisions); values are kept, nothing is simulated.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

	[System.Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }

	public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

	public enum PhysicMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

	public static class Physics
	{
		public const int kIgnoreRaycastLayer = 4;
		public const int kDefaultRaycastLayers = -5;
		public const int kAllLayers = -1;
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		static Vector3 s_gravity = new Vector3(0f, -9.81f, 0f);

		public static Vector3 gravity { get { return s_gravity; } set { s_gravity = value; } }
		public static float bounceThreshold { get; set; } = 2f;
		public static float sleepVelocity { get; set; } = 0.15f;
		public static float sleepAngularVelocity { get; set; } = 0.14f;
		public static int solverIterationCount { get; set; } = 6;

		// No solver: nothing is ever hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return false; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { hitInfo = default(RaycastHit); return false; }
		public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { hitInfo = default(RaycastHit); return false; }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return new RaycastHit[0]; }
		public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return new RaycastHit[0]; }
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) { return false; }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) { hitInfo = default(RaycastHit); return false; }
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { hitInfo = default(RaycastHit); return false; }
		public static bool SphereCast(Ray ray, float radius, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return false; }
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { hitInfo = default(RaycastHit); return false; }
		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) { return false; }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) { return new Collider[0]; }

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return false; }
	}

	public class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }

		public float dynamicFriction = 0.6f;
		public float staticFriction = 0.6f;
		public float bounciness;
		public PhysicMaterialCombine frictionCombine;
		public PhysicMaterialCombine bounceCombine;
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public Collider thisCollider { get; set; }
		public Collider otherCollider { get; set; }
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
		public Vector3 frictionForceSum { get; set; }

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

		public Transform transform { get { GameObject go = gameObject; return go != null ? go.transform : null; } }
	}

	public class Rigidbody : Component
	{
		Vector3 m_velocity;
		Vector3 m_angularVelocity;
		bool m_sleeping;
		Vector3 m_force, m_forceAcceleration, m_forceImpulse, m_forceVelocityChange;
		Vector3 m_torque, m_torqueAcceleration, m_torqueImpulse, m_torqueVelocityChange;
		int m_stepFrame = -1;
		float m_stepTime = float.NaN;

		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool freezeRotation;
		public bool detectCollisions = true;
		public RigidbodyInterpolation interpolation;
		public RigidbodyConstraints constraints;
		public CollisionDetectionMode collisionDetectionMode;
		public Vector3 centerOfMass;
		public Vector3 inertiaTensor = new Vector3(1f, 1f, 1f);
		public Quaternion inertiaTensorRotation = Quaternion.identity;
		public float maxAngularVelocity = 7f;
		public float sleepVelocity = 0.15f;
		public float sleepAngularVelocity = 0.14f;
		public int solverIterationCount = 6;

		public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; m_sleeping = false; } }
		public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; m_sleeping = false; } }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		// Stand-in only: the forces and torques added during the current step (frame or fixed step), summed over all modes or by mode.
		public Vector3 AccumulatedForce { get { Step(); return m_force + m_forceAcceleration + m_forceImpulse + m_forceVelocityChange; } }
		public Vector3 AccumulatedTorque { get { Step(); return m_torque + m_torqueAcceleration + m_torqueImpulse + m_torqueVelocityChange; } }
		public Vector3 GetAccumulatedForce(ForceMode mode) { Step(); return ForceOf(mode); }
		public Vector3 GetAccumulatedTorque(ForceMode mode) { Step(); return TorqueOf(mode); }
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
			m_sleeping = false;
		}
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }
		public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeForce(new Vector3(x, y, z), mode); }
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
			m_sleeping = false;
		}
		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeTorque(new Vector3(x, y, z), mode); }

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 dir = worldCenterOfMass - explosionPosition;
			float dist = dir.magnitude;
			if (dist > explosionRadius)
				return;
			AddForce(dir.normalized * (explosionForce * (1f - dist / explosionRadius)), mode);
		}

		public Vector3 GetPointVelocity(Vector3 worldPoint) { return m_velocity + Vector3.Cross(m_angularVelocity, worldPoint - worldCenterOfMass); }
		public Vector3 GetRelativePointVelocity(Vector3 relativePoint) { return GetPointVelocity(transform.TransformPoint(relativePoint)); }

		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
		public void SetDensity(float density) { }
		public void Sleep() { m_sleeping = true; }
		public void WakeUp() { m_sleeping = false; }
		public bool IsSleeping() { return m_sleeping; }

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

		Vector3 TorqueOf(ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Acceleration: return m_torqueAcceleration;
				case ForceMode.Impulse: return m_torqueImpulse;
				case ForceMode.VelocityChange: return m_torqueVelocityChange;
				default: return m_torque;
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
		PhysicMaterial m_material;
		bool m_enabled = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool isTrigger { get; set; }

		public PhysicMaterial material
		{
			get
			{
				if (m_material == null)
				{
					m_material = new PhysicMaterial();
					if (sharedMaterial != null)
					{
						m_material.name = sharedMaterial.name + " (Instance)";
						m_material.dynamicFriction = sharedMaterial.dynamicFriction;
						m_material.staticFriction = sharedMaterial.staticFriction;
						m_material.bounciness = sharedMaterial.bounciness;
						m_material.frictionCombine = sharedMaterial.frictionCombine;
						m_material.bounceCombine = sharedMaterial.bounceCombine;
					}
					sharedMaterial = m_material;
				}
				return m_material;
			}
			set { m_material = value; sharedMaterial = value; }
		}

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

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { hitInfo = default(RaycastHit); return false; }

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
		public bool convex;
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
		public float spring;
		public float damper;
		public float bounciness;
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
		public Vector3 forwardDir { get; set; }
		public Vector3 sidewaysDir { get; set; }
		public float force { get; set; }
		public float forwardSlip { get; set; }
		public float sidewaysSlip { get; set; }
		public Collider collider { get; set; }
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
		public float motorTorque;
		public float brakeTorque;
		public float steerAngle;

		// rpm and isGrounded: the setters are stand-in only (a test sets what the solver would report).
		public float rpm { get; set; }
		public bool isGrounded { get; set; }

		public bool GetGroundHit(out WheelHit hit)
		{
			hit = m_hasGroundHit ? m_groundHit : default(WheelHit);
			return m_hasGroundHit;
		}

		// Stand-in only: the ground contact GetGroundHit reports (also sets isGrounded).
		public void SetGroundHit(WheelHit hit) { m_groundHit = hit; m_hasGroundHit = true; isGrounded = true; }
		public void ClearGroundHit() { m_groundHit = default(WheelHit); m_hasGroundHit = false; isGrounded = false; }

		public override Bounds bounds { get { return LocalBounds(center, new Vector3(radius * 2f, radius * 2f, radius * 2f)); } }
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 axis = new Vector3(1f, 0f, 0f);
		public Vector3 anchor;
		public Vector3 connectedAnchor;
		public bool autoConfigureConnectedAnchor = true;
		public float breakForce = float.PositiveInfinity;
		public float breakTorque = float.PositiveInfinity;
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
		public SoftJointLimit linearLimit;
		public SoftJointLimit lowAngularXLimit;
		public SoftJointLimit highAngularXLimit;
		public SoftJointLimit angularYLimit;
		public SoftJointLimit angularZLimit;
		public Vector3 targetPosition;
		public Vector3 targetVelocity;
		public Quaternion targetRotation = Quaternion.identity;
		public Vector3 targetAngularVelocity;
		public bool configuredInWorldSpace;
		public bool swapBodies;
	}
}
