using LitJson;

// A part of the program that acts on every location change of the flow (FlowFacade runs them in ascending priority).
public interface ILocationHandler
{
	int locationChangePriority { get; }

	// current may be rewritten: the handlers after this one see the new location and its data
	void ChangeLocation(string previous, ref string current, string linkName, JsonData linkData, JsonData currentLocationData);
}
