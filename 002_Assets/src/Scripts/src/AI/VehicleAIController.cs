/*
 * Drives a vehicle's single button for the AI by pressing to grapple and releasing to let go,
 * re-deciding in FixedUpdate each time m_actionTimer runs out. IsInGrappleRegion decides whether
 * the vehicle sits inside a grapple point's active stretch of track, interpolated by how far it is
 * across the track. With DynamicDifficulty on, the difficulty level follows m_difficulty shifted
 * by rubber banding, and it re-evaluates on laps and on rubber-band updates. Random mistakes delay
 * presses and releases. Collisions can delay the AI, force a release, or show a grudge shout
 * popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[RequireComponent(typeof(Vehicle))]
[AddComponentMenu("AI/Vehicle AI Controller")]
public class VehicleAIController : MonoBehaviour
{
	/// <summary>
	/// Raised when the AI lets go because it is grappling below the minimum speed.
	/// </summary>
	public delegate void OnBadGrapple();
	public event OnBadGrapple OnBadGrappleEvent;

	private const float c_minGrappleSpeed = 2.0f;
	/// <summary>
	/// Squared so DoSimpleAI can compare against velocity.sqrMagnitude without a square root.
	/// </summary>
	private const float c_minGrappleSpeedSq = c_minGrappleSpeed * c_minGrappleSpeed;

	private static readonly string[] c_grudgeShouts = new string[] { "ID_GrudgeStart0", "ID_GrudgeStart1", "ID_GrudgeStart2" };

	private AISettings m_aiSettings;
	private GlobalAI m_globalAI;
	private GrapplePoint m_lastGrapplePoint;
	/// <summary>
	/// While positive, this keeps m_lastGrapplePoint blocked from being grappled again; it counts
	/// down only in DoSimpleAI.
	/// </summary>
	private float m_lastGrappleTimer;
	private PhysicsVehicle m_vehicle;
	private float m_actionTimer;
	private float m_defaultForwardForce;

	private AIDifficulty m_dynamicDifficultyLevel;
	private bool m_dynamicDifficulty;
	/// <summary>
	/// Stays false until the AI first passes through the not-grappling branch with a remembered
	/// grapple point. Until then the dynamic level is held at Optimal.
	/// </summary>
	private bool m_hasGrappled;
	/// <summary>
	/// Set when the last action was a mistake, so that the retry after it cannot also be a mistake.
	/// </summary>
	private bool m_noMistakes;
	private bool m_skipMistake;
	private RubberBanding m_rubberBanding = RubberBanding.None;
	private PositionPopup m_grudgePopup;

	public AIDifficulty m_difficulty;

	/*===========================================================================*\
	 * Init 
	 *===========================================================================*/

	private void Awake()
	{
		m_vehicle = GetComponent<PhysicsVehicle>();
		m_aiSettings = AISettings.Load();

		m_actionTimer = m_aiSettings.m_reactionTime;
	}

	private IEnumerator Start()
	{
		// This is the baseline that UpdateForwardForce scales, so repeated difficulty changes do
		// not compound.
		m_defaultForwardForce = m_vehicle.m_forwardForce;

		UpdateDynamicDifficultyLevel();

		if (m_vehicle != null)
		{
			m_vehicle.OnHitByOtherVehicleEvent += OnHitByOtherVehicle;
		}

		Object popupPrefab = Resources.Load("Prefabs/Popups/GrudgePopup");
		GameObject popupGO = (GameObject)Instantiate(popupPrefab);
		m_grudgePopup = popupGO.GetComponent<PositionPopup>();

		// The current grapple point is suppressed one frame after setup.
		yield return null;

		SuppressCurrentGrapple();
	}

	private void OnDestroy()
	{
		if (m_vehicle != null)
		{
			m_vehicle.OnHitByOtherVehicleEvent -= OnHitByOtherVehicle;
		}

		// These undo the registration made by the DynamicDifficulty setter.
		if (m_dynamicDifficulty && m_vehicle != null)
		{
			if (m_globalAI != null)
			{
				m_globalAI.UnregisterAI(m_vehicle);
			}
			m_vehicle.OnLapEvent -= OnLap;
		}

		m_globalAI = null;
		m_vehicle = null;
		m_lastGrapplePoint = null;

		// The popup was instantiated as its own object, so it is destroyed here explicitly.
		if (m_grudgePopup)
		{
			m_grudgePopup.Target = null;
			Destroy(m_grudgePopup.gameObject);
			m_grudgePopup = null;
		}
	}

	/*===========================================================================*\
	 * Update 
	 *===========================================================================*/

	private void FixedUpdate()
	{
		// Once the timer reaches zero, DoSimpleAI runs on every physics step until a button action
		// resets the timer.
		m_actionTimer -= Time.deltaTime;
		if (m_actionTimer <= 0.0f)
		{
			DoSimpleAI();
		}
	}

	/*===========================================================================*\
	 * Grapple Point Actions
	 *===========================================================================*/

	private bool IsInGrappleRegion(GrapplePoint _grapplePoint)
	{
		AIGrapplePoint grapplePoint = _grapplePoint.AIGrapplePoint;
		if (grapplePoint != null)
		{
			float trackWidth = m_vehicle.TrackWidth;
			// This is the signed lateral offset from the track centre along TrackNormal.
			float trackDist = Vector3.Dot(transform.position - m_vehicle.TrackPoint, m_vehicle.TrackNormal);

			AIGrapplePoint.Data data = grapplePoint.GetData(m_dynamicDifficultyLevel);
			// The offset maps from -width..width onto 0..1 and is clamped. For example, width 10
			// and offset 5 give 0.75, so t0 = innerStartT + 0.75*(outerStartT - innerStartT).
			float lerp = Mathf.InverseLerp(-trackWidth, trackWidth, trackDist);
			float t0 = Mathf.Lerp(data.m_innerStartT, data.m_outerStartT, lerp);
			float t1 = Mathf.Lerp(data.m_innerEndT, data.m_outerEndT, lerp);
			float t = m_vehicle.CurrentT;
			
			return (t >= t0 && t <= t1);
		}

		// A grapple point with no AI data is never in range.
		return false;
	}

	/*===========================================================================*\
	 * Simple AI
	 *===========================================================================*/

	private void DoSimpleAI()
	{
		// The vehicle's current grapple point is used, or the track's one when there is none.
		GrapplePoint grapplePoint = m_vehicle.GrapplePoint;
		if (grapplePoint == null)
		{
			grapplePoint = m_vehicle.GetTrackGrapplePoint();
		}

		// A press that did not attach is released first.
		if (m_vehicle.IsPressing && !m_vehicle.IsGrappling)
		{
			ButtonUpAction();
			return;
		}

		bool isMoving = rigidbody.velocity.sqrMagnitude >= c_minGrappleSpeedSq;
		// Grappling below c_minGrappleSpeed counts as a bad grapple and is released.
		if (!isMoving && m_vehicle.IsGrappling)
		{
			ButtonUpAction();

			if (OnBadGrappleEvent != null)
			{
				OnBadGrappleEvent();
			}

			return;
		}

		if (m_vehicle.IsGrappling)
		{
			m_lastGrapplePoint = grapplePoint;
			// The timer is zeroed, so after a normal grapple the remembered point is cleared on
			// the first non-grappling step. Only SuppressCurrentGrapple gives it a lasting block.
			m_lastGrappleTimer = 0.0f;

			if (!IsInGrappleRegion(grapplePoint))
			{
				ButtonUpAction();
				return;
			}
		}
		else
		{
			if (m_lastGrapplePoint != null)
			{
				if (!m_hasGrappled)
				{
					m_hasGrappled = true;
					UpdateDynamicDifficultyLevel();
				}

				m_lastGrappleTimer -= Time.deltaTime;
				if (m_lastGrappleTimer <= 0.0f)
				{
					m_lastGrapplePoint = null;
					m_lastGrappleTimer = 0.0f;
				}
			}

			// The AI presses only when moving, on a point other than the blocked one, and inside
			// that point's region.
			if (isMoving && grapplePoint != null && grapplePoint != m_lastGrapplePoint && IsInGrappleRegion(grapplePoint))
			{
				ButtonDownAction();
				return;
			}
		}
	}

	/*===========================================================================*\
	 * Button Actions
	 *===========================================================================*/

	private void ButtonDownAction()
	{
		// Mistakes happen only under dynamic difficulty, with NoMistakes off, and not straight
		// after another mistake.
		if (m_dynamicDifficulty && !m_noMistakes && !m_skipMistake)
		{
			float mistakeChance = m_aiSettings.m_difficultyLevelMistakeChance[(int)m_dynamicDifficultyLevel];
			float rand = Random.value;

			if (rand <= mistakeChance)
			{
				float mistakeTime = m_aiSettings.m_difficultyLevelMistakeTime[(int)m_dynamicDifficultyLevel];
				// A mistake delays the action instead of taking it. With chance 0.2 and rand 0.05,
				// t is 0.25, so the delay is mistakeTime + 0.25*(reactionTime - mistakeTime).
				float t = Mathf.InverseLerp(0.0f, mistakeChance, rand);
				m_actionTimer = Mathf.Lerp(mistakeTime, m_aiSettings.m_reactionTime, t);

				m_skipMistake = true;
				return;
			}
		}

		m_vehicle.ButtonDown();
		m_actionTimer = m_aiSettings.m_reactionTime;
		m_skipMistake = false;
	}

	/// <summary>
	/// This mirrors ButtonDownAction, including the same mistake roll, but releases the button.
	/// </summary>
	private void ButtonUpAction()
	{
		if (m_dynamicDifficulty && !m_noMistakes && !m_skipMistake)
		{
			float mistakeChance = m_aiSettings.m_difficultyLevelMistakeChance[(int)m_dynamicDifficultyLevel];
			float rand = Random.value;

			if (rand <= mistakeChance)
			{
				float mistakeTime = m_aiSettings.m_difficultyLevelMistakeTime[(int)m_dynamicDifficultyLevel];
				float t = Mathf.InverseLerp(0.0f, mistakeChance, rand);
				m_actionTimer = Mathf.Lerp(mistakeTime, m_aiSettings.m_reactionTime, t);

				m_skipMistake = true;
				return;
			}
		}

		m_vehicle.ButtonUp();
		m_actionTimer = m_aiSettings.m_reactionTime;
		m_skipMistake = false;
	}

	/*===========================================================================*\
	 * Rubber Banding
	 *===========================================================================*/

	private void UpdateDynamicDifficultyLevel()
	{
		if (m_dynamicDifficulty)
		{
			if (m_hasGrappled)
			{
				// The rubber-banding value shifts the base difficulty by its enum number minus 2,
				// and the result is clamped to 0..3. For example, difficulty 1 with value 3 gives
				// level 2.
				int level = (int)m_difficulty + ((int)m_rubberBanding - 2);
				level = MathUtils.Clamp(level, 0, 3);
				m_dynamicDifficultyLevel = (AIDifficulty)level;

				// Under dynamic difficulty, forward force is rescaled only after the first lap.
				// With fixed difficulty it is rescaled every time.
				if (m_vehicle.NumLapsDone > 0)
				{
					UpdateForwardForce();
				}
			}
			else
			{
				m_dynamicDifficultyLevel = AIDifficulty.Optimal;
			}
		}
		else
		{
			m_dynamicDifficultyLevel = m_difficulty;
			UpdateForwardForce();
		}
	}

	private void UpdateForwardForce()
	{
		m_vehicle.m_forwardForce = m_defaultForwardForce * m_aiSettings.m_difficultyForwardForceScale[(int)m_dynamicDifficultyLevel];
	}

	/*===========================================================================*\
	 * Laps
	 *===========================================================================*/

	private void OnLap(Vehicle _vehicle, float _lapTime)
	{
		UpdateDynamicDifficultyLevel();
	}

	/*===========================================================================*\
	 * Launch
	 *===========================================================================*/

	private void SuppressCurrentGrapple()
	{
		// The point the vehicle starts on is blocked for m_suppressGrappleTime. That time counts
		// down only while DoSimpleAI runs.
		m_lastGrapplePoint = m_vehicle.GetTrackGrapplePoint();
		m_lastGrappleTimer = m_aiSettings.m_suppressGrappleTime;
	}

	public void RaceEvent_Launch()
	{
		// Reset our simple AI on race start so we don't instantly
		// launch.
		m_actionTimer = m_aiSettings.m_reactionTime;

		// On launch, if we are on a grapple point, we won't 
		// activate the grapple until we leave and re-enter the
		// grapple point to prevent AI's instantly launching.
		SuppressCurrentGrapple();
	}

	/*===========================================================================*\
	 * External
	 *===========================================================================*/

	public void UpdateRubberBanding(RubberBanding _rubberBanding)
	{
		m_rubberBanding = _rubberBanding;
		UpdateDynamicDifficultyLevel();
	}

	public void OnHitByOtherVehicle(Collision _collision, Vehicle _vehicle, Vehicle _otherVehicle)
	{
		if (m_dynamicDifficulty && !m_noMistakes && !m_skipMistake)
		{
			float mistakeTime = m_aiSettings.m_difficultyLevelMistakeTime[(int)m_dynamicDifficultyLevel];
			float rand = Random.value;

			// A hit pushes the next decision back by a random share of the mistake time, but never
			// shortens a delay already pending.
			m_actionTimer = Mathf.Max(m_actionTimer, mistakeTime * rand);

			if (m_vehicle.IsGrappling)
			{
				float mistakeChance = m_aiSettings.m_difficultyLevelMistakeChance[(int)m_dynamicDifficultyLevel];

				// Uses the same random value as the delay. When it passes, the grapple is dropped
				// immediately and the next action cannot be a mistake.
				if (1.0f - rand >= mistakeChance)
				{
					m_vehicle.ButtonUp();
					m_skipMistake = true;
				}
			}
		}
		else
		{
			m_skipMistake = false;
		}

		// A grudge shout needs two competitive vehicles, at least one lap done, an impact above
		// the level's threshold, an other vehicle with a VehicleController, and no popup already
		// showing.
		if (!_vehicle.NonCompetitive && !_otherVehicle.NonCompetitive && _vehicle.NumLapsDone > 0)
		{
			float velocityMag = _collision.relativeVelocity.magnitude;
			float grundgeThreshold = m_aiSettings.m_grudgeThresholds[(int)m_dynamicDifficultyLevel];

			if (velocityMag > grundgeThreshold && _otherVehicle.GetComponent<VehicleController>() != null)
			{
				if (m_grudgePopup != null && !m_grudgePopup.gameObject.active)
				{
					int index = Random.Range(0, c_grudgeShouts.Length);
					string shout = Language.Get(c_grudgeShouts[index]);

					m_grudgePopup.Target = m_vehicle;
					m_grudgePopup.Colour = _vehicle.Colour;

					m_grudgePopup.Popup(shout);
				}
			}
		}
	}

	/*===========================================================================*\
	 * Properties
	 *===========================================================================*/

	public bool DynamicDifficulty
	{
		get { return m_dynamicDifficulty; }
		set
		{
			// The setter acts only on a real change. It registers or unregisters with GlobalAI,
			// subscribes or unsubscribes OnLap, and recomputes the level.
			if (m_dynamicDifficulty != value)
			{
				m_dynamicDifficulty = value;

				if (m_dynamicDifficulty)
				{
					m_globalAI = GlobalAI.Get();
					if (m_globalAI != null)
					{
						m_globalAI.RegisterAI(m_vehicle);
					}

					m_vehicle.OnLapEvent += OnLap;
				}
				else
				{
					if (m_globalAI != null)
					{
						m_globalAI.UnregisterAI(m_vehicle);
						m_globalAI = null;
					}

					m_vehicle.OnLapEvent -= OnLap;
				}

				UpdateDynamicDifficultyLevel();
			}
		}
	}

	public bool NoMistakes
	{
		get { return m_noMistakes; }
		set { m_noMistakes = value; }
	}
}
