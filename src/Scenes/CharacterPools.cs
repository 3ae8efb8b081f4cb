using UnityEngine;

namespace Scenes
{
	// Character pools, the levels data's Pools entries: scene "Pool_<Mini>" (and "Pool_<Mini>_Low", which LevelLoader
	// loads at low fidelity) holds the bundle "Pool_<Mini>" with the mini robot, its mech, the mech's pilot and both
	// characters' explosions.
	public static class CharacterPools
	{
		public static void Register()
		{
			Pool("Furno", "JetMachine", "JET");
			Pool("Evo", "StealthMachine", "STEALTH");
			Pool("Rocka", "Crawler", "CRAWLER");
		}

		// mechKey: Actor.achievementKey of the mech (stat ST_<mech key>_<boss key>)
		static void Pool(string mini, string mech, string mechKey)
		{
			string name = "Pool_" + mini;
			System.Action build = delegate()
			{
				PoolBundleBuilder.Build(name,
					PoolBundleBuilder.Item(PlayerKit.Character(mini, false, string.Empty), 1),
					PoolBundleBuilder.Item(PlayerKit.Character(mech, true, mechKey), 1),
					PoolBundleBuilder.Item(PlayerKit.Effect(mech + "_Pilot", false), 1),
					PoolBundleBuilder.Item(PlayerKit.Effect(mini + "_Explode", true, PlayerKit.EXPLOSION_SOUND), 1),
					PoolBundleBuilder.Item(PlayerKit.Effect(mech + "_Explode", true, PlayerKit.EXPLOSION_SOUND), 1));
			};
			Application.RegisterLevel(name, build);
			Application.RegisterLevel(name + "_Low", build);
		}
	}
}
