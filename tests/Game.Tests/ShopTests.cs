using Xunit;

// Jobs 12 to 15: the upgrade shop, the upgrade detail, buying points and the premium shop, through the program as it
// starts. The store stand-in answers unpaid, so every purchase ends on its failure screen.
public class ShopTests
{
	// title → the dev strip's "Main menu" → the main menu's upgrade button → PreMBU → MBU
	private const string ToUpgradeShop = "tap DevScreen/StartFlow\nwait 5\ntap BottomLayer/ButtonMain\nwait 2\ntap NavigationLayer/middleRight\nwait 2\n";

	[Fact]
	public void Job12_UpgradeShopExplainsBuysPipsResetsThisVisitAndOpensTheMilestone()
	{
		// Shows: 1 the shop, 2 its explanation panel, 3 after two buys, 4 after the reset, 5 after
		// three buys.
		string output = HostRun.Run(ToUpgradeShop + "show\ntap NavigationLayer/middleRight\nwait 2\nshow\ntap Upgrades/panel/close\nwait 2\n"
			+ "tap UpgradeScreen/JUMP/BUY\nwait 1.2\ntap UpgradeScreen/JUMP/BUY\nwait 1.2\nshow\n"
			+ "tap UpgradeScreen/RESET\nwait 0.5\nshow\n"
			+ "tap UpgradeScreen/JUMP/BUY\nwait 1.2\ntap UpgradeScreen/JUMP/BUY\nwait 1.2\ntap UpgradeScreen/JUMP/BUY\nwait 2\nshow\nquit\n", Saves("pointsandupgrades", Points(20)));

		string before = Shown(output, 1), bought = Shown(output, 3), reset = Shown(output, 4), milestone = Shown(output, 5);
		Assert.Contains("FlowFacade: [PreMBU] --MBU--> [MBU]", output);
		Assert.Contains("location: MBU", before);
		// BUY/value is the price of the next pip: 1 for the first.
		Assert.Contains("UpgradeScreen/JUMP/pip_1/canPurchase: + [button]", before);
		Assert.Contains("UpgradeScreen/JUMP/BUY/value: 1", before);
		Assert.Contains("HeaderLayer/points: 20", before);
		Assert.Contains("Upgrades/panel/close: Close [button]", Shown(output, 2));

		// two pips for 1 + 5 points; the third (10) is affordable, the fourth (15 more) is not
		Assert.Contains("UpgradeScreen/JUMP/pip_2/purchased: # [button]", bought);
		Assert.Contains("UpgradeScreen/JUMP/pip_3/canPurchase: + [button]", bought);
		Assert.Contains("UpgradeScreen/JUMP/pip_4/default: o [button]", bought);
		Assert.Contains("UpgradeScreen/JUMP/BUY/value: 10", bought);
		// 20 − 1 − 5 = 14.
		Assert.Contains("HeaderLayer/points: 14", bought);

		// reset gives back what this visit spent, and the bars are drawn with it (the third pip's 16 is affordable again)
		Assert.Contains("UpgradeScreen/JUMP/pip_1/canPurchase: + [button]", reset);
		Assert.Contains("UpgradeScreen/JUMP/pip_3/canPurchase: + [button]", reset);
		Assert.Contains("HeaderLayer/points: 20", reset);

		// the third pip is a milestone: its upgrade screen opens, already activated
		Assert.Contains("location: PurchaseUpgradeScreen", milestone);
		Assert.Contains("PurchaseUpgradeScreen/title: Jump upgrade I", milestone);
		Assert.Contains("PurchaseUpgradeScreen/activated: Activated", milestone);
		// 1 + 5 + 10 = 16 spent out of 20 leaves 4.
		Assert.Contains("HeaderLayer/points: 4", milestone);
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void Job13_UpgradeDetailPlaysOnTheRigBuysTheUpgradeOrSendsForPoints()
	{
		// The first tap lands on the fourth health pip, but the offer is health level 6, the
		// second upgrade. Its cost covers every pip up to it.
		string output = HostRun.Run(ToUpgradeShop
			+ "tap UpgradeScreen/HEALTH/pip_4/canPurchase\nwait 2\nshow\n"
			+ "tap PurchaseUpgradeScreen/buyButton/afford\nwait 1\nshow\n"
			+ "tap NavigationLayer/middle\nwait 2\nshow\n"
			+ "tap UpgradeScreen/JUMP/pip_1/canPurchase\nwait 2\nshow\n"
			+ "tap PurchaseUpgradeScreen/buyButton/cantAfford\nwait 1\nshow\nquit\n", Saves("pointsandupgrades", Points(100)));

		// the second health upgrade costs the six pips up to it: 1 + 5 + 10 + 15 + 25 + 35
		string offer = Shown(output, 1);
		Assert.Contains("SceneLoader: loading [RIG_PurchaseMech] additively", output);
		Assert.Contains("PurchaseUpgradeScreen/title: Health upgrade II", offer);
		Assert.Contains("PurchaseUpgradeScreen/description: Your machine can take more hits. Level 6.", offer);
		Assert.Contains("PurchaseUpgradeScreen/buyButton/afford: Buy [button]", offer);
		Assert.Contains("PurchaseUpgradeScreen/buyButton/cost: 91", offer);

		Assert.Contains("TrackingFacade: metric [HEALTH6] category [Upgrade]", output);
		Assert.Contains("PurchaseUpgradeScreen/activated: Activated", Shown(output, 2));
		// 100 − 91 = 9, too few for the jump upgrade tapped next.
		Assert.Contains("HeaderLayer/points: 9", Shown(output, 2));
		Assert.Contains("UpgradeScreen/HEALTH/pip_6/purchased: # [button]", Shown(output, 3));

		// 9 points can't buy the first jump upgrade (16): the button asks for points instead
		Assert.Contains("PurchaseUpgradeScreen/buyButton/cantAfford: Get points [button]", Shown(output, 4));
		Assert.Contains("PurchaseUpgradeScreen/buyButton/cost: 16", Shown(output, 4));
		// Get points goes through a loading location to the points screen.
		Assert.Contains("FlowFacade: [PurchaseUpgradeScreen] --PurchasePoints--> [Loading_To_PointsUpgrade]", output);
		Assert.Contains("screen: PurchasePointsScreen", Shown(output, 5));
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void Job14_BuyingPointsNeedsTheHeldPadlockAndFailsUnpaid()
	{
		// There is no save, so there are no points. The padlock is held for 4.5 s, past the 4 s it
		// asks for. The last middle tap leaves the fail screen.
		string output = HostRun.Run("tap DevScreen/StartFlow\nwait 5\ntap HeaderLayer/buyPoints\nwait 4\nshow\n"
			+ "tap NavigationLayer/middle\nwait 2\nshow\n"
			+ "tap PurchasePointsScreen/row_2/purchaseBtn\nwait 2\ntap PurchasePointsScreen/padlock\nwait 1\nshow\n"
			+ "hold PurchasePointsScreen/padlock 4.5\nshow\nwait 2\nshow\n"
			+ "tap NavigationLayer/middle\nwait 2\nshow\nquit\n");

		// first visit: the assistant explains, then the store's three point bundles with prices
		Assert.Contains("assistantHologram/panel/message: Get more points to buy upgrades and machines.", Shown(output, 1));
		string rows = Shown(output, 2);
		Assert.Contains("location: PointsUpgradeScreen", rows);
		Assert.Contains("PurchasePointsScreen/row_1/pointsAmountLbl: 100", rows);
		Assert.Contains("PurchasePointsScreen/row_2/purchaseBtn/costLbl: GBP2.49", rows);
		Assert.Contains("PurchasePointsScreen/row_3/pointsAmountLbl: 750", rows);
		// The assistant speaks only on the first visit; Continue takes it away.
		Assert.DoesNotContain("assistantHologram", rows);

		// a tap on the padlock is not enough
		string gate = Shown(output, 3);
		Assert.Contains("location: PointsUpgradeScreen_ConfirmPadlock", gate);
		Assert.Contains("PurchasePointsScreen/textBox: Grown-ups: hold the padlock for 4 seconds to buy.", gate);

		// The hold leads on to the store. The failure screen comes 2 s later.
		Assert.Contains("PurchasePointsScreen/textBox: Waiting for the store...", Shown(output, 4));
		Assert.Contains("PurchaseFacade: purchase [HeroPointsMediumPack] failed (not paid)", output);
		string failed = Shown(output, 5);
		Assert.Contains("location: PointsUpgradeScreen_PurchaseFail", failed);
		Assert.Contains("PurchasePointsScreen/textBox: The purchase did not go through.", failed);
		// A failed purchase adds no points.
		Assert.Contains("HeaderLayer/points: 0", failed);

		Assert.Contains("location: PointsUpgradeScreen", Shown(output, 6));
		Assert.Contains("PurchasePointsScreen/row_2/purchaseBtn [button]", Shown(output, 6));
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void Job15_PremiumShopHoldsTheLinkItsPurchaseFailsUnpaidAndCancelGoesOn()
	{
		// With no points, CANT_AFFORD sends the held link to the shop. Cancel, 4 s later, lets it
		// continue to the points screen.
		string output = HostRun.Run(ToUpgradeShop + "tap UpgradeScreen/JUMP/CANT_AFFORD\nwait 3\nshow\n"
			+ "tap NewShopScreen/purchase\nwait 2\nshow\n"
			+ "tap NavigationLayer/middleRight\nwait 2\ntap PostPurchaseScreen/leftBox/padlock\nwait 1\nshow\n"
			+ "hold PostPurchaseScreen/leftBox/padlock 4.5\nwait 2\nshow\n"
			+ "tap NavigationLayer/middle\nwait 2\ntap NewShopScreen/cancel\nwait 4\nshow\nquit\n");

		// no points: the upgrade shop's "get points" is held for the shop, which shows one pack it sells
		Assert.Contains("FlowFacade: link [PurchasePoints] from [MBU] held back for the shop", output);
		string shop = Shown(output, 1);
		Assert.Contains("location: NewShopScreen", shop);
		// The price is matched by pattern, since only its format is fixed here.
		Assert.Matches("NewShopScreen/price: [0-9.]+ GBP", shop);
		Assert.Contains("NewShopScreen/purchase: Buy [button]", shop);
		Assert.Contains("NewShopScreen/right: > [button]", shop);

		Assert.Contains("PostPurchaseScreen/leftBox/rightLabel: Do you want to buy this?", Shown(output, 2));
		Assert.Contains("location: PostPurchaseScreen_HoldPadlock", Shown(output, 3));
		Assert.Matches("PurchaseFacade: purchase \\[[A-Za-z]+Pack\\] failed \\(not paid\\)", output);
		string failed = Shown(output, 4);
		Assert.Contains("location: PostPurchaseScreen_PurchaseFail", failed);
		Assert.Contains("PostPurchaseScreen/leftBox/rightLabel: The purchase did not go through.", failed);

		// cancel lets the held link go on: the points screen
		Assert.Contains("FlowFacade: continuing link [PurchasePoints] from [MBU]", output);
		Assert.Contains("screen: PurchasePointsScreen", Shown(output, 5));
		Assert.DoesNotContain("Exception", output);
	}

	// Every other visit the points screen shows an unowned character from the main menu list with its price.
	[Fact]
	public void PointsScreenAlternatesTextAndAnUnownedCharacter()
	{
		string output = HostRun.Run("tap DevScreen/StartFlow\nwait 5\ntap HeaderLayer/buyPoints\nwait 4\n"
			+ "tap NavigationLayer/middle\nwait 2\nshow\ntap NavigationLayer/middle\nwait 2\n"
			+ "tap HeaderLayer/buyPoints\nwait 4\nshow\nquit\n");

		// The first visit shows text and the second shows a character.
		Assert.DoesNotContain("PurchasePointsScreen/CharacterName", Shown(output, 1));
		string second = Shown(output, 2);
		Assert.Contains("location: PointsUpgradeScreen", second);
		Assert.Matches("PurchasePointsScreen/CharacterName: .+", second);
		Assert.Matches("PurchasePointsScreen/CharacterPrice: [0-9]+", second);
		Assert.Contains("PurchasePointsScreen/row_1/pointsAmountLbl: 100", second);
	}
}
