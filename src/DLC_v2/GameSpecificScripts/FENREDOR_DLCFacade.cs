/*
 * Supplies the DLC base class with this game's settings as strings: query address, game key,
 * fidelity, language and test flag. It also rewrites downloaded level bundle paths after parsing.
 * initialise stores the static Instance and then asks for an internet check.
 */
using UnityEngine;

public class FENREDOR_DLCFacade : DLCFacade 
{
	public static FENREDOR_DLCFacade Instance;
	
	public int fidelity;
	public bool testMode;
	public string gameKey = "FENREDOR";
	public string queryURL = "http://demos.example/DLCTest/exampleResponse.json";
	
	
	protected override void initialise ()
	{
		Instance = this;

		ExternalMessageHandler.Instance.RequestInternetConnection( onInternetCheckFinished );
	}

	protected override string getQueryUrl ()
	{
		return queryURL;
	}

	#region Call Backs

	public override string getGameKey ()
	{
		return gameKey;		
	}
	
	public override string getBuildNumber ()
	{
		return "1";
	}
	
	public override string getFidelityInteger ()
	{
		return fidelity.ToString();
	}
	
	/// <summary>
	/// Falls back to a fixed code when no localisation facade exists.
	/// </summary>
	public override string getLanguageCode ()
	{
		if(Facades<LocalisationFacade>.Instance != null )
		{			
			return Facades<LocalisationFacade>.Instance.language;
		}
		else
		{			
			return "EN_UK";
		}
	}

	
	public override string getTestBuild ()
	{
		// Returned as the literal text true or false, not as a bool.
		return testMode ? "true" : "false";
	}
	
	protected override void queryParseComplete()
	{
		for(int i = 0; i < dlcAssets.Count; i++)
		{
			// Only level bundles are changed; their dataPath points under persistentDataPath in an
			// Android folder, whatever the platform.
			if(dlcAssets[i].assetType == AssetType.LEVEL_BUNDLE ) 
			{
				 dlcAssets[i].dataPath = Application.persistentDataPath + "/Android/";
			}
		}
	}

	/// <summary>
	/// This is called when the download of a non dlc asset has finished
	/// </summary>
	/// <param name="finishedRequest">Finished request.</param>
	protected override void parseNonDLCAsset (DownloadRequest finishedRequest)
	{

	}

	/// <summary>
	/// This and the other parse and failure overrides have empty bodies, so those callbacks do
	/// nothing in this subclass.
	/// </summary>
	protected override void parseText (DLCAsset dlcTextAsset)
	{
		
	}

	protected override void parseImage (DLCAsset dlcImageAsset)
	{

	}

	protected override void parseVideo (DLCAsset dlcVideoAsset)
	{

	}

	protected override void parseLevelBundle(DLCAsset dlcLevelBundle)
	{
		
	}

	protected override void parseItemBundle (DLCAsset dlcItemBundle)
	{

	}

	protected override void assetDownloadFailed (DownloadRequest finishedRequest)
	{
		
	}
	#endregion
}
