// What a person would see, as text: the `show` command.
using System.Text;
using UnityEngine;

public static class Show
{
	public static string Text()
	{
		StringBuilder text = new StringBuilder();
		text.AppendLine("scene: " + Application.loadedLevelName + ", time " + Time.realtimeSinceStartup.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + " s");
		return text.ToString();
	}
}
