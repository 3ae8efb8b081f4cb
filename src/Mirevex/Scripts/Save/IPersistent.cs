using LitJson;

// Something whose state SaveDataFacade keeps: Load gets the saved JSON (null when there is none), Save gives it back.
public interface IPersistent
{
	MirevexEncryption encryption { get; }
	bool isGlobal { get; }
	string persistenceKey { get; }
	bool markedForSave { get; set; }

	void Load(JsonData data);
	string Save();
}
