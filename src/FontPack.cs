using UnityEngine;

/// <summary>
/// A collection of FontSet structures.
/// </summary>
public class FontPack : MonoBehaviour
{
    public FontSet[] fontsets;

    /// <summary>
    /// Logs every font set with its name and font.
    /// </summary>
    public void DumpFontSets(  )
    {
        Debug.Log( "[FontPack] Dumping " + fontsets.Length + " fontsets..." );
        for( int i = 0;  i < fontsets.Length;  i++ )
        {
            if( fontsets[ i ] == null )
                Debug.Log( "[FontPack] fontsets[" + i + "]=null" );
            else
                Debug.Log( "[FontPack] fontsets[" + i + "]: name=" + fontsets[ i ].name + ", font=" + ( fontsets[ i ].font != null ? fontsets[ i ].font.name : "null" ) );
        }
    }
}


/// <summary>
/// A collection of Texture2D's and a TextAsset font.  Can also create some additional textures at runtime and store in a separate cachedTextures array.
/// </summary>
[System.Serializable]
public class FontSet
{
    public string name;
    public string[] languages;
    public TextAsset font;
    public Texture2D[] textures;          //can be a design-time texture, but will check cachedTextures, too

    /// <summary>
    /// Not serialized, so this starts null at runtime and is filled only through AddTexture;
    /// lookups treat null as empty.
    /// </summary>
    [System.NonSerialized] public Texture2D[] cachedTextures;  //if you need to append runtime textures to the textures array, use this array

    public float scale = 1.0f;            //this is configured at design time and is needed while rendering GUIs which occurs prior to the font being built


    /// <summary>
    /// Used to lookup textures by name from the expected array.
    /// </summary>
    private static Texture2D FindTexture( Texture2D[] textureArray, string name )
    {
        if( textureArray != null )
        {
            foreach( var texture in textureArray )
            {
                // Null slots are skipped, and the first texture with a matching name wins, so
                // later duplicates are never returned.
                if( texture != null && texture.name == name )
                    return texture;
            }
        }

        return null;
    }


    /// <summary>
    /// Looks in both texture and cachedTextures finding and returning the first of that name.
    /// </summary>
    public Texture2D FindTexture( string name )
    {
        var texture = FindTexture( textures, name ); //check design-time
        
        // Design-time textures take priority. A runtime texture with the same name is found only
        // when no design-time match exists.
        if( texture == null )                        //check runtime
            texture = FindTexture( cachedTextures, name );

        return texture;
    }


    /// <summary>
    /// To append new textures, use this.
    /// </summary>
    public void AddTexture( Texture2D newTexture )
    {
        // Each call allocates a new array one longer and copies the old entries. For example, 3
        // cached textures become 4. Duplicates and null are stored as given.
        int oldSize = ( cachedTextures != null ) ? cachedTextures.Length : 0;

        var bigger = new Texture2D[ oldSize + 1 ];

        if( oldSize > 0 )
            System.Array.Copy( cachedTextures, bigger, oldSize );

        bigger[ oldSize ] = newTexture;
        cachedTextures = bigger;
    }
}
