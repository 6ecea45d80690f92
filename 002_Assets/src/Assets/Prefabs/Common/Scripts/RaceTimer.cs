using UnityEngine;

/// <summary>
/// Drives the four digit displays from a time accumulated in fixed steps, started and stopped by
/// RaceManager events.
/// </summary>
public class RaceTimer : MonoBehaviour
{
	#region member_data
	RaceManager				m_raceManager;

	float					m_startTime;
	float					m_time;
	
	/// <summary>
	/// Filled in Start in the order minutes, tens, seconds, tenths, so StartTimer or StopTimer
	/// called before Start would find it null.
	/// </summary>
	PipeGUI_TimerNumber[]	m_allNumbers;	
	bool					m_active;
	
	bool					m_countDown;
	
	public GameObject		m_visuals;
	
	public PipeGUI_TimerNumber	m_minutes;
	public PipeGUI_TimerNumber	m_tens;
	public PipeGUI_TimerNumber	m_seconds;
	public PipeGUI_TimerNumber	m_tenths;
	
	#endregion

	#region member_functions
	void Start()
	{
		//Link to RaceManager
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if(m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent += OnLaunch;
			m_raceManager.OnRaceCompleteEvent += OnRaceComplete;
			m_raceManager.OnRaceAbortedEvent += OnRaceAborted;
		}
		
		//Store references
		m_allNumbers = new PipeGUI_TimerNumber[4];
		m_allNumbers[0] = m_minutes;
		m_allNumbers[1] = m_tens;
		m_allNumbers[2] = m_seconds;
		m_allNumbers[3] = m_tenths;
		
		//Initialise
		Hide(true);
		
		//DEBUG/HACK
		if(m_raceManager == null)
		{
			// With no RaceManager the timer runs on its own: it starts after 1 second and stops,
			// hidden, after 15.
			Invoke("StartTimer", 1.0f);
			Invoke("StopTimer", 15.0f);
		}
	}
	
	void OnDestroy()
	{
		//Unlink from RaceManager
		if(m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent -= OnLaunch;
			m_raceManager.OnRaceCompleteEvent -= OnRaceComplete;
			m_raceManager.OnRaceAbortedEvent -= OnRaceAborted;
		}
	}
	
	//If you want to start the timer from a button or something
	public bool ManualStart			{set; get;}
	
	public bool	CountDown 
	{
		set
		{
			m_countDown = value;
		}
	}
	
	void FixedUpdate()
	{
		//Update time whilst timer is active
		if(m_active)
		{
			// A countdown can pass below zero. Nothing stops it there; SetText only shows a
			// clamped zero.
			m_time += m_countDown ? -Time.fixedDeltaTime : Time.fixedDeltaTime;
			SetText(false);
		}
	}

	
	void OnLaunch(object _sender, System.EventArgs _args)
	{
		//Start timer
		if(enabled && !ManualStart)
		{
			StartTimer();
		}
	}
	
	void OnRaceComplete(object _sender, System.EventArgs _args)
	{
		//Stop timer when race is complete
		if(enabled && !ManualStart)
		{
			StopTimer();
		}
	}
	
	void OnRaceAborted(object _sender, System.EventArgs _args)
	{
		//Stop timer when race is cancelled prematurely
		if(enabled)
		{
			StopTimer();
		}
	}
	
	void Hide(bool _hide)
	{
		//Hide the numbers
		PipeGUI_TimerNumber[] _numbers = GetComponentsInChildren<PipeGUI_TimerNumber>();
		foreach(PipeGUI_TimerNumber _num in _numbers)
		{
			_num.Hide(_hide);
		}
		
		
		//Hide other visuals as well 
		if(m_visuals != null)
		{
			m_visuals.renderer.enabled = !_hide;
		}
	}
	
	public float GetCurrentTime()
	{
		return(m_time);
	}
	
	public float GetStartTime()
	{
		return(m_startTime);
	}

	//Start the timer
	public void StartTimer()
	{
		// Set before Reset, which unhides the digits and prints the start time at once.
		m_active = true;
		Reset();
	
		//Start the numbers
		foreach(PipeGUI_TimerNumber _num in m_allNumbers)
		{
			_num.OnStart();
		}
	}
	
	//Stop the timer
	public void StopTimer()
	{
		StopTimer(true);
	}
	
	//Stop the timer, with override to leave elements visible
	public void StopTimer(bool _hide)
	{
		//Stop updating time
		m_active = false;
				
		//Stop the numbers
		foreach(PipeGUI_TimerNumber _num in m_allNumbers)
		{
			_num.OnStop();
		}		
		
		//Hide?
		if(_hide)
		{
			Hide(true);
		}
		else
		{
			//Print final time
			SetText(true);
		}
	}
	
	//Set what the start time of the timer is
	public void SetStartTime(float _startTime)
	{
		m_startTime = _startTime;
	}
	
	//Reset the time to the start time
	public void Reset()
	{
		//Reset time to the start time
		m_time = m_startTime;				
		
		//Print time immediately
		SetText(true);
		
		//Unhide
		Hide(false);
	}
	
	//Update the display
	void SetText(bool _immediate)
	{
		//Format time into digits
		float _timeSeconds = Mathf.Max(0.0f, m_time);
		// Example: 125.35 s gives 2.0892 min, so minutes 2. Then 0.0892*6 = 0.535 gives tens 0,
		// 5.35 gives seconds 5 and 3.5 gives tenths 3, shown as 2:05.3.
		float _minutesFrac = _timeSeconds * (1.0f / 60.0f);
		
		float _minutes = Mathf.Floor(_minutesFrac);
		float _minutesRemainder = _minutesFrac - _minutes;
		
		float _minutesTensFrac = _minutesRemainder * 6.0f;
		float _minutesTens = Mathf.Floor(_minutesTensFrac);
		float _minutesTensRemainder = _minutesTensFrac - _minutesTens;
		
		float _seconds = Mathf.Floor(_minutesTensRemainder * 10.0f);
		float _secondsRemainder = (_minutesTensRemainder*10.0f) - _seconds;
		
		float _tenths = Mathf.Floor(_secondsRemainder * 10.0f);

		// The minutes display holds a single digit, so from ten minutes up it stays at 9 while the
		// other digits keep wrapping.
		_minutes = Mathf.Clamp(_minutes, 0.0f, 9.0f);
		
		//Send to the numbers
		if(m_visuals != null)
		{
			m_minutes.Set((int)_minutes, _immediate);
			m_tens.Set((int)_minutesTens, _immediate);
			m_seconds.Set((int)_seconds, _immediate);
			m_tenths.Set((int)_tenths, _immediate);
		}
	}
	#endregion
}
