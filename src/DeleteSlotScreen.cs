using UnityEngine;

//--------------------------------------------------------------------------
[ExecuteInEditMode]
public class DeleteSlotScreen : ScreenBase
{

}
