using UnityEngine;

public class ResultsMissionBar : ProgressBar
{
	private float _numBarsToCycle;
	
	private float _prevNumBars;
	
	private int _numFullBarsToCycle;
	
	private float _totalPartialCycle;
	
	private int _currentFullCycle;
	
	public float fullBarCycleTime = 0.25f;
	
	public float partialBarCycleTime = 10f;
	
	public float totalBarCycleTime = 10f;
	
	private float _animateBarCycleStartTime;
	
	public Easing.EaseType fullBarEaseType;
	
	public Easing.EaseType partialBarEaseType;
	
	public Easing.EaseType totalBarEaseType;
	
	public bool test = true;
	
	public float testAmount = 2.5f;
	
	public GUIEd_Object pointsLabel;
	
	public GUIEd_Object[] pointsBack; // The background element of the points "displayed number plate".
	
	public GUIEd_Object progressNumberLabel;
	
	private bool _isUpdateAnimation = true;
	public bool isUpdateAnimation
	{
		get
		{
			return _isUpdateAnimation;
		}
		set
		{
			// This is here to kick start the animation again.  Before, this script would fall asleep
			// after the animation completed.
			// Now instead, the code can toggle the animation after all of the mission bars are done, which are
			// serviced by a holding script for each bar that can restart the animation.
			// All this was added to make sure that even if the player was taking too long to tap, all bars are
			// guarenteed to animate.
			if(value && !_isUpdateAnimation)
			{
				// On resume, a start time already in the past moves to now, so the ease starts
				// over from zero. A future (delayed) start is kept.
				float currentTime = Time.realtimeSinceStartup;
				if(currentTime > _animateBarCycleStartTime)
					_animateBarCycleStartTime = currentTime;
			}
			_isUpdateAnimation = value;
		}
	}
	
	private bool _doneCycling = false;
	/// <summary>
	/// Cleared by SetBarCycle and OnDisable; set once the bar reaches its final amount.
	/// </summary>
	public bool isAnimationFinished
	{
		get
		{
			return _doneCycling;
		}
	}
	
	void OnEnable()
	{
		_pShouldUseSharedMaterial = false;
		_prevNumBars = 0;
		currentAmount = 0;
		SetData(0, falloff, null);
		pointsLabel.textid = string.Empty;
	}
	
	void OnDisable()
	{
		SetData(0, falloff, null);
		_animateBarCycleStartTime = 0;
		pointsLabel.visible = false;
		pointsLabel.textid = string.Empty;
		
		_doneCycling = false;
	}
	
	protected override void Update()
	{
		// Test
		if(test)
		{
			test = false;
			SetBarCycle(testAmount);
		}
		
		// Animate
		if(isUpdateAnimation)
			UpdateTotalBarAnimation();
		
		base.Update();
	}
	
	public void SetPointBackgroundVisibility(bool vis)
	{
		int p, plen = pointsBack.Length;
		for(p = 0; p < plen; ++p)
		{
			pointsBack[p].visible = vis;
		}
	}
	
	public void SetBarCycle(float numBars, float delay = 0)
	{
		_numBarsToCycle = numBars;
		_numFullBarsToCycle = Mathf.FloorToInt(_numBarsToCycle);
		_totalPartialCycle = _numBarsToCycle - _numFullBarsToCycle;
		_prevNumBars = 0;
		
		// Inits
		currentAmount = 0;
		SetData(0, falloff, null);
		
		// A whole count such as 3 becomes 2 full cycles plus a partial of 1, so the last bar ends
		// full rather than empty. 0 stays 0 and 0.
		if(_totalPartialCycle == 0 && _numFullBarsToCycle != 0) // Take the last one and slide it as if its started at zero.
		{
			_numFullBarsToCycle--;
			_totalPartialCycle = 1; // (The above command from subtracting one.)
		}
		
		_currentFullCycle = 0;
		
		Debug.Log("Animating Bar: " + name + " with " + _numFullBarsToCycle + " full bars and " + _totalPartialCycle + " partial bars");
		
		// The delay is in real seconds, unaffected by Time.timeScale. Until this start time
		// passes, the update methods return early.
		_animateBarCycleStartTime = Time.realtimeSinceStartup + delay;
		
		pointsLabel.visible = false;
		
		_doneCycling = false;
	}
	
	private void UpdateFullAndPartialBarAnimation()
	{
		// Check if animations are all complete to conserve processing power
		if(_doneCycling) return;
		
		// Manage events
		if(_animateBarCycleStartTime != 0)
		{
			// Check for delay
			if((Time.realtimeSinceStartup - _animateBarCycleStartTime) < 0)
				return;
			
			// Check if we have leftover full cycles to do
			if(_currentFullCycle < _numFullBarsToCycle)
			{
				// Calc the ease
				float delta = Time.realtimeSinceStartup - _animateBarCycleStartTime;
				float amount = Mathf.Clamp01(Easing.Ease(fullBarEaseType, delta, fullBarCycleTime, 0, 1));
				currentAmount = amount;
				
				// Check for finish
				if(amount >= 1)
				{
					_currentFullCycle++;
					// Each full cycle times its ease from this point.
					_animateBarCycleStartTime = Time.realtimeSinceStartup; // Reset the timer to ease the next cycle
					currentAmount = 0; // Reset for next time in this look because it will set it back to 1
					
					// Update points
					SetPointBackgroundVisibility(true);
					pointsLabel.visible = true;
					pointsLabel.textid = "+" + _currentFullCycle;
				}
				
				// Update the bar the amount
				SetData(currentAmount, falloff, null);
			}
			else
			{
				// Current doing the last fractional bar because we are out of whole bars
				
				// Calc the ease
				float delta = Time.realtimeSinceStartup - _animateBarCycleStartTime;
				float amount = Mathf.Clamp01(Easing.Ease(partialBarEaseType, delta, partialBarCycleTime, 0, _totalPartialCycle));
				currentAmount = amount;
				
				// Check for finish
				if(delta >= partialBarCycleTime)
				{
					currentAmount = _totalPartialCycle; // Need to make the partial fraction the stop point
					// An exact compare is fine because 1 is only ever assigned directly.
					if(currentAmount == 1) // Exception for when we only have a single bar to show
					{
						// Update points
						SetPointBackgroundVisibility(true);
						pointsLabel.visible = true;
						pointsLabel.textid = "+" + (_currentFullCycle + 1);
					}
					
					// Finish this animation!
					_doneCycling = true;
				}
				
				// Update the bar the amount
				SetData(currentAmount, falloff, null);
			}
		}
		
		// Do it
		_pShouldUseSharedMaterial = false;
		UpdateMaterial();
	}
	
	private void UpdateTotalBarAnimation()
	{
		// Check if animations are all complete to conserve processing power
		if(_doneCycling) return;
		
		// Manage events
		if(_animateBarCycleStartTime != 0)
		{
			// Check for delay
			if((Time.realtimeSinceStartup - _animateBarCycleStartTime) < 0)
				return;
			
			// Calc the ease
			float delta = Time.realtimeSinceStartup - _animateBarCycleStartTime;
			// Worked example with 2.5 bars: at eased 2.3 the label reads "+2" and the bar is 0.3
			// full; at the end it reads "+2" with the bar at 0.5.
			float amount = Mathf.Clamp(Easing.Ease(totalBarEaseType, delta, totalBarCycleTime, 0, _numBarsToCycle), 0, _numBarsToCycle);
			
			// Check for finish
			if(delta >= totalBarCycleTime)
			{
				// Snap to the exact total, since the ease at its end time may not land exactly on
				// it.
				amount = _numBarsToCycle;
				_doneCycling = true;
			}
			
			_currentFullCycle = (int)amount;
			
			// Update points
			if(_currentFullCycle > 0)
			{
				SetPointBackgroundVisibility(true);
				pointsLabel.visible = true;
				pointsLabel.textid = "+" + _currentFullCycle;
			}
			
			// Done with ease, calc bar
			float barAmount = amount - _currentFullCycle;
			// Landing exactly on a whole count gives a remainder of 0. Showing 1 keeps the
			// just-finished bar full instead of blanking it; at 3.0 the bar shows full with "+3".
			if(barAmount <= 0 && _currentFullCycle > 0)
				barAmount = 1; // We switched up to a new bar!
			
			// Update the bar the amount
			currentAmount = barAmount;
			SetData(currentAmount, falloff, null);
			
			_prevNumBars = amount; // Track this for the next iteration!
		}
		
		// Do it
		_pShouldUseSharedMaterial = false;
		UpdateMaterial();
	}
}
