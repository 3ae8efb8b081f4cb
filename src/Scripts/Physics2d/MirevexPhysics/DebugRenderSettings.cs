// The game's own debug-draw switches: every type is off.
public static class DebugRenderSettings
{
	public enum RENDER_TYPE
	{
		CONTACTS,
		KNOWLEDGE,
		BEHAVIOUR,
		PATHS,
		UPGRADE_SCREEN
	}

	/// <summary>
	/// Always false, so every debug draw gated on this stays off.
	/// </summary>
	public static bool IsTypeEnabled(RENDER_TYPE type)
	{
		return false;
	}
}
