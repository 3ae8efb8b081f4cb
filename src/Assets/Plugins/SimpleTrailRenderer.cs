/*
 * Draws a camera-facing strip that trails trackablePoint. SetupTrailRenderer builds the zigzag
 * mesh and sizes the serialized samplePoints, verts and uvs arrays that everything else indexes,
 * so it must have run first. When its timer and distance gates allow, DoUpdate pushes the head
 * position into samplePoints and rebuilds the vertices around the samples so they face the camera.
 * It also darkens vertex colors toward the tail, while triangles and UVs stay as built.
 */
using UnityEngine; 
using System.Collections.Generic;
 
public class SimpleTrailRenderer : MonoBehaviour
{
	public MeshRenderer		_meshRenderer;
	public MeshFilter		_meshFilter;
	public Transform		trackablePoint;
    public Material material;
    public bool reset = false;
    /// <summary>
    /// This also sets the sample count and the vertex count (numSegments + 2), so changing it means
    /// SetupTrailRenderer has to run again.
    /// </summary>
    public int numSegments = 5;
    public float sampleRate = 0.5f;
    /// <summary>
    /// The squared distance the head must move since the last sample before another one is taken.
    /// </summary>
    public float minSqrDistForUpdate = 0.1f;
    public float lineSize = 0.5f;
    public bool doUpdates = true;

    [HideInInspector, SerializeField]
    int[]		tris;					//	The total list of tris in the mesh 
	
    [SerializeField, HideInInspector]
	Vector3[]	verts;					//	The total list of vertices in the mesh

    [SerializeField, HideInInspector]
	Vector2[]	uvs;					//	The total list of UVs for the mesh

    [HideInInspector, SerializeField]
    Vector3[] samplePoints;				//	The current 'live' points on the trail
    Color[] _colors;

    [HideInInspector, SerializeField]
    Mesh mesh;

    float _timer = 0.0f;
    Camera _camera;

	/// <summary>
	/// Head position at the last accepted sample, which the distance gate measures from.
	/// </summary>
	Vector3		_lastHeadUpdatePos;
 
    void GetCamera()
    {
        if (Game.Instance != null)
        {
            _camera = Game.Instance.gameCamera._pCamera;
        } else { 
            _camera = Camera.main;
        }
    }

    void OnEnable()
    {
        if (_colors == null)
        {
            _colors = new Color[verts.Length];
        }

        // Forcing reset makes the next DoUpdate skip both gates and collapse the trail onto this
        // object.
        reset = true;
        DoUpdate();
    }

	void Update()
    {
        if (_colors == null)
        {
            _colors = new Color[verts.Length];
        }
		
		DoUpdate();		//	Do the check and update sequence

	}

    public void DoUpdate()
    {
        if (doUpdates == false)
            return;

        if(Game.Instance != null)
            if (Game.Instance._pPaused == true)
                return;

        if (Game.Instance != null)
            if (Game.Instance._pInActionSequence == true)
                return;
        
        // Reset puts every sample on this object and moves trackablePoint there too, so no segment
        // is stretched from an old position.
        if (reset == true)
		{
			int segs=samplePoints.Length;
	        for (int i = 0; i < segs; i++) {
                samplePoints[i] = this.transform.position;
	        }

            trackablePoint.transform.position = this.transform.position;
        }

        _timer -= Time.deltaTime;
        // While reset is set, both gates are skipped. Otherwise a sample needs sampleRate seconds
        // to pass and the head to move at least minSqrDistForUpdate, squared, since the last
        // sample.
        if (_timer > 0 && reset == false)
        {
            return;
        }

        if ((this._lastHeadUpdatePos - trackablePoint.transform.position).sqrMagnitude < minSqrDistForUpdate &&
                reset == false)
        {
            return;
        }

        if (_camera == null)
        {
            GetCamera();
        }

        if (_camera == null)
        {
            return;
        }

        _timer = sampleRate;

        // ----------------------------------------------------------
        // Add the current point onto the last, pushing off all the old ones.
        // ----------------------------------------------------------
        for (int i = samplePoints.Length - 1; i > 0; i--)
        {
            // Shifts each sample one slot toward the tail and drops the oldest, leaving index 0
            // free for the newest head position.
            samplePoints[i] = samplePoints[i - 1];
        }
        samplePoints[0] = trackablePoint.transform.position;

        // ----------------------------------------------------------
        // Update each live point.
        // ----------------------------------------------------------
        int index = 0;
        Vector3 cameraVector = (samplePoints[0] - _camera.transform.position).normalized;
        Vector3 aToBVector = (samplePoints[1] - samplePoints[0]).normalized;

        // This side vector is perpendicular to the trail and the view. When two samples coincide,
        // as right after a reset, it is zero and those vertices meet in one point.
        Vector3 _change = Vector3.Cross(aToBVector, cameraVector).normalized;
        verts[0] = this.transform.InverseTransformPoint(samplePoints[0] - _change * lineSize);
        verts[1] = this.transform.InverseTransformPoint(samplePoints[0] + _change * lineSize);

        // p is the brightness step per vertex; numSegments 10 gives p 0.1 and _colors[1] = 0.9.
        float p = 1 / (float)numSegments;

        _colors[0] = new Color(1, 1, 1, 1);

        float v = 1.0f - p * 1;
        _colors[1] = new Color(v, v, v, 1);

        int li = 1;     // Index for the lower line
        int hi = 0;     // Index for the higher line
        int si = 1;     // Sample index
        bool flip = false;

        // Vertices 2 to numSegments+1 come in pairs per sample, low side first and then high side,
        // and si advances after each pair. With numSegments 4, sample 1 goes on vertices 2 and 3
        // and sample 2 on vertices 4 and 5.
        for (int i = 2; i < numSegments + 2; i++)
        {

            cameraVector = (samplePoints[si] - _camera.transform.position);
            aToBVector = (samplePoints[si] - samplePoints[si - 1]);

            _change = Vector3.Cross(aToBVector, cameraVector).normalized;

            float a = 1.0f - p * (float)i;
            // Cubing makes brightness fall quickly, and anything under 0.25, including negatives
            // near the tail, becomes 0. With p 0.1, vertex 2 gets 0.8³ = 0.512, vertex 3 gets
            // 0.343, and vertex 4's 0.216 drops to 0.
            a = a * a * a;

            if (a < 0.25)
            {
                a = 0.0f;
            }

            // ----------------------------------------------------------
            // Expand the line to the size given in the inspector
            // ----------------------------------------------------------
            if (flip)
            {
                verts[i] = this.transform.InverseTransformPoint(samplePoints[si] + _change * lineSize);     // for the higher line
                si += 1;
            }
            else
            {
                verts[i] = this.transform.InverseTransformPoint(samplePoints[si] - _change * lineSize);     // for the lowline
            }
            
            // ----------------------------------------------------------
            // Add the pointnot his segment to the array.
            // ----------------------------------------------------------
            _colors[i] = new Color(a, a, a, 1);

            flip = !flip;

        }// end for


        this._lastHeadUpdatePos = this.trackablePoint.transform.position;

        // ----------------------------------------------------------
        // Set the new mesh verts and colors!
        // ----------------------------------------------------------
        _meshFilter.mesh.vertices = verts;
        _meshFilter.mesh.colors = _colors;

        reset = false;
    }

    void OnDrawGizmos()
    {
        if (samplePoints == null)
            return;

        for (int i = 0; i < samplePoints.Length; i++)
        {
            Gizmos.DrawSphere(samplePoints[i], 0.1f);
        }
    }
 
    /// <summary>
    /// OnEnable and DoUpdate index the arrays this builds, so it has to run before the component is
    /// enabled.
    /// </summary>
    public void SetupTrailRenderer()
    { 
 
        // ----------------------------------------------------------------
        // Renderer
        // ----------------------------------------------------------------
        if (_meshRenderer == null)
        {
            _meshRenderer = GetComponent<MeshRenderer>();
            if(_meshRenderer == null)
            {
				_meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
        }
        _meshRenderer.sharedMaterial = material;

        if (_meshFilter == null)
        {
            _meshFilter = GetComponent<MeshFilter>();
            if(_meshFilter == null)
            {
				_meshFilter = gameObject.AddComponent<MeshFilter>();
            }
        }
 
        // ----------------------------------------------------------------
        // Create the geometry.
        // ----------------------------------------------------------------
 
        List<int> _tris = new List<int>();
        List<Vector3> _verts = new List<Vector3>();
		List<Vector2> _uvs = new List<Vector2>();
        _verts.Add(new Vector3(0,0,0));
        _verts.Add(new Vector3(0,1,0));
        _uvs.Add(new Vector2(0,0));
        _uvs.Add(new Vector2(0,1));

		// x counts columns while y alternates between 0 and 1. Each new vertex closes a triangle
		// with the two before it, and the winding flips each step so all triangles face one way.
		// numSegments 4 gives 6 vertices and triangles 0,1,2 / 3,2,1 / 2,3,4 / 5,4,3.
		int x = 1;
		int y = 0;
		bool flip = true;
        
		// UV x advances by 2/numSegments per column, so with an even numSegments the last column
		// reaches 1; numSegments 4 gives 0, 0.5 and 1.
		float xPerSeg = 1/(numSegments*0.5f);
        float xCoord = xPerSeg;
        float yCoord = 0.0f;
 
        List<Vector3> _samps = new List<Vector3>();

        for (int i = 0; i < this.numSegments; i++)
        {
            // Every sample starts at the current head position.
            _samps.Add(trackablePoint.transform.position);

            if (flip)
            {
                _tris.Add(i);
                _tris.Add(i + 1);
                _tris.Add(i + 2);
            }
            else
            {
                _tris.Add(i + 2);
                _tris.Add(i + 1);
                _tris.Add(i);
            }

            flip = !flip;
            
            _verts.Add(new Vector3(x, y, 0));
            _uvs.Add(new Vector2(xCoord, yCoord));
            
            if (y == 0)
            {
                y = 1;
                yCoord = 1;
            }
            else{
                x += 1;
                y = 0;
                yCoord = 0;
                xCoord += xPerSeg;
            }
        }
        
        // ----------------------------------------------------------------
        // Build the mesh.
        // ----------------------------------------------------------------
        this.samplePoints = _samps.ToArray();
        this.tris = _tris.ToArray();
        this.verts = _verts.ToArray();
        this.uvs = _uvs.ToArray();
 
        Mesh _trailMesh = new Mesh();
		_trailMesh.vertices = verts;
		_trailMesh.triangles = tris;
		_trailMesh.uv = uvs;
        
        _meshFilter.sharedMesh = _trailMesh;
    }
}
