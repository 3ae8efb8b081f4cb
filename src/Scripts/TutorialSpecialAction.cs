/*
 * Runs the game-side effects tied to tutorial message ids. It starts camera and arrow focus when a
 * message activates, undoes that focus when the message deactivates, and answers yes/no queries
 * about how a message is shown. Focus targets come from object pools fetched by bundle and object
 * name, then narrowed to the active object nearest a player. Activating the crate or power-up
 * message sets _inTutorialCrateCriticalSection, and only the matching deactivation clears it, so
 * each activation should be paired with its deactivation. The power-up focus runs as a coroutine
 * on Game.Instance at the end of the activating frame.
 */
using UnityEngine;
using System.Collections;

using Pooling;

/// <summary>
/// Every member is static and the class holds no instance state, so it is used only through its
/// type name.
/// </summary>
public class TutorialSpecialAction
{
    /// <summary>
    /// Message ids are compared with switch and ==, so they must match the caller's ids exactly,
    /// including case.
    /// </summary>
    public const string KEY_FOR_CRATE_FOCUS_MESSAGE = "start";
    /// <summary>
    /// This has the same value as KEY_FOR_AFTER_THREE_KILLS_MESSAGE. A single switch can use only
    /// one of the two as a case label, because both names refer to the same message.
    /// </summary>
    public const string KEY_FOR_POWER_UP_FOCUS_MESSAGE = "after3Kills";
	public const string KEY_FOR_PRE_BOSS_ESCAPE_MESSAGE = "tutorial_onIce";
	public const string KEY_FOR_BOSS_ESCAPE_MESSAGE = "tutorial_jawbeastEscaped";
	public const string KEY_FOR_NEW_SUPPLIES_MESSAGE = "story_advancedminirobot";
    public const string KEY_FOR_BONES_HUD_FOCUS_MESSAGE = "afterFirstPickup";
	/// <summary>
	/// This has the same value as KEY_FOR_AFTER_POWERUP_MESSAGE, which is the name the switches
	/// use.
	/// </summary>
	public const string KEY_FOR_POWER_UP_HUD_FOCUS_MESSAGE = "afterPowerUp";
	public const string KEY_FOR_1ST_TRANSITION_MESSAGE = "afterFirstMechTransition";
	public const string KEY_FOR_AFTER_FALL_MESSAGE = "afterFall";
	public const string KEY_FOR_AFTER_THREE_KILLS_MESSAGE = "after3Kills";
	public const string KEY_FOR_AFTER_POWERUP_MESSAGE = "afterPowerUp";
	public const string KEY_FOR_MBU_INTRO = "tutorial_mbu_intro";
	public const string KEY_FOR_MBU_HEALTH1 = "tutorial_mbu_health1";
	public const string KEY_FOR_MBU_HEALTH2 = "tutorial_mbu_health2";
	public const string KEY_FOR_MBU_HEALTH3 = "tutorial_mbu_health3";
	public const string KEY_FOR_MBU_OTHERSPEND = "tutorial_mbu_other_spend";
	public const string KEY_FOR_MBU_FIGHT = "tutorial_mbu_fight";
	public const string KEY_FOR_MBU_PURCHASE = "tutorial_mbu_purchace";
	/// <summary>
	/// Both HUD paths point at the same element, so the bones arrow and the power-up arrow appear
	/// in one place.
	/// </summary>
	public const string PATH_TO_HUD_BONES = "1. TopBar/PowerUpsAndPickups";
	public const string PATH_TO_HUD_POWER_UPS = "1. TopBar/PowerUpsAndPickups";
	
	public const string KEY_FOR_GAME_COMPLETE_MESSAGE = "gameCompleted";
	
	
	// Hints
	public const string KEY_FOR_HINT_01 = "hints/assistant_motivators1";
	public const string KEY_FOR_HINT_02 = "hints/assistant_motivators2";
	public const string KEY_FOR_HINT_03 = "hints/assistant_motivators3";
	public const string KEY_FOR_HINT_04 = "hints/assistant_motivators4";
	public const string KEY_FOR_HINT_05 = "hints/assistant_motivators5";
	public const string KEY_FOR_HINT_06 = "hints/assistant_motivators6";
	public const string KEY_FOR_HINT_07 = "hints/assistant_upgrade_to_win1";
	public const string KEY_FOR_HINT_08 = "hints/assistant_upgrade_to_win2";
	public const string KEY_FOR_HINT_09 = "hints/assistant_upgrade_to_win3";
	public const string KEY_FOR_HINT_10 = "hints/assistant_upgrade_to_win4";
	public const string KEY_FOR_HINT_11 = "hints/assistant_upgrade_to_win5";
	public const string KEY_FOR_HINT_12 = "hints/health_icon_upgrades_can1";
	public const string KEY_FOR_HINT_13 = "hints/health_icon_upgrades_can2";
	public const string KEY_FOR_HINT_14 = "hints/jump_icon_upgrades_can1";
	public const string KEY_FOR_HINT_15 = "hints/jump_icon_upgrades_can2";
	public const string KEY_FOR_HINT_16 = "hints/melee_icon_upgrades_can1";
	public const string KEY_FOR_HINT_17 = "hints/melee_icon_upgrades_can2";
	public const string KEY_FOR_HINT_18 = "hints/range_icon_upgrades_can1";
	public const string KEY_FOR_HINT_19 = "hints/range_icon_upgrades_can2";
	public const string KEY_FOR_HINT_20 = "hints/speed_icon_upgrades_can1";
	public const string KEY_FOR_HINT_21 = "hints/speed_icon_upgrades_can2";
	
	// Minifig Introductary messages
	public const string KEY_FOR_INTRO_01 = "intros/minifig_furno";
	public const string KEY_FOR_INTRO_02 = "intros/minifig_evo_antropolis";
	public const string KEY_FOR_INTRO_03 = "intros/minifig_rocka_crawler";
	public const string KEY_FOR_INTRO_04 = "intros/minifig_bulk";
	public const string KEY_FOR_INTRO_05 = "intros/minifig_surge_and_bulk";
	public const string KEY_FOR_INTRO_06 = "intros/minifig_breeze";
	public const string KEY_FOR_INTRO_07 = "intros/minifig_evo";
	public const string KEY_FOR_INTRO_08 = "intros/stealth_machine";
	public const string KEY_FOR_INTRO_09 = "intros/jet_machine";
	public const string KEY_FOR_INTRO_10 = "intros/xl_machine";
	public const string KEY_FOR_INTRO_11 = "intros/crawler";
	public const string KEY_FOR_INTRO_12 = "intros/drill";
	public const string KEY_FOR_INTRO_13 = "intros/combiner";
	public const string KEY_FOR_INTRO_14 = "intros/flea";
	public const string KEY_FOR_INTRO_15 = "intros/spider";
	
	//Minifig Outros
	public const string KEY_FOR_OUTRO_01 = "outros/stealth_machine";
	public const string KEY_FOR_OUTRO_02 = "outros/jet_machine";
	public const string KEY_FOR_OUTRO_03 = "outros/xl_machine";
	public const string KEY_FOR_OUTRO_04 = "outros/crawler";
	public const string KEY_FOR_OUTRO_05 = "outros/drill";
	public const string KEY_FOR_OUTRO_06 = "outros/combiner";
	public const string KEY_FOR_OUTRO_07 = "outros/flea";
	public const string KEY_FOR_OUTRO_08 = "outros/spider";
	
    /// <summary>
    /// Maps level names to pool bundle names. CrystalCave maps to the plural
    /// LevelPool_CrystalCaves, which is the spelling getObjectPool(string, bool) tests for. The
    /// dictionary is public and can be modified.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, string> LEVEL_NAME_TO_POOLS = new System.Collections.Generic.Dictionary<string, string>()
    {
        {"BuildSite", "LevelPool_BuildSite"},
        {"CityStreets", "LevelPool_CityStreets"},
        {"MagneticCave", "LevelPool_MagneticCave"},
        {"CrystalCave", "LevelPool_CrystalCaves"},
        {"QueensLair", "LevelPool_QueensLair"},
        {"LavaChamber", "LevelPool_LavaChamber"},
        {"ShrineRoom", "LevelPool_ShrineRoom"}
    };

    /// <summary>
    /// This is a scratch array of squared distances reused by findClosestObjectTo.
    /// _distanceBufferLength records its size, so it is reallocated only when a pool of a different
    /// length is searched.
    /// </summary>
    private static float[] _distanceBuffer = null;
    private static int _distanceBufferLength = -1;

    /// <summary>
    /// This is true from activation of the crate or power-up focus message until that message
    /// deactivates. Other code reads it through the property below.
    /// </summary>
    private static bool _inTutorialCrateCriticalSection = false;
    public static bool _pInTutorialCrateCriticalSection { get { return _inTutorialCrateCriticalSection; } }

	public static void checkForSpecialActivityOnActivate(string messageId)
	{
		switch(messageId)
		{
            case KEY_FOR_CRATE_FOCUS_MESSAGE:
                {
                    // The flag is set before the pool lookup, so it stays set even when the lookup
                    // returns early. Only deactivation of this message clears it.
                    _inTutorialCrateCriticalSection = true;
                    Debug.Log("TutorialSpecialAction: Crate Focus.");

                    // The crate pool is taken from the BuildSite bundle whatever level is loaded.
                    GameObject[] objectPool = getObjectPool("LevelPool_BuildSite", "Collateral_Crate");
                    if(objectPool == null)
                    {
                        Debug.LogError("TutorialSpecialAction: Unable to find Object Pool Bundle Data [Collateral_crate]. Cannot focus on crate.");
                        return;
                    }
                    
                    // The search is centred on the mini player and the camera transition flag is
                    // false here; the mech power-up focus passes true.
                    GameObject closestCrate = findClosestObjectTo(Game.Instance._pMiniPlayer.transform.position, objectPool);
                    Game.Instance.gameCamera.SetTargetWithTransition(closestCrate.transform, false);
                    HUD.Instance.ShowTutorialArrowOverTransform(closestCrate.transform);
                }
                break;

            case KEY_FOR_POWER_UP_FOCUS_MESSAGE:
                {
                    _inTutorialCrateCriticalSection = true;
                    Debug.Log("TutorialSpecialAction: Power Up Focus.");
                    Debug.Log("<color=red>Starting Coroutine</color>");
                    // The search runs in a coroutine that waits for the end of the frame, so
                    // objects activated later this frame can be found. findClosestObjectTo skips
                    // inactive objects.
                    Game.Instance.StartCoroutine(waitFrameForPowerUpsToSpawn());                                       
                }
                break;

			case KEY_FOR_BONES_HUD_FOCUS_MESSAGE:
                HUD.Instance.ShowTutorialArrowForHUDElement(PATH_TO_HUD_BONES);
				break;
				
			case KEY_FOR_AFTER_POWERUP_MESSAGE:
				HUD.Instance.ShowTutorialArrowForHUDElement(PATH_TO_HUD_POWER_UPS);
				break;
				
			case KEY_FOR_MBU_INTRO:
				// These cases do nothing when the screen's facade has no instance.
				if(Facades<UpgradeScreen>.Instance != null)
					Facades<UpgradeScreen>.Instance.ChangeToTutorialState(UpgradeScreen.TUT_STATE.TUT_INTRO);
                break;
				
			case KEY_FOR_MBU_HEALTH1:
				if(Facades<UpgradeScreen>.Instance != null) 
					Facades<UpgradeScreen>.Instance.ChangeToTutorialState(UpgradeScreen.TUT_STATE.TUT_HEALTH1);
				break;
				
			case KEY_FOR_MBU_HEALTH2:
				if(Facades<UpgradeScreen>.Instance != null) 
					Facades<UpgradeScreen>.Instance.ChangeToTutorialState(UpgradeScreen.TUT_STATE.TUT_HEALTH2);
				break;
				
			case KEY_FOR_MBU_HEALTH3:
				if(Facades<UpgradeScreen>.Instance != null) 
					Facades<UpgradeScreen>.Instance.ChangeToTutorialState(UpgradeScreen.TUT_STATE.TUT_HEALTH3);
				break;
				
			case KEY_FOR_MBU_OTHERSPEND:
				if(Facades<UpgradeScreen>.Instance != null) 
					Facades<UpgradeScreen>.Instance.ChangeToTutorialState(UpgradeScreen.TUT_STATE.TUT_OTHER_SPEND);
				break;
				
			case KEY_FOR_MBU_FIGHT:
				if(Facades<UpgradeScreen>.Instance != null) 
					Facades<UpgradeScreen>.Instance.ChangeToTutorialState(UpgradeScreen.TUT_STATE.TUT_FIGHT);
				break;
				
			case KEY_FOR_MBU_PURCHASE:
				if(Facades<PurchaseUpgradeScreen>.Instance != null) 
					Facades<PurchaseUpgradeScreen>.Instance.ChangeToTutorialState(PurchaseUpgradeScreen.TUT_STATE.TUT_PURCASE);
				break;
				
			case KEY_FOR_PRE_BOSS_ESCAPE_MESSAGE:
				// Nothing happens now. A callback is registered so that, when the boss weakens,
				// onBossWeakenTutorialTen requests the escape message.
				if (Facades<TutorialFlow>.Instance != null)
					Facades<TutorialFlow>.Instance.OnBossWeaken(onBossWeakenTutorialTen);
				break;
				
			case KEY_FOR_NEW_SUPPLIES_MESSAGE:
				// This message sets a GameFlow flag instead of changing the HUD.
				GameFlow.Instance.hasHadFirstMiniRobotUpgrade = true;
				break;
				
			default:
                // Unknown ids are only logged, not treated as errors.
                Debug.Log("TutorialSpecialAction: No special activity for tutorial message [" + messageId + "]");
				break;
		}
	}
	
	/// <summary>
	/// The HUD null check covers the callback firing when there is no HUD instance.
	/// </summary>
	private static void onBossWeakenTutorialTen()
	{
		if(HUD.Instance != null)
			HUD.Instance.RequestTutorialMessage(KEY_FOR_BOSS_ESCAPE_MESSAGE);
	}
	
	public static bool doRushMessage(string messageId)
	{
		// This returns true for the boss escape message and the eight outros. For example,
		// "outros/drill" returns true and "start" returns false.
		return (messageId == KEY_FOR_BOSS_ESCAPE_MESSAGE || messageId == KEY_FOR_OUTRO_01 || messageId == KEY_FOR_OUTRO_02 || messageId == KEY_FOR_OUTRO_03 || messageId == KEY_FOR_OUTRO_04 || messageId == KEY_FOR_OUTRO_05 || messageId == KEY_FOR_OUTRO_06 || messageId == KEY_FOR_OUTRO_07 || messageId == KEY_FOR_OUTRO_08);
	}
	
	// When boss is defeated, we need to figure out which outro message we need to send - based on Mech and Boss
	public static void checkForBossDefeatedMessage()
	{
		//Early return if not tutorial model
		if(GlobalInGameData._pGameMode != GlobalInGameData.GAME_MODE.STORY)
			return;
		
		// Get information so we can figure out which outro is required
		string currentBoss = GlobalInGameData.currentPlayerBoss;
		// Names are compared exactly, and a mech and boss pair not listed below requests nothing.
		// Splitter_Beast, Tunnel_Beast and Crystal_Beast each pair with two mechs.
		string currentMech = GlobalInGameData.currentPlayerMachine;
		
		// Stealth Machine && Splitter Beast
		if(currentMech == "StealthMachine" && currentBoss == "Splitter_Beast")
			HUD.Instance.RequestTutorialMessage(KEY_FOR_OUTRO_01);
		// Jet Machine && Jaw Beast
		else if(currentMech == "JetMachine" && currentBoss == "Jaw_Beast")
			HUD.Instance.RequestTutorialMessage(KEY_FOR_OUTRO_02);
		// XL Machine && Splitter Beast
		else if(currentMech == "XLMachine" && currentBoss == "Splitter_Beast")
			HUD.Instance.RequestTutorialMessage(KEY_FOR_OUTRO_03);
		// Crawler && Tunnel Beast
		else if(currentMech == "Crawler" && currentBoss == "Tunnel_Beast")
			HUD.Instance.RequestTutorialMessage(KEY_FOR_OUTRO_04);
		// Drill && Crystal Beast
		else if(currentMech == "Drill" && currentBoss == "Crystal_Beast")
			HUD.Instance.RequestTutorialMessage(KEY_FOR_OUTRO_05);
		// Combiner && Tunnel Beast
		else if(currentMech == "Combiner" && currentBoss == "Tunnel_Beast")
			HUD.Instance.RequestTutorialMessage(KEY_FOR_OUTRO_06);
		// Flea && Crystal Beast
		else if(currentMech == "Flea" && currentBoss == "Crystal_Beast")
			HUD.Instance.RequestTutorialMessage(KEY_FOR_OUTRO_07);
		// Spider && Queen Beast
		else if(currentMech == "Spider" && currentBoss == "Queen")
			HUD.Instance.RequestTutorialMessage(KEY_FOR_OUTRO_08);
	}

    // When some messages are complete we wish to hide the top bar of the HUD
	public static bool doHideTopHUDBar(string messageId)
	{
        // The list is inverted: the result is true for any id not named here. "start" returns
        // true, while "afterFall" or any intro id returns false. "after3Kills" is excluded through
        // KEY_FOR_AFTER_THREE_KILLS_MESSAGE.
        return (messageId != KEY_FOR_BONES_HUD_FOCUS_MESSAGE &&
		messageId != KEY_FOR_1ST_TRANSITION_MESSAGE &&
		messageId != KEY_FOR_AFTER_FALL_MESSAGE &&
		messageId != KEY_FOR_AFTER_THREE_KILLS_MESSAGE &&
		messageId != KEY_FOR_AFTER_POWERUP_MESSAGE &&
		messageId != KEY_FOR_PRE_BOSS_ESCAPE_MESSAGE &&
		messageId != KEY_FOR_INTRO_01 &&
		messageId != KEY_FOR_INTRO_02 &&
		messageId != KEY_FOR_INTRO_03 &&
		messageId != KEY_FOR_INTRO_04 &&
		messageId != KEY_FOR_INTRO_05 &&
		messageId != KEY_FOR_INTRO_06 &&
		messageId != KEY_FOR_INTRO_07 &&
		messageId != KEY_FOR_INTRO_08 &&
		messageId != KEY_FOR_INTRO_09 &&
		messageId != KEY_FOR_INTRO_10 &&
		messageId != KEY_FOR_INTRO_11 &&
		messageId != KEY_FOR_INTRO_12 &&
		messageId != KEY_FOR_INTRO_13 &&
		messageId != KEY_FOR_INTRO_14 &&
		messageId != KEY_FOR_INTRO_15);
	}
	
	private static IEnumerator waitFrameForPowerUpsToSpawn()
	{
		// This waits until the end of the frame before reading the pools.
		yield return new WaitForEndOfFrame();
		
		// Get the pools for mech pickups and crates
        GameObject[] powerUpPool = getObjectPool("GeneralPool_Pickups", "Mech_Pickup");
        // Mech crates also come from the BuildSite bundle, so only crates in that bundle are
        // candidates.
        GameObject[] mechCratePool = getObjectPool("LevelPool_BuildSite", "Collateral_Crate_Mech");

        if (powerUpPool == null || mechCratePool == null)
        {
            Debug.LogError("TutorialSpecialAction: Unable to find Object Pool Bundle Data [Mech_Pickup] or [Collateral_Crate_Mech]. Cannot focus on power up.");
            yield break;
        }

        // Combine the two pools to determine most suitable object to focus on
        GameObject[] combinedPool = new GameObject[powerUpPool.Length + mechCratePool.Length];
        // Pickups fill the first slots and crates fill the rest. With 4 pickups and 3 crates the
        // array has 7 slots, and index 5 reads mechCratePool[1]. Because findClosestObjectTo
        // returns the first match, a pickup wins a distance tie with a crate.
        for(int index = 0; index < combinedPool.Length; ++index)
        {
            if(index < powerUpPool.Length)
            {
                combinedPool[index] = powerUpPool[index];
            }
            else
            {
                combinedPool[index] = mechCratePool[index - powerUpPool.Length];
            }
        }

        // Distance is measured from the mech player, not from the mini player used by the crate
        // focus.
        GameObject closestPowerUp = findClosestObjectTo(Game.Instance._pMechPlayer.transform.position, combinedPool);
        Debug.Log("TutorialSpecialAction: Closest power up determined to be [" + closestPowerUp.name + "]");
        Game.Instance.gameCamera.SetTargetWithTransition(closestPowerUp.transform, true);
        HUD.Instance.ShowTutorialArrowOverTransform(closestPowerUp.transform);
    }

    public static bool checkForSpecialActivityOnDeactivate(string messageId)
    {
        switch (messageId)
        {
            // Each undo returns the camera to the player that the matching activation used as the
            // search origin, with the same transition flag.
            case KEY_FOR_CRATE_FOCUS_MESSAGE:
                Debug.Log("TutorialSpecialAction: Undoing Crate Focus.");
                _inTutorialCrateCriticalSection = false;
                Game.Instance.gameCamera.SetTargetWithTransition(Game.Instance._pMiniPlayer.transform, false);
                HUD.Instance.HideTutorialArrow();
                break;

            case KEY_FOR_POWER_UP_FOCUS_MESSAGE:
                Debug.Log("TutorialSpecialAction: Undoing Power Up Focus.");
                _inTutorialCrateCriticalSection = false;
                Game.Instance.gameCamera.SetTargetWithTransition(Game.Instance._pMechPlayer.transform, true);
                HUD.Instance.HideTutorialArrow();
                break;
                
            // These two messages only showed an arrow on activation, so hiding the arrow is the
            // whole undo.
            case KEY_FOR_BONES_HUD_FOCUS_MESSAGE:
            case KEY_FOR_AFTER_POWERUP_MESSAGE:
                HUD.Instance.HideTutorialArrow();
                break;

            case KEY_FOR_HINT_01:
            case KEY_FOR_HINT_02:
            case KEY_FOR_HINT_03:
            case KEY_FOR_HINT_04:
            case KEY_FOR_HINT_05:
            case KEY_FOR_HINT_06:
            case KEY_FOR_HINT_07:
            case KEY_FOR_HINT_08:
            case KEY_FOR_HINT_09:
            case KEY_FOR_HINT_10:
            case KEY_FOR_HINT_11:
            case KEY_FOR_HINT_12:
            case KEY_FOR_HINT_13:
            case KEY_FOR_HINT_14:
            case KEY_FOR_HINT_15:
            case KEY_FOR_HINT_16:
            case KEY_FOR_HINT_17:
            case KEY_FOR_HINT_18:
            case KEY_FOR_HINT_19:
            case KEY_FOR_HINT_20:
            case KEY_FOR_HINT_21:
                {
                    // We're done, enable all nav options
                    NavigationLayer navLayer = Facades<NavigationLayer>.Instance;
                    navLayer.InitialiseFromCachedNavigationSettings();

                    return true;
                }
        }


        // Every path returns true, so the result does not tell a handled id from an unhandled one.
        return true;
    }

    public static bool doPressMiddleButtonOnComplete(string messageId)
    {
        // The 21 hint ids return false; any other id, including unknown ones, returns true.
        switch (messageId)
        {
            case KEY_FOR_HINT_01:
            case KEY_FOR_HINT_02:
            case KEY_FOR_HINT_03:
            case KEY_FOR_HINT_04:
            case KEY_FOR_HINT_05:
            case KEY_FOR_HINT_06:
            case KEY_FOR_HINT_07:
            case KEY_FOR_HINT_08:
            case KEY_FOR_HINT_09:
            case KEY_FOR_HINT_10:
            case KEY_FOR_HINT_11:
            case KEY_FOR_HINT_12:
            case KEY_FOR_HINT_13:
            case KEY_FOR_HINT_14:
            case KEY_FOR_HINT_15:
            case KEY_FOR_HINT_16:
            case KEY_FOR_HINT_17:
            case KEY_FOR_HINT_18:
            case KEY_FOR_HINT_19:
            case KEY_FOR_HINT_20:
            case KEY_FOR_HINT_21:
                {
                    return false;
                }

            default:
                {
                    return true;
                }
        }
    }

    public static GameObject[] getObjectPool(string bundleRef, string objectName)
    {
        // A failed bundle lookup or object lookup returns null rather than an empty array, so
        // callers check for null, as the activation and coroutine code do.
        ObjectPoolBundle bundleReference = ObjectPool._pInstance.GetBundleReference(bundleRef);
        if (bundleReference == null)
        {
            return null;
        }

        ObjectPoolBundleData bundleData = bundleReference.GetPoolBundleData(objectName);
        if (bundleData == null)
        {
            return null;
        }

        return bundleData.objects;
    }

    public static GameObject[] getObjectPool(string bundleRef, bool isMech)
    {
        string name = string.Empty;
        // Only the crystal and magnetic bundles have their own collateral names. Every other
        // bundle name, known or not, falls back to the crate names. For example,
        // (LevelPool_MagneticCave, true) looks up Collateral_Magnetic_Mech.
        switch (bundleRef)
        {
            case "LevelPool_CrystalCaves":
                {
                    name = isMech ? "Collateral_Crystal_Mech" : "Collateral_Crystal";
                }
                break;

            case "LevelPool_MagneticCave":
                {
                    name = isMech ? "Collateral_Magnetic_Mech" : "Collateral_Magnetic";
                }
                break;

            default:
                {
                    name = isMech ? "Collateral_Crate_Mech" : "Collateral_Crate";
                }
                break;
        }

        return getObjectPool(bundleRef, name);
    }
	
    public static GameObject findClosestObjectTo(Vector3 targetPos, GameObject[] objects)
    {
        // Null or empty input returns null without touching the buffer.
        if (objects == null || objects.Length == 0)
        {
            return null;
        }

        float currentMin = float.MaxValue;
        // The buffer is reused across calls and sized to the pool, and the loop below writes every
        // slot before any slot is read.
        if (objects.Length != _distanceBufferLength)
        {
            _distanceBufferLength = objects.Length;
            _distanceBuffer = new float[_distanceBufferLength];
        }

        for (int index = 0; index < objects.Length; ++index)
        {
            // Inactive objects get float.MaxValue so they never beat an active one.
            if (!objects[index].activeInHierarchy)
            {
                _distanceBuffer[index] = float.MaxValue;
                continue;
            }

            // Squared distance keeps the same ordering as true distance without computing a square
            // root.
            _distanceBuffer[index] = (targetPos - objects[index].transform.position).sqrMagnitude;
            currentMin = Mathf.Min(currentMin, _distanceBuffer[index]);
        }

        for (int index = 0; index < objects.Length; ++index)
        {
            // Exact float equality works here because currentMin is a copy of one of the buffer
            // values. The lowest index wins a tie.
            if (currentMin == _distanceBuffer[index])
            {
                return objects[index];
            }
        }

        return null;
    }
}
