/*
 * Holds the serialized list of melee strikes for one move id. Each strike tracks whether it has
 * landed in the current animation pass, and Reset clears that flag on every strike.
 */
using UnityEngine;

[System.Serializable]
public class MeleeStrikeInfo
{
	[System.Serializable]
	public class Strike
	{
		public string strikeTagName;
		/// <summary>
		/// Critical section and FX bounds are compared with the wrapped normalized animation time.
		/// </summary>
		public float criticalSectionStart;
		public float criticalSectionEnd;
		public float kickbackStrength;
		public float damage;
        public string soundName = "melee_short";
		public int enemyHitIDToUse;

		public float fxStart;
		public float fxEnd;
		public bool usesLeftHandFX;
		public bool usesRightHandFX;

		bool _hasHitThisRound;

		public bool _pHasHitThisRound
		{
			get { return _hasHitThisRound; }
			set { _hasHitThisRound = value; }
		}

		public void Reset()
		{
			_hasHitThisRound = false;
		}
	}

	public int moveID;
	public Strike[] strikes;

	public void Reset()
	{
		int numStrikes = strikes.Length;
		for(int i = 0; i < numStrikes; i ++)
		{
			strikes[i].Reset();
		}
	}
}
