// Device quality level (Facades<FidelityManager>): Low switches pools, rigs and spawns to their _Low variants; Blob shadows make actors create a physics shadow.
public enum Fidelity
{
	Low,
	Medium,
	High
}

public enum EShadowQuality
{
	None,
	Blob
}

public class FidelityManager
{
	public Fidelity fidelity = Fidelity.High;
	public EShadowQuality shadows = EShadowQuality.Blob;
}
