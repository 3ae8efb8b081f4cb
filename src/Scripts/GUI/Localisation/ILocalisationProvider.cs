// Anything that answers a localisation id with its text (null when it has none).
public interface ILocalisationProvider
{
	string GetString(string key);
}
