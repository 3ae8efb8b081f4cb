/*
 * Walks an enemy along level path nodes and turns to face the player when close. Each unpaused
 * update finds the path node for the grounded collider, moves from IDLE to MOVING once a node is
 * known, then runs the current state. While moving, the enemy follows the node's next or previous
 * link, reverses when that side has no collider, and jumps when within 0.7 units in x of a jump
 * link's start. It attacks when closer than 1 unit, resumes moving beyond 2 units, and calls
 * RemoveEnemyThreat if it dies while attacking.
 */
using UnityEngine;

public class Behaviour_BasicFollower : BehaviourBase
{
    const float _cDistForJump = 0.7f;
    /// <summary>
    /// This is compared against the unsquared sqrMagnitude; because 1 squared is 1, it still acts
    /// as a 1-unit radius.
    /// </summary>
    const float _cMinPlayerDistance = 1f;
    const float _cMaxPlayerDistance = 2f;

    private enum STATE_BEH_BASICF
    {
        IDLE,
        MOVING,
        ATTACKING,
        INVALID
    }

    Enemy _enemy;
    STATE_BEH_BASICF _state = STATE_BEH_BASICF.IDLE;
    
    BoxCollider _currentCollider = null;
    PathNode _currentNode = null;
    PhysicsBody _lastKnownGround = null;
    bool _thisNodeIsJump = false;
    /// <summary>
    /// Selects the next link (true) or the previous link (false); it flips when the chosen side has
    /// no collider.
    /// </summary>
    bool _directionForwards = true;

    void Awake()
    {
        _enemy = GetComponent<Enemy>();
        Initialise();
    }

    public override void Initialise()
    {
        _state = STATE_BEH_BASICF.IDLE;

        _currentCollider = null;
        _currentNode = null;
    }

    public override void OnDeath(bool useFX = false)
    {
        if (_state == STATE_BEH_BASICF.ATTACKING)
        {
            Game.Instance.player.RemoveEnemyThreat(_enemy);
        }

        base.OnDeath(useFX);
    }

    void Update()
    {
        // If I have no current node and am on the ground, find the boxcollider
        if (Game.Instance._pPaused)
        {
            return;
        }

        // _currentCollider stays null until a grounded refresh finds one, so the lookup repeats on
        // every grounded frame until then.
        if (_currentCollider == null && _enemy._pPhysicsBody.IsOnGround)
        {
            RefreshCurrentNode();
        }

        // If I have a current node, but am in idle state, move
        if (_currentNode != null && _state == STATE_BEH_BASICF.IDLE)
        {
            ChangeState(STATE_BEH_BASICF.MOVING);
        }

        // Update behaviour
        UpdateState();
    }

    void ChangeState(STATE_BEH_BASICF newState)
    {
       // Only ATTACKING has an exit hook. It runs before the switch, even when the new state is
       // the same as the old one.
       switch(_state)
        {
            case STATE_BEH_BASICF.ATTACKING:
                OnEndAttack();
                break;
        }

        _state = newState;

        switch(_state)
        {
            case STATE_BEH_BASICF.MOVING:
                OnStartMove();
                break;
            case STATE_BEH_BASICF.ATTACKING:
                OnStartAttack();
                break;
        }
    }

    void UpdateState()
    {
        switch(_state)
        {
            case STATE_BEH_BASICF.MOVING:
                UpdateMove();
                break;
            case STATE_BEH_BASICF.ATTACKING:
                UpdateAttack();
                break;
        }
    }
    
    void RefreshCurrentNode()
    {
        if(!_enemy._pPhysicsBody.IsOnGround)
        {
            return;
        }

        _currentCollider = _enemy._pPhysicsBody.Ground.GetComponent<BoxCollider>();
        _currentNode = LevelPathManager._pInstance.GetPathNode(_currentCollider);
        _lastKnownGround = _enemy._pPhysicsBody.Ground;
    }

    void OnStartAttack()
    {
        // Stops driving while attacking; the attack update only turns the enemy toward the player.
        _enemy._pDriveVel = Vector2.zero;
    }

    void OnStartMove()
    {
        if (!_enemy._pPhysicsBody.IsOnGround)
        {
            return;
        }

        RefreshCurrentNode();

        if (_currentNode == null)
        {
            _thisNodeIsJump = false;
            return;
        }

        // A node at a path end turns the walker around.
        if(GetColliderDirection() == null)
        {
            _directionForwards = !_directionForwards;
        }

        PathNodeLink nodeLink = GetLinkDirection();

        _enemy._pTargetDirection = nodeLink._pWalkDirection;
        _enemy._pDriveVel = -nodeLink._pWalkDirection * _enemy.moveSpeed * GameDefines.GlobalDefines._enemySpeedMultiplier;

        _thisNodeIsJump = nodeLink._pJumpUp;
    }

    void OnEndAttack()
    {

    }

    BoxCollider GetColliderDirection()
    {
        if (_directionForwards)
        {
            return _currentNode._pNextNode;
        }
        else
        {
            return _currentNode._pPrevNode;
        }
    }

    PathNodeLink GetLinkDirection()
    {
        if (_directionForwards)
        {
            return _currentNode._pNextLink;
        }
        else
        {
            return _currentNode._pPrevLink;
        }
    }

    void UpdateMove()
    {
        if (!_enemy._pPhysicsBody.IsOnGround)
        {
            return;
        }

        if ((Game.Instance.player.transform.position - transform.position).sqrMagnitude < _cMinPlayerDistance)
        {
            ChangeState(STATE_BEH_BASICF.ATTACKING);
            return;
        }

        // If I switched layers, recompute path
        if (_lastKnownGround != _enemy._pPhysicsBody.Ground)
        {
            OnStartMove();
        }

        if (_thisNodeIsJump)
        {
            PathNodeLink nodeLink = GetLinkDirection();

            // Only the horizontal distance to the link's first point counts, so a height
            // difference never delays the jump.
            float currentDistance = Mathf.Abs(nodeLink._pVec1.x - transform.position.x);

            if (currentDistance <= _cDistForJump)
            {
                _thisNodeIsJump = false;
                // The height argument is 0.5 above the higher link end; for example, ends at y 1
                // and 3 give 3.5.
                _enemy.StartJump(nodeLink._pVec2, Mathf.Max(nodeLink._pVec1.y, nodeLink._pVec2.y) + 0.5f, 0);
            }
        }
    }

    void UpdateAttack()
    {
        // Leaving needs a distance over 2 units (squared 4), while entering needs under 1. The gap
        // keeps the enemy from flipping states at the entry edge.
        if ((Game.Instance.player.transform.position - transform.position).sqrMagnitude > _cMaxPlayerDistance * _cMaxPlayerDistance)
        {
            ChangeState(STATE_BEH_BASICF.MOVING);
            return;
        }

        Vector3 targetDirection = Game.Instance.player.transform.position - transform.position;
        // Flattened but not normalised, unlike the walk direction.
        targetDirection.y = 0f;
        _enemy._pTargetDirection = targetDirection;
    }

}
