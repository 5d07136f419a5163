/*
 * Drives the upgrade tree screens through the harness by tapping control paths and labels. It
 * checks node plate states, currency spends, timers, breakthrough chance attempts, the Home
 * notification and what a restart keeps. Helpers find the active plate for a node id, the tree
 * data node and the player's stats controller. OpenSmgTree starts the game and opens the smg tree,
 * and OpenSmgTreeAtTheBreakthrough first completes dmg1 and rof1 in data. Timed nodes are cut to
 * one second and waited out with a real sleep, and breakthrough outcomes are fixed by seeding
 * UnityEngine.Random before each attempt.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>The upgrade trees: the screen and its node plates, timed, instant and breakthrough upgrades.</summary>
public class UpgradeTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance per test, so each test gets a fresh save folder.
	/// </summary>
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	static UpgradeTreeNodePlate Plate(string nodeId)
	{
		// Only activated plates count, and Single makes a missing or duplicated plate fail the
		// test.
		return UnityEngine.Object.FindObjectsOfType<UpgradeTreeNodePlate>().Single(p => p.isActivated && p.node.nodeId == nodeId);
	}

	static UpgradeTreeData.NodeData Node(string treeId, string nodeId)
	{
		return Singleton.data.upgradeTrees[treeId].GetNode(nodeId);
	}

	/// <summary>
	/// Read on each use, so after Host.Quit and a new start it follows the current player's stats.
	/// </summary>
	static StatsSave.Controller Stats { get { return Singleton.playerInfo.stats; } }

	void OpenSmgTree()
	{
		Host.Start(_data);
		// Button1 of the weapon shop item plate opens the smg upgrade tree.
		Assert.True(Host.Tap("Right/Objects/WeaponShopItemPlate/Button1"));
	}

	// The smg's breakthrough node opens once rof1 is done; the player got there by upgrading.
	void OpenSmgTreeAtTheBreakthrough()
	{
		Host.Start(_data);
		// CompleteUpgrade marks the nodes done for the smg entity directly in data, without going
		// through the screen.
		Node("tree_smg", "dmg1").CompleteUpgrade("smg", true);
		Node("tree_smg", "rof1").CompleteUpgrade("smg", true);
		Assert.True(Host.Tap("Right/Objects/WeaponShopItemPlate/Button1"));
		// Tapping the breakthrough plate selects bt1, so the Right buttons then act on it.
		Assert.True(Host.Tap("Tree/UpgradeTreeNodePlateBreakthrough(Clone)"));
	}

	[Fact]
	public void TheWeaponPlatesUpgradeOpensItsTreeWithTheNodesStates()
	{
		OpenSmgTree();

		string screen = Host.Screen();
		Assert.Contains("[UpgradeScreen(Clone)]", screen);
		Assert.Contains("TitleLabel: SMG", screen);
		// A new player has only root upgraded. dmg1 and acc1 can be bought, while rof1 and bt1
		// stay locked behind them.
		Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, Plate("root").state);
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("dmg1").state);
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("acc1").state);
		Assert.Equal(UpgradeTreeNodePlate.State.Locked, Plate("rof1").state);
		Assert.Equal(UpgradeTreeNodePlate.State.Locked, Plate("bt1").state);
		Assert.IsType<UpgradeTreeNodePlateBreakthrough>(Plate("bt1"));
		// The first node that can be bought is selected and offered at both prices.
		Assert.True(Plate("dmg1").selected);
		Assert.Contains("Right/NameLabel: Damage (+2)", screen);
		// dmg1 costs 300 soft through Button1 or 5 hard through Button2.
		Assert.Contains("Right/Button1/Label2: " + UIUtil.FormatCurrencyString(300, "soft", true), screen);
		Assert.Contains("Right/Button2/Label2: " + UIUtil.FormatCurrencyString(5, "hard", true), screen);

		// The "+1" label selects rof1; a locked node shows no buy button.
		Assert.True(Host.Tap("+1"));
		Assert.True(Plate("rof1").selected);
		Assert.False(Plate("dmg1").selected);
		Assert.Contains("Right/StateLabel: LOCKED", Host.Screen());
		Assert.DoesNotContain("Right/Button1", Host.Screen());

		Host.Back();
		Assert.Contains("[HomeScreen(Clone)]", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheSuitPlatesUpgradeOpensTheStatsTreeForASuitWithoutOne()
	{
		Host.Start(_data);

		Assert.True(Host.Tap("Right/Objects/SuitItemPlate/Button1"));

		Assert.Contains("TitleLabel: STATS", Host.Screen());
		// Without a tree of its own, the stats tree's plates belong to the "player" entity.
		Assert.Equal("player", Plate("health1").entityId);
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("health1").state);
		Assert.Equal(UpgradeTreeNodePlate.State.Locked, Plate("suit2").state);
		Host.Back();

		// A suit with its own tree opens that one.
		Singleton.playerInfo.costumes.AddCostume("suit_assault");
		Singleton.playerInfo.costumes.EquipCostume("suit_assault");
		Assert.True(Host.Tap("Right/Objects/SuitItemPlate/Button1"));
		// With suit_assault equipped the plates carry its id, and even its root must still be
		// bought.
		Assert.Equal("suit_assault", Plate("charge").entityId);
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("root").state);
		Assert.Equal(UpgradeTreeNodePlate.State.Locked, Plate("charge").state);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ATimedUpgradeSpendsRunsAndCompletesRaisingTheWeaponsStats()
	{
		OpenSmgTree();
		// A one-second node: the timer runs on the server time, which is the machine's clock here.
		Node("tree_smg", "dmg1").upgradeTime = 1;
		int soft = Stats.softCurrency;
		var smg = Singleton.data.weapons["smg"];
		int power = smg.power;
		float damage = smg.damageToHumans;

		Assert.True(Host.Tap("Right/Button1"));

		// The 300 soft shown on Button1 is taken when the timer starts, not when it ends.
		Assert.Equal(soft - 300, Stats.softCurrency);
		Assert.Equal(UpgradeTreeNodePlate.State.Upgrading, Plate("dmg1").state);
		Assert.Contains("Right/Button1/Label1: FINISH NOW", Host.Screen());
		Assert.True(Singleton.playerInfo.upgrades.GetUpgrade("smg", Node("tree_smg", "dmg1")).hasBeenStartedContinuous);

		Thread.Sleep(1100);
		Engine.RunFrames(40);

		Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, Plate("dmg1").state);
		Assert.Contains("Right/StateLabel: UPGRADED", Host.Screen());
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("rof1").state);
		// dmg1 adds 10 to power and 2 to damageToHumans, so a power p reads p + 10 on the Home
		// plate.
		Assert.Equal(power + 10, smg.power);
		Assert.Equal(damage + 2, smg.damageToHumans);
		Host.Back();
		Assert.Contains("POWER: " + UIUtil.FpSymbol + (power + 10), Host.Screen());
		Assert.Empty(Engine.exceptions);

		Host.Quit();
		// After a restart the completed node is still in the save and its power bonus is applied
		// again.
		Host.Start(_data);
		Assert.True(Singleton.playerInfo.upgrades.IsUpgraded("smg", Node("tree_smg", "dmg1")));
		Assert.Equal(power + 10, Singleton.data.weapons["smg"].power);
	}

	[Fact]
	public void FinishNowCompletesARunningUpgradeForHardCurrency()
	{
		OpenSmgTree();
		Assert.True(Host.Tap("Right/Button1"));
		int hard = Stats.hardCurrency;

		Assert.True(Host.Tap("FINISH NOW"));

		// Finishing early costs the node's instantHC in hard currency.
		Assert.Equal(hard - Node("tree_smg", "dmg1").instantHC, Stats.hardCurrency);
		Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, Plate("dmg1").state);
		Assert.Contains("Right/StateLabel: UPGRADED", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheHardPriceCompletesANodeAtOnceAndABreakthroughWithoutAChance()
	{
		OpenSmgTree();
		int hard = Stats.hardCurrency, soft = Stats.softCurrency;
		float hp = Stats.hpFromBTNodes;

		// The hard price completes dmg1 at once. No soft is spent and nothing is left running.
		Assert.True(Host.Tap("Right/Button2"));

		Assert.Equal(hard - 5, Stats.hardCurrency);
		Assert.Equal(soft, Stats.softCurrency);
		Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, Plate("dmg1").state);
		Assert.Equal(0, Singleton.playerInfo.upgrades.GetUpgradesInProcessCount("smg"));

		// With rof1 done the breakthrough opens.
		Node("tree_smg", "rof1").CompleteUpgrade("smg", true);
		Host.Back();
		Assert.True(Host.Tap("Right/Objects/WeaponShopItemPlate/Button1"));
		Assert.True(Host.Tap("Tree/UpgradeTreeNodePlateBreakthrough(Clone)"));
		// Buying bt1 with hard skips the chance popup and costs 10 more, 15 hard in all with dmg1.
		// RunSeconds lets the award play out.
		Assert.True(Host.Tap("Right/Button2"));
		Engine.RunSeconds(2);

		Assert.DoesNotContain("[ChanceUpgradePopup(Clone)]", Host.Screen());
		Assert.Equal(hard - 15, Stats.hardCurrency);
		Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, Plate("bt1").state);
		Assert.Equal(hp + 2, Stats.hpFromBTNodes);
		Assert.Contains("You've been awarded +2 HP.", Host.Screen());
	}

	[Fact]
	public void ABreakthroughAttemptThatSucceedsCompletesTheNodeAndAwardsHP()
	{
		OpenSmgTreeAtTheBreakthrough();
		int rp = Stats.rp, soft = Stats.softCurrency;
		float hp = Stats.hpFromBTNodes;

		Assert.True(Host.Tap("Right/Button1"));
		// Dismisses the breakthrough's side tutorial before the chance popup.
		Assert.True(Host.Tap("OK")); // the breakthrough's side tutorial
		string popup = Host.Screen();
		Assert.Contains("[ChanceUpgradePopup(Clone)]", popup);
		Assert.Contains("BarBlock/LeftLabel: FAIR", popup);
		Assert.Contains("CenterBlock/DescLabel: The odds are fair.", popup);
		Assert.Contains("CostBlock/FormulaLabel: " + UIUtil.FormatCurrencyString(500, "soft", true) + " + " + UIUtil.FormatRpCurrencyString(0, true), popup);
		// Each PlusButton tap adds one RP to the attempt's cost.
		Assert.True(Host.Tap("CenterBlock/PlusButton"));
		Assert.Contains("CostBlock/FormulaLabel: " + UIUtil.FormatCurrencyString(500, "soft", true) + " + " + UIUtil.FormatRpCurrencyString(1, true), Host.Screen());

		UnityEngine.Random.InitState(1); // rolls 24.9: under the 40.8% chance
		// Emptied so that only this attempt's analytics lines are counted.
		AStats.Sent.Clear();
		Assert.True(Host.Tap("AttemptButton"));
		Engine.RunSeconds(2);

		// the outcome goes out once, with the first of the attempt's two spends
		Assert.Single(AStats.Sent, l => l.StartsWith("Flurry") && l.Contains("\"nn\":\"BT_smg_bt1\""));
		// Both parts of the formula are spent: the 1 RP and the 500 soft.
		Assert.Equal(rp - 1, Stats.rp);
		Assert.Equal(soft - 500, Stats.softCurrency);
		Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, Plate("bt1").state);
		Assert.Equal(hp + 2, Stats.hpFromBTNodes);
		var bt = (UpgradeTreeNodePlateBreakthrough)Plate("bt1");
		// On success the lock shows lockFull; a failure shows lockEmpty instead.
		Assert.Same(bt.lockFull, bt.transform.Find("Lock").GetComponent<UITexture>().material);
		string screen = Host.Screen();
		Assert.DoesNotContain("[ChanceUpgradePopup(Clone)]", screen);
		Assert.Contains("Hooray!", screen);
		Assert.Contains("You've been awarded +2 HP.", screen);
		// Completing bt1 opens ap1, the node behind it.
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("ap1").state);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ABreakthroughAttemptThatFailsCostsAndLeavesTheNodeOpen()
	{
		OpenSmgTreeAtTheBreakthrough();
		int soft = Stats.softCurrency;
		Assert.True(Host.Tap("Right/Button1"));
		Assert.True(Host.Tap("OK"));

		UnityEngine.Random.InitState(8); // rolls 90.6: over the 40% chance
		Assert.True(Host.Tap("AttemptButton"));
		Engine.RunSeconds(3);

		Assert.Equal(soft - 500, Stats.softCurrency);
		var bt = (UpgradeTreeNodePlateBreakthrough)Plate("bt1");
		// A failure keeps the node buyable, marks it justFailed and counts one attempt.
		Assert.True(bt.justFailed);
		Assert.Same(bt.lockEmpty, bt.transform.Find("Lock").GetComponent<UITexture>().material);
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("bt1").state);
		Assert.Contains("Right/StateLabel: FAILED", Host.Screen());
		Assert.Equal(1, Singleton.playerInfo.upgrades.GetUpgrade("smg", Node("tree_smg", "bt1")).numAttempts);
		Assert.Empty(Engine.exceptions);
		Host.Back(); // the sequence has given back the back key
		Assert.Contains("[HomeScreen(Clone)]", Host.Screen());
	}

	[Fact]
	public void NotEnoughSoftCurrencyOffersTheRpBoxAndSpendsNothing()
	{
		OpenSmgTree();
		// Leaves exactly 100 soft, below dmg1's 300.
		Stats.SpendMoney("soft", Stats.softCurrency - 100, "test", "test", "test");

		Assert.True(Host.Tap("Right/Button1"));

		string screen = Host.Screen();
		Assert.Contains("[TutorialInfoPopup(Clone)]", screen);
		Assert.Contains("NOT ENOUGH", screen);
		Assert.Equal(100, Stats.softCurrency);
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("dmg1").state);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void HomeTellsOfACompletedUpgradeAndChecksOutItsTree()
	{
		OpenSmgTree();
		Node("tree_smg", "dmg1").upgradeTime = 1;
		Assert.True(Host.Tap("Right/Button1"));
		Host.Back();

		Thread.Sleep(1100);
		// The upgrade completes while Home is shown, so Home shows the notification.
		Engine.RunFrames(60);

		string screen = Host.Screen();
		Assert.Contains("[UpgradeNotification]", screen);
		Assert.Contains("Upgrade completed!", screen);
		Assert.Contains("POWER: " + UIUtil.FpSymbol + Singleton.data.weapons["smg"].power, screen);
		Assert.True(Host.Tap("Check out"));
		Assert.Contains("TitleLabel: SMG", Host.Screen());
		Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, Plate("dmg1").state);
		// After 60 more frames the notification is gone.
		Engine.RunFrames(60);
		Assert.DoesNotContain("Upgrade completed!", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void OnlyOneNodeOfAnEntityRunsAtATime()
	{
		OpenSmgTree();
		Assert.True(Host.Tap("Right/Button1"));
		int soft = Stats.softCurrency;

		// "+5%" selects acc1 while dmg1 is still running on the same entity.
		Assert.True(Host.Tap("+5%"));
		Assert.True(Host.Tap("Right/Button1"));

		Assert.Contains("You must finish researching other node.", Host.Screen());
		Assert.Equal(soft, Stats.softCurrency);
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("acc1").state);
		// Another entity's tree is not held up.
		Assert.True(Host.Tap("Ok"));
		Host.Back();
		// The suit tree belongs to the "player" entity, so its health1 can start while smg's dmg1
		// runs.
		Assert.True(Host.Tap("Right/Objects/SuitItemPlate/Button1"));
		Assert.True(Host.Tap("Right/Button1"));
		Assert.Equal(UpgradeTreeNodePlate.State.Upgrading, Plate("health1").state);
	}

	[Fact]
	public void FinishNowWithoutEnoughHardCurrencyOpensTheBankAndTheTimerGoesOn()
	{
		OpenSmgTree();
		Assert.True(Host.Tap("Right/Button1"));
		// Spends all hard currency, leaving 0 for FINISH NOW.
		Stats.SpendMoney("hard", Stats.hardCurrency, "test", "test");

		Assert.True(Host.Tap("FINISH NOW"));

		Assert.Contains("[BankPopup(Clone)]", Host.Screen());
		Assert.Equal(UpgradeTreeNodePlate.State.Upgrading, Plate("dmg1").state);
		Assert.Equal(0, Stats.hardCurrency);
	}

	[Fact]
	public void TheChancePopupSpendsNothingWhenRpIsShortOrItIsClosed()
	{
		OpenSmgTreeAtTheBreakthrough();
		// Spends all RP, so the one RP added below can't be paid.
		Stats.SpendRP(Stats.rp, "test", "test");
		int soft = Stats.softCurrency;
		Assert.True(Host.Tap("Right/Button1"));
		Assert.True(Host.Tap("OK"));
		Assert.True(Host.Tap("CenterBlock/PlusButton"));

		Assert.True(Host.Tap("AttemptButton"));
		Assert.Contains("NOT ENOUGH", Host.Screen());
		// Declining the offer and closing the popup leave no upgrade record for bt1.
		Assert.True(Host.Tap("NO"));
		Assert.True(Host.Tap("CloseButton"));

		Assert.DoesNotContain("[ChanceUpgradePopup(Clone)]", Host.Screen());
		Assert.Equal(soft, Stats.softCurrency);
		Assert.Null(Singleton.playerInfo.upgrades.GetUpgrade("smg", Node("tree_smg", "bt1")));
		Assert.Equal(UpgradeTreeNodePlate.State.Available, Plate("bt1").state);
	}

	[Fact]
	public void ABreakthroughWonOnALaterAttemptAwardsNoHP()
	{
		OpenSmgTreeAtTheBreakthrough();
		float hp = Stats.hpFromBTNodes;
		// Runs for seed 8, then seed 1; the next value, -6, ends the loop.
		for (int seed = 8; seed >= 1; seed -= 7) // a failure, then a success
		{
			Assert.True(Host.Tap("Right/Button1"));
			Host.Tap("OK");
			UnityEngine.Random.InitState(seed);
			Assert.True(Host.Tap("AttemptButton"));
			Engine.RunSeconds(3);
		}

		Assert.Equal(UpgradeTreeNodePlate.State.Upgraded, Plate("bt1").state);
		Assert.Equal(2, Singleton.playerInfo.upgrades.GetUpgrade("smg", Node("tree_smg", "bt1")).numAttempts);
		// The second attempt succeeds, but no HP is added and no "Hooray!" shows.
		Assert.Equal(hp, Stats.hpFromBTNodes);
		Assert.DoesNotContain("Hooray!", Host.Screen());
	}

	[Fact]
	public void ARunningUpgradeIsKeptAcrossAStart()
	{
		OpenSmgTree();
		Assert.True(Host.Tap("Right/Button1"));
		Host.Quit();

		Host.Start(_data);
		Assert.True(Host.Tap("Right/Objects/WeaponShopItemPlate/Button1"));

		// A timer started before Host.Quit is still running after the new start.
		Assert.Equal(UpgradeTreeNodePlate.State.Upgrading, Plate("dmg1").state);
		Assert.Equal(1, Singleton.playerInfo.upgrades.GetUpgradesInProcessCount("smg"));
		// The "+2" label selects dmg1, which still offers FINISH NOW.
		Assert.True(Host.Tap("+2"));
		Assert.Contains("Right/Button1/Label1: FINISH NOW", Host.Screen());
	}
}
