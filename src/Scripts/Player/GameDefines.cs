namespace GameDefines
{
	// Order is fixed: JUMP..RANGED are indexed 0..4 (GlobalDefines.GetUpgradeIndex, PointsAndUpgrades) and the names are save keys.
	public enum UPGRADE
	{
		JUMP = 0,
		SPEED,
		HEALTH,
		MELEE,
		RANGED,
		CREDIT_CAP,
		NUM_TYPES,
		INVALID_TYPE
	}

	public enum DAMAGE
	{
		UNKNOWN,
		DIRECT,
		PROJECTILE,
		ENVIRONMENTAL,
		CLUTCHER
	}

	public enum ACTOR_TYPE
	{
		UNKNOWN,
		PLAYER,
		ENEMY
	}
}
