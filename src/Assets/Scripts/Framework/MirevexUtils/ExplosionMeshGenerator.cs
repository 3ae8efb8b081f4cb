using UnityEngine;

/// <summary>
/// Bakes, for every child mesh, the direction from the explosion centre into the blue vertex
/// colour. It then merges all the child meshes into one new "Combined" GameObject.
/// </summary>
public class ExplosionMeshGenerator : MonoBehaviour
{
    public Vector3 explosionCenter;

    float fract (float val)
    {
        return val % 1.0f;
    }

    /// <summary>
    /// Maps a component in -1..1 onto 0..255. For example, -1 gives 0, 0 gives 127 (127.5
    /// truncated) and 1 gives 255.
    /// </summary>
    byte ConvertChar (float val)
    {
        val = (val + 1.0f) * 0.5f;
        return (byte)(val * 255.0f);
    }

    float PackToFloat (byte x, byte y, byte z)
    {
        // Pack as 24 bit uint	
        //	In the shader we use equality comparison to a float, this can only be stored 
        //	safely as integer in the range of -16777216 to 16777216 or 0 to 16777216. therefore we can't just cast a 32 bit unsigned integer to float or are limited to 24 bits
        //	or we reduce the quality of packing by using the alpha channel of the color to store the 4 and 8th bits, but then we'd still have to do it differently for scale.
        uint packed = ((uint)x << 16) | ((uint)y << 8) | (z);
        // Dividing by 2^24 keeps the packed integer below 1.0. For example, x=255, y=0, z=0 packs
        // to 16711680, which stores as 0.99609375.
        return (float)(packed / 16777216.0);
    }

    Vector3 UnPackFloat (float src)
    {
        Vector3 dir = Vector3.zero;
        dir.x = fract (src);
        dir.y = fract (src * 256.0f);
        dir.z = fract (src * 65536.0f);

        // expand back to -1,1 range
        dir.x = dir.x * 2 - 1;
        dir.y = dir.y * 2 - 1;
        dir.z = dir.z * 2 - 1;

        return dir;
    }

    Mesh BakeDirectionToMesh (MeshFilter mf, Vector3 dir)
    {
        // MeshFilter.mesh hands back an instance owned by this filter, so writing colours here
        // leaves the shared asset untouched.
        Mesh mesh = mf.mesh;

        // Existing colours are kept only when there is one per vertex. Otherwise a fresh array is
        // used, and its red, green and alpha start at 0.
        Color [] col = mesh.colors.Length == mesh.vertices.Length ? mesh.colors : new Color [mesh.vertices.Length];
        float packedDir = PackToFloat (ConvertChar (dir.x), ConvertChar (dir.y), ConvertChar (dir.z));
        Vector3 test = UnPackFloat (packedDir); // for testing

        // Keep in mind that the direction is going to be stored relative to the mesh. It will need to be relative to the center of explosion
        //  calculated in the shader (untiy passes all local positions, so the mesh position will also be used)
        for (int i = 0; i < col.Length; i++)
        {
            // Only the blue channel is overwritten. Every vertex of one mesh carries the same
            // packed direction.
            col [i].b = packedDir;
        }
        mesh.colors = col;

        return mesh;
    }

    public Mesh Generate ()
    {
        // GetComponentsInChildren also returns a MeshFilter on this object itself.
        MeshFilter [] meshFilters = GetComponentsInChildren<MeshFilter> ();
        CombineInstance [] combine = new CombineInstance [meshFilters.Length];

        Vector3 worldExplosionCenter = transform.position + explosionCenter;
        for (int i = 0; i < meshFilters.Length; i++)
        {
            // bake the direction between the centre of the mesh and the center of the explosion into the blue color channel
            MeshRenderer mr = meshFilters [i].GetComponent<MeshRenderer> ();
            if (mr != null)
            {
                // Renderer bounds are world-space, so the direction runs from the world-space box
                // centre of each piece.
                Vector3 meshPosition = mr.bounds.center;

                // If a piece's centre sits exactly on the explosion centre, normalized gives a
                // zero vector, which packs as 127 on each axis.
                Vector3 dir = (meshPosition - worldExplosionCenter).normalized;
                combine [i].mesh = BakeDirectionToMesh (meshFilters [i], dir);


                // The vertices are baked into world space. The new "Combined" object is created
                // with an identity transform, so the merged mesh stays where the pieces were.
                combine [i].transform = meshFilters [i].transform.localToWorldMatrix;
            }
        }

        GameObject go = new GameObject ("Combined");
        MeshFilter mf = go.AddComponent<MeshFilter> ();
        mf.mesh = new Mesh ();
        mf.mesh.CombineMeshes (combine);

        MeshRenderer mr_go = go.AddComponent<MeshRenderer> ();
        // Needs at least one child MeshFilter, and the first one must carry a MeshRenderer whose
        // material is reused for the whole combined mesh.
        mr_go.sharedMaterial = meshFilters [0].GetComponent<MeshRenderer> ().sharedMaterial;

        return mf.mesh;

    }

    /// <summary>
    /// Blue marks the explosion centre. Each red ray has unit length and shows the direction that
    /// Generate would bake for that renderer.
    /// </summary>
    void OnDrawGizmos ()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere (transform.position + explosionCenter, 0.1f);
        Gizmos.color = Color.red;
        MeshRenderer [] meshRenderers = GetComponentsInChildren<MeshRenderer> ();
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            Vector3 meshPosition = meshRenderers [i].bounds.center;

            Vector3 dir = (meshPosition - (transform.position + explosionCenter)).normalized;

            Gizmos.DrawRay (meshRenderers [i].bounds.center, dir);
            Gizmos.DrawSphere (meshRenderers [i].bounds.center, 0.1f);
        }
    }
}
