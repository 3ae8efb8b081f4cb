/*
 * Maps a character name to a health multiplier. In story mode the multiplier can instead vary with
 * the player's ranged upgrade level.
 */
using UnityEngine;
using System;

using LitJson;

public class HealthMultiplierOnStoryCharacter : MonoBehaviour
{
	[Serializable]
	public class HealthMultiplierData
	{
		public string characterName;
		public float healthMultiplier;

		public float[] healthMultiplierPerLevelStoryMode;

		public float _pHealthMultiplier
		{
			get
			{
				// The ranged upgrade level is used directly as an index into
				// healthMultiplierPerLevelStoryMode, so the array needs one entry per reachable
				// level.
				int techLevel = GlobalInGameData.GetUpgadeLevelOfType(GameDefines.UPGRADE.RANGED, false);

				if ((healthMultiplierPerLevelStoryMode == null) || (healthMultiplierPerLevelStoryMode.Length == 0)
				   || (GlobalInGameData._pGameMode == GlobalInGameData.GAME_MODE.BATTLE))
				{
					return healthMultiplier;	
				}
				else
				{
					return healthMultiplierPerLevelStoryMode[techLevel];
				}
			}
		}
	}
	
	public HealthMultiplierData[] healthData;
}
