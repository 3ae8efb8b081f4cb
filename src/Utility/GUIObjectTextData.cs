/*
 * Builds and maintains the mesh for one GUI object's text. It resolves the displayed string
 * through localisation, lays it out as glyph sprites with the object's font, and writes their
 * quads, UVs, channel data and optional vertex colours into a child GameObject's mesh with a
 * distance-field material. Text outlines form a chain: the main instance (outline index -1) owns a
 * child instance for outline 0, which owns one for outline 1, and so on, each with its own
 * GameObject and one depth unit apart. Changes arrive through OnChange as bit flags; a later
 * Refresh reads them and picks a full rebuild, a refit or a re-rotation, then forwards the call
 * down the outline chain.
 */
using UnityEngine;



using System;
using System.Linq;

/// <summary>
/// One instance draws either the object's main text (outline index -1) or a single outline layer of
/// it.
/// </summary>
public class GUIObjectTextData {

    public enum Alignment {
        LEFT,
		CENTRE,
		RIGHT
	};
	
	public enum Anchor {
		TOP,
		CENTRE,
		BOTTOM
	};
	
	/// <summary>
	/// Read by RefreshFitting: KEEP leaves scale at 1, FIT_SMALLER only shrinks, FIT_LARGER only
	/// grows, and FIT_ALWAYS scales either way to fit the object's rect.
	/// </summary>
	public enum Fitting {
		KEEP,
		FIT_SMALLER,
		FIT_LARGER,
		FIT_ALWAYS
	};
	
	/// <summary>
	/// Bits are combined in _guiTextFlags. OnChange sets them, RefreshImpl decides what to rebuild
	/// from them, and Refresh clears them all after it runs.
	/// </summary>
	[System.Flags()]
	private enum GUITextFlags
	{
		RefreshRequested	= 1,
		IsRefreshing		= 2,
		ForceFullRefresh	= 4,
		RefreshSprites		= 8,
		RefreshFormat		= 16,
		RefreshSize			= 32,
		RefreshFitting		= 64,
		RefreshRotation		= 128,
		ShouldRefresh		= RefreshRequested
	}
	
	// Internal Members
	private GUIObjectTextData.GUITextFlags _guiTextFlags;
	
	/// <summary>
	/// Looked up again by font pack name on every full rebuild and set to null by Deinitialise.
	/// </summary>
	internal GUIFont				_font;
	/// <summary>
	/// Child of the parent object, named "text" or "outlineN"; ValidateGameObject finds it by that
	/// name or creates it.
	/// </summary>
	internal GameObject				_textGameObject		= null;
	
	private GUIEd_Object			_parentGuiObject	= null;
	
    /// <summary>
    /// Set during each full rebuild, depending on whether the object has a clip area.
    /// </summary>
    internal string				_shaderName			= null;
    /// <summary>
    /// One entry per glyph of the localised string, whitespace included. It is kept and cleared
    /// between rebuilds, and is null before the first build and after Deinitialise, which is why
    /// the accessors check for null.
    /// </summary>
    private BetterList<GUIFontSpriteData> _spriteData = null;
    
    /// <summary>
    /// Screen-space copy of _worldTextBounds, recomputed in RefreshFitting and compared against the
    /// object's rect to choose a fit scale.
    /// </summary>
    internal Rect 				_textBounds;
	/// <summary>
	/// Min/max of the glyph corners from the last rebuild, with y moved to the top edge.
	/// </summary>
	internal Rect 				_worldTextBounds;
	
	/// <summary>
	/// Together these mark the vertical band per glyph inside which the vertex colour gradient
	/// runs; CreateGlyphSegments cuts glyphs at its edges.
	/// </summary>
	internal float				_baseline;
	internal float				_baseHeight;
	
    private Texture2D			_bakedText = null;
	
	private bool 				_active;
	/// <summary>
	/// Becomes true once MakeMaterialUnique has given the renderer its own material copy; every
	/// full rebuild resets it.
	/// </summary>
	private	bool				_materialIsUnique;
	
	/// <summary>
	/// Filled lazily by GetLocalisedText and kept for later lookups.
	/// </summary>
	public LocalisationNode		_locNode;
	
	private bool 				_ignoreLocalisation;
	
	/// <summary>
	/// Next layer in the outline chain, or null when this layer is the last one.
	/// </summary>
	private GUIObjectTextData	_outline;
	private Material			_textMaterial;
	
	/// <summary>
	/// -1 for the main text, otherwise the index of this layer's entry in the parent's outline
	/// list.
	/// </summary>
	private int					_outlineIndex;

    /// <summary>
    /// Build buffers filled during CreateInGameTextBlock. They are copied into the mesh and then
    /// released, so they are only valid during a rebuild.
    /// </summary>
    private BetterList<UnityEngine.Vector3> _verts;
    private BetterList<UnityEngine.Vector2> _uvs;
    private BetterList<UnityEngine.Vector2> _uvs2;
    private BetterList<int> _triangles;
    private BetterList<UnityEngine.Color> _colors;

	/// <summary>
	/// Both advance by 4 for each quad segment; triangleIndex is the first vertex that the next
	/// segment's six indices refer to.
	/// </summary>
	private int triangleIndex = 0;
    private int vertexIndex = 0;

    /// <summary>
    /// Set per glyph in CreateInGameTextBlock and read by the segment builders, so it must be
    /// assigned before CreateGlyphSegments is called.
    /// </summary>
    private bool _hideCurrentChar = false;

    /// <summary>
    /// Builds no geometry; Initialise must be called before the instance draws anything.
    /// </summary>
    internal GUIObjectTextData(GUIEd_Object parentObj = null, int outline = -1) {
        _parentGuiObject = parentObj;
		_shaderName = null;
		_font = null;
		_active = true;
        _spriteData = null;
		_materialIsUnique = false;
		_outlineIndex = outline;
    }

	/// <summary>
	/// The value is passed down the outline chain so every layer shows the same string.
	/// </summary>
	public bool IgnoreLocalisation
	{
		get { return _ignoreLocalisation; }
		set 
		{
			_ignoreLocalisation = value;
			
			if(_outline!=null)
				_outline.IgnoreLocalisation = value;
		}
	}
	
	/// <summary>
	/// Recurses into the outline chain so all layers show or hide together.
	/// </summary>
	public void EnableRenderer(bool value)
	{
		if(_textGameObject != null)
			_textGameObject.renderer.enabled = value;
			
		if(_outline!=null)
			_outline.EnableRenderer(value);			
	}
	
	/// <summary>
	/// Goes through colorInShader, so setting the alpha also gives the renderer its own material.
	/// </summary>
	public float alphaInShader
	{
		set {
			Color col = colorInShader;
			col.a = value;
			colorInShader = col;
		}
		get { return colorInShader.a; }
	}
	
	/// <summary>
	/// The setter makes the material unique first, so the tint affects only this text; without a
	/// GameObject or renderer it does nothing.
	/// </summary>
	public Color colorInShader
	{
		set {
            MakeMaterialUnique();
            if(_textMaterial != null && _textMaterial.HasProperty("_Color"))
				_textMaterial.color = value;
		}
		// _textMaterial is set only by MakeMaterialUnique and is nulled on each rebuild, so
		// reading before a setter has run since the last rebuild logs an error and returns white.
		get {
			if(_textMaterial == null)
			{
				Debug.LogError(_parentGuiObject.textid + ": has no material");
				
				return Color.white;
			}
			
			if(_textMaterial.HasProperty("_Color"))
				return _textMaterial.color;
			else
				Debug.LogError(_parentGuiObject.textid + ": material has no color");
			
			return Color.white;				
		}
	}
	
	/// <summary>
	/// Returns early when already unique, or when there is no GameObject or renderer yet.
	/// </summary>
	private void MakeMaterialUnique()
	{
		if (_materialIsUnique) {
			return;
		}
		if (_textGameObject == null) {
			return;
		}
		var meshRenderer = _textGameObject.GetComponent<MeshRenderer>();
		if (meshRenderer == null) {
			return;
		}
		
		// Renderer.material hands back an instance copy; assigning it as the shared material keeps
		// this renderer on that copy from then on.
		_textMaterial = meshRenderer.material;
		meshRenderer.sharedMaterial = _textMaterial;
		_materialIsUnique = true; // break the caching mechanism for the shared material
	}
	
	/// <summary>
	/// Pass-through reads of the parent object's text settings.
	/// </summary>
	public Alignment alignment { get{ return _parentGuiObject.textalign; } }
	public Anchor anchor { get{ return _parentGuiObject.textanchor;} }
	public Fitting fitting { get{return _parentGuiObject.textfitting;} }
	
	~GUIObjectTextData () {
	}

	/// <summary>
	/// Returns false without a parent object, or when the text block cannot be built.
	/// </summary>
	internal bool Initialise() {
		if (_parentGuiObject == null) {
			return false;
        }
        
        // Builds the outline chain first; the depth property reads the child layer's depth, so the
        // child must exist before this layer positions its mesh.
        RefreshOutline();
		if (CreateInGameTextBlock()) {
			return true;
		}
		Debug.LogWarning("CreateInGameTextBlock failed");
		return false;
	}
	
	/// <summary>
	/// Tears down this layer's mesh, materials and GameObject, then the outline chain. Initialise
	/// must run again before the instance can draw.
	/// </summary>
	public void Deinitialise() {
		EnableRenderer(false);
        if (_textGameObject != null)
        {
            var filter = _textGameObject.GetComponent<MeshFilter>();
			explitlyDestroyOldMesh(filter);
			
			var renderer = _textGameObject.GetComponent<MeshRenderer>();
			explicitlyDestroyMaterials(renderer);
		}
		_font = null;
        Extensions.hardDestroyGameObject(ref _textGameObject);
		if (_spriteData != null) {
			_spriteData.Clear();
			_spriteData = new BetterList<GUIFontSpriteData>();
			_spriteData = null;
		}
        _textMaterial = null;
        
        if(_outline != null) {
			ClearOutline();
		}
	}
	
	/// <summary>
	/// Uses the parent object's ApplyTransformPosition, not the private one below.
	/// </summary>
	public Rect TextBounds {
		get { return _parentGuiObject.ApplyTransformPosition( _textBounds ); }
	}
	
    /// <summary>
    /// Records what changed; the work waits for the next Refresh.
    /// </summary>
    internal void OnChange(GUIEd_Object.ChangeFlag changeFlag) {
		// Flag up the request, we'll refresh on update if necessary.
		SetFlag(GUITextFlags.RefreshRequested, true);
		
		// Scale or global changes force a full rebuild; Position and TextEdge also lead to a full
		// rebuild in RefreshImpl, while TextRotation only re-rotates.
		if ((changeFlag == GUIEd_Object.ChangeFlag.All) || changeFlag == GUIEd_Object.ChangeFlag.TextScale)
		{
			SetFlag(GUITextFlags.ForceFullRefresh, true); // crazy stuff happening? just regenerate the whole thing.
		}
		else if (changeFlag == GUIEd_Object.ChangeFlag.TextRotation )
		{
			SetFlag(GUITextFlags.RefreshRotation, true);
		}
		else if (changeFlag == GUIEd_Object.ChangeFlag.Position)
		{
			SetFlag(GUITextFlags.RefreshFormat, true);
		}
		else if (changeFlag == GUIEd_Object.ChangeFlag.TextEdge)
		{
			SetFlag(GUITextFlags.RefreshSprites, true);
		}
		else if (changeFlag == GUIEd_Object.ChangeFlag.TextOutlines)
		{
			// The outline chain is rebuilt at once rather than flagged, so the forwarded OnChange
			// below reaches any layer created here.
			RefreshOutline();
		}
        else
        {
            SetFlag(GUITextFlags.RefreshSprites, true);
        }

		if(_outline != null)
		{
			_outline.OnChange(changeFlag);
		}
	}
	
	/// <summary>
	/// Rects here are y-down, so the transform's y is subtracted. Example: rect (10, 20) with
	/// transform at (5, 3) becomes (15, 17).
	/// </summary>
	private Rect ApplyTransformPosition(Rect r)
	{
        Vector3 transformPos = _parentGuiObject.transform.position;
		r.x = r.x + transformPos.x;
        r.y = r.y - transformPos.y;
		return r;
	}
	
	/// <summary>
	/// For Editor debug display
	/// </summary>
	/// <param name='guiCamera'></param>
	public void OnDrawGizmos(Camera guiCamera)
	{
		// For each non-whitespace glyph, draws two magenta rects: the full glyph rect, and the
		// same rect moved and resized by the font padding scaled by GetScale.
		float scale = GetScale();

        foreach (GUIFontSpriteData spriteInfo in _spriteData)
        {
            if (Char.IsWhiteSpace((char)spriteInfo._charId))
            {
                continue;
            }

        	// full sprite
            var r = this.ApplyTransformPosition(spriteInfo._glyphRectScreen);
            GUIEd_Object.NormalizeRect( r, ref r, ScreenSpace.TLOrigin);
        	GUIEd_Screen.DrawGizmos(guiCamera, r, Color.magenta, GUIEd_Screen.EditorDrawStyle.Text);

			// edge region plus padding
        	r = spriteInfo._glyphRectScreen;
        	// Padding is in font units, hence the multiplication by the current scale.
        	r.x += _font.padding.x*scale;
			r.y -= _font.padding.y*scale;
			r.width  -= (_font.padding.x + _font.padding.width)  * scale;
			r.height += (_font.padding.y + _font.padding.height) * scale;
			r = this.ApplyTransformPosition(r);
            GUIEd_Object.NormalizeRect( r, ref r, ScreenSpace.TLOrigin);
        	GUIEd_Screen.DrawGizmos(guiCamera, r, Color.magenta, GUIEd_Screen.EditorDrawStyle.Text);
		}
	}

    /// <summary>
    /// Counts every sprite, including whitespace and characters hidden by textMaxChars.
    /// </summary>
    public int textLength { get { return (this._spriteData == null) ? 0 : this._spriteData.Count; } }
    /// <summary>
    /// Returns the top-left of a glyph's world rect, offset by the object's transform, or zero when
    /// there is no text.
    /// </summary>
    public UnityEngine.Vector2 GetCharacterPosition(int index)
    {
        if (this._spriteData == null || this._spriteData.Count == 0)
        {
            return UnityEngine.Vector2.zero;
        }
        // Out-of-range indices clamp instead of throwing: with 4 glyphs, index 10 reads glyph 3
        // and -2 reads glyph 0.
        index = UnityEngine.Mathf.Clamp(index, 0, this._spriteData.Count - 1);
        Rect glyph = this.ApplyTransformPosition(this._spriteData[index]._glyphRectWorld);
        return new UnityEngine.Vector2(glyph.x, glyph.y);
    }

    /// <summary>
    /// Width of the clamped glyph's world rect, truncated to an int.
    /// </summary>
    public int GetCharacterWidth(int index)
    {
        if (this._spriteData == null || this._spriteData.Count == 0)
        {
            return 0;
        }
        index = UnityEngine.Mathf.Clamp(index, 0, this._spriteData.Count - 1);
        return (int)this._spriteData[index]._glyphRectWorld.width;
    }
	
	/// <summary>
	/// Returns whether this layer rebuilt anything; the outline's result is not included.
	/// </summary>
	public bool Refresh(bool force = false)
	{
		var result = false;
        if (force) {
			SetFlag(GUIObjectTextData.GUITextFlags.ForceFullRefresh, true);
		}
		// Does nothing unless a change was recorded or force is set; every flag is cleared after
		// the work, so one Refresh consumes all pending changes.
		if(CheckFlag(GUITextFlags.RefreshRequested) || force) {
			result = RefreshImpl();
			SetFlag(GUITextFlags.RefreshRequested, false);
			SetFlag(GUITextFlags.ForceFullRefresh, false);
			SetFlag(GUITextFlags.RefreshFormat, false);
			SetFlag(GUITextFlags.RefreshSprites, false);
			SetFlag(GUITextFlags.RefreshSize, false);
			SetFlag(GUITextFlags.RefreshFitting, false);
			SetFlag(GUITextFlags.RefreshRotation, false);
		}
		// The outline is refreshed even when this layer had nothing to do, since OnChange flagged
		// it separately.
		if(_outline != null)
			_outline.Refresh(force);
        return result;
    }
    
	
	/// <summary>
	/// Only one kind of work runs per call, in this priority: full rebuild, then refit, then
	/// re-rotate. A full rebuild already refits and rotates.
	/// </summary>
	private bool RefreshImpl()
	{
        bool rebuilt = false;
        SetFlag(GUITextFlags.IsRefreshing, true);
        if (CheckFlag(GUITextFlags.RefreshSprites) || CheckFlag(GUITextFlags.RefreshFormat) || CheckFlag(GUITextFlags.RefreshSize) || CheckFlag(GUITextFlags.ForceFullRefresh))
        {
            CreateInGameTextBlock();
            rebuilt = true;
        }
        else if (CheckFlag(GUITextFlags.RefreshFitting))
        {
            RefreshFitting();
            rebuilt = true;
        }
        else if (CheckFlag(GUITextFlags.RefreshRotation))
        {
            RefreshRotation();
            rebuilt = true;
        }
        
        SetFlag(GUITextFlags.IsRefreshing, false);
        return rebuilt;
		
	}


	#region Localisation

	/// <summary>
	/// Every failure falls back to the raw textid, so the method always returns a string.
	/// </summary>
	public string GetLocalisedText()
	{
		// Ignoring localisation shows the textid itself as the text.
		if(_ignoreLocalisation)
			return _parentGuiObject.textid;
		
		// Resolved only on the first call that finds the facade; after that, the cached node is
		// used even if the localisation root changes.
		if( _locNode == null )
		{
			_locNode = Facades<LocalisationFacade>.Instance;	
			
			if(_locNode==null)				
				return _parentGuiObject.textid;
			
			// Locate localisation root
			string localisationRoot = this._parentGuiObject.screen.localisationRoot;
			// A non-empty custom root on the object takes priority over the screen's root.
			if ((this._parentGuiObject.customLocalisationRoot != null) && (this._parentGuiObject.customLocalisationRoot != string.Empty))
				localisationRoot = this._parentGuiObject.customLocalisationRoot;
			
			// Null, empty or "root" keep the facade's top node; any other value selects a
			// sub-node, which may be null.
			if( localisationRoot != null && localisationRoot != string.Empty && localisationRoot != "root" )
				_locNode = _locNode.GetNode(localisationRoot);
						
			if( _locNode == null )
				return _parentGuiObject.textid;
		}
		
		string locString = _locNode.GetString(_parentGuiObject.textid);
		
		if( locString == null )
			return _parentGuiObject.textid;
		
		// Tokens are substituted only when PointsAndUpgrades has an instance; otherwise they stay
		// in the text as written.
		if( locString.Contains("[CREDIT_TIME]") && PointsAndUpgrades.Instance != null)
		{
			float secs = PointsAndUpgrades.Instance.replenishTimeRemaining;
			locString = locString.Replace("[CREDIT_TIME]",secs.AsTime());
		}
		
		if( locString.Contains("[CREDIT_CAP]") && PointsAndUpgrades.Instance != null)
		{
			locString = locString.Replace("[CREDIT_CAP]",PointsAndUpgrades.Instance.creditCap.ToString());
		}
		
		// Shows the cap plus one: with creditCap 5 the token becomes "6".
		if( locString.Contains("[CREDIT_CAPNEW]") && PointsAndUpgrades.Instance != null)
		{
            locString = locString.Replace("[CREDIT_CAPNEW]", (PointsAndUpgrades.Instance.creditCap + 1).ToString());
		}
		
		return locString;
	}
	
	#endregion
	
	/// <summary>
	/// Each layer sits one unit below its child layer, and the last layer uses the parent's
	/// inverseDepth. With two outlines: outline 1 at D, outline 0 at D-1, main text at D-2.
	/// </summary>
	private float depth
	{
		get
		{
			if(_outline == null)
				return _parentGuiObject.inverseDepth;
			else
				return _outline.depth-1;
		}
	}
	
	/// <summary>
	/// Per-build values shared by the glyph methods: offsets that place the text in its box, the
	/// glyph scale, the signed line height and the outline list.
	/// </summary>
	internal class GlyphCreateData {
		public Vector3 rootOffset = Vector3.zero;
		public Vector3 charOffset = Vector3.zero;
		public float scale;
        public float lineHeight;
        public GUIEd_Styles.IOutlineList outlines;
	}
	
	/// <summary>
	/// Example: set scale 0.01 with textscale 0.5 gives 0.005; as a percentage on a 768-high screen
	/// it gives 0.01 × 0.5 × 768 = 3.84.
	/// </summary>
	private float GetScale()
	{
		if(_parentGuiObject.textscaleAsPercentage)
			return (_font._pFontSetScale * _parentGuiObject.textscale * _parentGuiObject.screenBounds.height);
		else
			return (_font._pFontSetScale * _parentGuiObject.textscale);
	}
	

    /// <summary>
    /// Full rebuild of this layer: fetch the font, localise, lay out sprites, build quads, upload
    /// the mesh, refit, rotate and assign the material. Returns whether the text GameObject exists,
    /// or false on font or page errors.
    /// </summary>
    bool CreateInGameTextBlock()
    {
        if (_parentGuiObject == null)
        {
            Debug.LogError("#0");
            return false;
        }

        if (_parentGuiObject.fontPack == null)
        {
            Debug.LogError(_parentGuiObject.screen.name + " - " + _parentGuiObject.path + " font pack is null");
            return false;
        }

        _font = Facades<GUILayoutFacade>.Instance.GetFont(_parentGuiObject.fontPack.name);
        if (_font == null)
        {
            Debug.LogError(_parentGuiObject.screen.name + " - " + _parentGuiObject.name + " - " + _parentGuiObject.fontPack.name);
            return false;
        }

        // font translate fix
        float halfScreenWidth = Facades<GUILayoutFacade>.Instance.ScreenWidth * 0.5f;
        float halfScreenHeight = Facades<GUILayoutFacade>.Instance.ScreenHeight * 0.5f;

        MeshFilter meshFilter;
        MeshRenderer meshRenderer;
        // Each layer needs its own child name, or two layers would find and overwrite the same
        // GameObject.
        var baseName = "text";
        if (_outlineIndex > -1)
        {
            baseName = "outline" + _outlineIndex;
        }
        // Leaves _textGameObject set and returns its mesh filter and renderer, creating the child
        // if needed.
        ValidateGameObject(baseName, _parentGuiObject.gameObject, out meshFilter, out meshRenderer);

        var worldRect = _parentGuiObject.GetWorldSpaceRect();
        if (_spriteData == null)
        {
            _spriteData = new BetterList<GUIFontSpriteData>();
        }
        GlyphCreateData data = new GlyphCreateData();


        // Localise
        var locString = GetLocalisedText();

        // move to padding to keep the centering
        data.scale = GetScale();
        // Layout is done by the font: it builds sprites from the string, splits them into lines
        // for the rect width, then reports start offsets for the chosen alignment and anchor.
        float xstart, ystart, sentencewidth;
        // Cleared first because CreateSpriteList adds to the list passed by ref.
        _spriteData.Clear();
        _font.CreateSpriteList(locString, data.scale, ref _spriteData);
        _font.SeparateSpriteListIntoLines(ref _spriteData, worldRect.width, data.scale, _parentGuiObject.lineheight, _parentGuiObject.wordwrap);

        int lineNumber = 1;
        _font.FormatSpriteBlock(_spriteData, worldRect, _parentGuiObject.textalign, _parentGuiObject.textanchor, data.scale, _parentGuiObject.lineheight, out xstart, out ystart, out sentencewidth);

        int charNumber = 0;
        _hideCurrentChar = false;

        // Line height in world units; the anchor switch below makes it negative because lines run
        // downward.
        data.lineHeight = _font._pFontLineHeight * data.scale * _parentGuiObject.lineheight;

        // Moves the text root to the box's left edge, centre or right edge; centred and
        // right-aligned text also shift each glyph by part of the font padding.
        switch (_parentGuiObject.textalign)
        {
            case Alignment.CENTRE:
                data.rootOffset.x = worldRect.width/2;
                data.charOffset.x = _font.padding.x/2 ;
                break;
            case Alignment.LEFT:
                data.rootOffset.x = 0;
                break;
            case Alignment.RIGHT:
                data.rootOffset.x = worldRect.width;
                data.charOffset.x = _font.padding.x;
                break;
        }

        // Vertical root offset per anchor: TOP uses twice the top padding, BOTTOM the box height
        // below that, CENTRE half the box height down.
        switch (_parentGuiObject.textanchor)
        {
            case Anchor.BOTTOM:
                data.rootOffset.y = -worldRect.height + _font.padding.y * 2;
                data.lineHeight = -data.lineHeight;
                _baseline += ystart;
                break;
            case Anchor.TOP:
                data.rootOffset.y = _font.padding.y * 2;
                data.lineHeight = -data.lineHeight;
                break;
            case Anchor.CENTRE:
                data.rootOffset.y = -worldRect.height / 2;
                data.lineHeight = -data.lineHeight;
                _baseline -= sentencewidth;
                break;
        }

        // Puts the GameObject at the box origin plus the offsets, at this layer's depth; glyph
        // vertices are then built relative to it.
        _textGameObject.transform.position = new Vector3(worldRect.x, worldRect.y, this.depth) + data.rootOffset;

        // Example: font base 40 at scale 0.1 gives a baseline of 4.
        _baseline = _font._pFontBase * data.scale;
        _baseHeight = (_font.GetCharacterFontHeight(65 /* capital 'A' */) - _font.padding.y * 2) * data.scale;

        // The band height is scaled by gradientScale (negative clamps to 0) and the baseline moved
        // so the band stays centred. Example: baseHeight 4 with gradientScale 0.5 becomes 2, and
        // the baseline moves from 4 to 3.
        float baseHeightBeforeEdgeScale = _baseHeight;
        float heightBias = Mathf.Max(0f, _parentGuiObject.gradientScale);
        _baseHeight = _baseHeight * heightBias;
        float halfHeightChange = (_baseHeight * 0.5f);
        _baseline -= (baseHeightBeforeEdgeScale * 0.5f - (halfHeightChange));

        // world space absolute location
        float minx = float.MaxValue;
        // Start at opposite extremes so the first glyph's corners replace them.
        float maxx = float.MinValue;
        float miny = float.MaxValue;
        float maxy = float.MinValue;
        float centre = 0;

        var screenBounds = _parentGuiObject.screenBounds;
        _textMaterial = null;
        _materialIsUnique = false;

        // For objects whose name starts with "[BAKED]", the mesh is cleared below but no geometry
        // is written into it.
        bool bakeit = this._parentGuiObject.name.StartsWith("[BAKED]");

        // Room for up to three segments per glyph, four vertices each, and six indices per
        // segment.
        int initsize = 4 * _spriteData.Count;
        _verts = new BetterList<UnityEngine.Vector3>(initsize * 3);
        _uvs = new BetterList<UnityEngine.Vector2>(initsize * 3);
        _uvs2 = new BetterList<UnityEngine.Vector2>(initsize * 3);
        _triangles = new BetterList<int>(_spriteData.Count * 6 * 3);
        _colors = null;

        this.triangleIndex = 0;
        this.vertexIndex = 0;

		// Colours are built only when the object has vertex colours; the segment code then adds
		// four colours per segment.
		if(_parentGuiObject.HasVertexColours())
		{
			_colors = new BetterList<UnityEngine.Color>(initsize * 3);
		}
		
        // With no glyphs, the old mesh is emptied and the material, fitting and rotation steps are
        // skipped.
        if (_spriteData.Count == 0)
        {
            Debug.Log("No sprites!");
            if (meshFilter.sharedMesh != null)
            {
                meshFilter.sharedMesh.Clear();	// the previous text's glyphs go
            }
            return HasCharacterGameObjects();
		}

		// All glyphs must come from the first glyph's texture page; the loop stops the build on
		// any other page.
		byte pageNumber = _spriteData[0]._pageNumber;

        data.outlines = _parentGuiObject.GetOutlineList();

        foreach (GUIFontSpriteData currentSprite in _spriteData)
        {       
            // Example: textMaxChars 3 hides glyphs from index 3 onward, except whitespace; a
            // negative value hides nothing.
            this._hideCurrentChar = (_parentGuiObject.textMaxChars >= 0) && (charNumber >= _parentGuiObject.textMaxChars) && !Char.IsWhiteSpace((char)currentSprite._charId);

            if (pageNumber != currentSprite._pageNumber)
            {
                Debug.LogError("Font system no longer supports multi-texture fonts (>1 page of glyphs)");
                return false;
            }

            // Create the sprites geometry
            int thisFirstVertex = vertexIndex;

			// Adds one to three quad segments and advances vertexIndex by 4 for each.
			CreateGlyphSegments(currentSprite, data);
			
            // get the maximum width and height aligned to the sprite centres
            if (vertexIndex != thisFirstVertex)
            {
                // The first vertex is the top-left of the glyph's first segment and the last is
                // the bottom-right of its last segment, so the two span the whole glyph.
                int thisLastVertex = vertexIndex - 1;

                // ensure this is in the local space of the current object
                var v0world = new Vector2(_verts[thisFirstVertex].x + this._textGameObject.transform.position.x, _verts[thisFirstVertex].y + this._textGameObject.transform.position.y);

                // Text bounds come from these corners only, with the GameObject position added and
                // its scale and rotation left out.
                minx = Mathf.Min(v0world.x, minx);
                miny = Mathf.Min(v0world.y, miny);
                maxx = Mathf.Max(v0world.x, maxx);
                maxy = Mathf.Max(v0world.y, maxy);

                var v1world = new Vector2(_verts[thisLastVertex].x + this._textGameObject.transform.position.x, _verts[thisLastVertex].y + this._textGameObject.transform.position.y);

                minx = Mathf.Min(v1world.x, minx);
                miny = Mathf.Min(v1world.y, miny);
                maxx = Mathf.Max(v1world.x, maxx);
                maxy = Mathf.Max(v1world.y, maxy);

                // index -> word rect for picking
                currentSprite._glyphRectScreen = Rect.MinMaxRect(v0world.x, v0world.y, v1world.x, v1world.y);
                // Converts world units (origin at screen centre, y up) into screen units (origin
                // top-left, y down). On a 1024×768 screen, corners (-100, 50) and (-60, 20) become
                // x 412, y 384 - 50 = 334.
                currentSprite._glyphRectScreen.x = halfScreenWidth + currentSprite._glyphRectScreen.x;
                currentSprite._glyphRectScreen.y = halfScreenHeight - (currentSprite._glyphRectScreen.y + currentSprite._glyphRectScreen.height);
                
				// for non-picking for widgets, etc
				currentSprite._glyphRectWorld = currentSprite._glyphRectScreen;
				// Makes the rect relative to the parent's screen bounds for uses other than
				// picking.
				currentSprite._glyphRectWorld.x -= screenBounds.x;
                currentSprite._glyphRectWorld.y -= screenBounds.y;
            }

            charNumber++;
        }

        // finalise rendering

		meshRenderer.castShadows = false;
        // Text does not cast or receive shadows.
        meshRenderer.receiveShadows = false;
        
        // The existing mesh is reused and cleared, not replaced.
        if (meshFilter.sharedMesh == null)
        {
            meshFilter.sharedMesh = new UnityEngine.Mesh();
        }
        else 
        {
            meshFilter.sharedMesh.Clear();
        }

        // The mesh name shows the object and the outline index, so layers can be told apart.
        if (!bakeit)
        {
        	meshFilter.sharedMesh.name = this._parentGuiObject.name + (_outlineIndex >= 0 ? "_outline" + _outlineIndex : string.Empty);
            meshFilter.sharedMesh.vertices = _verts.ToArray();
            meshFilter.sharedMesh.triangles = _triangles.ToArray();
            meshFilter.sharedMesh.uv = _uvs.ToArray();
            meshFilter.sharedMesh.uv2 = _uvs2.ToArray();
            if (_colors != null)
            {
                meshFilter.sharedMesh.colors = _colors.ToArray();
            }
        }

		// Buffers are dropped once the mesh holds copies of them.
		_verts = null;
        _triangles = null;
        _uvs = null;
		_uvs2 = null;
        _colors = null;
		

        // A missing page texture ends the build with false after the mesh has been uploaded.
        Texture texturePage = _font.GetPageFromId(pageNumber);
		if(texturePage == null)
		{
			Debug.LogError("no font page texture found: " + _font._pFontName + ", page " + pageNumber);

			return false;	
		}        

		// A channel value of 15 means all four channels, which is only warned about; the shader is
		// the same either way.
		bool isSingleChannel = (_spriteData[0]._channelNumber==15) ? false : true;

		var screenClip = _parentGuiObject.GetClipArea();

        if (!isSingleChannel)
        {
            Debug.LogWarning("Non-multichannel packed fonts are no longer supported");
        }

        if (!_font._pFontDistance)
        {
            Debug.LogWarning("Non-distance fonts are no longer supported");
        }
        // The clip shader is used whenever the object has a clip area.
        _shaderName = (screenClip != null) ? "Custom/DistanceFieldMultiChannelSimpleClip" : "Custom/DistanceFieldMultiChannelSimple";	// its material says whether it is a distance field

		// MinMaxRect stores the bottom edge in y; adding the height moves y to the top edge, which
		// RefreshFitting expects.
		this._worldTextBounds = Rect.MinMaxRect(minx, miny, maxx, maxy);
		this._worldTextBounds.y += this._worldTextBounds.height;
		
		// The key is built from font name, page and shader, with "/" replaced by "-", plus the
		// clip object id when clipped.
		string materialName = string.Format("{0}-{1}-{2}",_font._pFontName,pageNumber,_shaderName.Replace("/", "-"));
		if(screenClip != null)
			materialName = materialName + "-clip" + screenClip.ClipObjectID();

		// Run after the bounds are known, since fitting measures _worldTextBounds.
		RefreshFitting();
		RefreshRotation();
		
		// if in play with a material already assigned, it's a pooled material we don't want to override
		if(!Application.isPlaying || meshRenderer.sharedMaterial == null)
		{
			// get in the current scale for the gradiated widths
			var scale = data.scale*this._textGameObject.transform.localScale.x;
			// The object's edge bias, minus the edges of this outline and every outline before it,
			// each converted from percent. Example: bias 50 with outline edges 10 and 20 gives 0.5
			// for the main text, 0.4 for outline 0 and 0.2 for outline 1.
			var edgeBias = _parentGuiObject.edgeBias * 0.01f;
			// For the main text the loop starts at -1 and does not run.
			for(int i=_outlineIndex;i>=0;i--)
			{
				var outline = data.outlines.GetOutline(i);
				if(outline!=null)
					edgeBias -= data.outlines.GetOutline(i).edge * 0.01f;
			}

			float edgeBlur = 0.0f;
			
			// The main text uses the object's blur; an outline layer uses its own entry's blur.
			if(_outlineIndex==-1)
			{
				edgeBlur = _parentGuiObject.edgeBlur * 0.01f;
			}
			else
			{
				var outline = data.outlines.GetOutline(_outlineIndex);
				edgeBlur = outline.blur * 0.01f;
			}

			// The facade returns the material for this key and these edge settings, and it becomes
			// the renderer's shared material.
			meshRenderer.sharedMaterial = Facades<GUIRenderFacade>.Instance.GetSharedGuiMaterial(materialName, texturePage, _shaderName, false, _font._pFontDistance, scale, edgeBias, edgeBlur, _font._pFontSetScale);
		}

		// The clip rect is written on each rebuild, even when an existing material was kept.
		if (screenClip != null) {
			meshRenderer.sharedMaterial.SetVector("_Clip",screenClip.ClipObjectScreenRect());
		}

		// The layer is shown only when the parent is both visible and marked active.
		EnableRenderer ((_parentGuiObject.visible && _parentGuiObject.isMarkedActive));
		
		return HasCharacterGameObjects();
	}

    /// <summary>
    /// Builds one glyph's quad relative to the text GameObject and splits it at the gradient band's
    /// edges, so the colour gradient covers only the band.
    /// </summary>
    void CreateGlyphSegments(GUIFontSpriteData currentSprite, GlyphCreateData glyphCreateData)
    {
        // Uses this layer's depth.
        Vector3 worldPos = new Vector3(currentSprite._worldCoOrds.x, currentSprite._worldCoOrds.y, this.depth);
        // Screen will be entirely relative to the root gameobject, so remove local parent position.
        Vector3 localPos = worldPos - _textGameObject.transform.position + glyphCreateData.charOffset;

        // spriteTop is numerically smaller than spriteBottom; the band runs from baseline below
        // the glyph origin for _baseHeight upward.
        var spriteTop = localPos.y - _baseline;
        var spriteBottom = spriteTop + _baseHeight;

        // An outline layer moves its glyphs by its offset, scaled to line height.
        if (_outlineIndex >= 0)
        {
            GUIEd_Object.TextOutline currentOutline = glyphCreateData.outlines.GetOutline(_outlineIndex);
            if (currentOutline != null)
            {
                var scaledOffset = currentOutline.offset;
                // Example: scale 0.1 and font line height 60 give 0.006 per unit, so an offset of
                // (100, -50) moves the glyph by (0.6, -0.3).
                var lineheight = glyphCreateData.scale * _font._pFontLineHeight * 0.001f;
                localPos += new Vector3(scaledOffset.x * lineheight, scaledOffset.y * lineheight, 0);
            }
        }

        // Corner order is top-left, top-right, bottom-left, bottom-right, matching the diagram in
        // CreateGlyphSegment; bottom y is top y minus height.
        Vector3[] v = new Vector3[4]
        {
        	localPos + new Vector3(currentSprite._quadCoOrds.x, currentSprite._quadCoOrds.y, 0),
        	localPos + new Vector3(currentSprite._quadCoOrds.x + currentSprite._quadCoOrds.width, currentSprite._quadCoOrds.y, 0),
        	localPos + new Vector3(currentSprite._quadCoOrds.x, currentSprite._quadCoOrds.y - currentSprite._quadCoOrds.height, 0),
        	localPos + new Vector3(currentSprite._quadCoOrds.x + currentSprite._quadCoOrds.width, currentSprite._quadCoOrds.y - currentSprite._quadCoOrds.height, 0)
        };

        // Channel bits: 1 is red, 2 green, 4 blue.
        bool r_channel = (currentSprite._channelNumber & 1) == 1;
        bool g_channel = (currentSprite._channelNumber & 2) == 2;
        bool b_channel = (currentSprite._channelNumber & 4) == 4;

        // Later checks win, so red beats blue and blue beats green. Example: channel 6 (green and
        // blue) gives 2; channel 15 gives 3; no colour bit gives 0.
        float c_channel = 0.0f;
        if (g_channel) c_channel = 1.0f;
        if (b_channel) c_channel = 2.0f;
        if (r_channel) c_channel = 3.0f;

        // The packed channel index goes into uv2.x of every vertex of the glyph.
        float c = GUIRenderFacade.PackChannel(c_channel);

        var uv2 = new Vector2(c, 0);

        // creates a single glyph without splitting.  This glyph may become two if part of it is above or below the box, depending on verticalCut
        if (_hideCurrentChar || ((v[0].y < spriteBottom) && (v[3].y > spriteTop )))
        {
            // A glyph that lies inside the band, or is hidden, stays one segment with no cut and
            // the default 0-to-1 colour range.
            CreateGlyphSegment(
            	currentSprite,
            	glyphCreateData,
                ref v,
                uv2,
                System.Single.MaxValue,
                System.Single.MinValue
                );
            
        }
        else
        { // bit of the glyph overlaps region above/below
            // The part above the band takes the flat top colour (0 to 0).
            if (v[0].y > spriteBottom)  // top of glyph protrudes a bit
            {
                CreateGlyphSegment( 
                	currentSprite,
                	glyphCreateData,
                	ref v,
                    uv2,
                    System.Single.MaxValue,
                    spriteBottom,
                    0.0f, 0.0f
                    );
            }

            // The part inside the band takes the full gradient (0 to 1); it is built whenever
            // either end sticks out.
            if (v[0].y > spriteBottom || v[3].y < spriteTop) // can't use if-else here, if glyph protrudes past the bottom AND top.
            {
                CreateGlyphSegment(
                	currentSprite,
                	glyphCreateData,
                	ref v,
                	uv2,
                    spriteBottom,
                    spriteTop,
                    0.0f, 1.0f
                    );
            }

            // The part below the band takes the flat bottom colour (1 to 1).
            if (v[3].y < spriteTop)
            {
                CreateGlyphSegment(
                	currentSprite,
                	glyphCreateData,
                	ref v,
                	uv2,
                    spriteTop,
                    System.Single.MinValue,
                    1.0f, 1.0f
                    );
            }
        }
    }

    /// <summary>
    /// Adds one quad segment: the top vertices are capped at top, the bottom vertices raised to at
    /// least bottom, and the UVs are cut in proportion. topc and botc are the vertical colour
    /// parameters for the segment's top and bottom.
    /// </summary>
    void CreateGlyphSegment(GUIFontSpriteData currentSprite, GlyphCreateData glyphCreateData, ref Vector3[] v, Vector2 uv2, float top, float bottom, float topc = 0.0f, float botc = 1.0f)
    {
        // Vertex Ref:
        // 
        // 0 --- 1
        // | \   |
        // |  \  |
        // |   \ |
        // 2 --- 3

        // Quad Cut
        Vector3 q0 = new Vector3( v[0].x , Mathf.Min(v[0].y, top));
        // Only y is clipped; x and the quad width stay whole.
        Vector3 q1 = new Vector3( v[1].x , Mathf.Min(v[1].y, top));
        Vector3 q2 = new Vector3( v[2].x , Mathf.Max(v[2].y, bottom));
        Vector3 q3 = new Vector3( v[3].x , Mathf.Max(v[3].y, bottom));
		
		// Vertices, UVs, uv2 and colours each get exactly four entries per segment, keeping the
		// arrays the same length for the mesh.
		_verts.Add(q0);
        _verts.Add(q1);
        _verts.Add(q2);
        _verts.Add(q3);

        // offset for multiple char per material (triangles)
        _triangles.Add(triangleIndex);
        // Two triangles, (0,1,2) and (1,3,2), counted from this segment's first vertex.
        _triangles.Add(triangleIndex + 1);
        _triangles.Add(triangleIndex + 2);
        _triangles.Add(triangleIndex + 1);
        _triangles.Add(triangleIndex + 3);
        _triangles.Add(triangleIndex + 2);

        triangleIndex += 4;

        // Uv Cut
        float yComplete = v[3].y - v[0].y;

        // Ensures that UVs taper as vertices taper
        float yFactorTop = (v[0].y - q0.y) / yComplete;
        // Both factors are the fraction cut off at that end. Example: a quad from y 10 down to 0
        // (yComplete -10) cut to 6..2 gives yFactorTop -0.4 and yFactorBottom 0.2.
        float yFactorBottom = (q3.y - v[3].y) / -yComplete;

        // floats for clarity
        float actualHeight = currentSprite._uvCoOrds.height;
        // UV v runs downward from _uvCoOrds.y. With the example above, Ya is 40% of the height
        // down and Yb 80% down, matching the cut.
        float Ya = currentSprite._uvCoOrds.y + (yFactorTop * actualHeight);
        float Yb = currentSprite._uvCoOrds.y - (actualHeight * (1.0f - yFactorBottom));
        float Xa = currentSprite._uvCoOrds.x;
        float Xb = Xa + currentSprite._uvCoOrds.width;

        _uvs.Add(new Vector2(Xa, Ya));
        _uvs.Add(new Vector2(Xb, Ya));
        _uvs.Add(new Vector2(Xa, Yb));
        _uvs.Add(new Vector2(Xb, Yb));

        // Every vertex of the segment carries the same channel value.
        _uvs2.Add(uv2);
        _uvs2.Add(uv2);
        _uvs2.Add(uv2);
        _uvs2.Add(uv2);
		
		
		// Colours are only built when the object has vertex colours, and then four are added per
		// segment.
		if(_colors != null)
		{
            int lineIndex = currentSprite._lineNumber - 1;

            // update the tint value by the current text line plus any outline
            GUIEd_Object.TextOutline outline = null;
            if (glyphCreateData.outlines != null)
            {
                outline = glyphCreateData.outlines.GetOutline(this._outlineIndex);
            }

            // Corner colours come from the parent's vertex colours for the main text, or from this
            // layer's outline entry.
            bool isCharVisible = true;
            Color[] charCol = new Color[4];

            // Hidden glyphs get fully transparent white.
            if (_hideCurrentChar)
            {
                Color c = Color.white;
                c.a = 0;
                _colors.Add(c);
                _colors.Add(c);
                _colors.Add(c);
                _colors.Add(c);
                isCharVisible = false;
            }
            else if (outline == null)
            {
                charCol[0] = _parentGuiObject.vertexColours.topLeft;
                charCol[1] = _parentGuiObject.vertexColours.topRight;
                charCol[2] = _parentGuiObject.vertexColours.bottomLeft;
                charCol[3] = _parentGuiObject.vertexColours.bottomRight;
            }
            else
            {
                charCol[0] = outline.topLeft;
                charCol[1] = outline.topRight;
                charCol[2] = outline.bottomLeft;
                charCol[3] = outline.bottomRight;
            }

            if (isCharVisible)
            {
                // Horizontal colour position is measured across the object's raw screen bounds.
                Rect bounds = _parentGuiObject.GetRawScreenBounds();

                float linePara = 0;
				float charPara = 0;
			
					// x is shifted by the root offset to line up with those bounds; the vertical
					// position is topc or botc, and the second coordinate passed is not used by
					// CalcVCol.
					_colors.Add(CalcVCol(new Vector2(v[0].x + glyphCreateData.rootOffset.x, linePara), topc, bounds, charCol));
					
					_colors.Add(CalcVCol(new Vector2(v[1].x + glyphCreateData.rootOffset.x, linePara), topc, bounds, charCol));
                	
					_colors.Add(CalcVCol(new Vector2(v[2].x + glyphCreateData.rootOffset.x, charPara), botc, bounds, charCol));
                	
					_colors.Add(CalcVCol(new Vector2(v[3].x + glyphCreateData.rootOffset.x, charPara), botc, bounds, charCol));
            }
		}
        // Kept in step with triangleIndex; CreateInGameTextBlock compares it to detect whether a
        // glyph produced geometry.
        vertexIndex += 4;
    }
	
	/// <summary>
	/// Blends the four corner colours, top-left, top-right, bottom-left, bottom-right, bilinearly.
	/// </summary>
	Color CalcVCol(Vector2 vertPos, float yParametric, Rect bounds, Color[] boundColours)
    {
        uint len = (uint)boundColours.GetLength(0);
        if (len == 0)
            return Color.white;

        // Example: bounds at x 0 with width 200 and a vertex at x 50 give 0.25; points outside
        // clamp to 0 or 1.
        float xParametric = Mathf.Clamp01((vertPos.x - bounds.x) / (bounds.width));

        // Blends along the top edge and the bottom edge first, then between them by yParametric,
        // so 0 gives the top blend.
        return Color.Lerp(
            Color.Lerp(boundColours[0], boundColours[1], xParametric),
            Color.Lerp(boundColours[2], boundColours[3], xParametric),
            yParametric
        );
    }

	// --------------------------------------------
	//			Outline Management
	// --------------------------------------------
    void RefreshOutline()
    {
		// Keeps the outline chain the length of the parent's outline list. Example: with 3 entries
		// the chain is main, 0, 1, 2, and layer 2 has no child.
		var outlineObject = _parentGuiObject.GetOutlineList();
		
        // The main text starts the chain when a list exists and clears it when the list is gone or
        // empty.
        if (_outlineIndex == -1)
        {
			if (outlineObject == null)
			{
				if(_outline!=null)
				{
					ClearOutline();
				}
			}
			else if (outlineObject != null)
			{
				if (_outline == null)
				{
					CreateOutline(outlineObject);
				}
				else if (outlineObject.OutlineCount == 0)
				{
					ClearOutline();
				}
			}
        }
        else
        {
			// if there's no parent text or no entry for this outline, kill off this outline
			if (outlineObject == null)
			{
				// An outline layer with no list, or with an index past the list's end, tears
				// itself down.
				this.Deinitialise();
			}
			else if(_outlineIndex>=outlineObject.OutlineCount)
			{
				this.Deinitialise();
			}
            else if (_outlineIndex < (outlineObject.OutlineCount - 1) && (_outline==null))
            {
                // or a valid entry for a new child outline
                CreateOutline(outlineObject);
            }
            else if (_outlineIndex == (outlineObject.OutlineCount - 1) && (_outline!=null))
            {
                // or the last entry: its child outline goes, not left to rebuild itself
                ClearOutline();
            }
        }
    }
	
	// ------------------------
	//		Clearing Outlines
	// ------------------------
	void ClearOutline()
	{
		// Deinitialise recurses, so the whole tail of the chain goes with this child.
		_outline.Deinitialise();
		_outline = null;
	}

	
	
	// ------------------------
	//		Creating Outlines
	// ------------------------

	/// <summary>
	/// Recursive, creates an arae of GUIObjectTextData objects to handle each stacked outline
	/// </summary>
	void CreateOutline(GUIEd_Styles.IOutlineList outlines)
	{
		// Creates nothing when this is already the last entry. The child's Initialise calls
		// RefreshOutline in turn, so the chain is built down to the last entry.
		int nextIndex = _outlineIndex + 1;
		if (nextIndex < outlines.OutlineCount)
		{
			_outline = new GUIObjectTextData (_parentGuiObject, nextIndex);
			_outline.Initialise();
		}
	}

	/// <summary>
	/// Destroys the shared mesh and drops the filter's reference to it.
	/// </summary>
	void explitlyDestroyOldMesh(MeshFilter filter)
	{
		if (filter == null || filter.sharedMesh == null)
		{
            return; // already destroyed
		} 
        DestroyObject(filter.sharedMesh);
        filter.sharedMesh = null;
	}
	
	/// <summary>
	/// In play mode the renderer's material instances are destroyed; in edit mode only references
	/// are cleared, so material assets are left alone.
	/// </summary>
	void explicitlyDestroyMaterials(MeshRenderer renderer)
	{
		if(renderer == null)
			return;

        if (Application.isPlaying)
        {
            if (renderer.material != null)
            {
                DestroyObject(renderer.material);
				renderer.material = null;
            }
            
            if (renderer.materials != null)
            {
                for (int i = renderer.materials.Length - 1 ; i >= 0; i--)
                {
                    DestroyObject(renderer.materials[i]);
                }
				renderer.materials = new Material[0];
            }
        }
		// In both modes the renderer is left with no materials.
		renderer.sharedMaterial = null;
		renderer.sharedMaterials = new Material[0];
	}
	
	/// <summary>
	/// Destroy cannot be used outside play mode, so the editor path destroys immediately.
	/// </summary>
	void DestroyObject(UnityEngine.Object obj)
	{
		// In play mode destruction is deferred to the end of the frame.
		if (Application.isPlaying)
		{
			GameObject.Destroy(obj);
		}
		else
		{
			GameObject.DestroyImmediate(obj);
		}
	}

    /// <summary>
    /// Scales the text GameObject so the measured text fits the object's rect according to its
    /// fitting mode. The scale is set from 1 each time, so repeated calls do not build up.
    /// </summary>
    void RefreshFitting()
    {
        if (_textGameObject == null || _spriteData.Count == 0)
        {
            return;
        }

        // font translate fix
		float halfScreenWidth = Facades<GUILayoutFacade>.Instance.ScreenWidth * 0.5f;
        float halfScreenHeight = Facades<GUILayoutFacade>.Instance.ScreenHeight * 0.5f;

		// Converts the world bounds to screen space (origin top-left, y down), the same way glyph
		// rects are converted.
		this._textBounds = new Rect(this._worldTextBounds.x + halfScreenWidth, halfScreenHeight - this._worldTextBounds.y, this._worldTextBounds.width, this._worldTextBounds.height);
		
		var worldRect = _parentGuiObject.GetWorldSpaceRect();
		
		float scale = 1.0f;

        // now the text metrics are known, resize the font as necessary
		switch(_parentGuiObject.textfitting)
		{
			// Any unknown mode behaves like KEEP.
			default:
			case Fitting.KEEP:
				break;
			// Example: rect 200×50 and text 250×40 give ratios 0.8 and 1.25; the smaller, 0.8, is
			// used. FIT_SMALLER also uses 0.8, and FIT_LARGER keeps 1.
			case Fitting.FIT_ALWAYS:
                float width = worldRect.width / _textBounds.width;
                float height = worldRect.height / _textBounds.height;
                scale = Mathf.Min(width, height);
				break;
			case Fitting.FIT_LARGER:
				{
					float widthTest = worldRect.width / _textBounds.width;
					float heightTest = worldRect.height / _textBounds.height;
					float testScale = Mathf.Min(widthTest, heightTest);
					if (testScale > 1.0f)
					{
						scale = testScale;
					}
				}
				break;
			case Fitting.FIT_SMALLER:
                {
                    float widthTest = worldRect.width / _textBounds.width;
                    float heightTest = worldRect.height / _textBounds.height;
                    float testScale = Mathf.Min(widthTest, heightTest);
                    if (testScale < 1.0f)
                    {
                        scale = testScale;
                    }
                }
				break;
		}

		// Scales around the GameObject's origin, the root offset from alignment and anchor, and
		// leaves z unscaled.
		this._textGameObject.transform.localScale = new Vector3(scale,scale,1.0f);
	}

    /// <summary>
    /// Rotates the text GameObject about z by the object's textrotation, in degrees.
    /// </summary>
    void RefreshRotation()
    {
        this._textGameObject.transform.localRotation = Quaternion.Euler(0, 0, _parentGuiObject.textrotation);
    }
	
	/// <summary>
	/// Ensures _textGameObject is this layer's child of the parent, reusing one found by name or
	/// creating it with a mesh filter and renderer.
	/// </summary>
	void ValidateGameObject(string name, GameObject parent, out MeshFilter filter, out MeshRenderer renderer)
	{
		// A child with this name replaces any GameObject already held.
		var existingGameObject = parent.transform.FindChild(name);
		filter = null;
        renderer = null;

		if (existingGameObject != null) {
			this._textGameObject = existingGameObject.gameObject;
		}

        // A newly created child goes on the "GUI" layer under the parent.
        if (this._textGameObject == null)
        {

            _textGameObject = new GameObject(name);
            
            if (_textGameObject != null)
            {
                _textGameObject.layer = LayerMask.NameToLayer("GUI");
                _textGameObject.transform.parent = parent.transform;

                filter = _textGameObject.AddComponent<MeshFilter>();
                renderer = _textGameObject.AddComponent<MeshRenderer>();
            }
        }
        else
        {
            filter = _textGameObject.GetComponent<MeshFilter>();
            renderer = _textGameObject.GetComponent<MeshRenderer>();
        }

		// Applies the parent's visibility as soon as the child exists.
		EnableRenderer((_parentGuiObject.visible && _parentGuiObject.isMarkedActive));
	}
    
    /// <summary>
    /// True once a text GameObject exists, even if its mesh is empty.
    /// </summary>
    public bool HasCharacterGameObjects() {
        return this._textGameObject != null;
    }

	/// <summary>
    /// Simple bit masking. Universal shortcut for the obscurely styled and un-wieldy to use bit-masking, e.g. return (_myFlags & CheckExampleInt) != 0;
    /// </summary>
    /// <param name='flag'></param>
	private bool CheckFlag(GUITextFlags flag)
    {
        // True if any bit of the given flag is set.
        return (_guiTextFlags & flag) != 0;
    }

    /// <summary>
    /// Simple bit masking. Universal shortcut for the obscurely styled and un-wieldy to use bit-masking, e.g. _myFlags ^= CheckExampleInt.
    /// </summary>
    /// <param name='flag'></param>
    private void ToggleFlag(GUITextFlags flag)
    {
        // Flips the given bits.
        _guiTextFlags ^= flag;
    }

    /// <summary>
    /// Toggles only when the current state differs, so setting a flag twice leaves it set.
    /// </summary>
    private void SetFlag(GUITextFlags flag, bool set)
    {
        if (CheckFlag(flag) != set)
        {
            ToggleFlag(flag);
        }
    }
}
