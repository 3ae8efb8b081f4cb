using System;
using System.IO;
using Xunit;

// The store's success branch, which no run of the program reaches (the stand-in answers unpaid): the program runs
// in this process, where the test alone sets PurchaseFacade.simulateSuccess. In-process tests share the engine's
// static state and the console, so they are one collection and never run at the same time.
[Collection("in-process")]
public class StoreTests
{
	// The shop's points bundle, paid behind the held padlock: its points are credited and the after-purchase screen thanks.
	[Fact]
	public void APaidPointsBundleIsCreditedAndThanked()
	{
		string script = "tap DevScreen/StartFlow\nwait 5\ntap BottomLayer/ButtonMain\nwait 2\ntap NavigationLayer/middleRight\nwait 2\n"
			+ "tap UpgradeScreen/JUMP/CANT_AFFORD\nwait 3\n" + Repeat("tap NewShopScreen/right\nwait 1\n", 3) + "show\n"
			+ "tap NewShopScreen/purchase\nwait 2\ntap NavigationLayer/middleRight\nwait 2\nhold PostPurchaseScreen/leftBox/padlock 4.5\nwait 2\nshow\n";
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", HostRun.NewSaveFolder());
		Console.SetOut(output);
		PurchaseFacade.simulateSuccess = true;
		try
		{
			Program.Boot();
			foreach (string line in script.Split('\n')) Program.Execute(line);
		}
		finally
		{
			PurchaseFacade.simulateSuccess = false;
			Console.SetOut(console);
		}

		Assert.Contains("NewShopScreen/title: Hero Points", Shown(output.ToString(), 1));
		Assert.Contains("HeaderLayer/points: 0", Shown(output.ToString(), 1));
		Assert.Contains("PurchaseFacade: purchase [HeroPointsPowerPack] succeeded (simulated)", output.ToString());
		string thanked = Shown(output.ToString(), 2);
		Assert.Contains("location: PostPurchaseScreen_PurchaseSuccess", thanked);
		Assert.Contains("PostPurchaseScreen/centerBox/centerLabel: Thank you! Your purchase is complete.", thanked);
		Assert.Contains("HeaderLayer/points: 750", thanked);
		Assert.DoesNotContain("Exception", output.ToString());
	}
}
