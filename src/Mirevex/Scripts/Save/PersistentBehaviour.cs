using LitJson;
using UnityEngine;

// A MonoBehaviour kept by SaveDataFacade. It registers in OnEnable (its subclasses declare their own private Awake);
// SaveDataFacade's Awake also picks up the ones that woke before it.
public abstract class PersistentBehaviour : MonoBehaviour, IPersistent
{
	public MirevexEncryption _encryption;

	protected bool _markedForSave;

	public MirevexEncryption encryption
	{
		get { return _encryption; }
	}

	public bool markedForSave
	{
		get { return _markedForSave; }
		set { _markedForSave = value; }
	}

	public abstract bool isGlobal { get; }
	public abstract string persistenceKey { get; }
	public abstract void Load(JsonData data);
	public abstract string Save();

	void OnEnable()
	{
		if (Facades<SaveDataFacade>.Instance != null)
		{
			Facades<SaveDataFacade>.Instance.Register(this);
		}
	}
}
