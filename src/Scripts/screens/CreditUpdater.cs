using UnityEngine;

public class CreditUpdater : MonoBehaviour {
	
	public GUIEd_Object credit;
	public GUIEd_Object noCredit;
	public GUIEd_Object creditValue;
	
	/// <summary>
	/// int.MinValue never equals a real count in practice, so the first Update always refreshes the
	/// display.
	/// </summary>
	int _current = int.MinValue;
	
	void Update()
	{
		int credits = GlobalInGameData._pCredits;
		
		// GUI objects are touched only when the credit count changes.
		if (credits != _current)
		{
			_current = credits;
			
			if (creditValue != null)
				creditValue.textid = credits.ToString();
			
			if (credit != null && noCredit != null)
			{
				if (credits == 0)
				{
					// switch off the credit GUI object when credits are empty
					if (credit.visible)
					{
						credit.visible = false;
						noCredit.visible = true;
					}
				}
				else 
				{
					// make sure is displayed when it should be!
					if (noCredit.visible)
					{
						credit.visible = true;
						noCredit.visible = false;
					}
				}
			}
		}
	}
}
