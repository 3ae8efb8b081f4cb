using UnityEngine;

// One character of a text block as GUIFont lays it out: its glyph in the page texture, its quad, its line
// and its pen position in GUI world space (GUIObjectTextData fills in the screen rectangles).
public class GUIFontSpriteData
{
	public int _charId;
	public byte _pageNumber;
	public int _channelNumber;
	public int _lineNumber;			// from 1

	public Rect _uvCoOrds;			// x, y = top left in the page (y up), size in page fractions
	public Rect _quadCoOrds;		// offset of the quad's top left from the pen position, and its size
	public Vector2 _worldCoOrds;	// pen position: left of the character, top of its line

	public Rect _glyphRectScreen;
	public Rect _glyphRectWorld;

	internal float _advance;		// how far the pen moves after this character
	internal float _lineX;			// pen x from the start of its line
	internal bool _isLineBreak;
}
