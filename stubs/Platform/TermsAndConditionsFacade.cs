// Stand-in for the terms-and-conditions service TermsAndConditionsFacade: showPage logs that the terms page would open.
using UnityEngine;

public class TermsAndConditionsFacade
{
	public void showPage()
	{
		Debug.Log("TermsAndConditionsFacade: showPage (terms and conditions page)");
	}
}
