using Xunit;

// Rules of the flow and the save files that the jobs rest on, through the program (and FlowFacade in-process).
[Collection("in-process")]
public class FlowAndSaveTests
{
	// Pause's Continue goes back to the level, also when the store's product list came in while the level played
	// (a points screen that was not showing took that answer and put itself on the flow's back stack).
	[Fact]
	public void ContinueReturnsToTheLevelTheStoreAnsweredIn()
	{
		string output = HostRun.Run("tap DevScreen/StartDebug\nwait 5\ntap HUD/pauseBtn\nwait 1\ntap PauseScreen/panel/continueBtn\nwait 1\nshow\nquit\n");

		// The product list must arrive after the level has loaded, or the case this test is about
		// did not happen.
		Assert.True(output.IndexOf("PurchaseFacade: product list received") > output.IndexOf("--LoadComplete--> [Game]"));
		Assert.Contains("FlowFacade: [Pause] --Continue--> [Game]", output);
		// The only show, taken after Continue.
		Assert.Contains("location: Game", Shown(output, 1));
	}

	// Back with nowhere to go (the start location alone on the stack) leaves the flow where it is.
	[Fact]
	public void BackAtTheStartLocationStaysThere()
	{
		FlowFacade flow = new FlowFacade();
		flow.Begin();
		flow.GoBack();
		// GoBack with nothing behind the start location leaves it current.
		Assert.Equal("DevScreen", flow.CurrentLocation);
	}

	// Save files that are empty or not JSON are read as no save: the game starts as a first play with the defaults.
	[Fact]
	public void EmptyOrBrokenSaveFilesStartAFirstPlay()
	{
		// Keys and contents come in pairs: an empty file, JSON cut short, plain text, a lone
		// bracket and an unclosed object.
		string saves = Saves("gameflow", "", "pointsandupgrades", "{\"points\":", "dailyrewards", "not json", "navigationLayer", "[", "battleranking", "{\"battlerankings\":[{");
		string output = HostRun.Run("wait 1\ntap DevScreen/StartFlow\nwait 4.5\nshow\ntap BottomLayer/ButtonMain\nwait 1\nshow\nquit\n", saves);

		Assert.Contains("location: TitleScreen_FirstPlay", Shown(output, 1));
		Assert.Contains("HeaderLayer/points: 0", Shown(output, 2));
		Assert.Contains("NavigationLayer/middleLeft/incentiveTag/incentiveValue: +10", Shown(output, 2));
		Assert.Contains("NavigationLayer/left/creditTag/creditValue: 5", Shown(output, 2));
		// A broken save must be read as no save, not end in an exception.
		Assert.DoesNotContain("Exception", output);
	}
}
