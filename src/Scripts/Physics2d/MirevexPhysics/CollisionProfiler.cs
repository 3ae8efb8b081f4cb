// The game's own collision profiler: nested timed sections, logged when enabled.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Timed sections nest on a stack. EndSection closes the most recent one and logs it, indented two
/// spaces for each section still open. Timing happens regardless; only the log depends on
/// IsEnabled.
/// </summary>
public static class CollisionProfiler
{
	public static bool IsEnabled;

	struct Section
	{
		public string _name;
		public long _start;
	}

	static readonly Stack<Section> _sections = new Stack<Section>();

	public static void BeginSection(string name)
	{
		Section s;
		s._name = name;
		s._start = System.Diagnostics.Stopwatch.GetTimestamp();
		_sections.Push(s);
	}

	public static void EndSection()
	{
		// An EndSection with no open section does nothing.
		if (_sections.Count == 0) {
			return;
		}
		Section s = _sections.Pop();
		if (IsEnabled) {
			// Timestamp ticks are turned into milliseconds through the Stopwatch tick frequency.
			double ms = (System.Diagnostics.Stopwatch.GetTimestamp() - s._start) * 1000.0 / System.Diagnostics.Stopwatch.Frequency;
			Debug.Log("[CollisionProfiler] " + new string(' ', 2 * _sections.Count) + s._name + ": " + ms.ToString("F3") + " ms");
		}
	}
}
