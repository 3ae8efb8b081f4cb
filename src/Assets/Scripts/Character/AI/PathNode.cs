/*
 * The node keeps its own outgoing links and its own pathfinding fields, so any search over the
 * graph writes its state into the nodes themselves. The forward and back getters look for the
 * first link whose walk direction points toward +x or -x, then take that link's destination box.
 * The scratch properties are plain storage: nothing here resets them between searches.
 */
using UnityEngine;

// One node of a LevelPaths graph: a walkable box (ground or platform) and the links that leave it.
[System.Serializable]
public class PathNode
{
	public BoxCollider thisNode;

	[SerializeField, HideInInspector]
	private PathNodeLink[] _pathNodeLinks = new PathNodeLink[0];

	// A* scratch data, written by PathFinder
	private PathNode _pathFindParent;
	private bool _onOpenList;
	private bool _onClosedList;
	private float _pathFindH;
	private float _pathFindPenalty;
	private float _pathFindGCalc;
	private float _pathFindFCalc;

	public PathNodeLink[] _pPathNodeLinks {
		get { return _pathNodeLinks; }
		set { _pathNodeLinks = value; }
	}

	public Vector3 _pNodePos {
		// A node with no collider reads as the world origin.
		get { return thisNode != null ? thisNode.transform.position : Vector3.zero; }
	}

	#region Linear walk (Behaviour_BasicFollower): the first link going forward (+x) or back (-x), and its node

	public PathNodeLink _pNextLink {
		get { return FindLinkInDirection(1.0f); }
	}

	public PathNodeLink _pPrevLink {
		get { return FindLinkInDirection(-1.0f); }
	}

	public BoxCollider _pNextNode {
		get { return LinkNode(_pNextLink); }
	}

	public BoxCollider _pPrevNode {
		get { return LinkNode(_pPrevLink); }
	}

	#endregion
	#region A* scratch

	public PathNode _pPathFindParent {
		get { return _pathFindParent; }
		set { _pathFindParent = value; }
	}

	public bool _pOnOpenList {
		get { return _onOpenList; }
		set { _onOpenList = value; }
	}

	public bool _pOnClosedList {
		get { return _onClosedList; }
		set { _onClosedList = value; }
	}

	public float _pPathFindH {
		get { return _pathFindH; }
		set { _pathFindH = value; }
	}

	public float _pPathFindPenalty {
		get { return _pathFindPenalty; }
		set { _pathFindPenalty = value; }
	}

	public float _pPathFindGCalc {
		get { return _pathFindGCalc; }
		set { _pathFindGCalc = value; }
	}

	public float _pPathFindFCalc {
		get { return _pathFindFCalc; }
		set { _pathFindFCalc = value; }
	}

	#endregion

	private PathNodeLink FindLinkInDirection(float sign)
	{
		if (_pathNodeLinks == null) return null;

		for (int i = 0; i < _pathNodeLinks.Length; ++i)
		{
			// Link order decides: the first link with a matching x sign wins, and a link whose
			// walk direction has x exactly 0 is never picked either way. With links of x = 0, -2
			// and 3, the next link is the 3 and the previous link is the -2.
			if (_pathNodeLinks[i] != null && _pathNodeLinks[i]._pWalkDirection.x * sign > 0.0f)
			{
				return _pathNodeLinks[i];
			}
		}
		return null;
	}

	private static BoxCollider LinkNode(PathNodeLink link)
	{
		// A link whose level path reference is unset gives null even when it has a destination
		// node.
		if (link == null || link._pLevelPathRef == null) return null;
		return link._pDestinationNode.thisNode;
	}
}
