/*
 * Drives the menu's UIController on the device named alice through the Play harness. Do takes
 * command strings that call a UIController or Message method with an argument, press a key, or run
 * a number of frames. The tests then read which objects are on, their texts and x positions, the
 * AndroidBackButton flags and the stored prefs. xUnit builds a new MenuTests, and so a new Play,
 * for each test, so no test sees another's state. Slides take frames to finish, so checks on
 * positions come after a frames command.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    private readonly Play _play = new Play();

    /// <summary>
    /// Reads the object's own active flag, not activeInHierarchy, so a panel counts as on even
    /// while a parent is hidden.
    /// </summary>
    private bool On(string name)
    {
        return _play.Alice(name).activeSelf;
    }

    /// <summary>
    /// The tests expect only the back button of the level being shown to be enabled, so Escape is
    /// handled by that level alone.
    /// </summary>
    private bool KeyEnabled(string name)
    {
        return _play.Alice(name).GetComponent<AndroidBackButton>().enabled;
    }

    [Fact]
    public void EscapeOnTheMainMenuAsksToQuitAndYesQuits()
    {
        // Escape on the main level must raise the quit prompt rather than leave at once. The quit
        // itself is seen through HasQuit, the flag Application.Quit sets in the stub.
        _play.Do("alice key Escape");
        Assert.Equal("Are you sure you want to quit?", _play.Text("MessageText"));
        Assert.True(On("MessageBox"));

        _play.Do("alice Message.Yes");
        Assert.True(_play.Host.Alice.HasQuit);
    }

    [Fact]
    public void EscapeOnTheSecondLevelClicksItsBackButtonWhileTheDisabledMainKeyStaysQuiet()
    {
        // Ten frames let the shop level finish sliding in before Escape. The 20 frames after
        // Escape let it slide back, leaving the second level resting at 125 and the main back
        // button enabled again.
        _play.Do("alice UIController.ShopButton ShopContainer", "frames 10", "alice key Escape", "frames 20");

        Assert.False(On("MessageBox"));
        Assert.Equal(125f, _play.X("SecondScrollRect"));
        Assert.False(On("ShopContainer"));
        Assert.True(KeyEnabled("BackMain"));
    }

    [Fact]
    public void TheMenuSlidesThroughItsLevelsAndBackStoppingAtZeroAnd125()
    {
        _play.Do("alice UIController.OpenDailyBonusPanel", "alice UIController.ShopButton ShopContainer", "frames 5");
        // After 5 frames the second level is at 62.5, halfway from 125 to 0, which fits a steady
        // slide of 10 frames; the next 10 frames are enough to finish it.
        Assert.Equal(62.5f, _play.X("SecondScrollRect"));
        _play.Do("frames 10");
        // At rest the shown level sits at 0, the one before it at -125 and the one after it at
        // 125.
        Assert.Equal(new[] { -125f, 0f, 125f }, new[] { _play.X("MainMenu"), _play.X("SecondScrollRect"), _play.X("ThirdScrollRect") });
        Assert.Equal("SHOP", _play.Text("MenuName"));
        Assert.False(KeyEnabled("BackMain"));

        _play.Do("alice UIController.ThirdShopMenuTransform TruckContainer", "frames 20");
        // Opening the third level shifts every level left by 125, and only BackTruck's key stays
        // enabled.
        Assert.Equal(new[] { -125f, -125f, 0f }, new[] { _play.X("MainMenu"), _play.X("SecondScrollRect"), _play.X("ThirdScrollRect") });
        Assert.Equal(new[] { false, false, false, true }, new[] { KeyEnabled("BackMain"), KeyEnabled("BackShop"), KeyEnabled("BackGarage"), KeyEnabled("BackTruck") });
        Assert.True(On("TruckPanel") && On("TruckContainer") && On("InfoPanel"));
        // The info panel is on but has IsClose set, and it is expected to be off once 60 more
        // frames have run.
        Assert.True(_play.Alice("InfoPanel").GetComponent<Animator>().GetBool("IsClose"));
        _play.Do("frames 60");
        Assert.False(On("InfoPanel"));

        // Going back from the third level to the shop hides the truck content and hands Escape
        // back to BackShop.
        _play.Do("alice UIController.SecondBackTransform ThirdScrollRect", "frames 20");
        Assert.Equal(new[] { -125f, 0f, 125f }, new[] { _play.X("MainMenu"), _play.X("SecondScrollRect"), _play.X("ThirdScrollRect") });
        Assert.False(On("TruckContainer") || On("TruckPanel"));
        Assert.True(KeyEnabled("BackShop") && !KeyEnabled("BackMain"));
        // After 80 frames the milestone and info panels are still on, unlike the closing info
        // panel earlier, which was off after 60 frames.
        _play.Do("alice UIController.OpenMileStones", "frames 80");
        Assert.True(On("MileStonePanel") && On("InfoPanel"));

        _play.Do("alice UIController.BackTransform SecondScrollRect", "frames 20");
        // Back at the start: 0, 125 and 250 are the resting x positions of the three levels on the
        // main menu.
        Assert.Equal(new[] { 0f, 125f, 250f }, new[] { _play.X("MainMenu"), _play.X("SecondScrollRect"), _play.X("ThirdScrollRect") });
        Assert.False(On("ShopContainer"));
        Assert.True(KeyEnabled("BackMain"));
    }

    [Fact]
    public void WithoutPurchasesTheGatesHold()
    {
        // The color is #CACACA, fully opaque. Colors are compared through ToString, which rounds
        // each channel to three decimals, so tiny float differences in the same gray do not fail
        // the test.
        string gray = new Color(0xCA / 255f, 0xCA / 255f, 0xCA / 255f, 1).ToString();

        // Without a bought truck the garage does not open. A message asks for a purchase, the
        // second level stays at 125, and the main back button keeps Escape.
        _play.Do("alice UIController.FirstShopMenuTransform GarageController", "frames 10");
        Assert.Equal("Please go to shop and purchase a Truck", _play.Text("MessageText"));
        Assert.Equal(125f, _play.X("SecondScrollRect"));
        Assert.False(On("GarageController"));
        Assert.True(KeyEnabled("BackMain"));
        Assert.NotEqual(gray, _play.Alice("GarageTop").GetComponent<Image>().color.ToString());

        // Moving to the truck bar is refused in the same way, leaving TruckBar off and the message
        // box up.
        _play.Do("alice UIController.MoveBotombAR TruckBar", "frames 10");
        Assert.False(On("TruckBar"));
        Assert.True(On("MessageBox"));

        _play.Do("alice UIController.OpenSuspensionItems SUSPENSION");
        Assert.Equal("Buy Suspension", _play.Text("MessageText"));
        Assert.False(On("GaragePanel") || On("SUSPENSION"));

        _play.Do("alice UIController.OpenGearItems ENGINE RPM");
        Assert.False(On("GaragePanel") || On("ENGINE RPM"));
        // With nothing bought, PartName keeps its empty text.
        Assert.Equal("", _play.Text("PartName"));

        _play.Do("alice UIController.BackTransform SecondScrollRect");
        Assert.Equal(gray, _play.Alice("GarageTop").GetComponent<Image>().color.ToString());
    }

    [Fact]
    public void ABottomBarShowsAloneAsTheSelectedContent()
    {
        // UpgradeBar is chosen first so the test can see it switched off once TruckBar follows.
        _play.Do("alice UIController.TruckBottomBar UpgradeBar", "alice UIController.TruckBottomBar TruckBar");

        Assert.True(On("TruckBar"));
        Assert.False(On("UpgradeBar"));
        Assert.Equal("TruckBar", _play.Alice("BottomRect").GetComponent<ScrollRect>().content.gameObject.name);
        Assert.Equal("TruckBar", _play.Alice("EventSystem").GetComponent<EventSystem>().currentSelectedGameObject.name);
    }

    [Fact]
    public void EachInfoButtonShowsItsPanelAndReopensTheInfoPanel()
    {
        string[,] buttons =
        {
            { "OpenDailyBonusPanel", "DailyBonusInfoPanel" }, { "OpenMileStones", "MileStonePanel" },
            { "OpenServiceItem Wash", "Wash" }, { "OpenShopItem EngineUpgrades", "ShopItem" },
            { "ShowWheelsInfo 1", "Wheel1" }, { "ShowTruckInfo 2", "Truck2" }, { "RaceInfoPanelOpen 1", "RaceInfoPanel" },
            { "OpenCreerRacePanel", "CareerInfoPanel" }
        };
        for (int i = 0; i < buttons.GetLength(0); i++)
        {
            // Closing the panel with argument 0 and running one frame before each button means
            // every button starts from a closed info panel. IsClose reading false afterwards
            // therefore shows that the button reopened it. Each assertion message names the button
            // that failed.
            _play.Do("alice UIController.CloseInformationPanel 0", "frames 1", "alice UIController." + buttons[i, 0]);
            Assert.True(On(buttons[i, 1]) && On("InfoPanel"), buttons[i, 0]);
            Assert.False(_play.Alice("InfoPanel").GetComponent<Animator>().GetBool("IsClose"), buttons[i, 0]);
        }
        _play.Do("alice UIController.CareerInfoPanelOpen 2");
        Assert.True(On("CareerPanel") && On("CareerMap2") && !On("CareerMap0"));

        // The prefs are written straight into alice's store. The test expects the panel to show
        // them, with 0 races won since no won count was set.
        _play.Host.Alice.Prefs["OnlineEntered"] = 4;
        _play.Host.Alice.Prefs["OnlinePlayerNAme"] = "Ann";
        _play.Do("alice UIController.OpenOnlineRacePanel");
        // The panel is not on right after the call but is on after 16 frames, so it opens after a
        // delay.
        Assert.False(On("OnlineRacePanel"));
        _play.Do("frames 16");
        Assert.True(On("OnlineRacePanel"));
        Assert.Equal("Races Entered: 4", _play.Text("RaceEnteredText"));
        Assert.Equal("Races Won: 0", _play.Text("RaceWonText"));
        Assert.Equal("Ann", _play.Alice("PlayerNameInput").GetComponent<InputField>().text);
    }

    [Fact]
    public void EachOfferHasItsPromptAndYesEndsUnpaid()
    {
        // Offer ids 0 to 6 index this array. Id 7 is past its end and must show no prompt.
        string[] offers = { "3100 points for $0.99", "6800 points for $1.99", "16300 points for $4.99", "34500 points for $9.99",
            "85000 points for $19.99", "25 Gems for $1.99", "150 Gems for $4.99" };
        for (int id = 0; id < offers.Length; id++)
        {
            _play.Do("alice UIController.OpenPointsInfo " + id);
            Assert.Equal("Are you sure you want to buy " + offers[id], _play.Text("MessageText"));
        }
        _play.Do("alice UIController.OpenPointsInfo 7");
        Assert.False(On("MessageBox"));

        _play.Do("alice UIController.buyThreeTrucks");
        Assert.Contains("3 Truck Deal", _play.Text("MessageText"));
        // Store.Purchase always returns false, so Yes ends with the failure text and nothing
        // written to alice's prefs.
        _play.Do("alice Message.Yes");
        Assert.Equal("Purchase was not completed", _play.Text("MessageText"));
        Assert.Empty(_play.Host.Alice.Prefs);

        _play.Do("alice UIController.EnableTrauckIAPButton TruckIAPButton");
        Assert.True(On("TruckIAPButton"));
    }

    [Fact]
    public void SettingsPromptsFollowTheirKeysAndYesSwitchesThem()
    {
        // No must leave the sound setting untouched. After Yes the prompt turns to UnMute, and a
        // second Yes ends with no SoundPP key, as at the start.
        _play.Do("alice UIController.SoundMessage", "alice Message.No");
        Assert.False(_play.Host.Alice.Prefs.ContainsKey("SoundPP"));
        _play.Do("alice UIController.SoundMessage");
        Assert.Equal("Do you want to Mute Sound?", _play.Text("MessageText"));
        _play.Do("alice Message.Yes", "alice UIController.SoundMessage");
        Assert.Equal("Do you want to UnMute Sound?", _play.Text("MessageText"));
        _play.Do("alice Message.Yes");
        Assert.False(_play.Host.Alice.Prefs.ContainsKey("SoundPP"));

        // One Yes on music likewise flips its prompt to UnMute.
        _play.Do("alice UIController.MusicMessage", "alice Message.Yes", "alice UIController.MusicMessage");
        Assert.Equal("Do you want to UnMute Music?", _play.Text("MessageText"));

        _play.Do("alice UIController.ControllerMessage");
        Assert.Equal("Is Joystick?", _play.Text("MessageText"));
        _play.Do("alice Message.Yes");
        Assert.True(_play.Host.Alice.Prefs.ContainsKey("Joystick"));
    }

    [Fact]
    public void SmallHandlersSetTheirTextsAndObjects()
    {
        // The slider values are set before the handlers run. The value 7.6 is expected to show as
        // 008, rounded to 8 and padded to three digits, and 125 as 125.
        _play.Alice("AISpeedSlider").GetComponent<Slider>().value = 7.6f;
        _play.Alice("TorqueSlider").GetComponent<Slider>().value = 125;
        _play.Do("alice UIController.SliderSpeedTexrChange AISpeedSlider", "alice UIController.TorqueSpeedTexrChange TorqueSlider",
            "alice UIController.ChangeMenuText GARAGE", "alice UIController.EnableTapjoyButton TapjoyButton",
            "alice UIController.DisableGameOBject MainMenuCanvas");
        Assert.Equal(new[] { "008", "125", "GARAGE" }, new[] { _play.Text("AISpeedText"), _play.Text("TorqueSpeedText"), _play.Text("MenuName") });
        Assert.True(On("TapjoyButton"));
        Assert.False(On("MainMenuCanvas"));

        // Disabling that button is expected to show a message with the yes/no buttons hidden.
        _play.Do("alice UIController.EnableGameOBject MainMenuCanvas", "alice UIController.TabjoyButtonDisable TapjoyButton");
        Assert.True(On("MainMenuCanvas"));
        Assert.Equal("Initializing Tapjoy...", _play.Text("MessageText"));
        Assert.False(On("YesNoButtons"));
    }
}
