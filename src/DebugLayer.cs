/*
 * The first DebugLayer that wakes is kept as the static Instance, and later ones never replace it.
 * AllPartsCollected forwards to Game.Instance.CollectAllParts.
 */
using UnityEngine;

//----------------------------------------------
public class DebugLayer : MechScreenBase
{
  private static DebugLayer _instance;
  public static DebugLayer Instance
  {
    get{ return _instance; }
  }
  
  //------------------------------------------------------------
  private void Awake()
  {
    if(_instance == null)
    {
      Debug.LogWarning("SETTING DEBUG LAYER");
      _instance = this;
    }
  }
  
  //------------------------------------------------------------
  private void AllPartsCollected()
  {
    Game.Instance.CollectAllParts();
  }
}
