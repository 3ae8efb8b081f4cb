using System;
using UnityEngine;

[Serializable]
public class TutorialObject
{
  #region Members

  public GUIEd_Object _guiObj;

  /// <summary>
  /// if false the user is not allow to perform the normal screen interactions
  /// for the current highlight status of this object.
  /// </summary>
  public bool _allowsInteraction = false;

  /// <summary>
  /// if this member is true clicking on a
  /// button or text will cause a forward flow (like clicking a link)
  /// </summary>
  public bool _hasArrow = false;

  /// <summary>
  /// true if this custom GUI is
  /// to be highlighted - all others are set to false
  /// </summary>
  public bool _shouldHighlight = false;

  public bool _continuesFlow = false;

  #endregion

}

[Serializable]
public class TutorialObjects
{
  public TutorialObject[] _obj;
}
