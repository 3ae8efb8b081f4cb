/*
 * Shows which debug cheats are on and lists purchase details, and applies a cheat chosen by name.
 * Each frame, Update copies the golden gun and invincibility flags onto paired on/off indicators.
 * It rebuilds the purchase text only while _refreshPurchaseInfo is set. DoCheat turns a cheat name
 * into one of three flags and passes them to Game.Instance.ProcessCheats. Its ClearPurchases case
 * sets the refresh flag so that the next Update rewrites the text.
 */
using UnityEngine;

//----------------------------------------------
public class DebugCheats : MonoBehaviour
{
  public GUIEd_Object goldenGunOn;
  public GUIEd_Object goldenGunOff;
  public GUIEd_Object invincibilityOn;
  public GUIEd_Object invincibilityOff;
  public GUIEd_Object purchaseInfo;

  /// <summary>
  /// Starts true so the purchase text is filled on the first Update.
  /// </summary>
  private bool _refreshPurchaseInfo = true;

  private void Update ()
  {
    if (Game.Instance != null)
    {
      goldenGunOn.visible = Game.Instance._pCheatGoldenGun;
      invincibilityOn.visible = GlobalInGameData.invincibilityCheat;

      // Each off indicator is the inverse of its on indicator, so exactly one of each pair is
      // visible.
      goldenGunOff.visible = !goldenGunOn.visible;
      invincibilityOff.visible = !invincibilityOn.visible;
    }

    if(_refreshPurchaseInfo)
    {
      if(PurchaseFacade.Instance != null)
      {
        purchaseInfo.textid = PurchaseFacade.Instance.GetListOfTransactions() + ". Spending points remaining [" + PurchaseFacade.Instance.SpendingPointsRemaining + "]";
      }
      else
      {
        purchaseInfo.textid = "purchases disabled";
      }

      // Cleared so the text is rebuilt once per request, not every frame.
      _refreshPurchaseInfo = false;
    }
  }
  
  //--------------------------------------------------
  private void DoCheat(string type)
  {
    Debug.LogWarning("DOCHEAT: " + type);

    // This returns before the switch, so with no Game even ClearPurchases does nothing.
    if(Game.Instance == null)
    {return;}

    bool collectParts = false;
    bool invincibility = false;
    bool goldenGun = false;

    switch(type)
    {
      case "Invincibility":
        invincibility = true; 
      break;
      case "GoldenGun":
        goldenGun = true; 
      break;
      
      case "CollectParts":
        Facades<FlowFacade>.Instance.FollowLink("Continue");
        collectParts = true;
      break;

      case "ClearPurchases":
        if(PurchaseFacade.Instance != null)
        {
          PurchaseFacade.Instance.ClearAllLocalPurchaseData();
        }

        _refreshPurchaseInfo = true;
      break;

      default: break;
    }

    // Runs for every name, including unknown ones, which pass all false; for example "GoldenGun"
    // gives (false, false, true).
    Game.Instance.ProcessCheats(collectParts, invincibility, goldenGun);
  }
}
