using System;

// The inspector setting of a saved item's encryption. Saves are kept as plain JSON here, so it holds nothing.
[Serializable]
public class MirevexEncryption
{
}

// The framework's encryption options: only the synchronous mode is used (DevScreen reloads the saves at once).
public static class Encryption
{
	public enum ExecutionMode
	{
		Synchronous
	}
}
