/*
 * Shows a short text label over a Vehicle, fading it by scaling its distance from the camera.
 * Popup activates the object, binds a camera on first use, and sets the text at once or queues it
 * behind a faster fade-out. LateUpdate then runs fade-in, a hold of m_duration seconds and
 * fade-out, after which the object deactivates. The label either follows the target every frame or
 * drifts from where it started with the target's velocity and drag.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class PositionPopup : MonoBehaviour
{
	private GameObject			m_gameObject;
	private SpriteText			m_spriteText;
	private Transform			m_transform;
	private Camera				m_camera;
	private Camera				m_customCamera;
	private Transform			m_cameraTransform;
	private Vehicle				m_target;
	private Vector3				m_offsetVec;
	private Vector3				m_camForward;
	private Vector3				m_position;
	private Vector3				m_velocity;
	/// <summary>
	/// Seconds of hold left; negative starts the fade-out.
	/// </summary>
	private float				m_ttl;
	/// <summary>
	/// From 0 hidden to 1 full; drives the label's distance in LateUpdate.
	/// </summary>
	private float				m_scale;
	private string				m_pendingText;
	/// <summary>
	/// 1 normally, 2 while fading out to swap text; reset to 1 when fade-in completes.
	/// </summary>
	private float				m_fadeRateScale;

	public float				m_fadeInRate = 4.0f;
	public float				m_fadeOutRate = 4.0f;
	public float				m_duration = 1.0f;
	public float				m_offset = 4.0f;
	public bool					m_trackTarget = true;
	/// <summary>
	/// Fraction of velocity kept per second: 0.25 leaves a quarter after one second.
	/// </summary>
	public float				m_drag = 0.25f;
	public float				m_upVelocityScale;
	public float				m_velocityScale = 0.8f;
	public float				m_depth = 2.0f;

	void Awake()
	{
		m_gameObject = gameObject;
		m_transform = transform;
		m_spriteText = GetComponent<SpriteText>();
		// Starts inactive so LateUpdate does not run until Popup.
		m_gameObject.active = false;
	}

	void LateUpdate()
	{
		float dt = Time.smoothDeltaTime;

		// Reaching zero here either swaps in the queued text, after which the following frames
		// fade back in, or hides the object.
		if( m_pendingText != null || m_ttl < 0.0f )
		{
			// Fade out
			m_scale -= m_fadeRateScale * m_fadeOutRate * dt;
			if( m_scale <= 0.0f )
			{
				m_scale = 0.0f;
				if( m_pendingText != null )
				{
					// Swap text
					m_spriteText.Text = m_pendingText;
					m_pendingText = null;
				}
				else
				{
					// Hide game object
					m_gameObject.active = false;
					return;
				}
			}
		}
		else
		{
			if( m_scale < 1.0f )
			{
				// Fade in
				m_scale += m_fadeRateScale * m_fadeInRate * dt;
				if( m_scale > 1.0f )
				{
					m_scale = 1.0f;
					m_fadeRateScale = 1.0f;
				}
			}
			else
			{
				// Decrement ttl
				m_ttl -= dt;
			}
		}

		if( m_trackTarget )
		{
			// Update world position
			if( m_target != null )
			{
				m_position = m_target.Visuals.transform.position;
			}
		}
		else
		{
			// Integrate position
			m_position += m_velocity * dt;

			// Apply drag to velocity
			m_velocity *= Mathf.Pow(m_drag, dt);
		}
		
		// Update transform
		if( m_cameraTransform )
		{
			// Dividing depth by scale pushes the label along the same view ray as it fades, so it
			// shrinks on screen; depth 2 at scale 0.5 puts it 4 units deep, and the floor avoids
			// dividing by zero.
			float		depthToComplyScale = m_depth / Mathf.Max(m_scale, 0.001f);
			
			Vector3		camPos = m_cameraTransform.position;
			Vector3		relativeWorPos = m_position - camPos;	// position relative to camera
			
			// worPos = top of ball + offset + (camera forward vector * depthToComply)
			Vector3		aimPos = camPos + m_offsetVec * depthToComplyScale + relativeWorPos * (depthToComplyScale / Vector3.Dot(relativeWorPos, m_camForward));
			
			m_transform.position = aimPos;
		}
	}
	
	/// <summary>
	/// When m_trackTarget is off, Target must be set first, since its velocity and position seed
	/// the drift; every call restarts the full hold.
	/// </summary>
	public void Popup(string _text)
	{
		m_gameObject.active = true;

		if( m_camera == null )
		{
			// The camera, its forward vector, the up offset and the label rotation are captured
			// once on the first call and reused afterwards.
			m_camera = (m_customCamera != null) ? m_customCamera : MainCamera.Get;
			m_cameraTransform = m_camera.transform;
			m_camForward = m_cameraTransform.forward;
			Quaternion	cameraRotation = m_cameraTransform.rotation;
			m_offsetVec = cameraRotation * Vector3.up * m_offset;
			m_transform.rotation = cameraRotation;
			m_transform.position = m_cameraTransform.position + m_camForward * m_depth;
			m_spriteText.renderCamera = m_camera;
			m_spriteText.UpdateCamera();
		}

		// If the text has changed, fade out then swap the text
		if( m_scale > 0.0f && m_spriteText.Text != _text )
		{
			m_fadeRateScale = 2.0f;
			m_pendingText = _text;
		}
		// Change text immediately
		else
		{
			m_fadeRateScale = 1.0f;
			m_spriteText.Text = _text;
			m_pendingText = null;
		}

		// Set the initial position if popup isn't target tracking
		if( m_trackTarget == false )
		{
			Vector3		upDir = m_cameraTransform.up;
			Vector3		targetVelocity = m_target.Velocity;
			// Starts with the target's velocity times m_velocityScale plus an upward push
			// proportional to its speed.
			m_velocity = upDir * (m_upVelocityScale * targetVelocity.magnitude) + targetVelocity * m_velocityScale;
			m_position = m_target.Visuals.transform.position;
		}

		// Reset timers
		m_ttl = m_duration;
	}

	public Vehicle Target
	{
		set
		{
			m_target = value;
		}
	}

	public Color Colour
	{
		set
		{
			m_spriteText.Color = value;
		}
	}

	public Camera CustomCamera
	{
		set
		{
			m_customCamera = value;
		}
	}
}
