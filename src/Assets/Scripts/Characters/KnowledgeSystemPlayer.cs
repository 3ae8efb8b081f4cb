/*
 * Update must run before the threat getters are read each frame. It checks the player's threat
 * list and keeps the live threat nearest by squared target-marker distance. The direction and
 * position getters re-check that cached threat, so a threat that died after Update gives no
 * answer. The in-front search walks the list itself and ignores the cache. Initialise has to come
 * before any use, because the checks need a player.
 */
using UnityEngine;

// What a player knows of the enemies around it: the live threats of its threat list (registered by the enemies as they
// come into view) that share its physics world, the nearest of them, and the nearest one it faces.
public class KnowledgeSystemPlayer
{
	private const float _cFacingDot = -0.7f;	// same facing rule as Player.GetNearestFacingTarget

	private Player _player;
	private Enemy _bestThreat;
	private bool _hasThreat;

	public bool _pHasThreat { get { return _hasThreat; } }

	public void Initialise(Player player)
	{
		_player = player;
		ClearAllKnowledge();
	}

	public void Shutdown()
	{
		ClearAllKnowledge();
		_player = null;
	}

	public void ClearAllKnowledge()
	{
		_bestThreat = null;
		_hasThreat = false;
	}

	public void Update()
	{
		// Cleared first, so a frame that returns early keeps no stale threat.
		ClearAllKnowledge();

		if (_player == null || _player._pThreatList == null || _player._pPhysicsBody == null)
		{
			return;
		}

		_player.ValidateThreatList();

		float closestDistSqrd = float.MaxValue;
		for (int i = 0; i < _player._pThreatList.Count; i++)
		{
			Enemy enemy = _player._pThreatList[i];
			if (!IsLiveThreat(enemy))
			{
				continue;
			}

			float distSqrd = (enemy._pPhysicsBody._pTargetMarker - _player._pPhysicsBody._pTargetMarker).sqrMagnitude;
			// The comparison is strict, so when two threats are equally near the earlier one in
			// the list wins.
			if (distSqrd < closestDistSqrd)
			{
				closestDistSqrd = distSqrd;
				_bestThreat = enemy;
			}
		}

		_hasThreat = _bestThreat != null;
	}

	public bool GetNearestEnemyInFrontPosition(out Vector3 position)
	{
		position = Vector3.zero;

		if (_player == null || _player._pThreatList == null || _player._pPhysicsBody == null)
		{
			return false;
		}

		Vector3 playerPos = _player._pPhysicsBody._pTargetMarker;
		float closestDistSqrd = float.MaxValue;
		bool found = false;

		for (int i = 0; i < _player._pThreatList.Count; i++)
		{
			Enemy enemy = _player._pThreatList[i];
			if (!IsLiveThreat(enemy))
			{
				continue;
			}

			Vector3 directionToTarget = playerPos - enemy._pPhysicsBody._pTargetMarker;
			// The vector runs from the enemy to the player, so an enemy dead ahead gives a dot
			// near -1. Only a dot below -0.7 counts, about 45.6 degrees either side of forward. An
			// enemy on the player's marker normalises to zero, gives a dot of 0 and is skipped.
			if (Vector3.Dot(directionToTarget.normalized, _player.transform.forward) >= _cFacingDot)
			{
				continue;
			}

			float distSqrd = directionToTarget.sqrMagnitude;
			if (distSqrd < closestDistSqrd)
			{
				closestDistSqrd = distSqrd;
				position = enemy._pPhysicsBody._pTargetMarker;
				found = true;
			}
		}

		return found;
	}

	// Flat direction to the best threat; unchanged when there is none.
	public void GetBestThreatDir(ref Vector3 direction)
	{
		if (!IsLiveThreat(_bestThreat))
		{
			return;
		}

		Vector3 toThreat = _bestThreat._pPhysicsBody._pTargetMarker - _player._pPhysicsBody._pTargetMarker;
		toThreat.y = 0.0f;
		// A threat straight above or below flattens to zero length and leaves direction as it was.
		if (toThreat.sqrMagnitude > 0.0f)
		{
			direction = toThreat.normalized;
		}
	}

	public bool GetBestThreatPos(ref Vector3 position)
	{
		if (!IsLiveThreat(_bestThreat))
		{
			return false;
		}

		position = _bestThreat._pPhysicsBody._pTargetMarker;
		return true;
	}

	private bool IsLiveThreat(Enemy enemy)
	{
		// Threats in another physics world are ignored, even when they are close in the scene.
		return enemy != null
			&& _player != null
			&& enemy._pExists
			&& !enemy._pIsDead
			&& enemy._pPhysicsBody != null
			&& enemy._pPhysicsBody.PhysicsWorldRef == _player._pPhysicsBody.PhysicsWorldRef;
	}
}
