using UnityEngine;

// What an enemy knows of the others: how near the closest live enemy is ahead of it, in the direction it is driven,
// in the same physics world and depth range (Enemy.UpdateKnowledge slows down behind it).
public class KnowledgeSystemEnemy
{
	private const float _cNoEnemySqrd = float.MaxValue;

	private Enemy _enemy;
	private float _distToAvoidableEnemySqrd = _cNoEnemySqrd;

	public void Initialise(Enemy enemy)
	{
		_enemy = enemy;
		ClearAllKnowledge();
	}

	public void Shutdown()
	{
		ClearAllKnowledge();
		_enemy = null;
	}

	public void ClearAllKnowledge()
	{
		_distToAvoidableEnemySqrd = _cNoEnemySqrd;
	}

	public void Update()
	{
		ClearAllKnowledge();

		if (_enemy == null || _enemy._pPhysicsBody == null)
		{
			return;
		}

		// the body moves against its drive velocity (ground friction turns -drive into motion)
		Vector3 moveDir = -_enemy._pDriveVel;
		moveDir.y = 0.0f;
		if (moveDir.sqrMagnitude == 0.0f)
		{
			return;
		}

		Vector3 myPos = _enemy.transform.position;
		var enemies = Enemy._pListEnemies;

		for (int i = 0; i < enemies.Count; i++)
		{
			Enemy other = enemies[i];
			if (other == null || other == _enemy || !other._pExists || !other._pIsAliveAndActive)
			{
				continue;
			}

			PhysicsBody otherBody = other._pPhysicsBody;
			if (otherBody == null
				|| otherBody.PhysicsWorldRef != _enemy._pPhysicsBody.PhysicsWorldRef
				|| !PhysicsBody.IsDepthOverlap(otherBody, _enemy._pPhysicsBody))
			{
				continue;
			}

			Vector3 toOther = other.transform.position - myPos;
			if (Vector3.Dot(toOther, moveDir) <= 0.0f)
			{
				continue;
			}

			float distSqrd = toOther.sqrMagnitude;
			if (distSqrd < _distToAvoidableEnemySqrd)
			{
				_distToAvoidableEnemySqrd = distSqrd;
			}
		}
	}

	public float GetDistToAvoidableEnemySqrd()
	{
		return _distToAvoidableEnemySqrd;
	}
}
