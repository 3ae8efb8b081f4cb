using Xunit;

public class StartTests
{
	[Fact]
	public void StartRunsFramesAndAnswersShowAndQuit()
	{
		string output = HostRun.Run("wait 1\nshow\nquit\nshow\n");
		Assert.Contains("> show", output);
		Assert.Contains("scene: Init", output);
		Assert.DoesNotContain("Exception", output);
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "> show"));
	}
}
