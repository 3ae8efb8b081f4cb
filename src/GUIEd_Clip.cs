using UnityEngine;

/// <summary>
/// Provides clipObject queries for GUI Shader.
/// Used to set the clipObject variable in the shader.
/// </summary>
public class GUIEd_Clip : MonoBehaviour
{
    public GUIEd_Object clipObject;


    /// <summary>
    /// Obtains the instance ID of the clip object.
    /// </summary>
    public int ClipObjectID(  )
    {
        // 0 stands for "no clip object".
        if( clipObject == null )
            return 0;

        return clipObject.gameObject.GetInstanceID(  );
    }


    /// <summary>
    /// Determine the screen dimensions of the clip object in [-1,-1] to [1,1] coordinates.
    /// </summary>
    public Vector4 ClipObjectScreenRect(  )
    {
        if( clipObject == null )
        {
            Debug.LogWarning( "Clip " + name + " has no clipObject and won't clip" );
            // Full-screen rect as (left, top, right, bottom), so nothing is clipped.
            return new Vector4( -1f, 1f, 1f, -1f );
        }

        GUILayoutFacade gui = Facades<GUILayoutFacade>.Instance;

        Rect r = clipObject.screenBounds;

        // convert from screen to uv space (0-1) with UV having Y up instead of down.
        float x = ( r.x ) / ( gui.ScreenWidth );
        float y = ( r.y ) / ( gui.ScreenHeight );
        float width = ( r.width / gui.ScreenWidth );
        float height = ( r.height / gui.ScreenHeight );

        // For an 800x600 screen and rect (200,150,400,300), x=y=0.25 and w=h=0.5 give (-0.5, 0.5,
        // 0.5, -0.5). Screen top maps to +1.
        return new Vector4( x * 2 - 1, ( 0.5f -y ) * 2, ( x + width ) * 2 - 1, ( 0.5f - ( y + height ) ) * 2 );
    }
}
