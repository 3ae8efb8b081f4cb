/*
 * Asks a server which downloadable assets exist once an internet check reports a connection, then
 * downloads each listed file and hands it by type to parse methods that a game subclass supplies.
 * onInternetCheckFinished starts the query, and the next Update waits for it; ParseQuery then
 * fills dlcAssets and queues the downloads. Later, Update finishes every queued download in one
 * pass, and OnDownloadFinished saves the bytes to disk when dataPath is set before dispatching
 * them. queryParseComplete runs after dlcAssets is filled but before any asset download is queued,
 * so a subclass can set each asset's dataPath there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

// The DLC system: after the internet check, asks the server (getQueryUrl) which assets there are, downloads each one and hands it to the game's parse* override.
// Response: { "assets": [ { "name": ..., "type": <AssetType>, "url": <absolute, or relative to the query url> }, ... ] }; an entry without "type" is a non-DLC file.
public abstract class DLCFacade : MonoBehaviour
{
	public List<DLCAsset> dlcAssets = new List<DLCAsset>();

	private DownloadRequest _queryRequest;
	private List<DownloadRequest> _downloads = new List<DownloadRequest>();

	#region Game overrides
	protected abstract void initialise();
	protected abstract string getQueryUrl();
	public abstract string getGameKey();
	public abstract string getBuildNumber();
	public abstract string getFidelityInteger();
	public abstract string getLanguageCode();
	public abstract string getTestBuild();
	protected abstract void queryParseComplete();
	protected abstract void parseNonDLCAsset(DownloadRequest finishedRequest);
	protected abstract void parseText(DLCAsset dlcTextAsset);
	protected abstract void parseImage(DLCAsset dlcImageAsset);
	protected abstract void parseVideo(DLCAsset dlcVideoAsset);
	protected abstract void parseLevelBundle(DLCAsset dlcLevelBundle);
	protected abstract void parseItemBundle(DLCAsset dlcItemBundle);
	protected abstract void assetDownloadFailed(DownloadRequest finishedRequest);
	#endregion

	void Start()
	{
		initialise();
	}

	// The answer to ExternalMessageHandler.RequestInternetConnection.
	protected void onInternetCheckFinished(bool isConnected)
	{
		if (!isConnected)
		{
			Debug.Log("DLCFacade: no internet connection, no DLC query");
			return;
		}

		// Each value is escaped so spaces or ampersands cannot split the query string; for
		// example, a language code "en US" is sent as "en%20US".
		string url = getQueryUrl()
			+ "?game=" + Uri.EscapeDataString(getGameKey())
			+ "&build=" + Uri.EscapeDataString(getBuildNumber())
			+ "&fidelity=" + Uri.EscapeDataString(getFidelityInteger())
			+ "&language=" + Uri.EscapeDataString(getLanguageCode())
			+ "&test=" + Uri.EscapeDataString(getTestBuild());
		Debug.Log("DLCFacade: query " + url);
		_queryRequest = new DownloadRequest(url, null);
	}

	void Update()
	{
		if (_queryRequest != null)
		{
			// The field is cleared before Finish, so the query is handled exactly once; the return
			// below leaves the asset downloads that ParseQuery queues for the next frame.
			DownloadRequest query = _queryRequest;
			_queryRequest = null;
			query.Finish();
			if (query.error != null)
			{
				Debug.LogWarning("DLCFacade: query failed: " + query.error);
			}
			else
			{
				ParseQuery(query);
			}
			return;
		}

		if (_downloads.Count > 0)
		{
			// The pending list is copied and cleared, then each request is finished in turn;
			// Finish blocks until that request's answer or error arrives.
			DownloadRequest[] finished = _downloads.ToArray();
			_downloads.Clear();
			foreach (DownloadRequest request in finished)
			{
				request.Finish();
				OnDownloadFinished(request);
			}
		}
	}

	#region Query
	private void ParseQuery(DownloadRequest query)
	{
		JsonData assets;
		try
		{
			// Malformed JSON or a missing "assets" key throws here, which abandons the query
			// before dlcAssets is cleared.
			assets = JsonMapper.ToObject(query.text)["assets"];
		}
		catch (Exception e)
		{
			Debug.LogWarning("DLCFacade: bad query response: " + e.Message);
			return;
		}

		Uri baseUri = new Uri(query.url);
		dlcAssets.Clear();
		for (int i = 0; i < assets.Count; i++)
		{
			JsonData entry = assets[i];
			// A relative url is resolved against the query URL; for example, "files/a.png"
			// replaces the last path segment of the query URL, while an absolute url is kept as
			// given.
			string url = new Uri(baseUri, (string)entry["url"]).ToString();
			if (!entry.ContainsKey("type"))
			{
				_downloads.Add(new DownloadRequest(url, null));
				continue;
			}
			AssetType type;
			// The type string must match an AssetType name; "IMAGE" parses, but "image" does not.
			if (!Enum.TryParse((string)entry["type"], out type))
			{
				continue;	// a type this build doesn't know
			}
			DLCAsset asset = new DLCAsset();
			asset.name = (string)entry["name"];
			asset.assetType = type;
			asset.url = url;
			dlcAssets.Add(asset);
		}
		Debug.Log("DLCFacade: query lists " + dlcAssets.Count + " assets");

		queryParseComplete();

		foreach (DLCAsset asset in dlcAssets)
		{
			_downloads.Add(new DownloadRequest(asset.url, asset));
		}
	}
	#endregion

	#region Downloads
	private void OnDownloadFinished(DownloadRequest request)
	{
		// Failures of both DLC and non-DLC files go only to assetDownloadFailed, never to a parse
		// method.
		if (request.error != null)
		{
			Debug.LogWarning("DLCFacade: download failed " + request.url + ": " + request.error);
			assetDownloadFailed(request);
			return;
		}

		DLCAsset asset = request.asset;
		if (asset == null)
		{
			parseNonDLCAsset(request);
			return;
		}

		// The bytes stay on the asset whether or not they are written to disk.
		asset.data = request.bytes;
		if (!string.IsNullOrEmpty(asset.dataPath))
		{
			Directory.CreateDirectory(asset.dataPath);
			// The saved file takes the last segment of the url's path as its name.
			string file = Path.Combine(asset.dataPath, Path.GetFileName(new Uri(asset.url).AbsolutePath));
			File.WriteAllBytes(file, asset.data);
			Debug.Log("DLCFacade: saved " + asset.name + " to " + file);
		}
		Debug.Log("DLCFacade: downloaded " + asset.assetType + " " + asset.name + " (" + asset.data.Length + " bytes)");

		switch (asset.assetType)
		{
			case AssetType.TEXT: parseText(asset); break;
			case AssetType.IMAGE: parseImage(asset); break;
			case AssetType.VIDEO: parseVideo(asset); break;
			case AssetType.LEVEL_BUNDLE: parseLevelBundle(asset); break;
			case AssetType.ITEM_BUNDLE: parseItemBundle(asset); break;
		}
	}
	#endregion
}
