/*
 * Static game-wide state shared across scenes: the current GameFlowEntry, mode flags, achievement
 * bookkeeping, unlock data and timed power-up boosts. The effective upgrade level for jump, speed,
 * health, melee and ranged comes from several sources. A positive override replaces the level
 * stored in PointsAndUpgrades, an active boost raises it to the next boost tier, and the result is
 * clamped, except for health. Those levels then index GameDefines tables to give jump counts,
 * heights and multipliers. Boosts are stored as activation timestamps on Game.Instance._pTime and
 * compared against each boost's duration on every read.
 */
using UnityEngine;

public static class GlobalInGameData
{
    public static float        lastJumperCameraLaunchTime = 0.0f;
    public static bool         invincibilityCheat         = false;
    public static bool         pauseActive                = false;
    public static bool         _usingObbs                 = false;
    public static bool         _hasMadeAPurchase          = false;
    /// <summary>
    /// Cache flags, so the device-model scan in _pIsSonyDevice runs only once per session.
    /// </summary>
    private static bool        _calculatedIfSonyDevice    = false;
    private static bool        _isSonyDevice              = false;

    /// <summary>
    /// Set through SetCurrentGameFlowData. The character, machine and boss getters fall back to
    /// string.Empty when it is null. The pool, location, id, unlock and bones getters read it
    /// directly, so they need it to be set first.
    /// </summary>
    private static GameFlowEntry _currentGameFlowEntry = null;
    public static string currentPlayerPool
    {
        get{ return _currentGameFlowEntry.pool; }
    }
    public static string currentPlayerCharacter
    {
        get{ return  _currentGameFlowEntry == null? string.Empty : _currentGameFlowEntry.miniRobot; }
    }
    public static string currentPlayerMachine
    {
        get{ return  _currentGameFlowEntry == null? string.Empty : _currentGameFlowEntry.machine; }
    }
    public static string currentPlayerLocation
    {
        get{ return _currentGameFlowEntry.location; }
    }
    public static string currentPlayerBoss
    {
        get{ return  _currentGameFlowEntry == null? string.Empty : _currentGameFlowEntry.boss; }
    }
    public static string currentGameId
    {
        get{ return _currentGameFlowEntry.name; }
    }
    public static string currentUnlockMessage
    {
        get{ return _currentGameFlowEntry.unlockMessage; }
    }
    public static int[] currentUnlockUniqueIds
    {
        get{ return _currentGameFlowEntry.unlocks; }
    }
    public static int currentBonesRequired
    {
        get{ return _currentGameFlowEntry.bonesRequired; }
    }
    public static bool _pIsSonyDevice
    {
        get {
            // On the first call, the device model is checked for a substring match against the
            // device-name list in GameDefines. The answer is then cached, even when no name
            // matches.
            if(!_calculatedIfSonyDevice)
            {
                string modelName = SystemInfo.deviceModel;
                Debug.LogWarning("modelName = "+modelName);
                string[] sonyDevices = GameDefines.GlobalDefines._sonyDeviceNames;
                for (int i = 0, c = sonyDevices.Length; i < c; i++) 
                {
                    if(modelName.Contains(sonyDevices[i]))
                    {
                        _isSonyDevice = true;
                        break;
                    }
                }
                _calculatedIfSonyDevice = true;
            }
            return _isSonyDevice;
        }
    }
    public static void SetCurrentGameFlowData(GameFlowEntry _data)
    {
        _currentGameFlowEntry = _data;
    }
    public static bool _pGameFlowLocationHasUnlocks
    {
        get {
            // With no flow entry there is nothing to unlock, so false is returned rather than
            // reading through null.
            if(_currentGameFlowEntry == null)
            {
                return false;
            }
            return _currentGameFlowEntry._pHasUnlockData;
        }
    }

    private static Achievement _lastMetAchievement = null;
    public static Achievement _pLastMetAchievement
    {
        get { return _lastMetAchievement; }
        set { 
            Debug.Log ("Setting Last Met Achi!");
            _lastMetAchievement = value; 
        }
    }

    private static int _gameplayAchisMet = 0;
    public static int _pGameplayAchisMet
    {
        get { return _gameplayAchisMet; }
        set { _gameplayAchisMet = value; }
    }
    public enum GAME_MODE
    {
        STORY,
        BATTLE,
        NUM_MODES,
        INVALID
    }
    private static GAME_MODE _gameMode = GAME_MODE.STORY;
    public static GAME_MODE _pGameMode
    {
        get { return _gameMode; }
        set { _gameMode = value; }
    }

    private static bool _isNewGamePlus = false;
    public static bool _pIsNewGamePlus 
    {
        get { return _isNewGamePlus; }
        set { _isNewGamePlus = value; }
    }

    /// <summary>
    /// Only STORY and BATTLE have names. NUM_MODES and INVALID both map to "invalid".
    /// </summary>
    public static string _pGameModeStr
    {
        get
        {
            switch (_gameMode)
            {
                case GAME_MODE.STORY:  return "story";
                case GAME_MODE.BATTLE: return "battle";
                default:               return "invalid";
            }
        }
    }
    public static int _pCredits
    {

        // Reads fall back to 0 without a PointsAndUpgrades instance, but the setter needs one to
        // exist.
        get { return PointsAndUpgrades.Instance == null ? 0 : PointsAndUpgrades.Instance.credits; }
        set { PointsAndUpgrades.Instance.credits = value; }
    }

    public static bool _pIsUsingCredits
    {
        get
        {
            // If a platform "REMOVES" the need to buy with credits, such as a web browser
            if(Application.isWebPlayer)
            {
                // A completed purchase also turns credits off for the rest of the session.
                return false;
            }
            if(_hasMadeAPurchase)
                return false;

            return true;
        }
    }

    public static int _pCurrency
    {
        get {
            return PointsAndUpgrades.Instance == null ? 0 : PointsAndUpgrades.Instance.points;
        }
        set {
            // The stored points are written first, then the HUD and header readouts refresh if
            // they exist, so both show the new total.
            PointsAndUpgrades.Instance.points = value;
            Debug.LogWarning("Currency Updated: " + PointsAndUpgrades.Instance.points);
            if(HUD.Instance != null && HUD.Instance.currency != null) {HUD.Instance.UpdateCurrency();}
            if(HeaderLayer.Instance != null) {HeaderLayer.Instance.UpdateCurrency();}
        }
    }

    /// <summary>
    /// -1 means no override. Getters use an override only when it is positive, so an override of 0
    /// cannot force level 0.
    /// </summary>
    private static int _upgradeLevelJumpOverride = -1;
    public static int _pUpgradeLevelJump
    {
        get { 
            // A player that is not a mech always gets jump level 0, whatever the stored level or
            // boosts.
            if(Game.Instance != null && Game.Instance.player != null && Game.Instance.player.isMech == false)
                return 0;
            // Example: a stored level of 4 with the jump boost active wraps to 6, which is then
            // clamped to the range 0 to _cMaxUpgradeIndex.
            int unBoostedValue = (_pUpgradeLevelJumpOverride > 0)? 
                _pUpgradeLevelJumpOverride : 
                PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.JUMP);
            int value = _pBoostJump? WrapToNearestBoostLevel(unBoostedValue) : unBoostedValue;
            return Mathf.Clamp(value, 0, GameDefines.GlobalDefines._cMaxUpgradeIndex); 
        }
        set {
            PointsAndUpgrades.Instance.SetUpgradeLevel(GameDefines.UPGRADE.JUMP, value);
        }
    }

    public static int _pUpgradeLevelJumpOverride
    {
        get{return _upgradeLevelJumpOverride;}
        set{_upgradeLevelJumpOverride = value;}
    }

    private static int _upgradeLevelHealthOverride = -1;
    public static int _pUpgradeLevelHealth
    {
        get { 
            // A player that is not a mech gets a fixed 3. Otherwise the stored level is doubled,
            // so stored 2 reads as 4, while a positive override is used undoubled. Health has no
            // boost and no clamp.
            if(Game.Instance != null && Game.Instance.player != null && Game.Instance.player.isMech == false)
                return 3;
            return (_pUpgradeLevelHealthOverride > 0)? 
                _pUpgradeLevelHealthOverride : 
                PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.HEALTH) * 2; 
        }
        set {
            // This writes the stored level, so a mech reads back twice the value written here.
            PointsAndUpgrades.Instance.SetUpgradeLevel(GameDefines.UPGRADE.HEALTH, value);
        }
    }

    public static int _pUpgradeLevelHealthOverride
    {
        get{return _upgradeLevelHealthOverride;}
        set{_upgradeLevelHealthOverride = value;}
    }

    private static int _upgradeLevelMeleeOverride = -1;
    public static int _pUpgradeLevelMelee
    {
        get {
            // Unlike jump and speed, melee has no branch for a player that is not a mech.
            int unBoostedValue = (_pUpgradeLevelMeleeOverride > 0)? 
                _pUpgradeLevelMeleeOverride : 
                PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.MELEE);
            int value = _pBoostMelee ? WrapToNearestBoostLevel(unBoostedValue) : unBoostedValue;
            return Mathf.Clamp(value, 0, GameDefines.GlobalDefines._cMaxUpgradeIndex);
        }
        set {
            PointsAndUpgrades.Instance.SetUpgradeLevel(GameDefines.UPGRADE.MELEE, value);
        }
    }

    public static int _pUpgradeLevelMeleeOverride
    {
        get{return _upgradeLevelMeleeOverride;}
        set{_upgradeLevelMeleeOverride = value;}
    }
    private static int _upgradeLevelSpeedOverride = -1;
    public static int _pUpgradeLevelSpeed
    {
        get { 
            if(Game.Instance != null && Game.Instance.player != null && Game.Instance.player.isMech == false)
                return 0;
            int unBoostedValue = (_pUpgradeLevelSpeedOverride > 0)? 
                _pUpgradeLevelSpeedOverride : 
                PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.SPEED);
            int value = _pBoostSpeed ? WrapToNearestBoostLevel(unBoostedValue) : unBoostedValue;
            return Mathf.Clamp(value, 0, GameDefines.GlobalDefines._cMaxUpgradeIndex); 
        }
        set {
            PointsAndUpgrades.Instance.SetUpgradeLevel(GameDefines.UPGRADE.SPEED, value);
        }
    }

    public static int _pUpgradeLevelSpeedOverride
    {
        get{return _upgradeLevelSpeedOverride;}
        set{_upgradeLevelSpeedOverride = value;}
    }

    private static int _upgradeLevelRangedOverride = -1;
    public static int _pUpgradeLevelRanged
    {
        get {
            int unBoostedValue = (_pUpgradeLevelRangedOverride > 0)? 
                _pUpgradeLevelRangedOverride : 
                PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.RANGED);
            int value = _pBoostRanged ? WrapToNearestBoostLevel(unBoostedValue) : unBoostedValue;
            return Mathf.Clamp(value, 0, GameDefines.GlobalDefines._cMaxUpgradeIndex); 
        }
        set {
            PointsAndUpgrades.Instance.SetUpgradeLevel(GameDefines.UPGRADE.RANGED, value);
        }
    }

    public static int _pUpgradeLevelRangedOverride
    {
        get{return _upgradeLevelRangedOverride;}
        set{_upgradeLevelRangedOverride = value;}
    }

    private static bool _bossKilled = false;

    public static bool _pBossKilledThisGame
    {
        get{return _bossKilled;}
        set{_bossKilled = value;}
    }

    /// <summary>
    /// Returns the last activation timestamp, not the time remaining. HEALTH and any other type
    /// give 0.
    /// </summary>
    public static float GetPowerUpBoostTime(GameDefines.UPGRADE upgrade)
    {
        switch(upgrade)
        {
        case GameDefines.UPGRADE.JUMP:
            return _pBoostJumpTime;
        case GameDefines.UPGRADE.MELEE:
            return _pBoostMeleeTime;
        case GameDefines.UPGRADE.RANGED:
            return _pBoostRangedTime;
        case GameDefines.UPGRADE.SPEED:
            return _pBoostSpeedTime;
        }
        return 0;
    }

    /// <summary>
    /// HEALTH and any unlisted type report no boost.
    /// </summary>
    public static bool GetPowerUpBoostActive(GameDefines.UPGRADE upgrade)
    {
        switch(upgrade)
        {
            case GameDefines.UPGRADE.JUMP:
                return _pBoostJump;
            case GameDefines.UPGRADE.MELEE:
                return _pBoostMelee;
            case GameDefines.UPGRADE.RANGED:
                return _pBoostRanged;
            case GameDefines.UPGRADE.SPEED:
                return _pBoostSpeed;
        }
        return false;
    }

    public static float GetPowerUpBoostDuration(GameDefines.UPGRADE upgrade)
    {
        switch(upgrade)
        {
            case GameDefines.UPGRADE.JUMP:
                return GameDefines.GlobalDefines._boostDurationJump;
            case GameDefines.UPGRADE.MELEE:
                return GameDefines.GlobalDefines._boostDurationMelee;
            case GameDefines.UPGRADE.RANGED:
                return GameDefines.GlobalDefines._boostDurationRanged;
            case GameDefines.UPGRADE.SPEED:
                return GameDefines.GlobalDefines._boostDurationSpeed;
        }
        return 0;
    }

    /// <summary>
    /// Activation starts one full duration before time zero, so the boost is already over once the
    /// game clock is past zero.
    /// </summary>
    private static float _lastBoostTimeSpeed = -GameDefines.GlobalDefines._boostDurationSpeed;
    public static float _pBoostSpeedTime
    {
            get { return _lastBoostTimeSpeed; }
    }
    public static bool _pBoostSpeed
    {
        // Active while the time since activation is at most the duration. Example: with a duration
        // of 10, activating at clock 50 stays true through 60. Without a Game instance it reads
        // false, but the setter needs Game.Instance.
        get { return Game.Instance != null && Game.Instance._pTime - _lastBoostTimeSpeed <= GameDefines.GlobalDefines._boostDurationSpeed; }
        // True stamps the current time. False backdates the stamp by one duration, so the window
        // ends no later than the next clock tick.
        set { _lastBoostTimeSpeed = value ? Game.Instance._pTime : Game.Instance._pTime - GameDefines.GlobalDefines._boostDurationSpeed; }
    }

    private static float _lastBoostTimeJump = -GameDefines.GlobalDefines._boostDurationJump;
    public static float _pBoostJumpTime
    {
            get { return _lastBoostTimeJump; }
    }
    public static bool _pBoostJump
    {
        get { return Game.Instance != null && Game.Instance._pTime - _lastBoostTimeJump <= GameDefines.GlobalDefines._boostDurationJump; }
        set { _lastBoostTimeJump = value ? Game.Instance._pTime : Game.Instance._pTime - GameDefines.GlobalDefines._boostDurationJump; }
    }

    private static float _lastBoostTimeMelee = -GameDefines.GlobalDefines._boostDurationMelee;
    public static float _pBoostMeleeTime
    {
            get { return _lastBoostTimeMelee; }
    }
    public static bool _pBoostMelee
    {
        get { return Game.Instance != null && Game.Instance._pTime - _lastBoostTimeMelee <= GameDefines.GlobalDefines._boostDurationMelee; }
        set { _lastBoostTimeMelee = value ? Game.Instance._pTime : Game.Instance._pTime - GameDefines.GlobalDefines._boostDurationMelee; }
    }

    private static float _lastBoostTimeRanged = -GameDefines.GlobalDefines._boostDurationRanged;
    public static float _pBoostRangedTime
    {
        get { return _lastBoostTimeRanged; }
    }

    public static bool _pBoostRanged
    {
        get {
            if(Game.Instance != null)
            {
                // This uses strict less-than, so the ranged boost is already off exactly one
                // duration after activation, one tick sooner than the other three boosts.
                return Game.Instance._pTime - _lastBoostTimeRanged < GameDefines.GlobalDefines._boostDurationRanged; 
            }
            else
            {
                return false;
            }
        }
        set
        { 
            _lastBoostTimeRanged = value ? Game.Instance._pTime : Game.Instance._pTime - GameDefines.GlobalDefines._boostDurationRanged; 
        }
    }

    /// <summary>
    /// Each of these uses the effective level, including boosts and overrides, as an index into its
    /// GameDefines table. The tables must have entries up to _cMaxUpgradeIndex.
    /// </summary>
    public static int _pCurrentMeleeChain
    {
        get { return GameDefines.GlobalDefines._upgradesMeleeAttackChainToUse[_pUpgradeLevelMelee]; }
    }
    public static int _pCurrentJumpNum
    {
        get { return GameDefines.GlobalDefines._upgradesJumpAmount[_pUpgradeLevelJump]; }
    }
    public static float _pCurrentJumpHeight
    {
        get { return GameDefines.GlobalDefines._upgradesJumpHeight[_pUpgradeLevelJump]; }
    }
    public static float _pCurrentMultiplierMelee
    {
        get { return GameDefines.GlobalDefines._upgradesMeleeAttackDamageMultiplier[_pUpgradeLevelMelee]; }
    }
    public static float _pCurrentMultiplierRanged
    {
        get { return GameDefines.GlobalDefines._upgradesRangedAttackDamageMultiplier[_pUpgradeLevelRanged]; }
    }
    public static float _pCurrentMultiplierSpeed
    {
        get
        {
            // Crawler machines at speed level 7 or above get 0.8 of the table value. For example,
            // a table value of 2.0 becomes 1.6.
            if((currentPlayerMachine == "Crawler" 
                    || currentPlayerMachine == "Crawler") 
                    && _pUpgradeLevelSpeed >= 7)
            {
                return GameDefines.GlobalDefines._upgradesSpeedMultiplier[_pUpgradeLevelSpeed] * 0.8f;
            }
            return GameDefines.GlobalDefines._upgradesSpeedMultiplier[_pUpgradeLevelSpeed]; 
        }  
    }
    public static float _pCurrentDelayJumperShake
    {
        get 
        { 
            // The health level is doubled and unclamped, so it is bounds-checked here before
            // indexing. Any level outside 0 to _cMaxMechHealthUpgradeLevel gives 1.0.
            return (0 <= _pUpgradeLevelHealth && _pUpgradeLevelHealth < GameDefines.GlobalDefines._cMaxMechHealthUpgradeLevel) ? GameDefines.GlobalDefines._upgradesHealthClutcherShake[_pUpgradeLevelHealth] : 1.0f; 
        }
    }
    // Gets the power number to multiply by the duration of boosts, based on the Time.timeScale the game is in.
    public static float _pTimeScaledDurationMultiplier
    {
        // A time scale of 0 gives 0, 1 gives 1, and 0.5 gives 2.
        get
        {
            if(Time.timeScale == 0f)
                return 0f;
            else if(Time.timeScale == 1f)
                return 1f;
            else 
                return (1f / Time.timeScale);
        }
    }

    /// <summary>
    /// Reads "INVALID" until some caller sets the unlock text.
    /// </summary>
    private static string _unlockText = "INVALID";
    public static string _pUnlockText
    {
        get { return _unlockText; }
        set { _unlockText = value; }
    }

    private static int[] _unlockIds = null;
    public static int[] _pUnlockIds
    {
        get { return _unlockIds; }
        set { _unlockIds = value; }
    }

    /// <summary>
    /// Levels 0 to 2 map to 3, 3 to 5 map to 6, and anything from 6 up maps to 9. Negative levels
    /// also map to 3. Callers clamp the result afterwards.
    /// </summary>
    public static int WrapToNearestBoostLevel(int currentLevel)
    {
        if(currentLevel < 3) return 3; // Wrap to first boost
        if(currentLevel < 6) return 6; // Wrap to second boost
        return 9; // Wrap to max boost.
    }

    /// <summary>
    /// Writes the stored level, then copies all five stored levels, not just this type, into the
    /// achievement stats when the achievement system exists. The per-upgrade property setters skip
    /// this stat update.
    /// </summary>
    public static void SetUpgadeLevelOfType(GameDefines.UPGRADE type, int level)
    {
        PointsAndUpgrades.Instance.SetUpgradeLevel(type, level);
        if(AchievementSystem.Instance != null)
        {
            AchievementSystem.Instance.stats.SetStatInteger("UPGRADE_SPEED",  PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.SPEED)); 
            AchievementSystem.Instance.stats.SetStatInteger("UPGRADE_MELEE",  PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.MELEE));
            AchievementSystem.Instance.stats.SetStatInteger("UPGRADE_JUMP",   PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.JUMP));
            AchievementSystem.Instance.stats.SetStatInteger("UPGRADE_RANGED", PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.RANGED)); 
            AchievementSystem.Instance.stats.SetStatInteger("UPGRADE_HEALTH", PointsAndUpgrades.Instance.GetUpgradeLevel(GameDefines.UPGRADE.HEALTH)); 
        }
    }

    /// <summary>
    /// When includeBoostsAndOverrides is true, this returns the same effective value as the
    /// matching property, including the fixed levels for a player that is not a mech and the
    /// doubled health level. When it is false, it returns the raw stored level.
    /// </summary>
    public static int GetUpgadeLevelOfType(GameDefines.UPGRADE type, bool includeBoostsAndOverrides = true)
    {
        if(includeBoostsAndOverrides)
        {
            switch(type)
            {
                case GameDefines.UPGRADE.JUMP:
                    return _pUpgradeLevelJump;

                case GameDefines.UPGRADE.SPEED:
                    return _pUpgradeLevelSpeed;

                case GameDefines.UPGRADE.HEALTH:
                    return _pUpgradeLevelHealth;

                case GameDefines.UPGRADE.MELEE:
                    return _pUpgradeLevelMelee;

                case GameDefines.UPGRADE.RANGED:
                    return _pUpgradeLevelRanged;

                default:
                    Debug.LogError("GlobalInGameData::GetUpgradeLevelOfType - UNKNOWN UPGRADE TYPE, funciton needs a new entry.");
                    return 0;
            }
        }
        else
        {
            return PointsAndUpgrades.Instance.GetUpgradeLevel(type);
        }
    }
}
