/*
 * Holds serialised spawn data: a pool name with a weight, and a spawn point with position,
 * rotation, depth, physics world and a usage cap. SpawnedElement reports its own disabling to the
 * SpawnController that placed it, passing its pointID, and to an external notifier; either one may
 * be absent.
 */
using UnityEngine;

namespace Spawning
{
    [System.Serializable]
    public class SpawnControllerElementData
    {
		public string poolName;
        [HideInInspector]
        public bool hasBeenFidelityChecked = false;
        public float weight = 1f;
    }

    [System.Serializable]
    public class SpawnControllerSpawnPointData
    {
        int _randomizedIndex = 0;
        public Vector3 spawnPosition;
        public Quaternion spawnRotation;
        public int depth;
        public PhysicsWorld physicsWorld;
        int _currentUsage = 0;

        // -1 for unlimited
        public int maxSpawn = -1;

        public int _pRandomizedIndex
        {
            get
            {
                return _randomizedIndex;
            }
            set
            {
                _randomizedIndex = value;
            }
        }

        public int _pCurrentUsage
        {
            get
            {
                return _currentUsage;
            }
            set
            {
                _currentUsage = value;
            }
        }

        /// <summary>
        /// With maxSpawn 3 the point is maxed once _currentUsage reaches 3; with -1 it is never
        /// maxed.
        /// </summary>
        public bool isMaxed()
        {
            return _currentUsage >= maxSpawn && maxSpawn != -1;
        }
    }

    public class SpawnedElement : MonoBehaviour
    {
        public SpawnController controller;
        public int pointID;
        public ISpawnedElementNotification externalSpawner;

        /// <summary>
        /// Unity calls this on deactivation and also just before destruction, so both cases send
        /// the notifications.
        /// </summary>
        void OnDisable()
        {
            if (controller != null)
            {
                controller.NotifyOfDeath(pointID);
            }

            if (externalSpawner != null)
            {
                externalSpawner.NotifyOfDeath();
            }
        }
    }
}
