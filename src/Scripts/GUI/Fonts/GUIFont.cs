/*
 * Reads a BMFont text description once, in the constructor, into glyph metrics, page file names
 * and common metrics, then lays text out in three steps that must run in order. CreateSpriteList
 * makes one sprite per character with its scaled advance, quad and UVs.
 * SeparateSpriteListIntoLines uses those advances to give each sprite a line number and a pen x.
 * FormatSpriteBlock uses the line numbers to place every line in a world rectangle. Without a
 * description the font keeps its defaults and has no glyphs, so CreateSpriteList adds no sprites.
 */
using System.Collections.Generic;
using UnityEngine;

// A bitmap font read from a FontSet's font description (BMFont text format: "info", "common", "page" and
// "char" lines of key=value pairs; "info distanceField=1" marks a distance field font) and its page
// textures; lays text out into GUIFontSpriteData for GUIObjectTextData.
public class GUIFont
{
	/// <summary>
	/// One "char" line in page pixels; page and channel name the texture and colour channel that
	/// hold it.
	/// </summary>
	private struct Glyph
	{
		public int x, y, width, height, xoffset, yoffset, xadvance;
		public byte page;
		public int channel;
	}

	private FontSet _fontSet;
	private Dictionary<int, Glyph> _glyphs = new Dictionary<int, Glyph>();
	private Dictionary<int, string> _pageFiles = new Dictionary<int, string>();

	private string _fontName = "";
	private bool _fontDistance;
	private float _lineHeight = 1.0f;
	private float _base = 1.0f;
	/// <summary>
	/// Parse keeps both page sizes at least 1, so the UV division in CreateSpriteList never divides
	/// by zero.
	/// </summary>
	private float _pageWidth = 1.0f;
	private float _pageHeight = 1.0f;
	private Rect _padding;

	public GUIFont(FontSet fontSet)
	{
		_fontSet = fontSet;

		if (fontSet.font == null)
		{
			Debug.LogError("GUIFont: font set [" + fontSet.name + "] has no font description");
			return;
		}

		Parse(fontSet.font.text);
		Debug.Log("GUIFont: [" + _fontName + "] with " + _glyphs.Count + " glyphs, line height " + _lineHeight);
	}

	#region Font properties

	public string _pFontName { get { return _fontName; } }
	public bool _pFontDistance { get { return _fontDistance; } }
	public float _pFontLineHeight { get { return _lineHeight; } }
	public float _pFontBase { get { return _base; } }
	public float _pFontSetScale { get { return _fontSet.scale; } }

	// x = left, y = top, width = right, height = bottom
	public Rect padding { get { return _padding; } }

	public float GetCharacterFontHeight(int charId)
	{
		Glyph glyph;
		// A character the font lacks is measured as a full line height.
		return _glyphs.TryGetValue(charId, out glyph) ? glyph.height : _lineHeight;
	}

	public Texture GetPageFromId(byte page)
	{
		string file;

		if (_pageFiles.TryGetValue(page, out file))
		{
			int dot = file.LastIndexOf('.');
			// A page file "font_0.png" is looked up as "font_0"; a name whose only dot is its
			// first character is used whole.
			Texture2D named = _fontSet.FindTexture(dot > 0 ? file.Substring(0, dot) : file);

			if (named != null)
			{
				return named;
			}
		}

		// Falls back to the FontSet texture at the page's index, or null when there is neither.
		return (_fontSet.textures != null && page < _fontSet.textures.Length) ? _fontSet.textures[page] : null;
	}

	#endregion

	#region Layout

	// One sprite per character ('\n' breaks the line; characters the font lacks show as '?').
	public void CreateSpriteList(string text, float scale, ref BetterList<GUIFontSpriteData> spriteList)
	{
		foreach (char c in text)
		{
			if (c == '\r')
			{
				// Skipping '\r' makes "\r\n" a single line break.
				continue;
			}

			Glyph glyph;
			bool lineBreak = (c == '\n');

			// A line break borrows the space glyph's page and metrics; a character missing along
			// with '?' adds no sprite.
			if (!_glyphs.TryGetValue(lineBreak ? ' ' : c, out glyph) && !_glyphs.TryGetValue('?', out glyph))
			{
				continue;
			}

			GUIFontSpriteData sprite = new GUIFontSpriteData();
			sprite._charId = c;
			sprite._pageNumber = glyph.page;
			sprite._channelNumber = glyph.channel;
			sprite._isLineBreak = lineBreak;
			sprite._advance = lineBreak ? 0.0f : glyph.xadvance * scale;
			// BMFont yoffset is measured downwards while world y is up: yoffset 5 at scale 2 puts
			// the quad's top 10 below the pen.
			sprite._quadCoOrds = new Rect(glyph.xoffset * scale, -glyph.yoffset * scale, glyph.width * scale, glyph.height * scale);
			// Flips the page's y: glyph.y 64 on a 256-high page gives a UV top of 0.75.
			sprite._uvCoOrds = new Rect(glyph.x / _pageWidth, 1.0f - glyph.y / _pageHeight, glyph.width / _pageWidth, glyph.height / _pageHeight);
			spriteList.Add(sprite);
		}
	}

	// Numbers the lines and sets each sprite's pen x in its line; with wordwrap, a line that would pass width
	// breaks after its last space (or before the character when a word is wider than the line).
	public void SeparateSpriteListIntoLines(ref BetterList<GUIFontSpriteData> spriteList, float width, float scale, float lineheight, bool wordwrap)
	{
		int line = 1;
		float x = 0.0f;
		int lineStart = 0;
		int lastSpace = -1;

		for (int i = 0; i < spriteList.Count; ++i)
		{
			GUIFontSpriteData sprite = spriteList[i];
			// Whitespace never starts a wrap, so trailing spaces may run past width.
			bool whitespace = char.IsWhiteSpace((char)sprite._charId);

			if (sprite._isLineBreak)
			{
				sprite._lineNumber = line;
				sprite._lineX = x;
				++line;
				x = 0.0f;
				lineStart = i + 1;
				lastSpace = -1;
				continue;
			}

			// i > lineStart keeps at least one character on each line, so a glyph wider than width
			// is still placed.
			if (wordwrap && !whitespace && i > lineStart && x + sprite._advance > width)
			{
				++line;
				x = 0.0f;

				if (lastSpace >= lineStart)
				{
					// Moves the word after the last space to the new line; the space stays on the
					// old one. Width 4, advances 1: in "ab cd", 'd' would end at 5, so 'c' moves
					// to x 0 and 'd' follows at x 1.
					for (int j = lastSpace + 1; j < i; ++j)
					{
						spriteList[j]._lineNumber = line;
						spriteList[j]._lineX = x;
						x += spriteList[j]._advance;
					}

					lineStart = lastSpace + 1;
				}
				else
				{
					// With no space on the line, the break falls just before this character.
					lineStart = i;
				}

				lastSpace = -1;
			}

			sprite._lineNumber = line;
			sprite._lineX = x;
			x += sprite._advance;

			if (whitespace)
			{
				lastSpace = i;
			}
		}
	}

	// Places the lines in worldRect (GUI world space, (x, y) its top left, y up) by alignment and anchor.
	public void FormatSpriteBlock(BetterList<GUIFontSpriteData> spriteList, Rect worldRect, GUIObjectTextData.Alignment alignment, GUIObjectTextData.Anchor anchor, float scale, float lineheight, out float xstart, out float ystart, out float sentencewidth)
	{
		// scale sizes the font's line height; lineheight is a further multiplier.
		float lineHeight = _lineHeight * scale * lineheight;
		int lines = 0;
		Dictionary<int, float> lineWidths = new Dictionary<int, float>();

		foreach (GUIFontSpriteData sprite in spriteList)
		{
			lines = Mathf.Max(lines, sprite._lineNumber);

			// Whitespace adds no width, so trailing spaces do not shift aligned lines; a line
			// break still registers its line.
			float right = char.IsWhiteSpace((char)sprite._charId) ? 0.0f : sprite._lineX + sprite._advance;
			float known;
			lineWidths.TryGetValue(sprite._lineNumber, out known);
			lineWidths[sprite._lineNumber] = Mathf.Max(known, right);
		}

		// The highest line number counts the lines; an empty list gives zero height.
		float blockHeight = lines * lineHeight;
		float top = worldRect.y;

		switch (anchor)
		{
			case GUIObjectTextData.Anchor.CENTRE:
				// Y is up, so anchoring moves the top down: a rectangle 100 high with two 20-high
				// lines gets its top 30 lower. Other anchors keep the rectangle's top.
				top -= (worldRect.height - blockHeight) * 0.5f;
				break;
			case GUIObjectTextData.Anchor.BOTTOM:
				top -= worldRect.height - blockHeight;
				break;
		}

		// Values returned when the list is empty.
		xstart = worldRect.x;
		ystart = top;
		sentencewidth = 0.0f;

		foreach (GUIFontSpriteData sprite in spriteList)
		{
			float lineWidth = lineWidths[sprite._lineNumber];
			float left = worldRect.x;

			switch (alignment)
			{
				case GUIObjectTextData.Alignment.CENTRE:
					left += (worldRect.width - lineWidth) * 0.5f;
					break;
				case GUIObjectTextData.Alignment.RIGHT:
					left += worldRect.width - lineWidth;
					break;
			}

			if (sprite._lineNumber == 1)
			{
				xstart = left;
			}

			sentencewidth = Mathf.Max(sentencewidth, lineWidth);
			// Each line sits one lineHeight below the one before it.
			sprite._worldCoOrds = new Vector2(left + sprite._lineX, top - (sprite._lineNumber - 1) * lineHeight);
		}
	}

	#endregion

	#region Parsing

	private void Parse(string description)
	{
		foreach (string rawLine in description.Split('\n'))
		{
			// Trim also removes the '\r' of Windows line ends.
			string line = rawLine.Trim();
			int space = line.IndexOf(' ');

			// Blank lines and lines with no values are skipped.
			if (space <= 0)
			{
				continue;
			}

			string tag = line.Substring(0, space);
			Dictionary<string, string> values = ParseValues(line.Substring(space + 1));

			switch (tag)
			{
				case "info":
					_fontName = Value(values, "face", "");
					// Any nonzero distanceField marks a distance field font; a missing key counts
					// as 0.
					_fontDistance = Number(values, "distanceField") != 0;
					_padding = ParsePadding(Value(values, "padding", "0,0,0,0"));
					break;

				case "common":
					_lineHeight = Number(values, "lineHeight");
					_base = Number(values, "base");
					// A missing or zero scaleW becomes 1.
					_pageWidth = Mathf.Max(1, Number(values, "scaleW"));
					_pageHeight = Mathf.Max(1, Number(values, "scaleH"));
					break;

				case "page":
					_pageFiles[Number(values, "id")] = Value(values, "file", "");
					break;

				case "char":
					Glyph glyph = new Glyph();
					glyph.x = Number(values, "x");
					glyph.y = Number(values, "y");
					glyph.width = Number(values, "width");
					glyph.height = Number(values, "height");
					glyph.xoffset = Number(values, "xoffset");
					glyph.yoffset = Number(values, "yoffset");
					glyph.xadvance = Number(values, "xadvance");
					// The int is cast to byte, keeping only its low eight bits.
					glyph.page = (byte)Number(values, "page");
					glyph.channel = Number(values, "chnl");
					// A later "char" line with the same id replaces the earlier glyph.
					_glyphs[Number(values, "id")] = glyph;
					break;
			}
		}
	}

	// key=value pairs; values may be quoted and hold spaces
	private static Dictionary<string, string> ParseValues(string text)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		int i = 0;

		while (i < text.Length)
		{
			while (i < text.Length && text[i] == ' ')
			{
				++i;
			}

			// The key runs from the current position up to the next '='.
			int equals = text.IndexOf('=', i);

			if (equals < 0)
			{
				break;
			}

			string key = text.Substring(i, equals - i).Trim();
			int end;
			string value;

			if (equals + 1 < text.Length && text[equals + 1] == '"')
			{
				// A quoted value runs to the closing quote, or to the end of the text when there
				// is none: face="Open Sans" size=32 gives face Open Sans; ++end steps past the
				// quote.
				end = text.IndexOf('"', equals + 2);
				end = (end < 0) ? text.Length : end;
				value = text.Substring(equals + 2, end - equals - 2);
				++end;
			}
			else
			{
				end = text.IndexOf(' ', equals + 1);
				end = (end < 0) ? text.Length : end;
				value = text.Substring(equals + 1, end - equals - 1);
			}

			values[key] = value;
			i = end;
		}

		return values;
	}

	private static string Value(Dictionary<string, string> values, string key, string fallback)
	{
		string value;
		return values.TryGetValue(key, out value) ? value : fallback;
	}

	private static int Number(Dictionary<string, string> values, string key)
	{
		int number;
		// A missing or non-numeric value reads as 0.
		return int.TryParse(Value(values, key, "0"), out number) ? number : 0;
	}

	// BMFont order: up, right, down, left
	private static Rect ParsePadding(string text)
	{
		string[] parts = text.Split(',');
		int[] p = new int[4];

		for (int i = 0; i < 4 && i < parts.Length; ++i)
		{
			int.TryParse(parts[i], out p[i]);
		}

		// Reorders up, right, down, left into left, top, right, bottom: "1,2,3,4" becomes Rect(4,
		// 1, 2, 3); missing parts stay 0.
		return new Rect(p[3], p[0], p[1], p[2]);
	}

	#endregion
}
