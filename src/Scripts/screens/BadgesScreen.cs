/*
 * Lists the achievements of one category at a time as scrollable badges. Init waits until the
 * achievement system has initialised, then builds a fixed pool of badge objects sized to the
 * largest category. PopulateBadges fills the pool for the current category in rank order (last
 * met, completed, others), lays the badges out and hides unused ones. Left and right buttons step
 * through the categories, skipping gated ones, and OnEnable jumps to the category of the last met
 * achievement.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BadgesScreen : ScreenBase
{	
	public GUIEd_Object categoryTitleText;
	

	private bool _hasInitialised = false;
	private int _numCategories = 0;
	private int _currentCategory = 0;	
	public GUIEd_Object achievementBadgePrefabRef;	
	public GUIEd_Object badgeAnchorRef;
	public GUIEd_Object numberText;	
	public ScrollableGUIObject scrollableGUIObjectRef;
	
	private GUIEd_Object[] _achivementBadges;
	private AchievementBadgeInfo[] _achievementBadgeInfo;
	
	private Vector3 _baseScrollableGUIObjPos;
	
	public float startingYOffsetPercent = 6.0f;
	
	
	private const string _cInvalidString = "INVALID";
	
	void Start()
	{
		Debug.Log("BadgesScreen: Start");
		
		screen.onRefresh = OnRefresh;
		
		Init();
	}
	
	public class SortData
	{
		public int key;
		public int rank;
	}
	
	/// <summary>
	/// Both Start and OnEnable call this; the guards make it a no-op until AchievementSystem exists
	/// and is initialised, and _hasInitialised stops it from building the pool twice.
	/// </summary>
	private void Init()
	{
		if(_hasInitialised == true)
			return;
		
		if (AchievementSystem.Instance == null)
			return;
		
		if (AchievementSystem.Instance._pHasInitialised == false)
			return;
		
		
		_baseScrollableGUIObjPos = scrollableGUIObjectRef.transform.position;
		
		_numCategories = AchievementSystem.Instance.categories.Length;		
		SetCurrentCategoryName();
		
		int maxIndexNumForCategory = 0;
		
		// Finds the largest category so that one pool of badges can show any category; a null
		// index list is logged and counts as zero.
		for(int i=0; i<_numCategories; i++)
		{
			string currentCategoryName = AchievementSystem.Instance.categories[i].categoryName;
			int[] indexes = AchievementSystem.Instance.GetAchievementIndexesInCategory(currentCategoryName);
			
			if (indexes != null)
			{
				if(indexes.Length > maxIndexNumForCategory)
				{
					maxIndexNumForCategory = indexes.Length;
				}
			}
			else
			{
				Debug.LogError("Null Indexes for Achievement Category: " + currentCategoryName);
			}
		}
		
		
		
		List<GUIEd_Object> ach_badgesList = new List<GUIEd_Object>();
		
		
		List<AchievementBadgeInfo> achievementBadgeInfo = new List<AchievementBadgeInfo>();
		
		float yoffset = 0.0f;
		// Each pooled badge is stacked below the previous one by its height; PopulateBadges later
		// recomputes these offsets.
		for(int i=0; i<maxIndexNumForCategory; i++)
		{
			Debug.Log("ADDING CHILD: AchiBadge_" + i);
			GUIEd_Object child = badgeAnchorRef.AddChild(achievementBadgePrefabRef, "AchiBadge_"+i);	
			child.yoffset = yoffset;
			yoffset += child.height;
			
			ach_badgesList.Add(child);
			
			AchievementBadgeInfo achiBadgeInfo = child.GetComponent<AchievementBadgeInfo>();
			// The first height seen is stored as the badge's base height, because PopulateBadges
			// later rescales height in place and needs the unscaled value.
			if(achiBadgeInfo._pBaseHeight == 0)
			{
				achiBadgeInfo._pBaseHeight = child.height;
			}
			
			achievementBadgeInfo.Add(achiBadgeInfo);			
		}
		
		_achivementBadges = ach_badgesList.ToArray();		
		
		_achievementBadgeInfo = achievementBadgeInfo.ToArray();
		
		
		PopulateBadges();		
		_hasInitialised = true;
	}
	
	private void SetCurrentCategoryName()
	{
		Debug.Log("Setting Category Name: " + AchievementSystem.Instance.categories[_currentCategory].categoryName);
		categoryTitleText.textid = AchievementSystem.Instance.categories[_currentCategory].categoryName;
	}
	
	
	
	/// <summary>
	/// Returns the same achievement indexes reordered: rank 0 for the last met achievement (matched
	/// by name), 1 for ones completed earlier, 2 for the rest.
	/// </summary>
	private int[] SortAchis(int[] indexes)
	{
		List<SortData> sortedData = new List<SortData>();
		if (GlobalInGameData._pLastMetAchievement != null)
		{
			Debug.Log("Last Met Achi " + GlobalInGameData._pLastMetAchievement.achievementName);
		}
		else
		{
			Debug.Log("Last Met Achi was Null");
		}
		
		int numIndexes = indexes.Length;
		Debug.Log("num Indexes: " + numIndexes);
		for (int i = 0; i < numIndexes; ++i)
		{
			SortData d = new SortData();
			d.key = indexes[i];
			d.rank = 2;
			
			// last met
			if (GlobalInGameData._pLastMetAchievement != null &&
					GlobalInGameData._pLastMetAchievement.achievementName == AchievementSystem.Instance.achievements[indexes[i]].achievementName)
			{
				d.rank = 0;
			}
			// completed earlier
			else if (AchievementSystem.Instance.achievements[indexes[i]].completed)
			{
				d.rank = 1;
			}
			
			sortedData.Add(d);
		}
		
		// The comparator orders only by rank; List.Sort is not a stable sort, so order within a
		// rank may differ from the input order.
		sortedData.Sort(
					delegate (SortData x, SortData y)
					{ return  x.rank > y.rank ? 1 : x.rank == y.rank ? 0 : -1; }
				);
		
		int length = sortedData.Count;
		int[] sorted = new int[length];
		for (int i = 0; i < length; ++i)
			sorted[i] = sortedData[i].key;
		
		Debug.Log("Sorted: " + sorted.Length + " items");
		return sorted;
	}
	
	private void PopulateBadges()
	{
		Debug.Log("PopulateBadges()");
		
		scrollableGUIObjectRef.SetScroll(_baseScrollableGUIObjPos);
		
		string categoryName = AchievementSystem.Instance.categories[_currentCategory].categoryName;
		
		Debug.Log("CatName: " + categoryName);
	
		
		int[] indexes = AchievementSystem.Instance.GetAchievementIndexesInCategory(categoryName);

		// A category with no index list leaves the previously shown badges unchanged.
		if (indexes == null)
			return;
		
		indexes = SortAchis(indexes);
		
		badgeAnchorRef.height = 1.0f;			// to initialise yoffset
		float yoffset = startingYOffsetPercent * 0.01f;
		
			
		int numIndexes = indexes.Length;
		Debug.Log("Num Indexes = " + numIndexes);
			
		int numMetAchievs = 0;
		for(int i=0; i<numIndexes; i++)
		{
			_achivementBadges[i].visible = true;
			
			string achievementName = AchievementSystem.Instance.achievements[indexes[i]].achievementName;
			
			_achievementBadgeInfo[i].achiNameLabel.textid = "ACHI_TITLE_" + achievementName;
			_achievementBadgeInfo[i].achiDescLabel.textid = "ACHI_DESC_" + achievementName;
			
			
			int numFaceBadges = _achievementBadgeInfo[i].badgeObjects.Length;
			
			Achievement achi = AchievementSystem.Instance.GetAchievement(achievementName);
			
			string iconName = achi.GetMetaString("ICON");

			if(iconName == _cInvalidString)
			{
				for (int j=0; j<numFaceBadges; j++)
				{
					_achievementBadgeInfo[i].badgeObjects[j].visible = (j==0);
				}
			}
			else
			{
				for (int j=0; j<numFaceBadges; j++)
				{
					_achievementBadgeInfo[i].badgeObjects[j].visible = 
						(_achievementBadgeInfo[i].badgeObjects[j].name == iconName);
				}
			}
			
			
			// Restores the unscaled height first; without it, each repopulate would shrink the
			// already normalised height again.
			_achivementBadges[i].height = _achievementBadgeInfo[i]._pBaseHeight;
			
			_achivementBadges[i].yoffset = yoffset;
			yoffset += _achivementBadges[i].height;
				
			if (achi.completed == true)
			{
				_achievementBadgeInfo[i].completedTick.visible = true;
				_achievementBadgeInfo[i].lockedPadlock.visible = false;
				_achievementBadgeInfo[i].SetAlpha(1.0f);
				
				++ numMetAchievs;
			}
			else
			{
				_achievementBadgeInfo[i].lockedPadlock.visible = true;
				_achievementBadgeInfo[i].completedTick.visible = false;
				_achievementBadgeInfo[i].SetAlpha(0.5f);
			}
		}
		
		
		numberText.textid = numMetAchievs.ToString() + "/" + numIndexes.ToString();
		
		// Offsets were summed in absolute units and are now divided by the total. For example, a
		// start of 0.06 and three badges of 0.2 give offsets 0.06, 0.26 and 0.46 with a total of
		// 0.66, which become about 0.091, 0.394 and 0.697.
		badgeAnchorRef.height = yoffset;
		float unityRectInversion = 1.0f/badgeAnchorRef.height;
		
		for(int i=0; i<numIndexes; i++)
		{
			_achivementBadges[i].yoffset *= unityRectInversion;
			_achivementBadges[i].height *= unityRectInversion;
		}
	
		// Pooled badges beyond this category's count are hidden, since the pool matches the
		// largest category.
		for (int i=numIndexes, s=_achivementBadges.Length; i<s; ++i)
			_achivementBadges[i].visible = false;
	}
	
	void OnEnable()
	{
		Init();
		
		// Switches to the category holding the last met achievement. If Init has not completed,
		// _numCategories is 0 and nothing changes.
		if (GlobalInGameData._pLastMetAchievement != null)
		{
			string currentCategory = GlobalInGameData._pLastMetAchievement.category;
			for (int i = 0; i < _numCategories; ++i)
			{
				if (AchievementSystem.Instance.categories[i].categoryName == currentCategory)
				{
					_currentCategory = i;
					SetCurrentCategoryName();
					PopulateBadges();
					break;
				}
			}
		}
	}
	
	private void OnButtonLeft()
	{
		// Post-decrement keeps the starting index in checkCatagory. For example, with 3 categories
		// starting at 0: the index goes to -1 and wraps to 2; if 2 is gated it tries 1, and if 1
		// is gated it reaches 0, which equals the start, so the loop stops there.
		int checkCatagory = _currentCategory--;
		
		bool categorySet;
		categorySet = false;
		
		while(categorySet == false && checkCatagory != _currentCategory)
		{
			if(_currentCategory < 0)
			{
				_currentCategory = _numCategories -1;
			}
			
			if (IsCatagoryAllowedToBeSeen(_currentCategory) == true)
			{
				categorySet = true;
				break;
			}
			else
			{
				_currentCategory--;	
			}
		}
		
		
		SetCurrentCategoryName();
		PopulateBadges();
	}
	
	private void OnButtonRight()
	{
		// Mirror of OnButtonLeft: it steps upward, wraps past the last category to 0, and stops on
		// the first allowed category or back at the start.
		int checkCatagory = _currentCategory++;
		
		bool categorySet;
		categorySet = false;
		
		while(categorySet == false && checkCatagory != _currentCategory)
		{
			if(_currentCategory >= _numCategories)
			{
				_currentCategory = 0;
			}			
			
			if (IsCatagoryAllowedToBeSeen(_currentCategory) == true)
			{
				categorySet = true;
				break;
			}
			else
			{
				_currentCategory++;	
			}
		}
		
		
		SetCurrentCategoryName();		
		PopulateBadges();
	}
	
	private bool IsCatagoryAllowedToBeSeen(int catagory)
	{
		if (PointsAndUpgrades.Instance == null)
			return false;
				
		if (AchievementSystem.Instance == null)
			return false;
		
		// Tests the category at _currentCategory, which is also what both callers pass; a missing
		// singleton or an out-of-range category reports not allowed.
		if (AchievementSystem.Instance.categories.Length <= _currentCategory)
			return false;
		
		if (AchievementSystem.Instance.categories[_currentCategory] == null)
			return false;
		
		string achievementName = AchievementSystem.Instance.categories[_currentCategory].categoryName;
		
		// Three named categories are shown only if PointsAndUpgrades reports the given character
		// id valid for public use; every other category is always allowed.
		switch (achievementName)
		{
		case "MACHINE_EVOXL":
			return PointsAndUpgrades.Instance.IsCharacterValidForPublicUse(11);
		case "MACHINE_COMBIR":
			return PointsAndUpgrades.Instance.IsCharacterValidForPublicUse(10);
		case "MACHINE_COMBIF":
			return PointsAndUpgrades.Instance.IsCharacterValidForPublicUse(9);
		}
		
		return true;
	}
	
	void Update()
	{
		// Once per first visit, when the flow location is "Badges", clears the flag and follows
		// "Badges_Message".
		if(GameFlow.Instance != null && Facades<FlowFacade>.Instance != null)
		if (GameFlow.Instance._firstVisitToAchievements && Facades<FlowFacade>.Instance.CurrentLocation == "Badges")
		{
			GameFlow.Instance._firstVisitToAchievements = false;
			// play message if we are entering badge screen for the first time
			if (Facades<FlowFacade>.Instance != null)
				Facades<FlowFacade>.Instance.FollowLink("Badges_Message");
		}
	}
	
	
	void FixedUpdate()
	{
	
	}
	
	void OnDisable()
	{
	}	
	
	void OnRefresh()
	{	
		Debug.Log("BadgesScreen: OnRefresh");
	}
}
