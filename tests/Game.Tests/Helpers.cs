// What the tests share beside HostRun: the text of each `show`, positions in it, save folders, the way into a story level.
global using static Helpers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

public static class Helpers
{
	// the text after the n-th "> show" (from 1) up to the next command
	public static string Shown(string output, int n)
	{
		// Index 0 is what came before the first show. Asking for a show that never happened throws
		// IndexOutOfRangeException.
		string part = output.Split("> show\n")[n];
		// The next echoed command starts a line with "> ". The last show runs to the end of the
		// output.
		int end = part.IndexOf("\n> ");
		return end < 0 ? part : part.Substring(0, end);
	}

	public static int Count(string output, string text)
	{
		// Counts occurrences that do not overlap: "aa" in "aaa" counts 1.
		return output.Split(text).Length - 1;
	}

	public static string Repeat(string text, int times)
	{
		return string.Concat(System.Linq.Enumerable.Repeat(text, times));
	}

	// x, y, z (and health, max health) of each shown line that starts with who (e.g. "enemy Minion ", "mech JetMachine")
	public static List<float[]> At(string shown, string who)
	{
		List<float[]> found = new List<float[]>();
		// who is part of a regex, so brackets in it must be escaped. A name that begins a longer
		// one ("enemy Minion" and "enemy Minion_Patrol") matches both unless it is closed, as with
		// (?= at). Only lines indented by two spaces count.
		foreach (Match m in Regex.Matches(shown, "  " + who + @"[^\n]* at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)(?: health ([-\d.]+)/([-\d.]+))?"))
		{
			// A line without health gives NaN in slots 3 and 4.
			found.Add(new float[] { F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value), F(m.Groups[4].Value), F(m.Groups[5].Value) });
		}
		return found;
	}

	static float F(string text)
	{
		// Invariant culture: "." is read as the decimal point whatever the machine's culture.
		return text.Length == 0 ? float.NaN : float.Parse(text, CultureInfo.InvariantCulture);
	}

	// a save folder holding these saves (key, JSON)
	public static string Saves(params string[] keysAndJson)
	{
		string folder = HostRun.NewSaveFolder();
		Directory.CreateDirectory(Path.Combine(folder, "saves"));
		// Keys and contents alternate. An odd count throws at the last key, before that key's file
		// is written.
		for (int i = 0; i < keysAndJson.Length; i += 2)
		{
			File.WriteAllText(Path.Combine(folder, "saves", keysAndJson[i] + ".json"), keysAndJson[i + 1]);
		}
		return folder;
	}

	public static string Saved(string folder, string key)
	{
		return File.ReadAllText(Path.Combine(folder, "saves", key + ".json"));
	}

	// pointsandupgrades.json (the mech's health is 2 per HEALTH level, 0 on a fresh save)
	public static string Points(int points, int credits = 3, int gift = 5, string unlocked = "-1", string replenishStart = "0001-01-01T00:00:00.0000000", int jump = 0, int health = 0)
	{
		return "{\"points\":" + points + ",\"JUMP\":" + jump + ",\"SPEED\":0,\"HEALTH\":" + health + ",\"MELEE\":0,\"RANGED\":0,\"unlockedChars\":[" + unlocked
			+ "],\"replenishStartTime\":\"" + replenishStart + "\",\"credits\":" + credits + ",\"creditCap\":3,\"hasShownCreditsHelp\":true,"
			+ "\"hasMadeAllPurchases\":false,\"initialCreditGift\":" + gift + "}";
	}

	// A returning player at story point `game` (gameSetups Progression index): from the start through the daily reward,
	// the main menu and the story screen to its Play (the level's video and loading follow).
	public static string Story(int game, int health, out string saves)
	{
		// firstPlay is false because the script below expects the returning player's daily reward,
		// not the first-play title. The save holds 0 points.
		saves = Saves("gameflow", "{\"flowIndex\":" + game + ",\"firstPlay\":false}", "pointsandupgrades", Points(0, health: health));
		return "wait 1\ntap DevScreen/StartFlow\nwait 4.5\ntap DailyReward/continue\nwait 1.5\ntap BottomLayer/ButtonMain\nwait 1\n"
			+ "tap NavigationLayer/left\nwait 1.5\ntap NavigationLayer/middleRight\n";
	}
}
