using UnityEngine;
public class PathFinder : MonoBehaviour
{
    private BetterList<PathNode> _closedList;
    /// <summary>
    /// Binary min-heap ordered on _pPathFindFCalc and indexed from 1. Slot 0 is unused, the
    /// children of k sit at 2k and 2k+1, and its parent at k/2.
    /// </summary>
    private PathNode[] _openListBinaryHeap;
    /// <summary>
    /// Next free heap slot, so the heap holds _openListSize - 1 nodes. Find resets it to 1 for an
    /// empty heap.
    /// </summary>
    private int _openListSize;

    public static PathFinder _instance;
    void Awake()
    {
        _instance = this;
    }
    public static PathFinder _pInstance { get { return _instance; } }
    public void AddToOpenList(PathNode node)
    {
        // The array must already have a slot at _openListSize; Find sizes it to the node count
        // plus one.
        _openListBinaryHeap[_openListSize] = node;

        //Re-Sort
        int kIndex = _openListSize;
        while (kIndex != 1)
        {
            int fIndex = kIndex / 2;
            // Sift up. Ties move up too, so among nodes with equal F the latest addition rises
            // above its parent.
            if (_openListBinaryHeap[kIndex]._pPathFindFCalc <= _openListBinaryHeap[fIndex]._pPathFindFCalc)
            {
                PathNode tempKNode = _openListBinaryHeap[fIndex];
                _openListBinaryHeap[fIndex] = _openListBinaryHeap[kIndex];
                _openListBinaryHeap[kIndex] = tempKNode;
                kIndex = fIndex;
            }
            else
            {
                break;
            }
        }
        _openListSize++;
    }
    public PathNode RemoveFromOpenList()
    {
        //Returns smallest element from the binary tree
        _openListSize--;

        // Size was decremented first, so _openListSize now indexes the last element. That element
        // is moved to the root and sifted down toward the smaller child.
        PathNode smallestNode = _openListBinaryHeap[1];
        _openListBinaryHeap[1] = _openListBinaryHeap[_openListSize];

        int kIndex = 1;
        int jIndex = 1;

        //Comparisons
        do
        {
            jIndex = kIndex;
            if ((2 * jIndex + 1) <= _openListSize)
            {
                if (_openListBinaryHeap[jIndex]._pPathFindFCalc >= _openListBinaryHeap[(2 * jIndex)]._pPathFindFCalc)
                {
                    kIndex = 2 * jIndex;

                }

                if (_openListBinaryHeap[kIndex]._pPathFindFCalc >= _openListBinaryHeap[(2 * jIndex + 1)]._pPathFindFCalc)
                {
                    kIndex = (2 * jIndex + 1);
                }

            }
            else if ((2 * jIndex) <= _openListSize)
            {
                if (_openListBinaryHeap[jIndex]._pPathFindFCalc >= _openListBinaryHeap[(2 * jIndex)]._pPathFindFCalc)
                {
                    kIndex = 2 * jIndex;
                }
            }
            if (jIndex != kIndex)
            {
                PathNode tempK = _openListBinaryHeap[jIndex];
                _openListBinaryHeap[jIndex] = _openListBinaryHeap[kIndex];
                _openListBinaryHeap[kIndex] = tempK;
            }
        } while (jIndex != kIndex);
        return smallestNode;
    }

    public PathNode GetNearestNodeTo(LevelPaths path,Vector3 desiredPosition)
    {
        PathNode[] allNodes = path._pPathNodes;
        //Default arbitrary big number
        float recordDistance = 1.0e+13f;
        int recordIndex = -1;
        for (int i = 0; i < allNodes.Length; ++i)
        {
            //Squared distance avoids the square root.
            float sqrDistance = (desiredPosition - allNodes[i]._pNodePos).sqrMagnitude;
            // Strict less-than keeps the first of equally near nodes. A node whose squared
            // distance is 1e13 or more (about 3.16e6 units away) is never chosen.
            if (sqrDistance < recordDistance)
            {
                recordDistance = sqrDistance;
                recordIndex = i;
            }
        }
        if (recordIndex == -1) return null;
        return allNodes[recordIndex];
    }

    public void Find(LevelPaths path,PathNode currentNode,Vector3 desiredPosition, ref BetterList<PathNode> resultList)
    {
        if (currentNode == null)
        {
            Debug.LogWarning("PathFinder::Find() - Current Node was null");
            return;
        }
        if (path == null)
        {
            Debug.LogWarning("PathFinder::Find() - Path was null");
            return;
        }
        //Reset the openList binary heap size
        _openListSize = 1;

        if (_openListBinaryHeap == null)
        {
            //Max size is all the nodes in the current path, plus the unused slot 0
            _openListBinaryHeap = new PathNode[path.pathNodes.Length + 1];
        }
        else
        {
            if (path.pathNodes.Length + 1 > _openListBinaryHeap.Length)
            {
                //New array.
                _openListBinaryHeap = new PathNode[path.pathNodes.Length + 1];
            }
        }
        if (_closedList == null)
        {
            //Init
            _closedList = new BetterList<PathNode>();
        }
        if (resultList == null)
        {
            //Result list
            resultList = new BetterList<PathNode>();
        }
        if (_closedList.Count != 0)
        {
            _closedList.Clear();
        }
        if (resultList.Count != 0)
        {
            resultList.Clear();
        }
        //Get the nearest target node
        PathNode destinationNode = GetNearestNodeTo(path, desiredPosition);
        if (destinationNode == null)
        {
            Debug.LogWarning("PathFinder::Find() - Path has no nodes");
            return;
        }
        //Set the currentNode's parent to null
        currentNode._pPathFindParent = null;
        //Set the currentNode to be on the openList
        currentNode._pOnOpenList = true;
        AddToOpenList(currentNode);
        //Use a boolean flag to denote success
        bool foundDestination = false;
        //Run till failure or success
        int counter = 512;
        // Caps the search at 512 expansions. If the destination is not reached by then, resultList
        // stays empty.
        while (!foundDestination && counter > 0)
        {
            counter--;
            //Get the current node from the openList
            currentNode = _openListBinaryHeap[1];
            if (currentNode == null)
            {
                break;
            }
            //Denote the current node as not being on the open list
            currentNode._pOnOpenList = false;
            // The node was already read from the root, so the returned value is not needed.
            RemoveFromOpenList();
            //Denote the current node is being on the closed list
            currentNode._pOnClosedList = true;
            _closedList.Add(currentNode);

            if (currentNode == destinationNode)
            {
                foundDestination = true;
            }
            else
            {
                //Iterate through the currentNodes nodelink list
                for (int i = 0; i < currentNode._pPathNodeLinks.Length; i++)
                {
                    PathNode tempNode = currentNode._pPathNodeLinks[i]._pDestinationNode;
                    //if the destinationNode is not on the open or closed lists
                    if (tempNode != null && !tempNode._pOnOpenList && !tempNode._pOnClosedList)
                    {
                        //Set the parent
                        tempNode._pPathFindParent = currentNode;
                        //Calculate the heuristic
                        tempNode._pPathFindH = (Mathf.Abs(
                            destinationNode.thisNode.transform.position.x - tempNode.thisNode.transform.position.x) +
                            Mathf.Abs(destinationNode.thisNode.transform.position.y - tempNode.thisNode.transform.position.y)) * 10.0f;
                        // Every link costs a flat 10 regardless of its _pDistance. H is the x/y
                        // Manhattan distance times 10, so a node 3 across and 4 up from the
                        // destination gets H = 70.
                        tempNode._pPathFindPenalty = 10.0f;
                        //Calculate the penalty/cost
                        tempNode._pPathFindGCalc = tempNode._pPathFindPenalty;
                        if (tempNode._pPathFindParent != null)
                            tempNode._pPathFindGCalc += tempNode._pPathFindParent._pPathFindGCalc;
                        //The total cost
                        tempNode._pPathFindFCalc = tempNode._pPathFindH + tempNode._pPathFindGCalc;
                        //Set this node to be on the openlist
                        tempNode._pOnOpenList = true;
                        //add it to the priority queue
                        AddToOpenList(currentNode._pPathNodeLinks[i]._pDestinationNode);
                    }
                    //if it was already on the open list
                    else if (tempNode != null && tempNode._pOnOpenList)
                    {
                        float oldG = tempNode._pPathFindGCalc;
                        float newG = tempNode._pPathFindPenalty + currentNode._pPathFindGCalc;
                        if (newG < oldG)
                        {
                            tempNode._pPathFindParent = currentNode;
                            tempNode._pPathFindGCalc = tempNode._pPathFindPenalty;
                            if (tempNode._pPathFindParent != null)
                                tempNode._pPathFindGCalc += tempNode._pPathFindParent._pPathFindGCalc;
                            tempNode._pPathFindFCalc = tempNode._pPathFindH + tempNode._pPathFindGCalc;
                            //Re-sort: sift it up from its heap slot, as AddToOpenList does from the end
                            int openListSize = _openListSize;
                            // AddToOpenList writes at _openListSize and then increments it, hence
                            // the save and restore around the call. Sifting up is enough because
                            // newG is lower, so F only drops.
                            _openListSize = System.Array.IndexOf(_openListBinaryHeap, tempNode, 1, openListSize - 1);
                            AddToOpenList(tempNode);
                            _openListSize = openListSize;
                        }
                    }
                }

            }
        }
        // Walks parents back from the destination and stops at the start node, whose parent is
        // null. So resultList runs destination first and excludes the start, and it is empty when
        // start and destination are the same node.
        currentNode = destinationNode;
        while (foundDestination && currentNode._pPathFindParent != null)
        {
            //Adding backwards to the result list
            resultList.Add(currentNode);
            //Go up the chain to construct the path going in reverse
            currentNode = currentNode._pPathFindParent;
        }
        //Do this to reset the states appropriately.
        for (int i = 0; i < _openListBinaryHeap.Length; ++i)
        {
            // The flags live on the shared PathNode objects, so every heap slot is cleared,
            // including stale entries beyond the live size, before the next search.
            if (_openListBinaryHeap[i] != null)
            {
                _openListBinaryHeap[i]._pOnOpenList = false;
                _openListBinaryHeap[i]._pOnClosedList = false;
            }
        }
        for (int i = 0; i < _closedList.Count; ++i)
        {
            _closedList[i]._pOnOpenList = false;
            _closedList[i]._pOnClosedList = false;
        }

        if (_closedList.Count != 0)
        {
            _closedList.Clear();
        }
    }
}
