using UnityEngine;

// The level's path registry: finds the LevelPaths of a physics world, and the path node of a ground collider,
// over every LevelPaths of the loaded level (found in the scene on first use).
public class LevelPathManager : MonoBehaviour
{
	private static LevelPathManager _instance;
	private LevelPaths[] _levelPaths;

	public static LevelPathManager _pInstance { get { return _instance; } }

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public LevelPaths GetLevelPathForPhysicsWorld(PhysicsWorld physicsWorld)
	{
		LevelPaths[] paths = GetLevelPaths();
		for (int i = 0; i < paths.Length; ++i)
		{
			if (paths[i] != null && paths[i]._pPhysicsWorld == physicsWorld)
			{
				return paths[i];
			}
		}

		Debug.LogWarning("LevelPathManager: no level path for physics world " + (physicsWorld != null ? physicsWorld.name : "null"));
		return null;
	}

	public PathNode GetPathNode(BoxCollider currentCollider)
	{
		if (currentCollider == null)
		{
			return null;
		}

		LevelPaths[] paths = GetLevelPaths();
		for (int i = 0; i < paths.Length; ++i)
		{
			if (paths[i] == null) continue;

			PathNode node = paths[i].GetPathNode(currentCollider);
			if (node != null)
			{
				return node;
			}
		}
		return null;
	}

	private LevelPaths[] GetLevelPaths()
	{
		if (_levelPaths == null || _levelPaths.Length == 0)
		{
			_levelPaths = FindObjectsOfType<LevelPaths>();
		}
		return _levelPaths;
	}
}
