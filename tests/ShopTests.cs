/*
 * Plays the wardrobe, the clothing store and the store screen through HUD taps on the example
 * scene and checks inventory counts, worn sockets, labels and popups. Small helpers find screen
 * objects by path, read labels, and tap and let frames run. Open and RestartIn chain a tap or
 * restart with waits for a UIController state. Tests that change the store's data or billing work
 * on their own CDN copy through WithOwnServer, or reset the static IAP lists and flags in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>Wardrobe, clothing store and store, played through the HUD's buttons on the example's scene.</summary>
public class ShopTests : PlayTest
{
	static int Count(string item)
	{
		// Inventory count of an item key, used to read currencies such as Inv_GrindCurrency (500
		// at the start of these tests).
		return InventoryManager.GetInstance().GetItemCount(item);
	}

	static string Worn(string socket)
	{
		// Item key saved in a GameState socket; null when the socket holds nothing.
		return GameState.GetInstance().GetSocket(socket);
	}

	static string Text(string path)
	{
		return Program.Find(path).GetComponent<UILabel>().text;
	}

	static bool Shows(string path)
	{
		return Program.Find(path) != null;
	}

	/// <summary>
	/// Taps an object found by a search rather than by path, then runs frames with a condition that
	/// never holds, so the full limit of 30 runs and the tap's effects settle.
	/// </summary>
	static void TapOn(GameObject target)
	{
		Assert.NotNull(target);
		Program.Tap(target);
		Engine.RunUntil(() => false, 30);
	}

	/// <summary>A HUD button that slides a screen in: the state, then input back on once it is in.</summary>
	static void Open(string button, UIController.State state)
	{
		Tap(button);
		Until(state);
		// The state is reached before the slide-in ends; waiting for InputEnabled keeps the next
		// tap from being lost.
		Until(InputManager.InputEnabled, "the screen in place");
	}

	/// <summary>The saved game is in that room when the player starts again and reaches the main menu.</summary>
	static void RestartIn(string room)
	{
		// Only the saved room is changed, and the restart at the title loads the game into it.
		GameState.GetInstance().currentRoom = room;
		Start(UIController.State.InTitle);
		Tap("Title");
		Until(UIController.State.InMainMenu);
	}

	// J8: the wardrobe dresses the character through ClothingAssistant and the Paperdoll.
	static GameObject Slot(string item)
	{
		// Matches the ClothingAssistant item key on each wardrobe button and returns null when no
		// button shows that item.
		return UnityEngine.Object.FindObjectsOfType<ButtonInventory>().Select(b => b.gameObject).FirstOrDefault(b => b.GetComponent<ClothingAssistant>().GetItemKey() == item);
	}

	static Paperdoll Doll
	{
		get
		{
			return ClothingManager.GetInstance().HelloKitty;
		}
	}

	[Fact]
	public void ATapWearsOrTakesOffTheItem_AnEmptiedSocketGetsItsDefault_AndTheSavedOutfitIsWornAfterARestart()
	{
		ToMainMenu();
		Open("HUD/BottomBar/OpenInventory", UIController.State.InInventory);
		// The overalls are the starting outfit, so their slot is the one checked.
		Assert.True(Slot("OverallsRedAndLightPinkShirt").GetComponent<ButtonInventory>().oCheckmark.enabled);
		Assert.Null(Slot("DefaultTop"));	// defaults are no items to choose

		TapOn(Slot("ShirtLightPink"));
		Assert.Equal("ShirtLightPink", Worn("socketBodyTop"));
		// The overalls filled both top and bottom, so the shirt replacing them leaves the bottom
		// socket to its default.
		Assert.Equal("DefaultBottom", Worn("socketBodyBottom"));	// the overalls left the bottom empty
		Assert.Equal("shirt_pink", Doll.top.sprite.name);
		Assert.Equal("bottom_default", Doll.bottom.sprite.name);
		Assert.False(Slot("OverallsRedAndLightPinkShirt").GetComponent<ButtonInventory>().oCheckmark.enabled);

		TapOn(Slot("ShirtLightPink"));
		// A second tap on a worn item takes it off: the top goes back to DefaultTop and the sleeve
		// socket and sprite are cleared.
		Assert.Equal("DefaultTop", Worn("socketBodyTop"));
		Assert.Null(Worn("socketLeftArm"));
		Assert.Null(Doll.leftsleeve.sprite);

		TapOn(Slot("ShirtLightPink"));
		// Worn again, then restarted at the title: the outfit is read back from the save and
		// redrawn on the Paperdoll.
		Start(UIController.State.InTitle);
		Assert.Equal("ShirtLightPink", Worn("socketBodyTop"));
		Assert.Equal("shirt_pink", Doll.top.sprite.name);
		Assert.Equal("bottom_default", Doll.bottom.sprite.name);
	}

	// J9: the room's stock as BuySellButtons; buy, wear, not enough currency, locks.
	static IEnumerable<BuySellButton> Tiles()
	{
		return UnityEngine.Object.FindObjectsOfType<BuySellButton>();
	}

	static GameObject Tile(string name)
	{
		// A tile only matches while its Name child is active, so a locked tile is never found.
		return Tiles().Select(t => t.gameObject).FirstOrDefault(t => t.transform.Find("Name").gameObject.activeSelf && t.transform.Find("Name").GetComponent<UILabel>().text == name);
	}

	/// <summary>The names on every page of the list (a locked tile hides its name).</summary>
	static List<string> Stock()
	{
		var names = new List<string>();
		while (true)
		{
			// Locked tiles are counted as "locked", which keeps their place in the order.
			names.AddRange(Tiles().Select(t => t.oName.gameObject.activeSelf ? t.oName.text : "locked"));
			if (!Shows("InventoryBar/Next"))
			{
				return names;
			}
			// The loop ends on the last page, where Next is hidden, and leaves the list showing
			// that page.
			Tap("InventoryBar/Next");
		}
	}

	[Fact]
	public void TheBoutiqueSellsItsStockWithSaleAndBonus_WearSpendsAddsEquipsAndPaysTheStylist_BuyOnlyAdds()
	{
		ToMainMenu();
		RestartIn("boutique");
		Open("HUD/OpenStore", UIController.State.InClothingStore);
		GameObject skirt = Tile("Pink pleated skirt");
		// 150 × 0.75 = 112.5, shown as 112.
		Assert.Equal("112", skirt.GetComponent<BuySellButton>().oPrice.text);	// 150, 25% off
		Assert.True(skirt.GetComponent<BuySellButton>().oPromoContainer.gameObject.activeSelf);
		Assert.Equal("+11", skirt.GetComponent<BuySellButton>().oBonusAmount.text);	// what the purchase pays

		TapOn(skirt);
		Assert.Equal("112", Text("BuyConfirm/Container/Price"));
		Tap("BuyConfirm/Container/Wear");
		// 500 − 112 = 388.
		Assert.Equal(388, Count("Inv_GrindCurrency"));
		Assert.Equal(1, Count("SkirtPinkPleated"));
		Assert.Equal("SkirtPinkPleated", Worn("socketBodyBottom"));
		Assert.Equal("DefaultTop", Worn("socketBodyTop"));	// the skirt took the overalls off: the default top is saved too
		// Once owned, the skirt's tile leaves the store's list.
		Assert.Null(Tile("Pink pleated skirt"));
		// The stylist bonus arrives as kibble after the purchase, so the count is waited for
		// rather than read at once.
		Until(() => Count("Att_Stylist") == 11, "the stylist kibble");

		TapOn(Tile("Yellow blouse"));
		Tap("BuyConfirm/Container/Buy");
		// The blouse takes 388 − 218 = 170; Buy only adds it to the inventory and leaves the top
		// socket as it was.
		Assert.Equal(218, Count("Inv_GrindCurrency"));
		Assert.Equal(1, Count("BlouseYellow"));
		Assert.Equal("DefaultTop", Worn("socketBodyTop"));

		var answers = new List<bool>();
		// The confirmation is opened directly with answers.Add as the callback, and one Step lets
		// the popup build before Back is tapped.
		UI.LoadBuyConfirm("GlassesRound", 100, "Inv_GrindCurrency", ClothingManager.GetInstance().GetClothingDataForItem("GlassesRound"), answers.Add);
		Engine.Step();
		Tap("BuyConfirm/Container/Back");
		Assert.Equal(new[] { false }, answers);	// backing out tells the caller nothing was bought
		Assert.Equal(218, Count("Inv_GrindCurrency"));
		Assert.Equal(0, Count("GlassesRound"));
	}

	[Fact]
	public void TooLittleCurrency_GivesItsPopup_NoStays_YesLeadsToTheStoreForThatCurrency()
	{
		ToMainMenu();
		RestartIn("boutique");
		Open("HUD/OpenStore", UIController.State.InClothingStore);
		// The sweater and the chef costume are on the third page of the list.
		Tap("InventoryBar/Next");
		Tap("InventoryBar/Next");

		TapOn(Tile("Green sweater"));
		Assert.Equal("You need 20 Hearts.", Text("GenPop/Message"));
		// The popup hides the inventory bar, and No brings it back without leaving the store.
		Assert.False(Shows("Inventory/InventoryBar"));
		Tap("GenPop/No");
		Assert.True(Shows("Inventory/InventoryBar"));
		Assert.Equal(UIController.State.InClothingStore, UI.currentState);

		TapOn(Tile("Chef costume"));
		Assert.Equal("You need 15 Gems.", Text("GenPop/Message"));
		Tap("GenPop/Yes");
		Until(UIController.State.InStore);
		Assert.Equal("Gems", Text("Store/Title"));
		// The costume needs 15 gems and the player has 10; Yes only opens the Gems tab and buys
		// nothing.
		Assert.Equal(10, Count("Inv_PremiumCurrency"));
		Assert.Equal(0, Count("CostumeChef"));
	}

	[Fact]
	public void AQuestHidesItsItemUntilStarted_TheGlobalLevelHidesLaterStock_AndTooLowAnAttributeLocksWithItsPopup()
	{
		ToMainMenu();
		InventoryManager.GetInstance().AddItem("Att_Sports", 1);	// sports level 1: the level-2 cap shows, locked
		RestartIn("park");
		Open("HUD/OpenStore", UIController.State.InClothingStore);
		// The cap is the only tile in the park with its unlock container showing.
		BuySellButton cap = Tiles().Single(t => t.oUnlockContainer.gameObject.activeSelf);
		Assert.Equal("Sports level 2", cap.oUnlockLevel.text);
		Assert.False(cap.oPurchaseContainer.gameObject.activeSelf);
		TapOn(cap.gameObject);
		Assert.Equal("Higher level needed", Text("GenPop/Title"));
		Tap("GenPop/Yes");
		// Yes on the level popup closes it; nothing is bought and the coins stay at 500.
		Assert.Equal(0, Count("CapSporty"));
		Assert.Equal(500, Count("Inv_GrindCurrency"));

		RestartIn("boutique");
		Open("HUD/OpenStore", UIController.State.InClothingStore);
		Tap("TabBar/Hats");
		// Before q_style begins, the straw hat is hidden and the beret is the only hat.
		Assert.Equal(new[] { "Red beret" }, Stock());
		Tap("TabBar/Clothing");
		Assert.DoesNotContain("Blue jeans", Stock());

		QuestManager.GetInstance().BeginQuest("q_style");
		// Twenty crafts points take the global level to 2, which shows the jeans, and the begun
		// quest shows the straw hat ahead of the beret.
		InventoryManager.GetInstance().AddItem("Att_Crafts", 20);	// global level 2
		Tap("TabBar/Hats");
		Assert.Equal(new[] { "Straw hat", "Red beret" }, Stock());
		Tap("TabBar/Clothing");
		Assert.Contains("Blue jeans", Stock());
	}

	// J10: the store's tabs, energy for gems, money purchases through the billing stand-in, rewarded videos.
	[Fact]
	public void EnergyIsBoughtWithGemsOnlyAfterTheConfirmation_AndTooFewGemsLeadToTheGemTab()
	{
		ToMainMenu();
		Open("HUD/TopBar/EnergyBox", UIController.State.InStore);
		Assert.Equal("Energy", Text("Store/Title"));
		// The largest container is not shown on the energy tab.
		Assert.Equal("6", Text("Store/XS/PremiumPrice"));
		Assert.False(Shows("Store/ContainerXL"));

		Tap("Store/XS/Buy");
		Assert.Equal("Spend 6 gems on 5 energy?", Text("GenPop/Message"));
		Tap("GenPop/No");
		// No leaves the 10 gems untouched; Yes then takes 10 − 6 = 4 and gives 10 + 5 = 15 energy.
		Assert.Equal(10, Count("Inv_PremiumCurrency"));
		Tap("Store/XS/Buy");
		Tap("GenPop/Yes");
		Assert.Equal(4, Count("Inv_PremiumCurrency"));
		Assert.Equal(15, Count("Inv_Energy"));
		// Closes the popup still showing after the gem purchase.
		Tap("GenPop/Yes");

		Tap("Store/XS/Buy");
		// 4 gems are fewer than the 6 needed, so the "Not enough" popup leads to the Gems tab
		// instead of buying.
		Assert.Equal("Not enough", Text("GenPop/Title"));
		Tap("GenPop/Yes");
		Assert.Equal("Gems", Text("Store/Title"));
		Assert.Equal(4, Count("Inv_PremiumCurrency"));
	}

	[Fact]
	public void AMoneyPurchase_ShowsTheStorePrice_UnpaidShowsTheErrorAndGrantsNothing_PaidGrantsTheCurrencyAndIsReported()
	{
		// The static lists are cleared so that the assertions see only this test's purchases,
		// events and transactions.
		IAP.Purchases.Clear();
		FlurryAnalytics.Events.Clear();
		Tenjin.Transactions.Clear();
		try
		{
			ToMainMenu();
			Open("HUD/TopBar/PremiumBox", UIController.State.InStore);
			Assert.Equal("$0.99", Text("Store/XS/Price"));
			Tap("Store/XS/Buy");
			// With PurchaseSucceeds false, the purchase is requested but reported unpaid, and no
			// gems are granted.
			Assert.Equal(new[] { "premium_xsmall" }, IAP.Purchases);
			Assert.Contains("Purchase not paid", Text("GenPop/Message"));
			Assert.Equal(10, Count("Inv_PremiumCurrency"));
			Assert.Contains(FlurryAnalytics.Events, e => e.name == "IAP Fail");
			Tap("GenPop/Yes");

			IAP.PurchaseSucceeds = true;
			Tap("HUD/TopBar/GrindBox");
			Assert.Equal("$1.99", Text("Store/S/Price"));
			Tap("Store/S/Buy");
			// The S coin pack adds 2560 to the starting 500.
			Assert.Equal(500 + 2560, Count("Inv_GrindCurrency"));
			Assert.Equal("Thank you for your purchase!", Text("GenPop/MessageForImage"));
			Assert.Contains(Tenjin.Transactions, t => t.productId == "Grind_Small" && t.currencyCode == "USD");
		}
		finally
		{
			// Reset even when an assertion fails, so later tests start with failing purchases and
			// an empty list.
			IAP.Purchases.Clear();
			IAP.PurchaseSucceeds = false;
		}
	}

	[Fact]
	public void WithoutTheSaleDefinitions_TheBoutiqueAndTheStoreSellAtFullPrice()
	{
		WithOwnServer((server, cdn) =>
		{
			// With MTX.json removed from this test's CDN copy, no sale applies: the skirt is 150
			// with no promo badge, and the gem store still shows its price.
			File.Delete(Path.Combine(cdn, "bundles", "economy", "MTX.json"));
			ToMainMenu();
			RestartIn("boutique");
			Open("HUD/OpenStore", UIController.State.InClothingStore);
			GameObject skirt = Tile("Pink pleated skirt");
			Assert.Equal("150", skirt.GetComponent<BuySellButton>().oPrice.text);
			Assert.False(skirt.GetComponent<BuySellButton>().oPromoContainer.gameObject.activeSelf);

			Tap("InventoryBar/Next");
			Tap("InventoryBar/Next");
			TapOn(Tile("Chef costume"));	// too few gems: on to the gem store
			Tap("GenPop/Yes");
			Until(UIController.State.InStore);
			Assert.Equal("Gems", Text("Store/Title"));
			Assert.Equal("$0.99", Text("Store/XS/Price"));
		});
	}

	[Fact]
	public void AVideoPaysItsTabsCurrency_UpToMaxAds_AndOneMoreComesBackPerRechargeTime()
	{
		ToMainMenu();
		Open("HUD/TopBar/PremiumBox", UIController.State.InStore);
		Tap("Store/VideoContainer/Video");
		// One video on the gem tab pays 2 gems: 10 → 12.
		Assert.Equal(12, Count("Inv_PremiumCurrency"));
		Tap("GenPop/Yes");
		Tap("HUD/TopBar/GrindBox");
		Assert.Equal("Coins", Text("Store/Title"));
		for (int i = 0; i < 2; i++)
		{
			Tap("Store/VideoContainer/Video");
			Tap("GenPop/Yes");
		}
		// Two videos on the coin tab add 100 each, and with three ads watched in all the video
		// button is hidden.
		Assert.Equal(700, Count("Inv_GrindCurrency"));
		Assert.Equal(3, Count("Inv_Ad"));
		Assert.False(Shows("Store/VideoContainer/Video"));

		Tap("Store/Back");
		Until(UIController.State.InMainMenu);
		// Moving lastAd back 61 s lets one recharge pass, so on reopening the count drops from 3
		// to 2 and the video is offered again.
		GameState.GetInstance().lastAd = (GameState.GetInstance().Now - TimeSpan.FromSeconds(61)).ToString();	// a minute later
		Open("HUD/TopBar/GrindBox", UIController.State.InStore);
		Assert.Equal(2, Count("Inv_Ad"));
		Assert.True(Shows("Store/VideoContainer/Video"));
	}
}
