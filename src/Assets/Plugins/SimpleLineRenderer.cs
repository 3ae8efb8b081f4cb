/*
 * Draws a camera-facing quad from start (or from _pSourceTrackable when set) to end, rebuilt each
 * LateUpdate while the game exists and is not paused. MakeQuad widens the segment sideways into
 * four local-space vertices. DoUpdate loads them, with the serialized triangles, UVs and colors,
 * into one reused Mesh. It then moves the texture offset either sprite-sheet style or as a
 * continuous scroll.
 */
using UnityEngine;

public class SimpleLineRenderer : MonoBehaviour
{
    /// <summary>
    /// Full width of the quad in world units; zero hides the mesh renderer until a nonzero width is
    /// set again.
    /// </summary>
    public float lineWidth = 0.5f;
    public Transform start;
    public Transform end;
    /// <summary>
    /// When set, this replaces start as the line's first point.
    /// </summary>
    Transform _sourceTrackable;
    public Transform _pSourceTrackable
    {
        get
        {
            return _sourceTrackable;
        }
        set
        {
            _sourceTrackable = value;

            if (_sourceTrackable == null)
            {
                Debug.Log("Source Trackable Set Null: ");
            }
        }
    }
    public Material material;
    public Color color;
    public Vector2 uvScroll = Vector2.zero;
    public bool baseScrollDirOnPlayerDir =false;
    public bool uvScrollIsSpriteSheet = false;
    public bool rotateUVLeft=false;
    public bool rotateUVRight=false;

    [SerializeField, HideInInspector]
    Vector2[] _uvs = new Vector2[4];
    public Vector2[] _pUVs
    {
        get
        {
            return _uvs;
        }
        set
        {
            _uvs = value;
        }
    }

    [SerializeField, HideInInspector]
    Color[] _colors;
    public Color[] _pColors
    {
        get
        {
            return _colors;
        }
        set
        {
            _colors = value;
        }
    }

    [HideInInspector, SerializeField]
    int[] _tris;
    public int[] _pTris
    {
        get
        {
            return _tris;
        }
        set
        {
            _tris = value;
        }
    }

    [SerializeField, HideInInspector]
    float _lineLength;
    public float _pLineLength
    {
        get
        {
            return _lineLength;
        }
        set
        {
            _lineLength = value;
        }
    }

    Vector3[] _verts = new Vector3[4];

    [SerializeField, HideInInspector]
    MeshFilter _meshFilter;
    public MeshFilter _pMeshFilter
    {
        get
        {
            return _meshFilter;
        }
        set
        {
            _meshFilter = value;
        }
    }

    [SerializeField, HideInInspector]
    MeshRenderer _meshRenderer;
    public MeshRenderer _pMeshRenderer
    {
        get
        {
            return _meshRenderer;
        }
        set
        {
            _meshRenderer = value;
        }
    }
        
    [SerializeField, HideInInspector]
    Vector3 _lineDirection;
    public Vector3 _pLineDirection
    {
        get
        {
            return _lineDirection;
        }
        set
        {
            _lineDirection = value;
        }
    }

    GameCamera _camera;
    Mesh _Mesh;

    void FindCamera()
    {
        _camera = Game.Instance.gameCamera;
    }

    /// <summary>
    /// Half the width goes on each side, so 0.5 puts the corners 0.25 either way. Crossing the line
    /// direction with the camera-to-start vector gives a side vector perpendicular to both, so the
    /// quad faces the camera around the line's axis. A line pointing straight at the camera makes
    /// that vector zero and the quad collapses. InverseTransformPoint puts the corners in this
    /// object's local space, where mesh vertices live.
    /// </summary>
    Vector3[] MakeQuad(Vector3 startPos, Vector3 endPos, float width)
    {
        width /= 2.0f;

        Vector3[] verts = _verts;

        Vector3 cameraVector = startPos - _camera.CameraPosition;
        // direction vector
        Vector3 aToBVector = startPos - endPos;

        Vector3 worldSpaceVector = Vector3.Cross(aToBVector, cameraVector);
        worldSpaceVector.Normalize();

        Vector3 localSpaceVector = worldSpaceVector;
        localSpaceVector.Normalize();

        verts[0] = transform.InverseTransformPoint(startPos + localSpaceVector * width);
        verts[1] = transform.InverseTransformPoint((startPos + localSpaceVector * -width));

        verts[2] = transform.InverseTransformPoint((endPos + localSpaceVector * width));
        verts[3] = transform.InverseTransformPoint((endPos + localSpaceVector * -width));

        return verts;
    }

    public void DoUpdate()
    {
        if (_camera == null)
        {
            FindCamera();
            
            if (_camera == null)
                return;
        }

        if (lineWidth == 0)
        {
            _pMeshRenderer.enabled = false;
            return;
        }

        Vector3 _start = start.position;

        if (_pSourceTrackable != null)
        {
            _start = _pSourceTrackable.position;
        }

        Vector3[] verts=MakeQuad(_start, end.position, lineWidth);

        if (_Mesh == null)
        {
            _Mesh = new Mesh();

            if (_Mesh == null)
                return;
        }

        if (verts == null)
            return;
        
        // Vertices are set before triangles because Unity rejects triangle indices beyond the
        // current vertex count.
        _Mesh.vertices = verts;
        _Mesh.triangles = _tris;
        _Mesh.uv = _uvs;
        _Mesh.colors = _colors;
        _Mesh.RecalculateBounds();

        _pMeshFilter.mesh = _Mesh;

        if (_pMeshRenderer.enabled == false)
        {
            _pMeshRenderer.enabled = true;
        }

        // Sprite-sheet mode steps x by uvScroll.x every frame, not scaled by time. A step of 0.25
        // gives 0, 0.25, 0.5, 0.75, then wraps to 0 and adds uvScroll.y to y, which also wraps at
        // 1. Returning skips the continuous scroll below.
        if (uvScrollIsSpriteSheet == true)
        {
            Vector2 scroll = uvScroll;
            Vector2 newScroll = renderer.material.mainTextureOffset;

            newScroll.x += scroll.x;
            if (newScroll.x >= 1.0f)
            {
                newScroll.x = 0.0f;

                newScroll.y += scroll.y;

                if (newScroll.y >= 1.0f)
                {
                    newScroll.y = 0.0f;
                }
            }

            _pMeshRenderer.material.mainTextureOffset = newScroll;
            return;
        }

        if (uvScroll != Vector2.zero)
        {
            Vector2 scroll = uvScroll;

            // Reverses the scroll while the player's target direction points toward negative x.
            if (baseScrollDirOnPlayerDir == true)
            {
                if (Game.Instance.player._pTargetDirection.x < 0.0f)
                {
                    scroll = -scroll;
                }//end if
            }

            // Scaled by frame time, so uvScroll is measured in offset units per second.
            _pMeshRenderer.material.mainTextureOffset += scroll*Time.deltaTime;

        }
    }

    /// <summary>
    /// Runs after Update so it uses endpoint positions already moved this frame.
    /// </summary>
    void LateUpdate()
    {
        if (Game.Instance == null)
            return;

        if (Game.Instance._pPaused == true)
            return;
        DoUpdate();

    }
    void OnDrawGizmos()
    {
        if (start != null && end != null)
        {
            Debug.DrawLine(start.position, end.position, color);
        }
    }
}
