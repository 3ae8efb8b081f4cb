using System;
using System.Collections.Generic;

// Shared looks of the GUI: the text outlines stacked under every text (none unless some are set).
[Serializable]
public class GUIEd_Styles
{
	public interface IOutlineList
	{
		GUIEd_Object.TextOutline GetOutline(int index);
		int OutlineCount { get; }
	}

	[Serializable]
	public class OutlineList : IOutlineList
	{
		public GUIEd_Object.TextOutline[] outlines = new GUIEd_Object.TextOutline[0];

		public int OutlineCount { get { return outlines.Length; } }

		// null past either end
		public GUIEd_Object.TextOutline GetOutline(int index)
		{
			return (index >= 0 && index < outlines.Length) ? outlines[index] : null;
		}

		// drops empty entries
		public void Refresh()
		{
			List<GUIEd_Object.TextOutline> kept = new List<GUIEd_Object.TextOutline>();

			foreach (GUIEd_Object.TextOutline outline in outlines)
			{
				if (outline != null)
				{
					kept.Add(outline);
				}
			}

			outlines = kept.ToArray();
		}
	}

	public OutlineList outlines = new OutlineList();
}
