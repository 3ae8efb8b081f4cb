using Xunit;

public class StartTests
{
	// Job 1: the first scene wakes, the data loads, the GUI initialises, the flow shows its first location.
	[Fact]
	public void StartShowsTheFlowsFirstLocationWithItsLoadedData()
	{
		// The show after quit must never run, and Assert.Single checks that only one show was
		// logged.
		string output = HostRun.Run("wait 1\nshow\nquit\nshow\n");
		Assert.Contains("location: DevScreen", output);
		Assert.Contains("screen: DevScreen", output);
		Assert.Contains("DevScreen/locations/content/BuildSite: BuildSite", output);
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "> show"));
		Assert.DoesNotContain("Exception", output);
	}
}
