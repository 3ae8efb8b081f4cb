/*
 * Runs a timed attack cycle for one enemy. It idles until the player is in the mech and no action
 * sequence runs, then roams with a player-seeking sub-behaviour while now and then triggering the
 * lava hazard nearest the player. After that comes a tell period, then a volley of pooled
 * projectiles, then it roams again. ChangeState runs each state's entry method once, and Update
 * calls the matching per-frame method through UpdateState. The shared _tellTimer holds the
 * deadline of whichever of roam, tell or fire is current. Leaving the mech drops it to idle, which
 * restores the position captured in OnEnable.
 */
using UnityEngine;

public class Behaviour_Hydra : BehaviourBase
{
    const string _cTagEnemy = "Enemy";

    /// <summary>
    /// Projectiles spawn at this transform's position, and UpdateFire reads it without a null
    /// check, so it must be assigned.
    /// </summary>
    public Transform projectileSpawnPoint;
    /// <summary>
    /// Seconds of roaming before the tell begins, measured from entry to roam.
    /// </summary>
    public float timeBetweenTells = 10.0f;
    /// <summary>
    /// Length of the tell in seconds; _enemy._pTell stays true for all of it.
    /// </summary>
    public float tellDuration = 2.0f;
    /// <summary>
    /// Length of the firing window; with delayBetweenShots at 0.5 the default of 2 fits four shots.
    /// </summary>
    public float fireDuration = 2.0f;

    /// <summary>
    /// Name passed to the object pool to fetch each projectile.
    /// </summary>
    public string projectileName = "ScorpionProjectile";
    public float delayBetweenShots = 0.5f;


    /// <summary>
    /// Seconds between hazard triggers while roaming; the countdown restarts on each entry to roam.
    /// </summary>
    public float delayBetweenTraps = 5.0f;
    /// <summary>
    /// Names resolved through LevelRigSetup in Initialise; each named object needs a LavaHazard
    /// component, and an empty array means roam never triggers a hazard.
    /// </summary>
    public string[] environmentalTraps;

    private Enemy _enemy;

    /// <summary>
    /// Resolved hazards, index-aligned with environmentalTraps.
    /// </summary>
    private LavaHazard[] _hazards;

    /// <summary>
    /// Neither switch handles INVALID, so that state would have no entry or per-frame work.
    /// </summary>
    private enum STATE_BEH_BASICF
    {
        IDLE   = 0,
        ROAM = 1,
        TELL = 2,
        FIRE = 3,
        AT_WORLD_FLOOR = 4,
        INVALID = 5
    };

    private STATE_BEH_BASICF _state;

    private Behaviour_SeekPlayer _followerSub;

    /// <summary>
    /// Deadline shared by three states: the start of the tell while roaming, the end of the tell
    /// while telling, and the end of firing while firing.
    /// </summary>
    private float _tellTimer;
    private float _nextFireTime;
    private bool _startedTell;
    /// <summary>
    /// Index of the next shot in the current volley; it picks the aim blend in UpdateFire.
    /// </summary>
    private int _currentShot;
    private float _nextTrapTime;
    
    /// <summary>
    /// Position captured on enable; Reset moves the enemy back here.
    /// </summary>
    private Vector3 _startPos;

    /// <summary>
    /// Initialise writes to both _enemy and _followerSub, so both must be assigned before it runs.
    /// </summary>
    private void Awake()
    {
        _enemy = GetComponent<Enemy>();

        _followerSub = AddSubBehaviour<Behaviour_SeekPlayer>();
        _followerSub.rubberBand = false;

        Initialise();
    }
    void OnEnable()
    {
        _startPos = transform.position;

        if (_enemy != null && _enemy._pPhysicsBody != null)
        {
            //Disable the jump physics body here
            _enemy._pPhysicsBody.enabled = false;
            // Entering idle runs Reset and then enables the body again, so the body ends up
            // enabled after this call.
            ChangeState(STATE_BEH_BASICF.IDLE);
        }
    }

    void Start()
    {
        // Start forces idle as well, so the entry work still runs when OnEnable skipped it for
        // lack of a physics body.
        ChangeState(STATE_BEH_BASICF.IDLE);
    }

    public override void Initialise()
    {
        _state = STATE_BEH_BASICF.IDLE;

        // environmentalTraps must not be null here; each name is looked up once and the result
        // cached.
        int numTraps = environmentalTraps.Length;
        _hazards = new LavaHazard[numTraps];

        for(int i = 0; i < numTraps; i++)
        {
            _hazards[i] = LevelRigSetup._pInstance.GetNamedObject(environmentalTraps[i]).GetComponent<LavaHazard>();
        }

        _enemy._pBehaviourHandlesFloorHit = true;

        // Seeking stays off until roam starts.
        _followerSub._pIsActiveSub = false;
    } // Initialise

    public override void OnDeath(bool useFX = true)
    {
        base.OnDeath(useFX);
    } // OnDeath

    public override void OnHitWorldFloor()
    {
        // Entry disables the physics body, and the next update returns to idle.
        ChangeState(STATE_BEH_BASICF.AT_WORLD_FLOOR);
    }
    void Update()
    {
        if (Game.Instance._pPaused || Game.Instance._pGameWon)
        {
            return;
        }

        //If the mech isn't out just act like idle - no enemies when on foot
        if (!Game.Instance.player.isMech)
        {
            // The state check makes the reset happen once, on the first frame out of the mech, not
            // every frame.
            if (_state != STATE_BEH_BASICF.IDLE)
            {
                ChangeState(STATE_BEH_BASICF.IDLE);
            }
            return;
        }

        UpdateState();
    }

    #region statemachine_funcs
    void ChangeState(STATE_BEH_BASICF newState)
    {
        // The loop body runs exactly once, and the new state's entry method runs before
        // ChangeState returns.
        do
        {
            _state = newState;
            switch (_state)
            {
                case STATE_BEH_BASICF.IDLE:
                    {
                        OnStartIdle();
                    }
                    break;
                case STATE_BEH_BASICF.ROAM:
                    {
                        OnStartRoam();
                    }
                    break;
                case STATE_BEH_BASICF.TELL:
                    {
                        OnStartTell();
                    }
                    break;
                case STATE_BEH_BASICF.FIRE:
                    {
                        OnStartFire();
                    }
                    break;
                case STATE_BEH_BASICF.AT_WORLD_FLOOR:
                    {
                        OnStartAtWorldFloor();
                    }
                    break;
                default:
                    break;
            }
        } while (false);
    }
    void UpdateState()
    {
        // Per-frame work for the current state; transitions happen inside these methods through
        // ChangeState.
        switch (_state)
        {
            case STATE_BEH_BASICF.IDLE:
                {
                    UpdateIdle();
                }
                break;
            case STATE_BEH_BASICF.ROAM:
                {
                    UpdateRoam();
                }
                break;
            case STATE_BEH_BASICF.TELL:
                {
                    UpdateTell();
                }
                break;
            case STATE_BEH_BASICF.FIRE:
                {
                    UpdateFire();
                }
                break;
            case STATE_BEH_BASICF.AT_WORLD_FLOOR:
                {
                    UpdateAtWorldFloor();
                }
                break;
            default:
                break;
        }//switch
    }

    void OnStartAtWorldFloor()
    {
        if (_enemy != null && _enemy._pPhysicsBody != null)
        {
            // Only the body is switched off here; the switch back to idle happens on the next
            // update.
            _enemy._pPhysicsBody.enabled = false;
        }
    }
    void UpdateAtWorldFloor()
    {
        //Whenever the player re-enters the level just start updating again
        ChangeState(STATE_BEH_BASICF.IDLE);
    }
    void OnStartIdle()
    {
        // Reset disables the body and snaps the enemy back to _startPos, so re-enabling here
        // resumes physics from that point.
        Reset();
        _enemy._pPhysicsBody.enabled = true;
    }

    void UpdateIdle()
    {
        // Update already requires the mech, so this extra check holds the enemy in idle during
        // action sequences.
        if (Game.Instance.player.isMech && !Game.Instance._pInActionSequence)
        {
            ChangeState(STATE_BEH_BASICF.ROAM);
        }
    }

    void OnStartRoam()
    {
        // Both deadlines count from roam entry, so with defaults the first trap is due at about 5
        // s and the tell at about 10 s, giving roughly one trap per roam.
        _nextTrapTime = Game.Instance._pTime + delayBetweenTraps;
        print("Starting Roam");
        _followerSub._pIsActiveSub = true;
        _tellTimer = Game.Instance._pTime + timeBetweenTells;
    }

    void UpdateRoam()
    {
        // The tell is checked first, so when both deadlines have passed the tell wins and no trap
        // fires that frame.
        if (Game.Instance._pTime > _tellTimer)
        {
            _followerSub._pIsActiveSub = false;
            ChangeState(STATE_BEH_BASICF.TELL);
        }
        else if (Game.Instance._pTime > _nextTrapTime)
        {
            // The next trap is scheduled from now rather than from the old deadline, so late
            // frames never cause catch-up triggers.
            _nextTrapTime = Game.Instance._pTime + delayBetweenTraps;
            StartTrap();
        }
    }
    void StartTrap()
    {
        // Starting value for the minimum search; index 0 is kept if no hazard's squared distance
        // is below it.
        float nearestPlayerDist = 9999999.0f;
        int nearestHazardIndex = 0;

        int numHazards = _hazards.Length;

        if (numHazards == 0)
        {
            return;
        }

        for (int i = 0; i < numHazards; i++)
        {
            // Squared distance keeps the same ordering without a square root; for example, squared
            // distances 16 and 4 pick index 1.
            float dist = (Game.Instance.player.transform.position - _hazards[i].transform.position).sqrMagnitude;

            if (dist < nearestPlayerDist)
            {
                nearestPlayerDist = dist;
                nearestHazardIndex = i;
            }
        }


        // Each call triggers only the one hazard nearest the player.
        _hazards[nearestHazardIndex].StartHazard();
    }

    void OnStartTell()
    {
        // From here on, _tellTimer marks the end of the tell rather than its start.
        _tellTimer = Game.Instance._pTime + tellDuration;
        _enemy._pTell = true;
        _startedTell = false;
    }

    void UpdateTell()
    {
        if (Game.Instance._pTime >= _tellTimer)
        {
            _enemy._pTell = false;
            ChangeState(STATE_BEH_BASICF.FIRE);
        }
    }

    void OnStartFire()
    {
        _tellTimer = Game.Instance._pTime + fireDuration;
        // Setting the first shot time to now makes shot 0 fire on the first update of this state.
        _nextFireTime = Game.Instance._pTime;
        _currentShot = 0;
    }

    void UpdateFire()
    {
        // The end check runs before firing, so a shot due on the deadline frame is skipped; with
        // defaults, shots come at 0, 0.5, 1.0 and 1.5 s after entry.
        if (Game.Instance._pTime >= _tellTimer)
        {
            ChangeState(STATE_BEH_BASICF.ROAM);
            return;
        }

        if (Game.Instance._pTime >= _nextFireTime)
        {
            Quaternion start = transform.rotation;
            // Rotation facing along the enemy's local down axis, used as the far end of the aim
            // blend.
            Quaternion target = Quaternion.LookRotation(-transform.up, Vector3.up);
            float lerpAmount = 0.0f;

            // Higher amounts sit closer to the current rotation. Shot 0 leans about 35% toward the
            // downward look and shot 3 about 5%, and any later shot uses the current rotation as
            // is.
            switch (_currentShot)
            {
                case 0:
                    {
                        lerpAmount = 0.65f;
                    }
                    break;
                case 1:
                    {
                        lerpAmount = 0.75f;
                    }
                    break;
                case 2:
                    {
                        lerpAmount = 0.85f;
                    }
                    break;
                case 3:
                    {
                        lerpAmount = 0.95f;
                    }
                    break;
                default:
                    {
                        lerpAmount = 1.0f;
                    }
                    break;
            }

            // The Lerp runs from target to start, so an amount of 0.65 lands 65% of the way toward
            // start.
            Quaternion rotTarget = Quaternion.Lerp(target, start, lerpAmount);
            GameObject instance = Pooling.ObjectPool.Instantiate(projectileName, projectileSpawnPoint.position,rotTarget); // Instantiate
            _currentShot++;

            PhysicsBody body = instance.GetComponent<PhysicsBody>();

            // A pooled instance may still be registered with a physics world, so it is removed
            // before being added to the enemy's world.
            if (body.IsAddedToPhysicsWorld)
            {
                body.PhysicsWorldRef.RemoveBody(body, true);
            }
            _enemy._pPhysicsBody.PhysicsWorldRef.AddBody(body);
            
            // Spacing counts from the frame the shot actually fired.
            _nextFireTime = Game.Instance._pTime + delayBetweenShots;
        }
    }

    /// <summary>
    /// Stops seeking, clears the tell and the animation override, zeroes the drive velocity and
    /// snaps the transform to _startPos. The body is left disabled, so callers that need physics
    /// must enable it afterwards.
    /// </summary>
    void Reset()
    {
        _followerSub._pIsActiveSub = false;
        _enemy._pTell = false;
        _enemy._pOverrideAnimations = false;

        if (_enemy._pPhysicsBody.enabled)
        {
            _enemy._pPhysicsBody.enabled = false;
        }

        _enemy._pDriveVel = Vector3.zero;
        _enemy.transform.position = _startPos;
    }


    #endregion //statemachine_funcs

    /// <summary>
    /// Bodies tagged Enemy get false and every other body gets true.
    /// </summary>
    public override bool OnCollisionWith(PhysicsBody otherBody)
    {
        if (otherBody.CompareTag(_cTagEnemy))
        {
            return false;
        }

        return true;
    }

} // Behaviour_Hydra
