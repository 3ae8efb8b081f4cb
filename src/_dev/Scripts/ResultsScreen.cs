/*
 * On each enable, builds a scrolling list of result bars. Each mission objective whose tracked
 * value differs from its current value gets a bar; if none differ, every objective of dummy data
 * does. An achievements bar comes first when any achievements were met. Bars and icons are reused
 * across enables, stacked by yoffset, queued in _visibilityQueue with staggered reveal times, then
 * rescaled to fractions of the anchor height. Update reveals queued items as their times pass and
 * runs bar animations one at a time, while FixedUpdate auto-scrolls after a delay. Per-objective
 * and total progress are also logged as tracking metrics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using NinjaDataTypes;

public class ResultsScreen : ScreenBase
{


	/// <summary>
	/// Cloned under resultsTabAnchor for each bar beyond those already created; the anchor's height
	/// is later grown to fit the stacked bars.
	/// </summary>
	public GUIEd_Object resultsTabPrefab;
	public GUIEd_Object resultsTabAnchor;
	
	/// <summary>
	/// A percentage: it is multiplied by 0.01 before being added as the gap between stacked
	/// elements.
	/// </summary>
	public float elementSpacing;
	public GUIEd_Object[] iconList;



	private bool _hasInitialised = false;

	/// <summary>
	/// Built once by Init from iconList, keyed by GameObject name, so an objective key must equal
	/// an icon's name for that icon to appear.
	/// </summary>
	private Dictionary<string,GUIEd_Object> _iconListLookup = new Dictionary<string,GUIEd_Object>();
	/// <summary>
	/// Icon instances keyed by objective, kept across enables so each objective gets at most one
	/// instance.
	/// </summary>
	private Dictionary<string,GUIEd_Object> _instantiatedIcons = new Dictionary<string,GUIEd_Object>();
	/// <summary>
	/// First height seen for each icon instance, restored before every rescale so repeated enables
	/// do not keep shrinking the icon.
	/// </summary>
	private Dictionary<string,float> _iconListBaseHeights = new Dictionary<string,float>();
	
	/// <summary>
	/// One scheduled reveal: Update makes its objects visible once realtimeSinceStartup reaches
	/// timeToShow, then sets hasShown.
	/// </summary>
	private class VisibilityDelay
	{
		public float timeToShow;
		public bool hasShown;
		public GUIEd_Object objectToShow;
		public GUIEd_Object iconToShow;
		public GUIEd_Object otherObjectToShow;
	}


	
	/// <summary>
	/// Every bar instance created so far, reused by index on later enables and hidden at the start
	/// of each enable.
	/// </summary>
	BetterList<GUIEd_Object>  _progressBarsCreated = new BetterList<GUIEd_Object>();

	/// <summary>
	/// Bars shown this enable in display order, achievement bar first, which is also the order they
	/// animate in.
	/// </summary>
	BetterList<ResultsBarInfo> _activeBars = new BetterList<ResultsBarInfo>();


	// [feature] results_progress_bar
	// Tracks the bar animation we're currently processing
	// -1 denotes finish
	private int _currAnimatingBarId = -1;

	/// <summary>
	/// Auto-scroll runs only while the player hasn't scrolled and either no bar is animating or the
	/// animating bar is inside the drag area, so scrolling halts while the current bar is out of
	/// view.
	/// </summary>
	private bool _canReallyAutoScroll
	{
		get
		{
			return _canAutoScroll && (-1 == _currAnimatingBarId || IsBarInView(_currAnimatingBarId));
		}
	}
	// ~[feature] results_progress_bar


	BetterList<VisibilityDelay>  _visibilityQueue = new BetterList<VisibilityDelay>();

	public GUIEd_Object draggableWindow;
	public ScrollableGUIObject scrollableGUIObjectRef;

	/// <summary>
	/// Captured in Start and restored in OnDisable, so each showing starts from the same scroll
	/// position.
	/// </summary>
	private Vector3 _baseScrollableGUIObjPos;

	public float showDelayOffset = 0.25f;
	public float startingYOffsetPercent = 6.0f;
	public float autoScrollDelay	= 2.0f;
	public float autoScrollRate		= 1.0f;
	private float _autoScrollStartTime = 0f;
	private bool _canAutoScroll		= false;
	/// <summary>
	/// Set on activation so the first Update afterwards returns before setting
	/// _isReadyToExitTransition.
	/// </summary>
	private bool _doDelayFrame = false;
	// [features] camera_preview
	public GUIEd_Object achisUnlockedRef;

	private GUIEd_Object _achiBarInst;
	// ~[features]

	

	void Start()
	{
		Debug.Log("ResultsScreen: Start");
		// Init runs both here and in OnEnable, guarded by _hasInitialised, because Unity calls
		// OnEnable before Start.
		screen.onRefresh = OnRefresh;
		screen.onScreenActivated = OnScreenActivated;

		Init();

		_baseScrollableGUIObjPos		= scrollableGUIObjectRef.transform.position;
	}




	void Init()
	{
		if (_hasInitialised) return;

		int len = iconList.Length;
		for (int i=0; i<len; ++i)
		{
			_iconListLookup[iconList[i].gameObject.name] = iconList[i];
		}
		_hasInitialised = true;
	}

	private void OnScreenActivated(JsonData locationData, string link, JsonData linkData)
	{
		_isReadyToExitTransition = false;
		// With the ready flag cleared, it is set again only from the second Update after
		// activation.
		_doDelayFrame = true;
		if (Facades<FlowFacade>.Instance != null) {
			Facades<FlowFacade>.Instance.SetFlowCondition("BossKilledThisGame", false);
		}
		
	}
	

	/// <summary>
	/// All layout happens here, so re-enabling the object rebuilds the list from the current
	/// MissionSystem data.
	/// </summary>
	void OnEnable()
	{
		Init();
		_activeBars.Clear ();


		int numPbOnScene		= _progressBarsCreated.Count;
		Debug.Log (numPbOnScene + " were created");
		
		for (int barIdx=0; barIdx<numPbOnScene; ++barIdx) {
			_progressBarsCreated[barIdx].visible = false;
		}
		foreach(string iconKey in _instantiatedIcons.Keys){
			Debug.Log ("Hiding: " + iconKey);
			_instantiatedIcons[iconKey].visible = false;
		}

		_visibilityQueue.Clear();
	
		// [features] results_progress_bar


		float startingTime = 0.5f;
		if (MissionSystem._pInstance != null) {
			Dictionary<string,int> trackingData = MissionSystem._pInstance.GetTrackingData();
			Dictionary<string,int> currentData = MissionSystem._pInstance.GetProgressData();

			// [features] camera_preview
			int totalMissionProgress = 0;
			Dictionary<string,string> metrics = new Dictionary<string,string>();
			float startingYPercent = startingYOffsetPercent * 0.01f;
			// ~[feature]
			float ratioOfDrag = 1f;
			bool isDummyData = false;


			// When either dictionary is missing or no objective changed, dummy data is used for
			// both, and isDummyData makes the loop below show every key.
			if (trackingData == null || currentData == null) {
				trackingData = MissionSystem._pInstance.GetDummyTrackingData();
				currentData = trackingData;
				isDummyData = true;
			} else {
				// check to see if all the values are the same and get dummy data if so
				int numToShow = 0;
				foreach(string key in trackingData.Keys)
				{

					if (trackingData[key] == currentData[key])
					{
						continue;
					}
					
					numToShow++;
				}
				
				if (numToShow == 0){
					trackingData = MissionSystem._pInstance.GetDummyTrackingData();
					currentData = trackingData;
					isDummyData = true;
				}
			}
			if (trackingData != null && currentData != null) {

				Debug.Log("Num Elems: " + trackingData.Count);
				int barIndex = 0;
				int numOfPbsCreated = _progressBarsCreated.Count;

				// Recounted after the possible dummy swap; with dummy data both dictionaries are
				// the same object, so this is 0.
				int numToShow = 0;
				foreach(string key in trackingData.Keys)
				{
					
					if (trackingData[key] == currentData[key])
					{
						continue;
					}
					
					numToShow++;
				}

				// Reset to 1 so layout is done in unscaled units before the final height and ratio
				// are computed below.
				this.resultsTabAnchor.height = 1f;
				// SortKeys returns keys by ascending progress and the loop below walks backwards,
				// so the objective with most progress is placed first.
				string[] keys = this.SortKeys(trackingData.Keys);

				//-------------------------
				// achievements
				// first: kill the active one
				if (this._achiBarInst != null)
						this._achiBarInst.visible = false;

				// The achievement bar is created once and reused; its reveal time is the current
				// time, so it appears on the next Update, ahead of the objective bars.
				if (GlobalInGameData._pGameplayAchisMet > 0)
				{ 

					if (this._achiBarInst == null)
					{
						this._achiBarInst = this.resultsTabAnchor.AddChild(this.achisUnlockedRef, "Achi_Box");
						this._achiBarInst.yoffset = startingYPercent;
						startingYPercent += this._achiBarInst.height;
						this._achiBarInst.visible = false;
					}
					else
					{
						this._achiBarInst.visible = false;
						this._achiBarInst.yoffset = startingYPercent;
						ResultsBarInfo currBarHeightInfo = this._achiBarInst.GetComponent<ResultsBarInfo>();
						if (currBarHeightInfo != null)
							this._achiBarInst.height = currBarHeightInfo._pBaseHeight;
						startingYPercent += this._achiBarInst.height; 
					}

					ResultsBarInfo achiBarInfo = this._achiBarInst.GetComponent<ResultsBarInfo>();
					if (achiBarInfo != null)
					{
						this._activeBars.Add(achiBarInfo);
						achiBarInfo.isUpdateBarAnimation = false;
					}


					// set up to animate
					if (achiBarInfo._pBaseHeight == 0.0F)
					{
						achiBarInfo._pBaseHeight = this._achiBarInst.height;
					}

					VisibilityDelay achiBarDelay = new VisibilityDelay();
					achiBarDelay.hasShown = false;
					achiBarDelay.objectToShow = this._achiBarInst;
					achiBarDelay.timeToShow = Time.realtimeSinceStartup;

					this._visibilityQueue.Add(achiBarDelay);
					startingYPercent += this.elementSpacing * 0.01f;
					startingTime += this.showDelayOffset;
				}
				//--- ~achievements
				//--------------------------------------
				for (int keyIndex = keys.Length-1; keyIndex >= 0; --keyIndex )
				{
					string key = keys[keyIndex];
					
					// With real data, unchanged objectives get no bar; barIndex advances only for
					// shown keys, so reused bars stay packed from index 0.
					if (trackingData[key] == currentData[key] && !isDummyData) {
						continue;
					}
					
					float numAchieved						= MissionSystem._pInstance.GetTrackedProgressAmount(key);
					Debug.Log ("DISPLAY TRACK: " + GlobalInGameData.currentGameId + " : " + key + " [" + numAchieved + "]");
					int numAchievedAsInt					= Mathf.FloorToInt(numAchieved);



					// [features] camera_preview
					totalMissionProgress += Mathf.FloorToInt((float)numAchievedAsInt);
					metrics.Add(key, "" + numAchievedAsInt);
					// ~[feature]

					
					VisibilityDelay barDelay 				= new VisibilityDelay();
					
					// Bars beyond those made before are instantiated and remembered; otherwise the
					// bar at barIndex is reused with its height reset from _pBaseHeight, because
					// the rescale below shrank it last time.
					if (barIndex >= numOfPbsCreated)
					{
						Debug.Log("Results: AddChild -- instantiate a bar for this mission objective");
						GUIEd_Object newObj					= this.resultsTabAnchor.AddChild(resultsTabPrefab, "ResultsBar_"+key);
						newObj.yoffset						= startingYPercent;
						
						startingYPercent					+= newObj.height;
						
						newObj.visible						= false;

						_progressBarsCreated.Add (newObj);
					} else {
						Debug.Log("Results: re-use an old bar");
						_progressBarsCreated[barIndex].visible	= false;
						_progressBarsCreated[barIndex].yoffset	= startingYPercent;
						// Each reuse appends one '+' to the GameObject name.
						_progressBarsCreated[barIndex].name		 = _progressBarsCreated[barIndex].name + "+";

						ResultsBarInfo currBarHeightInfo 		= _progressBarsCreated[barIndex].GetComponent<ResultsBarInfo>();
						if (currBarHeightInfo != null)
							_progressBarsCreated[barIndex].height 	= currBarHeightInfo._pBaseHeight;
						startingYPercent						+= _progressBarsCreated[barIndex].height;
					}

					// [feature] results_progress_bar
					ResultsBarInfo barInfo = _progressBarsCreated[barIndex].GetComponent<ResultsBarInfo>();
					if (barInfo != null) {
						_activeBars.Add(barInfo);
						barInfo.isUpdateBarAnimation = false;
					}
					// ~[feature]

					// set up to animate
					if (barInfo._pBaseHeight == 0)
					{
						barInfo._pBaseHeight = _progressBarsCreated[barIndex].height;
					}

					// update progress bar info
					int nextTier = MissionSystem._pInstance.GetNextProgressionTier(key);
					int currProgress = MissionSystem._pInstance.GetCurrentProgression(key);
					// A next tier of 0 makes the label read current over current, e.g. 7/7.
					if (nextTier == 0) nextTier = currProgress;

					barInfo.progressBar.progressNumberLabel.textid = currProgress + "/" + nextTier;

					// The second value is 0.5 plus showDelayOffset per changed objective: with the
					// default 0.25 and 3 changed objectives it is 1.25; with dummy data it is 0.5.
					barInfo.progressBar.SetBarCycle(numAchieved, 0.5f + showDelayOffset*numToShow);

					// A key with no matching entry in iconList only logs a warning, and its bar is
					// shown without an icon.
					if (_iconListLookup.ContainsKey(key) && !_instantiatedIcons.ContainsKey(key))
					{
						Debug.Log("Results: AddChild -- make a new icon");
						GUIEd_Object newObj					= this.resultsTabAnchor.AddChild(_iconListLookup[key], "Results_Icon_"+key);
						newObj.yoffset						= _progressBarsCreated[barIndex].yoffset; 
						newObj.visible						= false;

						_instantiatedIcons[key]				= newObj;
					} else if (_instantiatedIcons.ContainsKey(key) )
					{
						Debug.Log("Results: re-use an old icon");
						_instantiatedIcons[key].yoffset		= _progressBarsCreated[barIndex].yoffset; 
						_instantiatedIcons[key].visible		= false;
						_instantiatedIcons[key].name		 	= _instantiatedIcons[key].name + "+";
					} else
					{
						Debug.LogWarning("No icon of name: " + key + " was found");
					}
					
					barDelay.hasShown						= false;
					
					// make sure it has the correct initial height
					if (_instantiatedIcons.ContainsKey(key))
					{
						if (!_iconListBaseHeights.ContainsKey(key))
						{
							_iconListBaseHeights[key]		= _instantiatedIcons[key].height;
							
						}
						_instantiatedIcons[key].height		= _iconListBaseHeights[key];
						
						barDelay.iconToShow					= _instantiatedIcons[key];
					}
					barDelay.objectToShow					= _progressBarsCreated[barIndex];
					// Reveals are staggered: the first objective bar at 0.5 s after enable (0.75 s
					// if an achievement bar came first), each later one showDelayOffset after the
					// one before.
					barDelay.timeToShow						= Time.realtimeSinceStartup + startingTime;
					
					_visibilityQueue.Add(barDelay);
					
					startingYPercent						+= (elementSpacing  * 0.01f);
					
					startingTime							+= showDelayOffset;

					++barIndex;
				}

				// The anchor is never shorter than draggableWindow, so short lists still fill the
				// scroll area.
				if (startingYPercent > draggableWindow.height) {
					resultsTabAnchor.height = startingYPercent;
					Debug.Log("YOFFSET:" + startingYPercent);
				} else {
					resultsTabAnchor.height = draggableWindow.height;					
					Debug.Log("YOFFSET:DraggableWindow");
				}


				// Dividing by the anchor height turns offsets and heights into fractions of it;
				// e.g. content reaching 2.0 against a window of 1.0 gives 0.5, so a bar at yoffset
				// 1.2 moves to 0.6 and its height halves.
				ratioOfDrag = 1f/resultsTabAnchor.height;
				Debug.Log("Ratio Change: " + ratioOfDrag);
				
				int numToScale = _visibilityQueue.Count;
				for (int k = 0; k < numToScale; ++k)
				{
					if (_visibilityQueue[k].iconToShow != null) {
						_visibilityQueue[k].iconToShow.yoffset	*= ratioOfDrag;
						_visibilityQueue[k].iconToShow.height 	= _visibilityQueue[k].iconToShow.height * ratioOfDrag;
					}

					// Hacky fix to get bar height by script
					ResultsBarInfo currBarHeightInfo = _visibilityQueue[k].objectToShow.GetComponent<ResultsBarInfo>();
					// Restoring the base height first means the multiply below always applies to
					// the unscaled value.
					if (currBarHeightInfo != null)
						_visibilityQueue[k].objectToShow.height = currBarHeightInfo._pBaseHeight;

					_visibilityQueue[k].objectToShow.yoffset*= ratioOfDrag;
					_visibilityQueue[k].objectToShow.height = _visibilityQueue[k].objectToShow.height * ratioOfDrag;
				}
			}
			
			else
			{
				resultsTabAnchor.height = draggableWindow.height;
				ratioOfDrag = 1f/resultsTabAnchor.height;
				
				Debug.LogWarning("Tracker Data Was Null: " + (trackingData == null) + " Current Data Was Null: " + (currentData == null));
			}

			// [features] camera_preview tracking
			string prefix = "Battle";
			// Story mode logs under "Mission: <game>" and "Missions"; other modes under "Battle:
			// <game>" and "Battles".
			if (GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.STORY)
			{
				prefix = "Mission";
			}
			Facades<TrackingFacade>.Instance.LogParameterMetric(prefix + ": " + GameFlow.Instance.currentGame.name, metrics);
			Dictionary<string,string> total = new Dictionary<string, string>();
			total.Add(GameFlow.Instance.currentGame.name, "" + totalMissionProgress);
			Facades<TrackingFacade>.Instance.LogParameterMetric(prefix + "s", total);
			// ~[feature]
		}
		
		// ~[features]
		
		// Reset achievement flag
		GlobalInGameData._pGameplayAchisMet = 0;

		// [feature] results_progress_bar
		_canAutoScroll = true;
		// Auto-scroll waits for the last scheduled reveal plus autoScrollDelay; e.g. three
		// objective bars with defaults give 0.5 + 3×0.25 + 2.0 = 3.25 s after enable.
		_autoScrollStartTime = Time.realtimeSinceStartup + startingTime + autoScrollDelay;

		InitBarAnimations();
		// ~[feature] results_progress_bar
	}
	#region [bug 998]
	public class SortData {
		public string key;
		public float progress;
	}
	#endregion [bug 998]
	/// <summary>
	/// Orders keys by ascending GetTrackedProgressAmount, looked up once per key.
	/// </summary>
	private string[] SortKeys(Dictionary<string, int>.KeyCollection collection) {
		#region [bug 998]
		List<SortData> data = new List<SortData>();
		foreach(string key in collection) {
			SortData d = new SortData();
			d.key = key;
			d.progress = MissionSystem._pInstance.GetTrackedProgressAmount(key);
			data.Add(d);
		}
		// Equal progress compares as 0, and List.Sort is not stable, so the order of tied keys is
		// not fixed.
		data.Sort(delegate(SortData x, SortData y){
			return x.progress == y.progress? 0 : x.progress > y.progress? 1 : -1;
		});
		int dlen = data.Count;
		string[] output = new string[dlen];
		for(int i = 0; i < dlen; i++) {
			output[i] = data[i].key;
		}
		return output;
		#endregion [bug 998]
	}
	
	void Update()
	{
		// Any player scroll turns auto-scroll off until the next OnEnable.
		if (scrollableGUIObjectRef._pScrolling) {
			_canAutoScroll = false;
		}

		if (_visibilityQueue != null && _visibilityQueue.Count > 0)
		{
			int numElems = _visibilityQueue.Count;
			// The queue is cleared only once every entry has been revealed; entries already shown
			// are skipped until then.
			bool canKill = true;
			for (int k = 0; k < numElems; ++k)
			{
				if (_visibilityQueue[k].hasShown == false)
				{
					canKill = false;
					if (Time.realtimeSinceStartup >= _visibilityQueue[k].timeToShow) {
						_visibilityQueue[k].hasShown = true;
						if (_visibilityQueue[k].objectToShow != null) {
							_visibilityQueue[k].objectToShow.visible = true;
							ResultsBarInfo resultsInfo = _visibilityQueue[k].objectToShow.gameObject.GetComponent<ResultsBarInfo>();
							if (resultsInfo.progressBar != null) {
								resultsInfo.progressBar.SetPointBackgroundVisibility(false);
							}
						}
						
						if (_visibilityQueue[k].iconToShow != null)
							_visibilityQueue[k].iconToShow.visible = true;
						
						if (_visibilityQueue[k].otherObjectToShow != null)
							_visibilityQueue[k].otherObjectToShow.visible = true;
					}
				}
			}

			if (canKill == true) {
				_visibilityQueue.Clear();
			}
		}

		UpdateBarAnimations();
		// end delay for fading
		// [features] camera_preview
		if (_doDelayFrame) {
			// Returning here skips only the ready flag; reveals and bar animations above still ran
			// this frame.
			_doDelayFrame = false;
			return;
		}
		_isReadyToExitTransition = true;
		// ~[features]
	}

	void FixedUpdate()
	{
		if (scrollableGUIObjectRef != null)
		{

			// Nothing moves before _autoScrollStartTime; after it, the content is shifted by
			// autoScrollRate in y on each physics step.
			if (Time.realtimeSinceStartup < _autoScrollStartTime)
			{

			} else
			// [feature] results_progress_bar
			if (_canReallyAutoScroll)
			// ~[feature]
			{
				Vector3 newPos = scrollableGUIObjectRef.transform.position;
				newPos.y += autoScrollRate;
				scrollableGUIObjectRef.SetScroll(newPos);
			}
		}
	}

	void OnDisable()
	{
		// Stops auto-scroll and puts the scroll back to the position captured in Start.
		_canAutoScroll = false;
		scrollableGUIObjectRef.SetScroll(_baseScrollableGUIObjPos);
	}

	private void OnRefresh() {
		Debug.Log("ResultsScreen: OnRefresh");
	}

	// [feature] results_progress_bar
	private void InitBarAnimations() {
		if (_activeBars != null && _activeBars.Count > 0) {
			// Animation starts at the first active bar, or -1 when there are none, so auto-scroll
			// is not held back.
			_currAnimatingBarId = 0;
		} else {
			_currAnimatingBarId = -1;
		}
	}

	private void UpdateBarAnimations() {
		// Each bar's animation is started once through its flag, then this waits for
		// isBarAnimationFinished before moving on.
		if (_activeBars != null && 0 <= _currAnimatingBarId && _currAnimatingBarId < _activeBars.Count) {
			if (_activeBars[_currAnimatingBarId].isUpdateBarAnimation == false) {
				_activeBars[_currAnimatingBarId].isUpdateBarAnimation = true;
				_activeBars[_currAnimatingBarId].guiObject.gizmoColor = Color.green;
				Debug.Log ("[ResultsScreen] Begin animation bar " + _currAnimatingBarId);
			}

			if (_activeBars[_currAnimatingBarId].isBarAnimationFinished == true) {
				int nextBarToAnimate = _currAnimatingBarId + 1;
				if (nextBarToAnimate < _activeBars.Count) {
					// The next bar starts only once it is inside the drag area, so auto-scroll
					// must bring it into view; if the player has scrolled, it starts at once.
					// After the last bar the id becomes -1.
					if (IsBarInView(nextBarToAnimate) || !_canAutoScroll) {
						_currAnimatingBarId = nextBarToAnimate;
					}
				} else {
					_currAnimatingBarId = -1;
				}
			}
		}
	}

	private bool IsBarInView(int activeBarIndex) {
		bool retVal = false;
		if (_activeBars != null && 0 <= activeBarIndex && activeBarIndex < _activeBars.Count) {
			// Out-of-range indices and a missing scroll object both count as not in view.
			retVal = (scrollableGUIObjectRef != null) && (scrollableGUIObjectRef.IsOutsideDragArea(_activeBars[activeBarIndex].guiObject) == false);
		}
		return retVal;
	}
	// ~[feature] results_progress_bar
}
