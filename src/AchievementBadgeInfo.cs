/*
 * Holds the scene references for one achievement entry: its name and description labels, completed
 * tick, locked padlock, badge objects and fadeable elements. It also keeps a base height that
 * other code stores and reads through _pBaseHeight.
 */
using UnityEngine;

public class AchievementBadgeInfo : MonoBehaviour {

	public GUIEd_Object achiNameLabel;
	public GUIEd_Object achiDescLabel;
	public GUIEd_Object completedTick;
	public GUIEd_Object lockedPadlock;


	public GUIEd_Object[] badgeObjects;


	public GUIEd_Object[] fadeableElements;

	float _baseHeight;
	
	public float _pBaseHeight
	{
		get{ return _baseHeight; }
		set{ _baseHeight = value; }
	}


	//=======================================
	// Method:    SetAlpha
	// FullName:  AchievementBadgeInfo.SetAlpha
	// Returns:   void
	//=======================================
	public void SetAlpha(float alpha)
	{
		int count = fadeableElements.Length;
		for(int i = 0; i< count; ++i)
		{
		}
	}//end SetAlpha



}//end class
