/*
 * Spawns pooled prefabs on a timer from a set of spawn points. Each prefab is a weighted random
 * choice, and each point comes from a round-robin cursor over an optionally shuffled order.
 * BeginSpawning checks the settings and prepares the weights and the point order. Update then runs
 * a round whenever game time passes _nextSpawnTime and the gating conditions hold, calling
 * SpawnUnit up to the per-round, total and in-play limits. GetNextSpawnPoint raises a point's
 * usage and NotifyOfDeath lowers it again, and when nothing is left to spawn and nothing is alive
 * the controller reports itself empty and can move the game flow on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Spawning
{
    // A SpawnController will spawn a maximum of maxUnitsToSpawn gameObjects from a spawn point, randomized
    //	from elementList, which can have a weight applied to bias the randomization (1 is normal, 0.5 halves
    //	the chance of being chosen, 2 doubles the chance, etc). It will spawn on the next spawn round after
    //	an element that it has spawned is destroyed, up to the maximum of maxUnitsInPlay. Once a spawn point
    //	is maxed, the next available spawn point will be used.
    public class SpawnController : MonoBehaviour
    {
        public int					maxUnitsToSpawn = -1;	// the maximum number of enemies that can possibly spawn
        public int					maxUnitsInPlay = -1;	// the maximum number of enemies that can be present
        public int					numUnitsPerSpawn = 1;	// how many units to spawn per spawn round
        public bool					automaticSpawning = true;	// whether this spawn point will automatically begin spawning after start()

        public SpawnControllerElementData[]		elementList;		// list of things this controller can spawn
        public SpawnControllerSpawnPointData[]	spawnpointData;		// list of spawn points the controller will decide from for elements

        /// <summary>
        /// Each round's delay is drawn uniformly between these two values, in Game.Instance._pTime
        /// units. BeginSpawning lowers minSpawnTime to maxSpawnTime when the two are reversed.
        /// </summary>
        public float				minSpawnTime;
        public float				maxSpawnTime;

        public bool					doNotSpawnIfInRangeOfPlayer;
        public float				sqrDistToPlayerThreshold		= 10.0f;		// if doNotSpawnIfInRangeOfPlayer is set, this is the sqrMagnitude of distance from the player within which one will not spawn

        public bool					followTransform;	// moves positions of the spawners based on this transform

        public bool					useNearestAvailablePointToPlayer;

        public bool                 playerMustBeMech;
        public bool                 playerMustBeMini;
        public bool                 mustBeBattleMode;

        /// <summary>
        /// When set, the controller becoming empty starts the boss defeat sequence or the boss
        /// weakened sequence. If neither applies, it follows the flow link named Win.
        /// </summary>
        public bool                 emptySpawnerProceedsFlow = false;

        /// <summary>
        /// With canOnlySpawnIfOthersDone set, a round is skipped while any listed non-null spawner
        /// still has units to spawn, has units alive, or has not initialised yet.
        /// </summary>
        public SpawnController[]    otherSpawners;
        public bool                 canOnlySpawnIfOthersDone = false;

        /// <summary>
        /// Cursor into spawnpointData. The point actually used is the one named by the
        /// _pRandomizedIndex stored at this cursor position.
        /// </summary>
        private int					_currentSpawnPoint = 0;
        private float				_nextSpawnTime = 0.0f;
        /// <summary>
        /// Gates Update and also serves as the running flag that BeginSpawning checks before
        /// reinitialising.
        /// </summary>
        private bool				_doUpdates = false;
        /// <summary>
        /// A value of -1 means no limit. SpawnUnit only counts down from non-negative values, so -1
        /// never reaches 0.
        /// </summary>
        private int                 _numUnitsLeftToSpawn;
        private int                 _numUnitsCurrentlySpawned;
        private float               _weightSum;
        private bool				_hasInitialised = false;
        /// <summary>
        /// Set when a full pass over the points finds none usable. Update then does nothing until
        /// NotifyOfDeath or Reset clears it.
        /// </summary>
        private bool				_allPointsAreMaxed = false;
        private bool				_buildPointSpawnController;
        private bool				_lastFrameWasTrackingTransform = false;

        /// <summary>
        /// The transform position that the spawn points were last shifted to match. It is
        /// serialized, so it is saved with the component.
        /// </summary>
        [SerializeField] private Vector3	_controllerPosition = Vector3.zero;

        public bool                 randomizeSpawnOrder = false;

        /// <summary>
        /// Time still left before the next round while paused. A value of zero is read as not
        /// paused.
        /// </summary>
        private float _pauseTime = 0.0f;

        void Awake ()
        {
            EvaluatePositionsAgainstTransform ();
        }

        /// <summary>
        /// Shared by all instances. It holds each controller from its Start or OnEnable until its
        /// OnDisable, and the Contains checks keep each entry unique.
        /// </summary>
        static List<SpawnController> _spawnControllers = new List<SpawnController> ();
        // Use this for initialization
        void Start ()
        {
            if (automaticSpawning)
                BeginSpawning ();

            if (!_spawnControllers.Contains (this))
                _spawnControllers.Add (this);
        }

        void OnEnable ()
        {
            if (!_spawnControllers.Contains (this))
                _spawnControllers.Add (this);
        }

        void OnDisable ()
        {
            if (_spawnControllers.Contains (this))
                _spawnControllers.Remove (this);
        }

        public void BeginSpawning ()
        {
            // Already running, so it returns without rebuilding the counters or the shuffled order
            // in the middle of a run.
            if (_doUpdates)
                return;

            // With no total cap, no in-play cap and zero delay, every frame would spawn without
            // bound, so this setup is refused.
            if ((maxUnitsToSpawn == -1) && (maxUnitsInPlay == -1) && (minSpawnTime == 0) && (maxSpawnTime == 0))
            {
                Debug.LogWarning ("Max units to spawn is infinite and the time between each spawn is immediate, not spawning anything.");
                return;
            }

            if (elementList == null)
            {
                Debug.LogWarning ("No Elements specified for spawning.");
                return;
            }
            else if (elementList.Length == 0)
            {
                Debug.LogWarning ("No Elements specified for spawning.");
                return;
            }

            if (numUnitsPerSpawn <= 0)
            {
                Debug.LogWarning ("You must spawn at least 1 unit per round.");
                return;
            }

            if (minSpawnTime > maxSpawnTime)
            {
                Debug.LogWarning ("Min spawn time is greater than Max spawn time. Min time will be considered the same as Max time");
                minSpawnTime = maxSpawnTime;
            }

            // This sum is the upper bound of the random draw in GetRandomWeightedIndex.
            _weightSum = 0.0f;
            for (int i = 0; i < elementList.Length; i++)
                _weightSum += elementList [i].weight;
            if (spawnpointData == null || spawnpointData.Length == 0)
            {
                // if no spawn points have been specified, create a single spawn point and use that
                spawnpointData = new SpawnControllerSpawnPointData[1];
                spawnpointData [0] = new SpawnControllerSpawnPointData ();
                spawnpointData [0].spawnPosition = transform.position;
                spawnpointData [0].spawnRotation = transform.rotation;
            }
            else if (!randomizeSpawnOrder)
            {
                // Identity mapping: cursor j visits point j, so points are used in array order.
                for (int i = spawnpointData.Length, j = 0; j < i; j++)
                    spawnpointData [j]._pRandomizedIndex = j;
            }
            else
            {
                // generate random series in which we'll access from spawn points
                int pointCount = spawnpointData.Length;
                for (int i = 0; i < pointCount; i++)
                    spawnpointData [i]._pRandomizedIndex = i;
                // Fisher-Yates shuffle of the visit order. Each slot i swaps with a random slot in
                // [i, pointCount), because the int overload of Random.Range excludes its upper
                // bound. With three points, drawing 2 at i=0 and then each slot's own index gives
                // [2,1,0].
                for (int i = 0; i < pointCount; i++)
                {
                    int index = spawnpointData [i]._pRandomizedIndex;
                    int rand = Random.Range (i, pointCount);
                    spawnpointData [i]._pRandomizedIndex = spawnpointData [rand]._pRandomizedIndex;
                    spawnpointData [rand]._pRandomizedIndex = index;
                }
            }

            _doUpdates = true;
            _hasInitialised = true;
            // Copies the total cap into the countdown, so -1 stays unlimited.
            _numUnitsLeftToSpawn = maxUnitsToSpawn;

        }

        public void StopSpawning ()
        {
            _doUpdates = false;
        }

        public bool IsActive ()
        {
            return _doUpdates;
        }

        public bool HasInitialised ()
        {
            return _hasInitialised;
        }

        public void NotifyOfDeath (int sourceSpawnPoint)
        {
            // sourceSpawnPoint indexes spawnpointData directly, as the point ID recorded on the
            // unit when it spawned. Clearing _allPointsAreMaxed lets Update try again now that a
            // slot has freed.
            _numUnitsCurrentlySpawned--;
            spawnpointData [sourceSpawnPoint]._pCurrentUsage--;
            _allPointsAreMaxed = false;

            // Only reachable with a finite maxUnitsToSpawn, because an unlimited countdown stays
            // at -1. TriggerOnEmpty goes to every component on this object and needs no receiver.
            if ((_numUnitsCurrentlySpawned == 0) && (_numUnitsLeftToSpawn == 0))
            {
                Debug.Log ("Num units left to spawn: " + _numUnitsLeftToSpawn + " On Spawner: " + gameObject.name);
                gameObject.SendMessage ("TriggerOnEmpty", SendMessageOptions.DontRequireReceiver);

                if (emptySpawnerProceedsFlow)
                {
                    if (Game.Instance != null && Game.Instance.bossDefeatActionSequence != null && !Game.Instance._pShouldUseWeakenOnBossDefeat)
                        Game.Instance.bossDefeatActionSequence.BeginSequence ();
                    else if (Game.Instance != null && Game.Instance.bossWeakenedActionSequence != null && Game.Instance._pShouldUseWeakenOnBossDefeat)
                        Game.Instance.bossWeakenedActionSequence.BeginSequence ();
                    else
                        Facades<FlowFacade>.Instance.FollowLink ("Win");
                }
            }
        }

        public Vector3 GetSpawnPointPosition (int spawnPoint)
        {
            // Indices past the end return Vector3.zero instead of throwing.
            if (spawnPoint >= spawnpointData.Length)
                return Vector3.zero;
            return spawnpointData [spawnPoint].spawnPosition;
        }

        public int GetNumUnitsLeftToSpawn ()
        {
            return _numUnitsLeftToSpawn;
        }

        public int GetNumUnitsSpawned ()
        {
            return _numUnitsCurrentlySpawned;
        }

        private void EvaluatePositionsAgainstTransform ()
        {
            if (spawnpointData == null)
                return;

            // The first call after following is switched on records the current position as the
            // baseline. Movement made before following began therefore never shifts the points.
            if (!_lastFrameWasTrackingTransform && followTransform)
                _controllerPosition = transform.position;

            _lastFrameWasTrackingTransform = followTransform;

            if (followTransform && (_controllerPosition != transform.position))
            {
                // Shifts every point by how far the transform moved since the last call. A move
                // from (0,0,0) to (2,0,1) adds (2,0,1) to each spawnPosition.
                Vector3 offsetForPositions = transform.position - _controllerPosition;

                for (int i = 0; i < spawnpointData.Length; i++)
                {
                    spawnpointData [i].spawnPosition += offsetForPositions;
                }

                _controllerPosition = transform.position;
            }
        }

        public void Pause ()
        {
            if (_pauseTime != 0.0f)
                return;

            // Stores the time still to wait, which is negative if the round was already due. A
            // result of exactly zero leaves the controller unpaused.
            _pauseTime = _nextSpawnTime - Game.Instance._pTime;
        }

        public void Resume (bool restart)
        {
            if (_pauseTime == 0.0f)
                return;

            // Rebases the deadline so the paused span does not count toward the delay. Passing
            // restart replaces it with a fresh random delay instead.
            _nextSpawnTime = Game.Instance._pTime + _pauseTime;
            _pauseTime = 0.0f;

            if (restart)
                RestartTimer ();
        }

        public void RestartTimer ()
        {
            _nextSpawnTime = Game.Instance._pTime + Random.Range (minSpawnTime, maxSpawnTime);
        }

        void Update ()
        {
            if (!_doUpdates)
                return;

            if (_pauseTime != 0.0f)
                return;

            // Runs before the maxed check, so points keep following the transform even while no
            // spawning is possible.
            EvaluatePositionsAgainstTransform ();

            if (_allPointsAreMaxed)
                return;

            if (Game.Instance._pInActionSequence)
                return;

            if (playerMustBeMech && !Game.Instance.player.isMech)
                return;

            if (mustBeBattleMode && GlobalInGameData._pGameMode != GlobalInGameData.GAME_MODE.BATTLE)
                return;

            if (playerMustBeMini && Game.Instance.player.isMech)
                return;

            // The next deadline is set before the other-spawner check, so a blocked round waits a
            // full new delay before it tries again.
            if (Game.Instance._pTime >= _nextSpawnTime)
            {
                // because in battle mode time is frozen, need to rely on Game time
                _nextSpawnTime = Game.Instance._pTime + Random.Range (minSpawnTime, maxSpawnTime);

                if (canOnlySpawnIfOthersDone && otherSpawners != null)
                {
                    for (int i = 0; i < otherSpawners.Length; ++i)
                    {
                        if (otherSpawners [i] != null)
                        {
                            if (otherSpawners [i].GetNumUnitsLeftToSpawn () > 0 || otherSpawners [i].GetNumUnitsSpawned () != 0 || !otherSpawners [i].HasInitialised ())
                                return;
                        }
                    }
                }

                // The count is clamped first by the remaining total, then by the room left in
                // play. With 3 per round, 2 left, and 4 alive under a cap of 5, the first clamp
                // gives 2 and the second gives 5-4 = 1.
                int numUnitsToSpawnThisRound = numUnitsPerSpawn;

                // check if this will put us over the max
                if (_numUnitsLeftToSpawn != -1 && numUnitsToSpawnThisRound > _numUnitsLeftToSpawn)
                {
                    // too many!
                    numUnitsToSpawnThisRound = _numUnitsLeftToSpawn;
                }

                // check if this will put us over maxUnitsInPlay
                if (maxUnitsInPlay != -1 && _numUnitsCurrentlySpawned + numUnitsToSpawnThisRound > maxUnitsInPlay)
                {
                    numUnitsToSpawnThisRound = maxUnitsInPlay - _numUnitsCurrentlySpawned;
                }

                // SpawnUnit can return without spawning, so the counters may change by less than
                // this count.
                for (int i = 0; i < numUnitsToSpawnThisRound; i++)
                {
                    SpawnUnit ();
                }

                // Stops updates after the last unit of a finite total. NotifyOfDeath still handles
                // deaths after that.
                if (_numUnitsLeftToSpawn == 0)
                    _doUpdates = false;
            }
        }

        private int GetRandomWeightedIndex ()
        {
            // Walks the cumulative weights until they reach the draw. Weights [1, 0.5, 2] sum to
            // 3.5, and a draw of 1.2 passes 1 and stops at 1.5, picking index 1.
            float weightRand = Random.Range (0.0f, _weightSum);
            int itemCount = elementList.Length;
            float currentTotal = 0.0f;
            for (int i = 0; i < itemCount; i++)
            {
                currentTotal += elementList [i].weight;
                if (currentTotal >= weightRand)
                    return i;
            }

            return 0; // there is no suitable element to spawn, default to the first element in list
        }

        private SpawnControllerSpawnPointData GetNextSpawnPoint (out int spawnpointID)
        {
            // This mode always uses point 0 without changing its usage count or the cursor.
            if (_buildPointSpawnController)
            {
                spawnpointID = 0;
                return spawnpointData [0];
            }

            int refPoint = _currentSpawnPoint;
            bool foundValid = false;
            int nearestValid = -1;
            // A large sentinel, so the first usable point always becomes the nearest in the
            // nearest-to-player search.
            float nearestValidDist = 1e+18f;

            // Caps the walk at 1024 steps. A normal pass ends when the cursor returns to refPoint
            // after spawnpointData.Length steps.
            float loopGuard = 1024.0f;
            while (loopGuard > 0.0f)
            {
                loopGuard--;

                int randomizedIndex = spawnpointData [_currentSpawnPoint]._pRandomizedIndex;
                SpawnControllerSpawnPointData point = spawnpointData [randomizedIndex];
                if (!point.isMaxed ())
                {
                    bool playerOutOfRange = true;
                    if (doNotSpawnIfInRangeOfPlayer && Game.Instance.player != null)
                    {
                        // Compares the squared distance against the squared threshold, which
                        // avoids a square root.
                        if ((Game.Instance.player.transform.position - spawnpointData [randomizedIndex].spawnPosition).sqrMagnitude < sqrDistToPlayerThreshold)
                            playerOutOfRange = false;
                    }

                    if (playerOutOfRange)
                    {
                        foundValid = true;

                        // Without nearest-to-player mode, the first usable point in visit order is
                        // taken at once and the cursor moves past it. This gives round-robin use
                        // across calls.
                        if (!useNearestAvailablePointToPlayer || Game.Instance == null || Game.Instance.player == null)
                        {
                            spawnpointData [randomizedIndex]._pCurrentUsage++;
                            spawnpointID = randomizedIndex;

                            _currentSpawnPoint++;
                            if (_currentSpawnPoint >= spawnpointData.Length)
                                _currentSpawnPoint = 0;

                            return spawnpointData [spawnpointID];
                        }
                        else
                        {
                            // Nearest mode keeps scanning the whole circle and remembers the
                            // usable point closest to the player.
                            float sqrDist = (point.spawnPosition - Game.Instance.player.transform.position).sqrMagnitude;
                            if (sqrDist < nearestValidDist)
                            {
                                nearestValidDist = sqrDist;
                                nearestValid = randomizedIndex;
                            }
                        }
                    }
                }

                _currentSpawnPoint++;
                if (_currentSpawnPoint >= spawnpointData.Length)
                    _currentSpawnPoint = 0;
                // The circle is complete. In nearest mode the remembered point is claimed here,
                // and the cursor ends where it started.
                if (_currentSpawnPoint == refPoint)
                {
                    if (useNearestAvailablePointToPlayer && nearestValid != -1)
                    {
                        spawnpointData [nearestValid]._pCurrentUsage++;
                        spawnpointID = nearestValid;
                        return spawnpointData [nearestValid];
                    }

                    // foundValid stays false both when every point is at capacity and when all
                    // free points were too close to the player, so either case sets the flag.
                    if (!foundValid)
                    {
                        // if we've reached back to refPoint, then all points are taken
                        _allPointsAreMaxed = true;
                    }

                    spawnpointID = -1;
                    return null;
                }
            }

            Debug.LogError ("SpawnController -- Infinite Loop detected -- Investigate this!");
            Debug.Break ();
            spawnpointID = -1;
            return null;
        }

        private void SpawnUnit ()
        {
            // Once the game is won, nothing more is spawned and no counter changes.
            if (Game.Instance != null && Game.Instance._pGameWon)
                return;

            int spawnElement = 0;
            // A single element needs no random draw.
            if (elementList.Length > 1)
                spawnElement = GetRandomWeightedIndex ();

            int spawnPointID = 0;
            SpawnControllerSpawnPointData spawnData = GetNextSpawnPoint (out spawnPointID);
            if (spawnData == null)
                return;

            Vector3 spawnPos = spawnData.spawnPosition;
            Quaternion spawnRotation = spawnData.spawnRotation;

            if (Pooling.ObjectPool._pInstance == null)
                return;

            // Decide based on hardware if low fidelity version of this prefab is necessary
            if (!elementList [spawnElement].hasBeenFidelityChecked && Facades<FidelityManager>.Instance != null)
            {
                // Runs once per element. Only on Low fidelity, and only when a pool item with the
                // _LOW suffix exists, is the element's poolName rewritten for all later spawns.
                elementList [spawnElement].hasBeenFidelityChecked = true;
                if (Facades<FidelityManager>.Instance.fidelity == Fidelity.Low)
                {
                    if (Pooling.ObjectPool._pInstance.ValidateItem (elementList [spawnElement].poolName + "_LOW"))
                    {
                        // need to flush the current pool item in question otherwise all future instances loaded in the pool for this object will be the ones that have not been replaced
                        Pooling.ObjectPool._pInstance.RemoveItem (elementList [spawnElement].poolName);
                        elementList [spawnElement].poolName += "_LOW";
                    }
                }
            }

            GameObject go = Pooling.ObjectPool.Instantiate (elementList [spawnElement].poolName, spawnPos, spawnRotation);

            if (go != null)
            {
                PhysicsBody pb = go.GetComponent<PhysicsBody> ();
                if (pb != null)
                {
                    // The body is moved to the spawn position and bound to the spawn point's
                    // physics world and depth. It is first removed from any world it is still in,
                    // so it is never added twice.
                    pb.ScenePosition = spawnPos;

                    // configure our physics body to respond to the correct world
                    // This conditional statement should never execute..
                    if (pb.IsAddedToPhysicsWorld)
                    {
                        pb.PhysicsWorldRef.RemoveBody (pb, true);
                    }

                    // assign the current physics world to the physics body
                    spawnData.physicsWorld.AddBody (pb);

                    pb._depth = spawnData.depth;
                }

                SpawnedElement spawnedElement = go.GetComponent<SpawnedElement> ();
                // Links the unit to this controller and the point it used, adding the component if
                // the prefab lacks it.
                if (spawnedElement == null)
                    spawnedElement = go.AddComponent<SpawnedElement> ();
                if (spawnedElement != null)
                {
                    spawnedElement.controller = this;
                    spawnedElement.pointID = spawnPointID;
                    spawnedElement.externalSpawner = null; // a pooled unit an egg hatched before is this spawner's now
                }

                BehaviourBase behaviour = go.GetComponent<BehaviourBase> ();
                if (behaviour != null)
                    behaviour.Initialise ();

                Enemy enemy = go.GetComponent<Enemy> ();
                if (enemy != null)
                {
                    enemy._pSpawnLoc = spawnPos;
                }

                if (mustBeBattleMode)
                {
                    // In battle mode the spawned object's Boost gets a zero timeout.
                    Boost boost = go.GetComponent<Boost> ();
                    boost.timeoutDuration = 0.0f;
                }
            }
            else
            {
                // Instantiation failed, so the usage slot claimed by GetNextSpawnPoint is given
                // back and nothing is counted.
                spawnData._pCurrentUsage--;
                return;
            }

            // A value of -1 means unlimited and is left untouched.
            if (_numUnitsLeftToSpawn >= 0)
                _numUnitsLeftToSpawn--;
            ++_numUnitsCurrentlySpawned;
        }

        public void Reset ()
        {
            Debug.Log ("Spawn Controller: " + name);
            for (int i = 0; i < spawnpointData.Length; ++i)
            {
                spawnpointData [i]._pCurrentUsage = 0;
            }

            _currentSpawnPoint = 0;
            _nextSpawnTime = 0.0f;
            _numUnitsLeftToSpawn = maxUnitsToSpawn;
            _numUnitsCurrentlySpawned = 0;
            _weightSum = 0.0f;
            _hasInitialised = false;
            _allPointsAreMaxed = false;
            _buildPointSpawnController = false;
            _doUpdates = false;

            // Usage, counters and flags were cleared above, so BeginSpawning runs fully again and
            // reshuffles the points when randomizeSpawnOrder is set.
            BeginSpawning ();
        }
    }
}
