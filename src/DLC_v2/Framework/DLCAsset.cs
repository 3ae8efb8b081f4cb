// One downloadable asset listed in the DLC server's query response.
public class DLCAsset
{
	public string name;
	public AssetType assetType;
	public string url;

	// Folder the downloaded file is saved in (set by the game in queryParseComplete); empty: kept in memory only.
	public string dataPath;

	// The downloaded bytes.
	public byte[] data;
}
