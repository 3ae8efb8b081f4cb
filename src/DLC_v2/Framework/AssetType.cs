// Kinds of downloadable content the DLC server lists; each has its parse* override in DLCFacade.
public enum AssetType
{
	TEXT,
	IMAGE,
	VIDEO,
	LEVEL_BUNDLE,
	ITEM_BUNDLE
}
