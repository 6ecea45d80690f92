using UnityEngine;

/*! \brief Frame timing for visuals that are interpolated between fixed steps.
 *
 * FrameProp is where the frame being drawn falls between the last two fixed (physics) steps, in steps:
 * 0 is the older state, 1 the newest, below 0 between the two before them (down to -1).
 * Without smoothing it is Unity's own interpolation point, (time - fixedTime) / fixedDeltaTime.
 * With smoothing the frame delta time is averaged over the last frames and the drawn time follows
 * that steadier clock, pulled gently towards the real time (and snapped to it when a step behind or ahead),
 * so uneven frame times do not show as judder.
 */
[AddComponentMenu("Gameplay/Time Manager")]
public class TimeManager : MonoBehaviour
{
	private const int c_numSmoothingFrames = 8;
	private const float c_correctionRate = 0.1f;

	private static bool s_enableSmoothing = false;
	private static int s_lastFrame = -1;
	private static float s_deltaTime;
	private static float s_frameProp = 1.0f;
	private static float s_smoothTime;
	private static float[] s_deltaTimes = new float[c_numSmoothingFrames];
	private static int s_numDeltaTimes;
	private static int s_nextDeltaTime;

	//=========================================================================
	public static bool EnableSmoothing
	{
		get { return s_enableSmoothing; }
		set
		{
			if (s_enableSmoothing != value)
			{
				s_enableSmoothing = value;
				Init();
			}
		}
	}

	//=========================================================================
	public static float FrameProp
	{
		get
		{
			UpdateFrame();
			return s_frameProp;
		}
	}

	//=========================================================================
	public static float DeltaTime
	{
		get
		{
			UpdateFrame();
			return s_deltaTime;
		}
	}

	//=========================================================================
	// Starts the smoothed clock afresh from the real time (at a level start, or after a jump in time).
	public static void Init()
	{
		s_smoothTime = Time.time;
		s_deltaTime = Time.deltaTime;
		s_numDeltaTimes = 0;
		s_nextDeltaTime = 0;
		s_lastFrame = -1;
	}

	//=========================================================================
	void Awake()
	{
		Init();
	}

	//=========================================================================
	void Update()
	{
		UpdateFrame();
	}

	//=========================================================================
	// Once a frame, on the first use in that frame.
	private static void UpdateFrame()
	{
		int frame = Time.frameCount;
		if (frame == s_lastFrame)
		{
			return;
		}
		s_lastFrame = frame;

		float time = Time.time;
		float fixedDeltaTime = Time.fixedDeltaTime;

		if (s_enableSmoothing)
		{
			s_deltaTimes[s_nextDeltaTime] = Time.deltaTime;
			s_nextDeltaTime = (s_nextDeltaTime + 1) % c_numSmoothingFrames;
			if (s_numDeltaTimes < c_numSmoothingFrames)
			{
				s_numDeltaTimes++;
			}

			float sum = 0.0f;
			for (int i = 0; i < s_numDeltaTimes; ++i)
			{
				sum += s_deltaTimes[i];
			}
			s_deltaTime = sum / s_numDeltaTimes;

			s_smoothTime += s_deltaTime;
			float error = time - s_smoothTime;
			if (Mathf.Abs(error) > fixedDeltaTime)
			{
				s_smoothTime = time;
			}
			else
			{
				s_smoothTime += error * c_correctionRate;
			}
		}
		else
		{
			s_deltaTime = Time.deltaTime;
			s_smoothTime = time;
		}

		s_frameProp = (fixedDeltaTime > 0.0f) ? Mathf.Clamp((s_smoothTime - Time.fixedTime) / fixedDeltaTime, -1.0f, 1.0f) : 1.0f;
	}
}
