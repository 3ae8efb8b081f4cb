/*
 * Shows a pop-in panel for each completed achievement, one at a time. OnAchievementCompleted
 * queues the name and achievement, ShowAchievement fills the panel from the queue's front entry
 * and starts the tween, and Update drives a slide-in, hold and slide-out timeline. When the
 * timeline ends, FinaliseTween removes the front entry and starts the next one. Registration with
 * the achievement system is retried from Update until an instance exists.
 */
using UnityEngine;
using System.Text;

public class BadgePanel : MechScreenBase, AchievementSystem.IAchievementListener
{
	public bool _pIsTweening
	{
		get { return _isTweening; }
	}
	
	public class AchievementInfo
	{
		public string name;
		public Achievement achi;
		
		public AchievementInfo(string name_, Achievement achi_)
		{
			name = name_;
			achi = achi_;
		}
	}
	
	/// <summary>
	/// Pending notifications; the front entry is the one on screen and stays queued until its tween
	/// finishes.
	/// </summary>
	private BetterFifo<AchievementInfo> _showList = new BetterFifo<AchievementInfo>(8); 	
	private float _badgePanelAnimTime;
	private Vector3 _badgePanelStart;
	private Vector3 _badgePanelEnd;
	/// <summary>
	/// Seconds from the start of the tween at which the slide-out begins; the panel holds at its
	/// end position from transitionDuration up to this point.
	/// </summary>
	private const float BADGE_PANEL_TRANSITION_OUT_START = 2.5f;
	
	public bool debug = false;	
	public Easing.EaseType _easeType;
	public float transitionDuration = 0.25f;
    public GUIEd_Object _badgePanelRoot;
	public GUIEd_Object _titleText;
	public GUIEd_Object _descText;
	public GUIEd_Object[] icons;
	
	private const string _cInvalidString = "INVALID";
	
	void Awake()
	{
		Debug.Log("BadgePanel Awake");
		_badgePanelRoot.visible = false;
		
		_titleText.customLocalisationRoot = "ACHIEVEMENTS";
		_descText.customLocalisationRoot = "ACHIEVEMENTS";
		
		screen.onRefresh = OnRefresh;		
		screen.onScreenDeactivated = delegate {
			Debug.LogError("Badge Panel Deactivated!!");
		};
		screen.selfControlled = true;
		
		_sb = new StringBuilder();
	}
	
	private void OnRefresh()
	{
		Debug.Log("BadgePanel Refresh");
		gameObject.SetActive(true);
		screen.Activate();
	}
	
	/// <summary>
	/// Set by TweenIn and cleared by FinaliseTween; TweenIn and ExitTween check it so that a
	/// running tween is not restarted.
	/// </summary>
	bool _isTweening = false;
				
	private bool _registeredWithAchiSystem = false;
	
	private void RegisterToAchievementSystem()
	{
		// Update calls this on every frame, so registering only once depends on this flag, and the
		// null check lets it wait for AchievementSystem to appear.
		if(_registeredWithAchiSystem)
			return;
		
		if (AchievementSystem.Instance == null)
				return;
		
		AchievementSystem.Instance.RegisterForNotifications(this);
		Debug.Log("Badges Panel Registered with AchievementsSystem");
		_registeredWithAchiSystem = true;
	}
	
	private StringBuilder _sb;
		
	void Update()
	{
		RegisterToAchievementSystem();
		
		// Setting debug in the inspector queues one fake entry with a null achievement, which
		// shows the first icon.
		if(debug)
		{
			OnAchievementCompleted("Debug!", null);
			debug = false;
		}
		
		// Game's real delta time is used when a Game instance exists, otherwise Unity's frame
		// delta.
		if (Game.Instance == null)
		{
			_badgePanelAnimTime += Time.deltaTime;
		}
		else
		{
			_badgePanelAnimTime += Game.Instance._pRealDeltaTime;
		}	
		
		// With transitionDuration 0.25, the panel eases in from 0 to 0.25 s, holds from 0.25 to
		// 2.5 s, eases out with InBack from 2.5 to 2.75 s, and is finalised after that.
		if(_badgePanelAnimTime < transitionDuration)
		{			
			_badgePanelRoot.transform.localPosition = Easing.Ease(this._easeType, _badgePanelAnimTime, transitionDuration, 
												_badgePanelStart, _badgePanelEnd);			
		}
		else if(_badgePanelAnimTime >= transitionDuration && _badgePanelAnimTime < BADGE_PANEL_TRANSITION_OUT_START)
		{
			_badgePanelRoot.transform.localPosition = _badgePanelEnd;
		}
		else if(_badgePanelAnimTime >= BADGE_PANEL_TRANSITION_OUT_START && _badgePanelAnimTime < (BADGE_PANEL_TRANSITION_OUT_START + transitionDuration))
		{
			float outTweenTime = _badgePanelAnimTime - BADGE_PANEL_TRANSITION_OUT_START;
			_badgePanelRoot.transform.localPosition = Easing.Ease(Easing.EaseType.InBack, outTweenTime, transitionDuration, 
												_badgePanelEnd, _badgePanelStart);			
		}
		else
		{
			FinaliseTween();
		}
	}
	
	public void ExitTween()
	{
		if(_isTweening == false)
			return;
			
		// Skips the hold by jumping the clock to the slide-out start; the panel then leaves over
		// transitionDuration.
		_badgePanelAnimTime = BADGE_PANEL_TRANSITION_OUT_START;
	}
	
	public void TweenIn()
	{
		if(_isTweening == true)
			return;
		
		_badgePanelAnimTime = 0.0f;
		_badgePanelEnd = Vector3.zero;
		// Starts the panel 0.32 screen heights above its resting position (local zero), so at 1000
		// px it slides down from 320 units above.
		float height = 0.32f * Facades<GUILayoutFacade>.Instance.ScreenHeight;	
	    _badgePanelStart = Vector3.up * height;
		
		_badgePanelRoot.transform.localPosition = _badgePanelStart;
		
		_isTweening = true;		
	}
	
	private void FinaliseTween()
	{
		_badgePanelRoot.visible = false;	
		_isTweening = false;
		
		// The finished entry is removed only now; if more entries are waiting, the next one is
		// shown straight away.
		_showList.PopFront();
		
		
		if (_showList.Count > 0)
		{
			ShowAchievement();
		}
	}
	
	public bool HasGameObject()
	{
		return true;
	}
	
	public void OnStatChanged(string statName) {}
	public void OnAchievementChanged(string achievementName, Achievement achi) {}
	public void OnAchievementCompleted(string achievementName, Achievement achi)
	{
		// BadgesScreen reads this to rank the achievement first and to open on its category.
		GlobalInGameData._pLastMetAchievement = achi;
		
		Debug.Log("Badges Panel achievement completed notification!");
		
		Facades<TrackingFacade>.Instance.LogMetric(achievementName, "Achievement", false);
		
		
		AchievementInfo info = new AchievementInfo(achievementName, achi);
		
		_showList.PushBack(info);
		
		
		// A count of 1 means nothing was on screen, so display starts here; otherwise
		// FinaliseTween picks the entry up later.
		if (_showList.Count == 1)
		{
			ShowAchievement();
		}		
	}
	
	
	private void ShowAchievement()
	{	
		const string _cPrefixDesc = "ACHI_DESC_";
		
		AchievementInfo achiInfo =_showList.PeekFront();
		string achievementName = achiInfo.name;
		Achievement achi = achiInfo.achi;
		
		_badgePanelRoot.visible = true;
		
		_sb.Length = 0;
		_sb.Append(_cPrefixDesc);
		_sb.Append(achievementName);
		_descText.textid = _sb.ToString();
		
		_badgePanelRoot.Refresh(true);
		TweenIn();
		
		int numIcons = icons.Length;
		
		// If the achievement is null or its ICON meta equals "INVALID", only the first icon is
		// shown; otherwise only the icon whose object name matches is visible.
		string iconName = _cInvalidString;
		if(achi!=null)
		{
			iconName = achi.GetMetaString("ICON");
		}
		
		
		if(iconName == _cInvalidString)
		{
			for(int i=0; i<numIcons; i++)
			{
				icons[i].visible = (i==0);
			}
		}
		else
		{
			for(int i=0; i<numIcons; i++)
			{
				icons[i].visible = (icons[i].name == iconName);
			}
		}
	}
}
