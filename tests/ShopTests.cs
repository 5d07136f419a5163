/*
 * Plays the shop as a player would: weapon, item and suit lists, buying with soft or hard
 * currency, mystery box spins, bank purchases through the store, and the home sale banner. Tests
 * then check balances, owned items, analytics, the save file and screen text. Store answers are
 * driven through AInAppPurchase: held requests wait until SimulatePurchase completes them by
 * product id, while the per-test default answers at once. Screen, SaveFile and Got wrap the host
 * with the waits screens need and read the spun reward. Each test gets its own data folder,
 * removed in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;

/// <summary>The shop, the bank, the mystery box and the home sale banner, as a player drives them.</summary>
public class ShopTests : IDisposable
{
	/// <summary>
	/// One temporary data folder per test instance, so a purchase or save in one test does not
	/// reach another.
	/// </summary>
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	/// <summary>
	/// The stats of whichever game is running, read anew on each use so it follows a restart
	/// through Host.Quit and Host.Start.
	/// </summary>
	static StatsSave.Controller Stats { get { return Singleton.playerInfo.stats; } }

	static void Tap(string target)
	{
		// Fails at the tap itself and names the target, rather than failing at a later check.
		Assert.True(Host.Tap(target), "nothing to tap at " + target);
	}

	// Typing animations on the detail panel finish within a second.
	static string Screen()
	{
		Engine.RunSeconds(1f);
		return Host.Screen();
	}

	// The game writes what changed on its own within a few frames.
	string SaveFile()
	{
		Engine.RunFrames(5);
		return File.ReadAllText(Path.Combine(_data, Const.SaveFileName));
	}

	// The reward the spin popup names; the tests check that just this one was given.
	static string Got()
	{
		// Single fails the test when no line, or more than one, names a reward; 9 is the length of
		// "You got: ", so what remains of the line is the reward.
		string line = Host.Screen().Split('\n').Single(l => l.Contains("You got: "));
		return line.Substring(line.IndexOf("You got: ") + 9).Trim();
	}

	void OpenShotguns()
	{
		// Opens the shotgun group, whose panel shows the tier 1 shotgun at 1500 soft currency.
		Host.Start(_data);
		Tap("WEAPONS");
		Tap("SHOTGUNS");
	}

	/// <summary>
	/// Checks that all five weapon types are listed, that the shotgun group shows its detail panel,
	/// and that back returns to the type list.
	/// </summary>
	[Fact]
	public void WeaponsOpenTheTypeListAndATypeItsGroupWithTheDetailPanel()
	{
		Host.Start(_data);
		Tap("WEAPONS");
		string screen = Host.Screen();
		Assert.Contains("[ShopScreen(Clone)]", screen);
		foreach (var type in new[] { "SMGS", "SHOTGUNS", "RAILGUNS", "PLASMAS", "MACHINEGUNS" })
			Assert.Contains("WeaponTypePlate(Clone)/Name: " + type, screen);

		Tap("SHOTGUNS");
		// Screen waits out the typing before the panel text is read.
		screen = Screen();
		Assert.Contains("NameLabel: TIER 1: Shotgun", screen);
		Assert.Contains("Status/Label: FOR SALE", screen);
		Assert.Contains("StatLabel: Damage", screen);
		Assert.Contains("Right/MainButton(Clone)/Label: BUY", screen);
		Assert.Contains("Label2: " + UIUtil.FormatScCurrencyString(1500, true), screen);

		Host.Back();
		Assert.Contains("WeaponTypePlate(Clone)/Name: SMGS", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// A name with a bracketed word must be typed out in full; the newline right after it in the
	/// check shows nothing follows it or is cut from it.
	/// </summary>
	[Fact]
	public void ANameWithABracketedWordTypesOutWhole()
	{
		Host.Start(_data);
		Singleton.shopData.GetWeaponShopItemByWeapon("shotgun").nameId = "Shotgun [X]";
		Tap("WEAPONS");
		Tap("SHOTGUNS");
		Assert.Contains("NameLabel: TIER 1: Shotgun [X]\n", Screen());
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Tapping UPGRADE mid-typing and coming back must show the same item, fully typed, with its
	/// equipped status.
	/// </summary>
	[Fact]
	public void UpgradeLeadsToTheUpgradeScreenAndBackToTheItemShownAgain()
	{
		Host.Start(_data);
		Tap("WEAPONS");
		Tap("SMGS");

		// Tapped while the name is still being typed.
		Tap("UPGRADE");
		Assert.Contains("[UpgradeScreen(Clone)]", Host.Screen());
		Host.Back();

		string screen = Screen();
		Assert.Contains("[ShopScreen(Clone)]", screen);
		Assert.Contains("NameLabel: TIER 1: SMG", screen);
		Assert.Contains("Status/Label: Equipped", screen);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Adds 1000 so the balance covers the 1500 price, then checks the spend, the analytics sink
	/// event, ownership, the panel and the save.
	/// </summary>
	[Fact]
	public void BuyingAWeaponForSoftCurrencySpendsItAndSavesTheWeapon()
	{
		OpenShotguns();
		Stats.EarnMoney("soft", 1000, "test", "test");
		int soft = Stats.softCurrency;
		// Cleared so that only the purchase's analytics messages are searched.
		AStats.Sent.Clear();

		Tap("BUY");

		// Exactly the 1500 price is taken.
		Assert.Equal(soft - 1500, Stats.softCurrency);
		Assert.Contains(AStats.Sent, l => l.StartsWith("Flurry.LogEvent") && l.Contains("SC_SINK") && l.Contains("\"amt\":\"1500\""));
		Assert.Contains(AStats.Sent, l => l.Contains("SC_SINK") && l.Contains("\"item_category\":\"Weapon\""));
		Assert.True(Singleton.playerInfo.weapons.HasWeapon("shotgun"));
		string screen = Screen();
		Assert.Contains("Status/Label: Bought", screen);
		Assert.Contains("Label: EQUIP", screen);
		// The top bar shows the new balance.
		Assert.Contains("SCLabel: " + UIUtil.FormatScCurrencyString(soft - 1500, true), screen);
		Assert.Contains("<key>shotgun</key>", SaveFile());
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Buys and equips the shotgun, then checks the home weapon plate before and after a quit and
	/// restart on the same data.
	/// </summary>
	[Fact]
	public void EquippingAWeaponSavesItAndShowsItOnTheHomePlate()
	{
		OpenShotguns();
		Stats.EarnMoney("soft", 1000, "test", "test");
		Tap("BUY");

		Tap("EQUIP");

		Assert.Contains("Status/Label: Equipped", Screen());
		// Two backs: first to the type list, then home.
		Host.Back();
		Host.Back();
		string screen = Host.Screen();
		Assert.Contains("[HomeScreen(Clone)]", screen);
		Assert.Contains("WeaponShopItemPlate/NameLabel: TIER 1: Shotgun", screen);
		// Quit and Start on the same folder show that the choice was saved.
		Host.Quit();
		Host.Start(_data);
		Assert.Contains("WeaponShopItemPlate/NameLabel: TIER 1: Shotgun", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Without extra money the purchase fails and the RP box is offered; its spin takes all RP and
	/// must give just the reward it names.
	/// </summary>
	[Fact]
	public void TooLittleSoftCurrencyOffersTheRpBoxWhoseSpinGivesItsReward()
	{
		OpenShotguns();
		int soft = Stats.softCurrency, xp = Stats.xp, drones = Singleton.playerInfo.consumables.GetConsumableCount("drone");

		Tap("BUY");
		Assert.Equal(soft, Stats.softCurrency);
		Assert.False(Singleton.playerInfo.weapons.HasWeapon("shotgun"));
		// Balance and weapons are untouched before the offer.
		Assert.Contains("Do you want to use a RP Mystery Box", Host.Screen());

		Tap("YES");
		string screen = Host.Screen();
		Assert.Contains("[MysteryBoxPopup(Clone)]", screen);
		Assert.Contains("Label: You can get Plasma Gun", screen);
		Tap("SPIN");
		// The spin takes every RP the player had, leaving 0.
		Assert.Equal(0, Stats.rp);
		Assert.Contains("[BoxPopup(Clone)]", Host.Screen());
		// Four seconds let the spin stop on a reward.
		Engine.RunSeconds(4f);

		string got = Got();
		// One branch per possible reward; the last branch asserts the plasma gun with the reward
		// text as its message, so an unexpected reward fails showing its name.
		if (got == "50 XP") Assert.Equal(xp + 50, Stats.xp);
		else if (got == "5 RP") Assert.Equal(5, Stats.rp);
		else if (got == "Drone") Assert.Equal(drones + 1, Singleton.playerInfo.consumables.GetConsumableCount("drone"));
		else Assert.True(got == "Plasma Gun" && Singleton.playerInfo.weapons.HasWeapon("plasma"), got);
		Tap("Get reward");
		Assert.DoesNotContain("[BoxPopup(Clone)]", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Buying the cash box charges 20 hard currency and spins at once, without the examine popup.
	/// </summary>
	[Fact]
	public void TheCashBoxBoughtInTheShopSpinsAtOnceAndGivesWhatItNames()
	{
		Host.Start(_data);
		Tap("ITEMS");
		Tap("Cash Mystery Box");
		string screen = Screen();
		Assert.Contains("Label: EXAMINE", screen);
		int hard = Stats.hardCurrency, soft = Stats.softCurrency, medkits = Singleton.playerInfo.consumables.GetConsumableCount("medkit");

		Tap("Right/MainButton(Clone)");

		Assert.Equal(hard - 20, Stats.hardCurrency);
		Assert.Contains("[BoxPopup(Clone)]", Host.Screen());
		Assert.DoesNotContain("[MysteryBoxPopup(Clone)]", Host.Screen());
		Engine.RunSeconds(4f);
		string got = Got();
		// A 10 HC reward refunds part of the price: hard - 20 + 10 = hard - 10.
		if (got == "500 SC") Assert.Equal(soft + 500, Stats.softCurrency);
		else if (got == "10 HC") Assert.Equal(hard - 10, Stats.hardCurrency);
		else if (got == "2 x Medkit") Assert.Equal(medkits + 2, Singleton.playerInfo.consumables.GetConsumableCount("medkit"));
		else Assert.True(got == "Railgun" && Singleton.playerInfo.weapons.HasWeapon("railgun"), got);
		// The bought spin leaves the box's spin count at 0.
		Assert.Equal(0, Stats.GetMysteryBoxSpinCount("box_hard"));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Leaves 2 hard currency, too little for a revive, so BUY opens the bank showing that balance
	/// and adds no revive.
	/// </summary>
	[Fact]
	public void TooLittleHardCurrencyOpensTheBank()
	{
		Host.Start(_data);
		Stats.SpendMoney("hard", Stats.hardCurrency - 2, "test", "test", "test");
		Tap("ITEMS");
		Tap("Revive");
		int revives = Singleton.playerInfo.consumables.GetConsumableCount("revive");

		Tap("BUY");

		string screen = Host.Screen();
		Assert.Contains("[BankPopup(Clone)]", screen);
		Assert.Contains("HCLabel: " + UIUtil.FormatHcCurrencyString(2), screen);
		Assert.Equal(revives, Singleton.playerInfo.consumables.GetConsumableCount("revive"));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// With the store answering at once the purchase fails and pays nothing; offline, the store is
	/// not contacted and a connection message shows instead.
	/// </summary>
	[Fact]
	public void TheBanksPlatesBuyThroughTheStoreWhichLeavesThemUnpaid()
	{
		Host.Start(_data);
		int hard = Stats.hardCurrency;
		Tap("TopMenu/PlusButton");
		string screen = Host.Screen();
		Assert.Contains("[BankPopup(Clone)]", screen);
		Assert.Contains("Name: Handful of Credits", screen);
		Assert.Contains("Price: $0.99", screen);

		Tap("Handful of Credits");

		Assert.Contains("Your purchase failed. Please try again later.", Host.Screen());
		Assert.Equal(hard, Stats.hardCurrency);

		// Without a network the store is not asked at all.
		Tap("Ok");
		Engine.reachability = NetworkReachability.NotReachable;
		// Held requests would leave Connecting to store... on screen if a request were made, so
		// its absence shows that none was.
		AInAppPurchase.holdRequests = true;
		Tap("Handful of Credits");
		string screen2 = Host.Screen();
		Assert.Contains("Unable to connect to store.", screen2);
		Assert.DoesNotContain("Connecting to store...", screen2);
		Assert.Equal(hard, Stats.hardCurrency);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Holding the request keeps the purchase open until SimulatePurchase completes it by product
	/// id. The completed purchase adds 100 hard currency, shows the reward popup and survives a
	/// restart.
	/// </summary>
	[Fact]
	public void APurchaseThatTheStorePutsThroughRaisesHardCurrencyAndIsSaved()
	{
		Host.Start(_data);
		int hard = Stats.hardCurrency;
		AInAppPurchase.holdRequests = true;
		Tap("TopMenu/PlusButton");
		Tap("Handful of Credits");
		Assert.Contains("Connecting to store...", Host.Screen());

		AInAppPurchase.SimulatePurchase("hc_small");
		// Five frames let the completion reach stats and screen.
		Engine.RunFrames(5);

		Assert.Equal(hard + 100, Stats.hardCurrency);
		string screen = Host.Screen();
		Assert.DoesNotContain("Connecting to store...", screen);
		Assert.Contains("[CurrencyRewardPopup(Clone)]", screen);
		Assert.Contains("HCLabel: " + UIUtil.FormatHcCurrencyString(hard + 100), screen);
		Host.Quit();
		Host.Start(_data);
		Assert.Equal(hard + 100, Stats.hardCurrency);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// After six seconds the banner switches from its sale label to a 600-credit store offer,
	/// bought here through a held store request.
	/// </summary>
	[Fact]
	public void TheHomeSaleBannerTurnsToACreditsOfferThatBuysThroughTheStore()
	{
		Host.Start(_data);
		Assert.Contains("SaleItemPlate/Button/SaleLabel: 33% OFF NOW!", Host.Screen());
		int hard = Stats.hardCurrency;
		AInAppPurchase.holdRequests = true;

		Engine.RunSeconds(6f);
		string screen = Host.Screen();
		Assert.Contains("ButtonIAP/GetLabel: GET " + UIUtil.FormatHcCurrencyString(600), screen);
		Assert.Contains("ButtonIAP/PriceLabel: for only $4.99", screen);
		Tap("Right/Objects/SaleItemPlate/ButtonIAP");
		Assert.Contains("Connecting to store...", Host.Screen());
		AInAppPurchase.SimulatePurchase("hc_big");
		Engine.RunFrames(5);

		Assert.Equal(hard + 600, Stats.hardCurrency);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// The banner's plain button opens the Starter Pack in the shop; buying it for 20 hard currency
	/// gives 2000 soft, the shotgun and three medkits, and the pack then leaves the shop.
	/// </summary>
	[Fact]
	public void TheHomeSaleBannerOpensTheShopAtItsPackWhichSellsAtTheSalePrice()
	{
		Host.Start(_data);
		int hard = Stats.hardCurrency, soft = Stats.softCurrency, medkits = Singleton.playerInfo.consumables.GetConsumableCount("medkit");
		Tap("Right/Objects/SaleItemPlate/Button");
		string screen = Screen();
		Assert.Contains("TitleLabel: Starter Pack", screen);
		Assert.Contains("Right/Pack/Template(Clone)/Name: Shotgun", screen);
		Assert.Contains("BigButton(Clone)/Label2: " + UIUtil.FormatHcCurrencyString(20, true), screen);

		Tap("Right/BigButton(Clone)");

		Assert.Equal(hard - 20, Stats.hardCurrency);
		Assert.Equal(soft + 2000, Stats.softCurrency);
		Assert.True(Singleton.playerInfo.weapons.HasWeapon("shotgun"));
		Assert.Equal(medkits + 3, Singleton.playerInfo.consumables.GetConsumableCount("medkit"));
		Assert.DoesNotContain("Name: Starter Pack", Screen());
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// With no energy, starting a mission that costs some leads to the video offer. After a
	/// successful simulated video, the claim popup adds at least 5 energy and the game stays home.
	/// </summary>
	[Fact]
	public void AnEnergyVideoOnceWatchedIsClaimedInTheVideoPopup()
	{
		Host.Start(_data);
		Stats.energy = 0;
		var mission = Singleton.data.missions.Values.First(m => m.energy > 0);
		Singleton.game.TryGoToGameLevel(mission, Mission.Difficulty.Normal);
		Engine.RunFrames(5);
		// The offer itself is a job of the home area (HomePromptTests); here the claim after it.
		Tap("Ok");
		// GET REWARD closes the popup for the video, and no energy is given before the ad reports
		// success.
		Tap("GET REWARD");
		Assert.DoesNotContain("[WatchVideoPopup(Clone)]", Host.Screen());
		Assert.True(Stats.energy < 1f);
		// The ads plugin reports a completed video, which brings up the claim.
		Zenmetor.Plugins.AAds.VideoAds.SimulateRewardsForTest(new Zenmetor.Plugins.AAds.RewardsReceivedEventArgs { Successful = true });
		Engine.RunFrames(5);

		string screen = Host.Screen();
		Assert.Contains("CLAIM YOUR REWARD", screen);
		Assert.True(Stats.energy >= 5f);
		Tap("GET IT NOW");
		Assert.DoesNotContain("[WatchVideoPopup(Clone)]", Host.Screen());
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// EXAMINE opens the box's spin popup without charging RP or counting a spin.
	/// </summary>
	[Fact]
	public void ExaminingABoxShowsItsSpinOfferWithoutPaying()
	{
		Host.Start(_data);
		Tap("ITEMS");
		Tap("RP Mystery Box");
		int rp = Stats.rp;

		Tap("EXAMINE");

		string screen = Host.Screen();
		Assert.Contains("[MysteryBoxPopup(Clone)]", screen);
		Assert.Contains("Label: SPIN", screen);
		Assert.Equal(rp, Stats.rp);
		Assert.Equal(0, Stats.GetMysteryBoxSpinCount("box_rp"));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Equipping the white suit replaces the EQUIP button with the Equipped status.
	/// </summary>
	[Fact]
	public void EquippingASuitMarksItEquippedInTheShop()
	{
		Host.Start(_data);
		Tap("SUITS");
		Tap("White Suit");

		Tap("EQUIP");

		Assert.True(Singleton.playerInfo.costumes.IsEquipped("suit_white"));
		string screen = Screen();
		Assert.DoesNotContain("Label: EQUIP", screen);
		Assert.Contains("Status/Label: Equipped", screen);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// The assault suit's main button asks for its second price, 10000 soft. With too little it
	/// buys nothing and opens a tutorial prompt; with enough it takes exactly that and leaves hard
	/// currency alone.
	/// </summary>
	[Fact]
	public void TheSecondPriceIsPaidInItsOwnCurrencyOrNotAtAll()
	{
		Host.Start(_data);
		Tap("SUITS");
		Tap("Assault Suit");
		int hard = Stats.hardCurrency, soft = Stats.softCurrency;
		Assert.Contains("Label2: " + UIUtil.FormatScCurrencyString(10000, true), Screen());

		// Button1 carries the second price (soft); too little of it buys nothing.
		Tap("Right/MainButton(Clone)");
		Assert.Equal(soft, Stats.softCurrency);
		Assert.False(Singleton.playerInfo.costumes.HasCostume("suit_assault"));
		Assert.Contains("[TutorialInfoPopup(Clone)]", Host.Screen());
		Tap("NO");

		Stats.EarnMoney("soft", 10000, "test", "test");
		Tap("Right/MainButton(Clone)");
		// The 10000 earned minus the 10000 price brings soft currency back to where it started.
		Assert.Equal(soft, Stats.softCurrency);
		Assert.Equal(hard, Stats.hardCurrency);
		Assert.True(Singleton.playerInfo.costumes.HasCostume("suit_assault"));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// A completed first-purchase offer delivers the railgun and confirms the purchase, and the
	/// bank then lists its other plates without this offer.
	/// </summary>
	[Fact]
	public void TheFirstPurchaseOfferDeliversItsItemAndThenLeavesTheBank()
	{
		Host.Start(_data);
		AInAppPurchase.holdRequests = true;
		Tap("TopMenu/PlusButton");
		Tap("First Purchase Offer");

		AInAppPurchase.SimulatePurchase("first_offer");
		Engine.RunFrames(5);

		Assert.True(Singleton.playerInfo.weapons.HasWeapon("railgun"));
		string screen = Host.Screen();
		Assert.Contains("You successfully purchased the following product", screen);
		Assert.Contains("Name: Handful of Credits", screen);
		Assert.DoesNotContain("Name: First Purchase Offer", screen);
		Assert.Empty(Engine.exceptions);
	}
}
