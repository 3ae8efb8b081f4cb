/*
 * Singleton that owns the GUI's layout facade. Awake keeps the first instance across scene loads
 * and destroys later ones, and Start hands initialisation to GameSceneInitialise. Refresh builds a
 * new GUILayoutFacade, loads the screen localisation map and the localisation data, then collects
 * the child screens. Update forwards to the facade each frame once it exists, and initialised
 * signals fire only on the first Refresh in play mode.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

[ExecuteInEditMode]
public class GUIEd_Layout : MonoBehaviour
{
	private const float REFRESH_AFTER_RESIZE_DELAY = 1.0f;

	///////////////////////////////////

	public GUIEd_Camera guiCamera;

	public List<GUIEd_Screen> screens = new List<GUIEd_Screen>();
	private GUILayoutFacade _layout;

	public bool runInEditor = true;

	public FontPack[] fonts;

	public GUIEd_Styles styles;

	/// <summary>
	/// Inspector values; the underscore copies track what was applied, and UpdateNodeValues flags
	/// refresh when the two differ.
	/// </summary>
	public int currentScreen = 0;
	int	_currentScreen = 0;

	public string currentLanguage = "EN_UK";
	private string _currentLanguage;


	/// <summary>
	/// Editor-only list of child screen names, filled by RefreshScreenArrays.
	/// </summary>
	public string[] screenNames;

	public bool refresh = false;
	public bool dirtyObject = false;

	public TextAsset localisation;
	public TextAsset screenLocalisationMap;

	/// <summary>
	/// Parsed map from screen name to localisation root, used by MapScreenLocalisation.
	/// </summary>
	private JsonData _screenLocMap;

	#region Send signals to Facades

	public SignalSender onGUIInitialisedSignals;
	public SignalSender onGUIDestroyedSignals;
	/// <summary>
	/// Ensures the initialised signals are sent once per run.
	/// </summary>
	private bool _runtimeInitialised;

	#endregion

	private float prevScreenWidth;
	private float prevScreenHeight;
	private float lastResizeTime = float.PositiveInfinity;

	///////////////////////////////

	static GUIEd_Layout _instance;

	/// <summary>
	/// Falls back to searching the scene when no instance is set.
	/// </summary>
	public static GUIEd_Layout Instance
	{
		get
		{
			if( _instance == null )
			{
				_instance = (GUIEd_Layout)FindObjectOfType( typeof( GUIEd_Layout ) );
			}
			return _instance;
		}
		set
		{
			_instance = value;
		}
	}

	void Awake()
	{
		DumpFontPacks();

		// A later duplicate sends its destroyed signals with the existing instance, then destroys
		// its own GameObject, so only the first layout survives scene loads.
		if( Application.isPlaying && Instance != null && Instance != this )
		{
			// Make sure other facades are aware that GUI is destroyed before destroying this layout facade
			if(onGUIDestroyedSignals != null)
			{
				Debug.Log ("GUI Facade: Sending Destroy Signals ...");
				onGUIDestroyedSignals.SendSignals(Instance);
			}

			Destroy( gameObject );
		}
		else
		{
			Instance = this;
			DontDestroyOnLoad( gameObject );
		}
	}

	void Start() 
	{
		// Records the applied values so that UpdateNodeValues reacts only to later changes.
		_currentScreen = currentScreen;
		_currentLanguage = currentLanguage;
		
		if (Application.isPlaying)
		{
			// Uses a GameSceneInitialise found in the scene if there is one, otherwise the static
			// initialiser.
			GameSceneInitialise gsi = (GameSceneInitialise)FindObjectOfType(typeof(GameSceneInitialise));

			if (gsi == null)
			{
				GameSceneInitialise.InitialiseGUI(this);
			}
			else
			{
				gsi.Initialise(this);
			}
		}
	}

	void Update()
	{
		if ( _layout != null )
		{
			_layout.Update();
		}
	}

	public void MapScreenLocalisation(GUIEd_Screen screen)
	{
		if (_screenLocMap == null)
			return;

		// The screen name is the key; screens without an entry keep their localisation root.
		JsonData locMapping = _screenLocMap.TryGet(screen.name);

		if (locMapping != null)
		{
			Debug.Log ("Remapping screen " + screen.name + " localisation to [" + (string)locMapping + "]" );

			screen.localisationRoot = (string)locMapping;
		}
	}

	/// <summary>
	/// Logs each font pack and marks null slots.
	/// </summary>
	private void DumpFontPacks()
	{
		Debug.Log("[GUIEd_Layout] Dumping " + fonts.Length + " fonts...");

		for( int i=0; i<fonts.Length; ++i )
		{
			if(fonts[i] != null)
			{
				Debug.Log("[GUIEd_Layout] fonts[" + i + "]:");
				fonts[i].DumpFontSets();
			}
			else
			{
				Debug.Log("[GUIEd_Layout] fonts[" + i + "]=null");
			}
		}
	}

	public void Refresh()
	{
		Debug.Log("GUIEd_Layout: Refresh");
		CreateLayout();

		// Signals go out only on the first Refresh in play mode.
		if(Application.isPlaying && !_runtimeInitialised)
		{
			if(onGUIInitialisedSignals != null)
			{
				Debug.Log ("GUI Facade: Sending Initialised Signals ...");
				onGUIInitialisedSignals.SendSignals(this);
			}

			_runtimeInitialised = true;
		}
	}

	private void CreateLayout()
	{
		// Without fonts no facade is built, but Refresh still continues after this returns.
		if (fonts == null || fonts.Length == 0)
		{
			Debug.LogError("Cannot create a ui layout facade with no fonts!");
			return;
		}

		Debug.Log("GUIEd_Layout: CreateLayout");
		
		GameApplicationBinder.BindApplicationNeurons();
		_layout = new GUILayoutFacade( this );
		
		if (Application.isPlaying)
		{
			FlowFacade.AddLocationHandler(_layout);
		}

		LoadLocalisationScreenMap();
		LoadLocalisation();
	}

	private void LoadLocalisationScreenMap()
	{
		if (screenLocalisationMap != null)
		{
			_screenLocMap = Extensions.LoadJson(screenLocalisationMap.text);
		}
	}

	private void LoadLocalisation()
	{
		Debug.Log("GUIEd_Layout: LoadLocalisation");

		if (localisation != null)
		{
			// Localisation uses the applied language in _currentLanguage, not the inspector value.
			LocalisationFacade.Instance.Initialise( _currentLanguage, Extensions.LoadJson( localisation.text ) );
			_layout.OnLocalisationLoaded(true);
		}
		else
		{
			Debug.LogWarning("GUIEd_Layout: localisation TextAsset not set");
		}

		RefreshScreenArrays( );
		
		GetLanguages( );
	}
	
	public void RefreshScreenArrays()
	{
		screens.Clear ();

		int i;

		// In Unity v3.5.0f4 there is a bug when getting a list of children whilst deleting children, so here
		// we just copy the children into our current list
		int copyIdx = 0;
		// Sized for all children, but only the first copyIdx slots hold screens.
		GUIEd_Screen[] copyScreens = new GUIEd_Screen[transform.childCount];
		
		for( i=0; i<transform.childCount; ++i )
		{
			GUIEd_Screen screen = transform.GetChild(i).gameObject.GetComponent<GUIEd_Screen>();
			
			if(screen != null)
			{
				copyScreens[copyIdx++] = screen;
			}
		}
		
		for( i=0; i<copyIdx; ++i )
		{
			GUIEd_Screen screen = copyScreens[i];
			screens.Add( screen  );

			// Screens are initialised only in play mode, in child order.
			if(Application.isPlaying)
			{
				screen.Initialise();
			}
		}
		
		// In the editor, screen names and each screen's layer names are rebuilt, and null layers
		// are skipped with a warning.
		if(!Application.isPlaying)
		{
			if( screens.Count > 0 )
			{
				i = 0;
				screenNames = new string[ screens.Count ];
				foreach( GUIEd_Screen screen in screens )
				{
					screenNames[i] = screen.name;
					++i;
					screen.layerNames.Clear();
					
					foreach(GUIEd_Screen layer in screen.layers)
					{
						if( layer == null )
						{
							Debug.LogWarning(screen.name + " has null layer");
						}
						else
						{
							screen.layerNames.Add(layer.name);
						}
					}
				}
			}
			else
			{
				// Placeholder so that the editor list is never empty.
				screenNames = new string[ 1 ]
				{ "no screens" };
			}
		}
	}

	public GUIEd_Screen CurrentScreen
	{
		get
		{
			// The List indexer throws if _currentScreen is outside the range of screens.
			return screens[ _currentScreen ];
		}
	}

	public string[] GetLanguages() 
	{
		string[] languages = null;
		
		if(Facades<LocalisationFacade>.Instance != null)
		{
			languages = Facades<LocalisationFacade>.Instance.availableLanguages;
		}

		// Placeholder returned until the localisation facade reports its languages.
		return languages ?? new string[] { "loading languages..." };
	}

	/// <summary>
	/// Sets the refresh flag when the inspector language or screen has changed, and refreshes the
	/// style outlines on every call.
	/// </summary>
	private void UpdateNodeValues()
	{
		if(_currentLanguage != currentLanguage)
		{
			_currentLanguage = currentLanguage;
			refresh = true;
		}

		if(_currentScreen != currentScreen)
		{
			_currentScreen = currentScreen;
			refresh = true;
		}
		
		if(styles != null)
		{
			styles.outlines.Refresh();
		}
	}
}
