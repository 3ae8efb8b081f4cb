using System;
using System.IO;
using Xunit;

// The store's success branch, which no run of the program reaches (the stand-in answers unpaid): the program runs
// in this process, where the test alone sets PurchaseFacade.simulateSuccess. In-process tests share the engine's
// static state and the console, so they are one collection and never run at the same time.
[Collection("in-process")]
public class StoreTests
{
	// Paid behind the held padlocks: the shop's points pack (job 15), then, the shop cancelled, a bundle on the points
	// screen (job 14). Each screen thanks; the points screen's Continue brings back its bundles to buy.
	[Fact]
	public void PaidPurchasesInTheShopAndOnThePointsScreenAreThanked()
	{
		// Three taps right page the shop to the points pack, titled Hero Points. The points screen
		// is reached through the cancelled shop's held link.
		string script = "tap DevScreen/StartFlow\nwait 5\ntap BottomLayer/ButtonMain\nwait 2\ntap NavigationLayer/middleRight\nwait 2\n"
			+ "tap UpgradeScreen/JUMP/CANT_AFFORD\nwait 3\n" + Repeat("tap NewShopScreen/right\nwait 1\n", 3) + "show\n"
			+ "tap NewShopScreen/purchase\nwait 2\ntap NavigationLayer/middleRight\nwait 2\nhold PostPurchaseScreen/leftBox/padlock 4.5\nwait 2\nshow\n"
			+ "tap NavigationLayer/middle\nwait 2\ntap NewShopScreen/cancel\nwait 4\ntap NavigationLayer/middle\nwait 2\n"
			+ "tap PurchasePointsScreen/row_1/purchaseBtn\nwait 2\nhold PurchasePointsScreen/padlock 4.5\nwait 2\nshow\n"
			+ "tap NavigationLayer/middle\nwait 2\nshow\n";
		// Console, both environment variables and simulateSuccess are saved here and restored in
		// finally. They are restored even if Boot or a command throws, so other in-process tests
		// see them unchanged.
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		string saveFolder = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
		string port = Environment.GetEnvironmentVariable("DLC_SERVER_PORT");
		bool simulateSuccess = PurchaseFacade.simulateSuccess;
		// A new save folder and a free port keep this run clear of other runs' saves and of a port
		// already taken.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", HostRun.NewSaveFolder());
		Environment.SetEnvironmentVariable("DLC_SERVER_PORT", HostRun.FreePort().ToString());
		Console.SetOut(output);
		PurchaseFacade.simulateSuccess = true;
		try
		{
			Program.Boot();
			// The script ends in a newline, so Split also passes one empty line to Execute. There
			// is no quit: the run ends with the loop.
			foreach (string line in script.Split('\n')) Program.Execute(line);
		}
		finally
		{
			PurchaseFacade.simulateSuccess = simulateSuccess;
			Console.SetOut(console);
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saveFolder);
			Environment.SetEnvironmentVariable("DLC_SERVER_PORT", port);
		}

		Assert.Contains("NewShopScreen/title: Hero Points", Shown(output.ToString(), 1));
		string thanked = Shown(output.ToString(), 2);
		Assert.Contains("location: PostPurchaseScreen_PurchaseSuccess", thanked);
		Assert.Contains("PostPurchaseScreen/centerBox/centerLabel: Thank you! Your purchase is complete.", thanked);
		thanked = Shown(output.ToString(), 3);
		Assert.Contains("location: PointsUpgradeScreen_PurchaseSuccess", thanked);
		Assert.Contains("PurchasePointsScreen/textBox: Thank you! Your purchase is complete.", thanked);
		// Continue after the thanks brings the bundles back to buy.
		Assert.Contains("PurchasePointsScreen/row_1/purchaseBtn [button]", Shown(output.ToString(), 4));
		Assert.DoesNotContain("Exception", output.ToString());
	}
}
