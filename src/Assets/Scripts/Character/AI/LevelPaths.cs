/*
 * Holds a level's path graph for the AI and lets callers find the graph node that belongs to a
 * given BoxCollider. Each PathNodeLink stores the serialized data for one edge: its two endpoints,
 * its distance, jump and fall flags, a walk direction and the index of the node it leads to. On
 * Awake, Initialise gives every link a reference back to this LevelPaths, so the link can turn its
 * index into a node. Initialise also maps each node's collider to its node and takes the physics
 * world from the first node body that has one. OnDrawGizmos draws each link as an arrow, coloured
 * by its jump and fall flags.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PathNodeLink
{
    [SerializeField, HideInInspector]
    private Vector3 _vec1;
    [SerializeField, HideInInspector]
    private Vector3 _vec2;
    [SerializeField, HideInInspector]
    private float _distance;
    [SerializeField, HideInInspector]
    private bool _jumpUp;
    [SerializeField, HideInInspector]
    private bool _fallDown;


    [HideInInspector][SerializeField]
    private Vector3 _walkDirection;
    [HideInInspector][SerializeField]
    private int _destinationNodeIndex;
    /// <summary>
    /// Not serialized, so this is null until LevelPaths.Initialise runs; _pDestinationNode depends
    /// on it being set first.
    /// </summary>
    private LevelPaths _levelPathRef;


    public Vector3 _pVec1 {
        get { return _vec1; }
        set { _vec1 = value; }
    }

    public Vector3 _pVec2 {
        get { return _vec2; }
        set { _vec2 = value; }
    }

    public float _pDistance {
        get { return _distance; }
        set { _distance = value; }
    }

    public bool _pJumpUp {
        get { return _jumpUp; }
        set { _jumpUp = value; }
    }

    public bool _pFallDown {
        get { return _fallDown; }
        set { _fallDown = value; }
    }

    public Vector3 _pWalkDirection {
        get { return _walkDirection; }
        set { _walkDirection = value; }
    }

    public int _pDestinationNodeIndex {
        get { return _destinationNodeIndex; }
        set { _destinationNodeIndex = value; }
    }

    public LevelPaths _pLevelPathRef  {
        get { return _levelPathRef; }
        set { _levelPathRef = value; }
    }

    /// <summary>
    /// Looks up the owner's pathNodes array by index, so the stored index must be inside that
    /// array's bounds.
    /// </summary>
    public PathNode _pDestinationNode {
        get {
            return _levelPathRef.pathNodes[_destinationNodeIndex];
        }
    }
}

public class LevelPaths : MonoBehaviour
{
    public PathNode[] pathNodes;
    //Path_Node_Lookup
    private Dictionary<BoxCollider, PathNode> _pathNodeLookup;
    //Hack to Get Physics World
    private PhysicsWorld _physicsWorld;

    //Editor debugger
    private int _debugField = -1;


    /// <summary>
    /// Clamps to the range -1 to Length-1, where -1 means every node is drawn. With 5 nodes,
    /// setting 9 gives 4 and setting -3 gives -1.
    /// </summary>
    public int _pDebugField { 
        get { return _debugField; }
        set {
            _debugField = value;
            if (_debugField < -1) _debugField = -1;
            else if (_debugField >= pathNodes.Length) _debugField = pathNodes.Length - 1; 
        }
    }

    public PathNode[] _pPathNodes { get { return pathNodes; } }
    public PhysicsWorld _pPhysicsWorld { get { return _physicsWorld; } }
	void Awake ()
    {
        Initialise();
	}

    /// <summary>
    /// Calling this again builds a new lookup, but keeps a physics world found on an earlier call.
    /// </summary>
    public void Initialise()
    {
        //Initialise the lookup table
        _pathNodeLookup = new Dictionary<BoxCollider, PathNode>();
        //Populate the Path_Node_Lookup
        for (int i = 0; i < pathNodes.Length; ++i)
        {
            for (int j = 0; j < pathNodes[i]._pPathNodeLinks.Length; ++j)
            {
                pathNodes[i]._pPathNodeLinks[j]._pLevelPathRef = this;
            }
            if (pathNodes[i].thisNode != null)
            {
                // If two nodes share a collider, the later node overwrites the earlier one in the
                // lookup.
                _pathNodeLookup[pathNodes[i].thisNode] = pathNodes[i];
                // Only the first node whose collider has a PhysicsBody supplies the world; later
                // nodes are not checked once it is set.
                if (_physicsWorld == null) {
                    PhysicsBody body = pathNodes[i].thisNode.GetComponent<PhysicsBody>();
                    if (body != null) _physicsWorld = body.PhysicsWorldRef;
                }
            }
        }
    }

    //////////////////////////////////////////////////////////////
    /// Usage: PathNode us = levelPath.GetPathNode(result.other);
    /// Where other is a physics body in game.
    ///////////////////////////////////////////////////////////////
    public PathNode GetPathNode(BoxCollider currentCollider)
    {
        // The lookup is null until Initialise has run, for example when this is called before
        // Awake.
        if (_pathNodeLookup == null)
        {
            Debug.LogWarning("Null Pathnode lookup in: " + gameObject.name);
            return null;
        }
        // A collider that belongs to no node returns null rather than throwing.
        if (_pathNodeLookup.ContainsKey(currentCollider))
        {
            return _pathNodeLookup[currentCollider];
        }
        else
        {
            return null;
        }
    }

    public void OnDrawGizmos()
    {
        if (!DebugRenderSettings.IsTypeEnabled(DebugRenderSettings.RENDER_TYPE.PATHS)) return;

        if (pathNodes == null) return;
        for (int i = 0; i < pathNodes.Length; i++)
        {
            // Nodes without a collider are skipped, because the drawing offset needs that
            // collider's transform.
            if (pathNodes[i].thisNode == null) continue;

            if (_debugField == -1 || _debugField == i)
            {
                PathNode node = pathNodes[i];
                for (int j = 0; j < node._pPathNodeLinks.Length; ++j)
                {
                    PathNodeLink link = node._pPathNodeLinks[j];

                    // Each link is shifted by j*0.25 along the node's forward axis, so links that
                    // overlap stay visible. For example, the third link (j=2) moves 0.5 units.
                    Vector3 v1 = link._pVec1 + node.thisNode.transform.forward * (float)j * 0.25f;
                    Vector3 v2 = link._pVec2 + node.thisNode.transform.forward * (float)j * 0.25f;
                    // If a link has both flags set, jump-up wins and the arrow is drawn red.
                    if (link._pJumpUp)
                    {
                        Gizmos.color = Color.red;
                    }
                    else if (link._pFallDown)
                    {
                        Gizmos.color = Color.yellow;
                    }
                    else
                    {
                        Gizmos.color = Color.white;
                    }
                    GizmosPlus.DrawArrow(v1,
                        (v2 - v1).normalized,
                        node.thisNode.transform.forward,
                        0.1f,
                        0.2f,
                        0.1f,
                        link._pDistance);
                }
            }
        }
    }
}
