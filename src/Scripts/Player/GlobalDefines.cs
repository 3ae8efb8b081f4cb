/*
 * Holds shared gameplay constants, tunable static multipliers and per-level upgrade tables, plus
 * three switches that convert between upgrade names, indices and UPGRADE values. The tables are
 * indexed by upgrade level, so their lengths follow the level caps declared here.
 * GetUpgradeByIndex and GetUpgradeIndex are inverses over indices 0 to 4, and GetUpgradeByName
 * accepts the same five upgrades.
 */
using UnityEngine;

namespace GameDefines
{
public static class GlobalDefines
{
    public const int _cInvalidId = -1;
    public const int _cInvalidIndex = -1;
    /// <summary>
    /// The ten-entry upgrade tables below run from index 0 to _cMaxUpgradeIndex, one slot for each
    /// level under this cap.
    /// </summary>
    public const int _cMaxUpgradeLevel = 10;
    /// <summary>
    /// Health has its own cap, which matches the twenty entries of _upgradesHealthClutcherShake.
    /// </summary>
    public const int _cMaxMechHealthUpgradeLevel = 20;
    public const int _cMaxUpgradeIndex = 9;
    public const int _cFreeMechId = 0;
    public const int _cFreeMechId2 = 19;
    public const int _cFreeEnemyId = 12;
    public const int _cMaxBones = 3;
    public const float _cNewGamePlusEnemyHealthMultiplier = 1.5f;
    public const float _cInvincibilityOnHitDuration = 1.5f;
    public const float _cInvincibilityOnHitDuration_Enemy = 0.25f;
    public const string _cInvalidString = "INVALID";
    
    /// <summary>
    /// This is static but not const, so unlike the _c-prefixed values above it can be changed at
    /// run time.
    /// </summary>
    public static bool _cUseAutoFaceThreat = false;

    /// <summary>
    /// These multipliers and boost durations are mutable statics, so a change made by any caller is
    /// seen by every other reader.
    /// </summary>
    public static float _playerSpeedMultiplier = 0.9f;
    public static float _enemySpeedMultiplier = 0.75f;
    public static float _boostDurationSpeed = 10.0f;
    public static float _boostDurationJump = 10.0f;
    public static float _boostDurationMelee = 10.0f;
    public static float _boostDurationRanged = 10.0f;
    /// <summary>
    /// Readonly fixes only the array reference; its elements can still be written.
    /// </summary>
    public static readonly string[] _sonyDeviceNames = { "SONY", "sony", "Sony", "IS11S", "LT15i", "LT15a", "SO-01C", "LT18a", "LT18i", "SO-02C", "WT19a", "WT19i", "MT11a", "MT11i", "MT15i", "MT15a", "MK16i", "MT16a", "SK17i", "MK16a", "U20i", "U20a", "WT18i", "X10i", "X10a", "SO-01B", "E10i", "E10a", "ST17i", "ST17a", "E15i", "E15a", "E16i", "ST15i", "ST15a", "S51SE", "ST18a", "S0-03C", "ST18i", "R800i", "R800a", "R800at", "Z1i", "R800x", "SO-01D", "LT26i", "LT22i", "ST25i", "ST25a", "LT28at", "LT28i", "SGPT111US", "ST21i", "ST21a", "ST21i2", "ST21a2", "MT27i", "ST23i", "ST23a", "ST27i", "ST27a", "LT29i", "SO-04D", "LT30a", "LT30at", "LT30p", "LT25h", "LT25c", "SO-01e", "ST26i", "ST26a", "SG1", "SO-03D", "IS12S", "LT26w", "C1604", "C1605", "C1504", "C1505", "C6602", "C6603", "C6606", "C6616", "L36h", "SO-02E", "C6502", "C6503", "C6506", "L35h", "SGP321", "SGP351", "SGP361", "SGP341", "SGP311", "SO-03E", "C5302", "C5303", "C5306", "M35c", "M35h", "M35t", "C2104", "C2105", "S36h", "C5502", "C5503", "M36h", "SO-04E", "C2004", "C2005", "C1904", "C1905", "C6902", "C6903", "C6906", "C6916", "C6943", "SOL23", "SO-01F", "C6802", "C6806", "C6833", "C6843", "XL39h" };
    public static readonly float[] _upgradesJumpHeight = { 1.0f, 1.1f, 1.15f, 1.1f, 1.125f, 1.15f, 1.1f, 1.125f, 1.15f, 1.16f };
    /// <summary>
    /// Extra jumps per level: levels 0 to 2 give none, 3 to 5 give one, and 6 to 9 give two. The
    /// height factor above restarts at 1.1 at each of these steps.
    /// </summary>
    public static readonly int[] _upgradesJumpAmount = { 0, 0, 0, 1, 1, 1, 2, 2, 2, 2 };
    /// <summary>
    /// There is one entry per health level up to _cMaxMechHealthUpgradeLevel: 3.5 for levels 0 to
    /// 11, 2.5 for levels 12 to 17, and 1.0 for levels 18 and 19.
    /// </summary>
    public static readonly float[] _upgradesHealthClutcherShake = { 3.50f, 3.50f, 3.50f, 3.50f, 3.50f, 3.50f, 3.50f, 3.50f, 3.50f, 3.50f,
                                                                    3.50f, 3.50f, 2.50f, 2.50f, 2.50f, 2.50f, 2.50f, 2.50f, 1.00f, 1.00f };
    /// <summary>
    /// Melee chain length grows at levels 3 and 6, the same breakpoints as jump amount, while the
    /// ranged multiplier drops back to 1.0 at those same levels.
    /// </summary>
    public static readonly int [] _upgradesMeleeAttackChainToUse = {1, 1, 1, 2, 2, 2, 3, 3, 3, 3};
    public static readonly float[] _upgradesMeleeAttackDamageMultiplier = { 1.0f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.7f, 1.8f, 1.9f };
    /// <summary>
    /// Speed rises by 0.025 within a tier and by 0.25 between tiers. For example, it goes from 0.85
    /// at level 2 to 1.1 at level 3.
    /// </summary>
    public static readonly float[] _upgradesSpeedMultiplier = { 0.8f, 0.825f, 0.85f, 1.1f, 1.125f, 1.15f, 1.4f, 1.425f, 1.45f, 1.7f };
    public static readonly float[] _upgradesRangedAttackDamageMultiplier = { 1.0f, 1.05f, 1.1f, 1.0f, 1.05f, 1.1f, 1.0f, 1.05f, 1.1f, 1.15f };

    public static UPGRADE GetUpgradeByName(string upgradeName)
    {
        // Matching is exact and case-sensitive, so "jump" or a null name falls through to
        // INVALID_TYPE.
        switch (upgradeName)
        {
            case "JUMP":
                return UPGRADE.JUMP;
            case "SPEED":
                return UPGRADE.SPEED;
            case "HEALTH":
                return UPGRADE.HEALTH;
            case "MELEE":
                return UPGRADE.MELEE;
            case "RANGED":
                return UPGRADE.RANGED;
            default:
                return UPGRADE.INVALID_TYPE;
        }       
    }

    public static UPGRADE GetUpgradeByIndex(int i)
    {
        // The index order must agree with GetUpgradeIndex below. Any other index logs an error and
        // returns INVALID_TYPE.
        switch (i)
        {
            case 0:
                return UPGRADE.JUMP;
            case 1:
                return UPGRADE.SPEED;
            case 2:
                return UPGRADE.HEALTH;
            case 3:
                return UPGRADE.MELEE;
            case 4:
                return UPGRADE.RANGED;
            default:
                Debug.LogError("CODE ERROR: UPGRADE TYPE MUST BE DEFINED IN CODE HERE OR ELSE OTHER CODE WILL BREAK");
                return UPGRADE.INVALID_TYPE;
        }
    }

    public static int GetUpgradeIndex(UPGRADE upgrade)
    {
        // Any value outside the five, including INVALID_TYPE, maps to _cInvalidIndex (-1).
        switch (upgrade)
        {
            case UPGRADE.JUMP:
                return 0;
            case UPGRADE.SPEED:
                return 1;
            case UPGRADE.HEALTH:
                return 2;
            case UPGRADE.MELEE:
                return 3;
            case UPGRADE.RANGED:
                return 4;
            default:
                return _cInvalidIndex;
        }
    }
}
}
