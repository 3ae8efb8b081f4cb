// The start program. It does Unity's part and no more: registers the game's scene builders with the
// Unity stand-in, loads the first scene, runs frames and turns typed lines into input.
// Commands (standard input, or a file named on the command line), one a line, '#' starts a comment:
//   tap <object path> [<x> <y>]   drag <object path> <dx> <dy>   key <KeyCode>   hold <KeyCode> <seconds>
//   hold <object path> <seconds> [<x> <y>]   wait <seconds>   show   quit
// (x, y): the point touched, in fractions of the object's bounds (0 0 its top left, 1 1 its bottom right; default its centre).
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
	public const string FirstScene = "Init";

	public static int Main(string[] args)
	{
		// With a file named as the first argument, commands come from that file. Otherwise they
		// come from standard input until it ends.
		TextReader commands = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		Boot();
		string line;
		while ((line = commands.ReadLine()) != null)
		{
			if (!Execute(line))
			{
				break;
			}
		}
		return 0;
	}

	public static void Boot()
	{
		// Scenes must be registered before the first scene is loaded by name. One frame then runs
		// so the loaded scene's objects start before any command.
		DLCServer.Start();
		Scenes.GameScenes.RegisterAll();
		Application.LoadLevel(FirstScene);
		EngineLoop.Frame();
	}

	// Runs one command line; false when the program should stop.
	public static bool Execute(string line)
	{
		string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and '#' lines are skipped without being echoed.
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return true;
		}
		Console.WriteLine("> " + line.Trim());
		switch (words[0])
		{
			case "wait":
				EngineLoop.Run(Number(words, 1));
				break;
			case "key":
				// The key is down for one frame and up for the next, so both the press and the
				// release are seen.
				Input.SetKey(Key(words), true);
				EngineLoop.Frame();
				Input.SetKey(Key(words), false);
				EngineLoop.Frame();
				break;
			case "hold":
				// A '/' in the second word marks an object path; otherwise the word is read as a
				// KeyCode name.
				if (words[1].Contains("/"))
				{
					Touch(words[1], Number(words, 2), Point(words, 3));
					break;
				}
				Input.SetKey(Key(words), true);
				EngineLoop.Run(Number(words, 2));
				Input.SetKey(Key(words), false);
				EngineLoop.Frame();
				break;
			case "drag":
				Touch(words[1], 0f, new Vector2(0.5f, 0.5f), new Vector2(Number(words, 2), Number(words, 3)));
				break;
			case "tap":
				Touch(words.Length > 1 ? words[1] : "", 0f, Point(words, 2));
				break;
			case "show":
				Console.Write(Show.Text());
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				break;
		}
		return true;
	}

	// A touch that begins on the object's screen bounds at point (fractions of them, x right, y down), stays for that
	// many seconds (0: a tap) and ends there, or moves by (dx, dy) screen pixels (x right, y down) over half a second
	// and ends there; once the GUI takes clicks again.
	static void Touch(string path, float seconds, Vector2 point, Vector2 drag = default(Vector2))
	{
		GUIEd_Object target = Show.Find(path);
		if (target == null)
		{
			Console.WriteLine("tap: no object " + path);
			return;
		}
		GUILayoutFacade layout = Facades<GUILayoutFacade>.Instance;
		// Waits at most 250 frames for the GUI to take clicks, then touches anyway.
		for (int i = 0; i < 250 && !(layout.isInteractive && layout.canClickButton); i++)
		{
			EngineLoop.Frame();
		}
		Rect bounds = target.screenBounds;
		Touch touch = new Touch();
		// Screen bounds have y down and touch positions have y up. With Screen.height 480,
		// bounds.y 100, height 40 and point y 0.5, the touch is at 480 - 120 = 360.
		touch.position = new Vector2(bounds.x + point.x * bounds.width, Screen.height - (bounds.y + point.y * bounds.height));
		touch.phase = TouchPhase.Began;
		Input.SetTouches(touch);
		EngineLoop.Frame();
		if (seconds > 0f)
		{
			touch.phase = TouchPhase.Stationary;
			Input.SetTouches(touch);
			EngineLoop.Run(seconds);
		}
		// The drag is cut into 25 equal moves, with dy flipped to y up: dx 100 moves 4 pixels a
		// frame.
		for (int i = 0; drag != Vector2.zero && i < 25; i++)
		{
			touch.phase = TouchPhase.Moved;
			touch.deltaPosition = new Vector2(drag.x, -drag.y) * (1f / 25f);
			touch.position += touch.deltaPosition;
			Input.SetTouches(touch);
			EngineLoop.Frame();
		}
		touch.phase = TouchPhase.Ended;
		Input.SetTouches(touch);
		EngineLoop.Frame();
		// No touch remains once the command ends.
		Input.SetTouches();
	}

	static KeyCode Key(string[] words)
	{
		// Case-insensitive; an unknown name throws.
		return (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
	}

	// the optional point (x, y) at words[index], in fractions of the object's bounds; its centre without one
	static Vector2 Point(string[] words, int index)
	{
		// Both x and y must be given; a lone x falls back to the centre.
		return words.Length > index + 1 ? new Vector2(Number(words, index), Number(words, index + 1)) : new Vector2(0.5f, 0.5f);
	}

	static float Number(string[] words, int index)
	{
		// Invariant culture, so "0.5" parses the same in every locale. A missing word throws.
		return float.Parse(words[index], CultureInfo.InvariantCulture);
	}
}
