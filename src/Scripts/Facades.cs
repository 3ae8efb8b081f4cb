// The studio framework's facade registry: one registered instance per type, reached anywhere as Facades<T>.Instance.
public static class Facades<T> where T : class
{
	private static T _instance;

	public static T Instance
	{
		get { return _instance; }
	}

	public static void Register(T instance)
	{
		_instance = instance;
	}
}
