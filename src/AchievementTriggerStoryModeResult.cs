/*
 * In story mode, sets a boolean achievement stat to true. The stat's name is built from the
 * current mech player's and boss's achievement keys. It returns silently when the mode differs or
 * the stat is unknown, and warns when either of the two is missing.
 */
using UnityEngine;

public class AchievementTriggerStoryModeResult : AchievementTriggerableBase
{
    public string[] bossKeys;

    public override void Trigger()
    {
        if (GlobalInGameData._pGameMode != GlobalInGameData.GAME_MODE.STORY)
        {
            return;
        }

        if (Game.Instance._pBossEnemy == null)
        {
            Debug.LogWarning("Boss enemy was not set!");
            return;
        }

        if (Game.Instance._pMechPlayer == null)
        {
            Debug.LogWarning("Mech Player was not set!");
            return;
        }

        // For example, a player key "X" and a boss key "Y" give "ST_X_Y".
        string statName = "ST_" + Game.Instance._pMechPlayer._pAchievementKey + "_" + Game.Instance._pBossEnemy._pAchievementKey;

        // Only key combinations that are registered as stats get set; any other pair returns
        // without a warning.
        if (!AchievementSystem.Instance.stats.HasStat(statName))
        {
            return;
        }

        AchievementSystem.Instance.stats.SetStatBoolean(statName, true);

        base.Trigger();
    }
}
