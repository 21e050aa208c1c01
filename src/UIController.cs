/*
 * Drives the main menu's sliding three-level layout. Button handlers choose what a level's
 * ScrollRect shows and set a flag, and FixedUpdate then slides the MainMenu, SecondMenu and
 * ThirdMenu rects until an anchored x threshold stops the slide. The same handlers switch which
 * AndroidBackButton components answer Escape, hide detail panels and bottom bars, and close or
 * reopen the info panel. Closing the info panel takes two steps: the animator gets IsClose, and a
 * delayed CloseInfo deactivates the panel. RefreshInfoPanel cancels that pending CloseInfo
 * whenever a panel opens in the meantime. Purchases, sound, music and controller choices go
 * through confirmation messages whose MessageboxCase tells the message box what to do.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class UIController : MonoBehaviour
{

    public Text MenuName;
    public RectTransform MainMenu;
    public RectTransform SecondMenu;
    public RectTransform ThirdMenu;
    public GameObject bottomRect;
    /// <summary>
    /// Holds the rect that the two back slides move right; BackTransform and SecondBackTransform
    /// set it before they raise their flags.
    /// </summary>
    private RectTransform newtransform;
    private RectTransform thirdtransform;
    /// <summary>
    /// Each of these flags starts one slide in FixedUpdate and is cleared there once its threshold
    /// is reached; more than one can be true at the same time.
    /// </summary>
    private bool startMoveanim;
    private bool thirdMoveanim;
    private bool startbackAnim;
    private bool thirdbackAnim;
    private bool bottomAnim;
    public GameObject[] AllContainers;
    public GameObject[] AllThirdContainers;
    public GameObject[] AllBottomBars;
    public GameObject[] AllServicesItems;
    public GameObject[] AllGarageItems;
    public GameObject[] AllUpgradeButtons;
    public GameObject[] AllTruckPanels;
    public GameObject InfoPanel;
    public GameObject ShopItem;
    public GameObject ServicesPanel;
    public GameObject GaragePanel;
    public GameObject PointsPanel;
    public GameObject TruckPanel;
    public GameObject TruckInfoPanel;
    public GameObject WheelInfoPanel;
    public GameObject RaceInfoPanel;
    public GameObject DailyBonusInfoPanel;
    public GameObject MileStonePanel;
    public GameObject CareerInfoPanel;
    public GameObject CareerPanel;
    public GameObject OnlineRacePanel;
    GameObject selectedButton;

    public GameObject MainMenuCanvas;


    /// <summary>
    /// Element 0 is toggled for the first menu level, and the last element is the only one left
    /// enabled on the third level.
    /// </summary>
    public GameObject[] AndroidBackButtons;
    public Text AISliderSpeedtext, TorqueSpeedtext;
    /// <summary>
    /// Both colors are parsed from hex strings in Start, so they are only set once Start has run.
    /// </summary>
    Color MenuGray, GarageColor;

 
    public Text RaceEnteredText,RaceWonText;
    public GameObject[] GarageColorPanels;


    public void Start()
    {
        MenuGray = new Color();
        ColorUtility.TryParseHtmlString("#CACACAFF", out MenuGray);
        GarageColor = new Color();
        ColorUtility.TryParseHtmlString("#D6B560FF", out GarageColor);
    }

    public void SliderSpeedTexrChange(Slider _speedAI)
    {
        // The "000" format pads to at least three digits and rounds any fraction: 7.6 shows as
        // "008", and 1234 shows as "1234".
        AISliderSpeedtext.text = _speedAI.value.ToString("000");
    }

    public void TorqueSpeedTexrChange(Slider _speedAI)
    {
        TorqueSpeedtext.text = _speedAI.value.ToString("000");
    }


    public void DisableGameOBject(GameObject _obj)
    {
        _obj.SetActive(false);
    }

    public void EnableGameOBject(GameObject _obj)
    {
        _obj.SetActive(true);
    }


    public void EnableTapjoyButton(GameObject _obj)
    {
        _obj.SetActive(true);
    }

    public void EnableTJOBject(GameObject _obj)
    {
        _obj.SetActive(true);
    }

    GameObject TJ_Btn;
    /// <summary>
    /// Only stores the button and shows a message; nothing reads TJ_Btn afterwards.
    /// </summary>
    public void TabjoyButtonDisable(GameObject obj)
    {
        TJ_Btn = obj;
        Message.instance.AppearMessage("Initializing Tapjoy...");
    }

    /// <summary>
    /// Closes the message box that TabjoyButtonDisable opened.
    /// </summary>
    void DisableTJ_Btn()

    {
        Message.instance.CloseMessageBox();


    }

    //Spend Points and Gems Functionality
    public void SpendCurrency()
    {

    }

    //Select The First item
    public void FirstShopMenuTransform(GameObject _secondMenu)
    {

        // The test compares the object's name, so renaming GarageController in the scene silently
        // turns off the garage tint.
        if (_secondMenu.gameObject.name == "GarageController")
        {
            foreach (GameObject obj in GarageColorPanels)
            {
                obj.GetComponent<Image>().color = GarageColor;
            }

        }
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);

        // With no truck owned the slide never starts and the menu stays where it is; only the shop
        // prompt appears and the main-level back key stays on.
        if (MonoSingleton<TruckShop>.Instance.FirstTruckBuy() == false)
        {
            ShutDownBottomPanels();
            Message.instance.ShowResultMessage("Please go to shop and purchase a Truck", MessageboxCase.FirstBuyTruck);
 

        }
        else
        {
            // Turns off the first-level Escape handler while the second level is shown;
            // BackTransform turns it on again.
            AndroidBackButtons[0].GetComponent<AndroidBackButton>().enabled = false;
            ShutDownBottomPanels();
            Message.instance.CloseMessageBox();
            _secondMenu.SetActive(true);
            // Points the second level's ScrollRect at the chosen submenu, so that submenu is the
            // one that scrolls.
            SecondMenu.GetComponent<ScrollRect>().content = _secondMenu.GetComponent<RectTransform>();

            // FixedUpdate then slides all three rects left until SecondMenu's anchored x is 0 or
            // less.
            startMoveanim = true;
        }

    }

    /// <summary>
    /// Does the same as FirstShopMenuTransform without the garage tint or the owned-truck check,
    /// and it titles the menu SHOP.
    /// </summary>
    public void ShopButton(GameObject _secondMenu)
    {
        AndroidBackButtons[0].GetComponent<AndroidBackButton>().enabled = false;
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);

        ShutDownBottomPanels();
        Message.instance.CloseMessageBox();
        _secondMenu.SetActive(true);
        SecondMenu.GetComponent<ScrollRect>().content = _secondMenu.GetComponent<RectTransform>();


        startMoveanim = true;

        MenuName.text = "SHOP";
        
    }

    public void ThirdShopMenuTransform(GameObject _thirdMenu)
    {

        // Disables every Escape handler and then enables only the last one, so the back key
        // answers only on the third level. The array must not be empty, or the last-index lookup
        // fails.
        foreach (GameObject obj in AndroidBackButtons)
        {
            obj.GetComponent<AndroidBackButton>().enabled = false;
        }
        AndroidBackButtons[AndroidBackButtons.Length - 1].GetComponent<AndroidBackButton>().enabled = true;
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        Message.instance.CloseMessageBox();
        ShutDownPanels();
        TruckPanel.SetActive(true);

        _thirdMenu.SetActive(true);

        ShutDownBottomPanels();
        // The info panel hides 1.5 seconds later unless RefreshInfoPanel cancels the close first.
        CloseInformationPanel(1.5f);

        // Wheels are checked only once the FirstTruckBuy PlayerPrefs key exists.
        if (PlayerPrefs.HasKey("FirstTruckBuy"))
            MonoSingleton<TruckShop>.Instance.CheckWheel();
        ThirdMenu.GetComponent<ScrollRect>().content = _thirdMenu.GetComponent<RectTransform>();
        // FixedUpdate slides ThirdMenu and SecondMenu left until ThirdMenu's anchored x is 0 or
        // less.
        thirdMoveanim = true;



    }

    //Back Button For First level
    public void BackTransform(RectTransform _thistransform)
    {

        // Puts the gray tint back in place of the garage gold that FirstShopMenuTransform applied.
        foreach (GameObject obj in GarageColorPanels)
        {
            obj.GetComponent<Image>().color = MenuGray;
        }

        AndroidBackButtons[0].GetComponent<AndroidBackButton>().enabled =true;

        if (_thistransform.gameObject.name == "SecondScrollRect")
            AndroidBackButtons[0].GetComponent<AndroidBackButton>().enabled = true;

        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);

        // The startbackAnim slide moves this rect, MainMenu and ThirdMenu right until this rect's
        // anchored x reaches 125; it then hides all containers and bottom bars.
        newtransform = _thistransform;
        startbackAnim = true;
       
        ShutDownPanels();
        Message.instance.CloseMessageBox();
        if (PlayerPrefs.HasKey("FirstTruckBuy"))
            MonoSingleton<TruckShop>.Instance.CheckWheel();
        // Camera position 0 is the view for the main level; the garage handlers switch to position
        // 1.
        MonoSingleton<MenuCameraPositions>.Instance.ChangePosition(0);
        CloseInformationPanel(1.5f);
    }

    /// <summary>
    /// Setting IsClose starts the closing animation. Invoke deactivates the panel after _time
    /// seconds by calling the method by name, so renaming CloseInfo would break the call without a
    /// compile error.
    /// </summary>
    public void CloseInformationPanel(float _time)
    {
        InfoPanel.GetComponent<Animator>().SetBool("IsClose", true);
        Invoke("CloseInfo", _time);
    }

    /// <summary>
    /// Hides every detail panel before another one opens. TruckPanel is not in this list, so it
    /// stays as it was.
    /// </summary>
    private void ShutDownPanels()
    {
        ShopItem.SetActive(false);
        ServicesPanel.SetActive(false);
        GaragePanel.SetActive(false);
        PointsPanel.SetActive(false);
        TruckInfoPanel.SetActive(false);
        RaceInfoPanel.SetActive(false);
        WheelInfoPanel.SetActive(false);
        DailyBonusInfoPanel.SetActive(false);
        MileStonePanel.SetActive(false);
        CareerInfoPanel.SetActive(false);
        CareerPanel.SetActive(false);
        OnlineRacePanel.SetActive(false);
    }

    //Back Button For Second Level
    public void SecondBackTransform(RectTransform _thistransform)
    {

        // Re-enables every Escape handler except the first, which hands the back key back to the
        // second level.
        foreach (GameObject obj in AndroidBackButtons)
        {
            obj.GetComponent<AndroidBackButton>().enabled = true;
        }
        AndroidBackButtons[0].GetComponent<AndroidBackButton>().enabled = false;
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        ShutDownPanels();
        Message.instance.CloseMessageBox();
        newtransform = _thistransform;
        // FixedUpdate slides this rect and SecondMenu right until this rect's anchored x reaches
        // 125, then hides the third-level containers.
        thirdbackAnim = true;

        foreach (GameObject _Truckpanel in AllTruckPanels)
        {
            _Truckpanel.SetActive(false);
        }

        // Hides all trucks first. Once a truck has been bought, the owned trucks and wheels are
        // checked again.
        MonoSingleton<TruckShop>.Instance.DisableAllTrucks();
        if (PlayerPrefs.HasKey("FirstTruckBuy"))
        {
            MonoSingleton<TruckShop>.Instance.CheckTruckBought();
            MonoSingleton<TruckShop>.Instance.CheckWheel();
        }
        ShutDownBottomPanels();
        CloseInformationPanel(1.5f);
    }

    void CloseInfo()
    {
        InfoPanel.SetActive(false);

    }

    //LevelOneButtonClick
    public void MoveBotombAR(GameObject thisBar)
    {

        // Without an owned truck, this shows the same shop prompt as FirstShopMenuTransform and
        // opens no bar.
        if (MonoSingleton<TruckShop>.Instance.FirstTruckBuy() == false)
        {
            ShutDownBottomPanels();
            Message.instance.ShowResultMessage("Please go to shop and purchase a Truck", MessageboxCase.FirstBuyTruck);


        }
        else
        {

            Message.instance.CloseMessageBox();
            ShutDownBottomPanels();
            ShutDownPanels();
            thisBar.gameObject.SetActive(true);

            bottomRect.GetComponent<ScrollRect>().content = thisBar.GetComponent<RectTransform>();


            // Marks the bar as selected in the current EventSystem.
            EventSystem.current.SetSelectedGameObject(thisBar);
            // Uses a short 0.1 second delay, so the info panel hides almost at once when a bottom
            // bar opens.
            CloseInformationPanel(.1f);
            MonoSingleton<TruckShop>.Instance.CheckWheel();
        }

    }

    /// <summary>
    /// Works like MoveBotombAR but skips the truck check, the panel shutdown and the wheel check.
    /// </summary>
    public void TruckBottomBar(GameObject thisBar)
    {
        Message.instance.CloseMessageBox();
        ShutDownBottomPanels();



        thisBar.gameObject.SetActive(true);

        bottomRect.GetComponent<ScrollRect>().content = thisBar.GetComponent<RectTransform>();


        EventSystem.current.SetSelectedGameObject(thisBar);
        CloseInformationPanel(.1f);

    }

    public void OpenDailyBonusPanel()
    {
        // Hiding the other panels first leaves only the daily bonus panel active.
        ShutDownPanels();
        DailyBonusInfoPanel.SetActive(true);
        RefreshInfoPanel();
    }

    public void OpenMileStones()
    {
        ShutDownPanels();
        MileStonePanel.SetActive(true);
        RefreshInfoPanel();
    }

    //Open Points Popup

    public void OpenPointsInfo(int _id)
    {

        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        Message.instance.CloseMessageBox();
        // Ids 0 to 6 each open a confirmation with its own MessageboxCase. Any other id only plays
        // the click and closes the message box.
        switch (_id)
        {
            case 0:
               Message.instance.ShowResultMessage("Are you sure you want to buy 3100 points for $0.99", MessageboxCase.IAP3100);
                break;
            case 1:
                Message.instance.ShowResultMessage("Are you sure you want to buy 6800 points for $1.99", MessageboxCase.IAP6800);
                break;
            case 2:
                Message.instance.ShowResultMessage("Are you sure you want to buy 16300 points for $4.99", MessageboxCase.IAP16300);
                break;
            case 3:
                Message.instance.ShowResultMessage("Are you sure you want to buy 34500 points for $9.99", MessageboxCase.IAP34500);
                break;
            case 4:
                Message.instance.ShowResultMessage("Are you sure you want to buy 85000 points for $19.99", MessageboxCase.IAP85000);
                break;
            case 5:
                Message.instance.ShowResultMessage("Are you sure you want to buy 25 Gems for $1.99", MessageboxCase.IAP25Gems);
                break;
            case 6:
                Message.instance.ShowResultMessage("Are you sure you want to buy 150 Gems for $4.99", MessageboxCase.IAP150Gems);
                break;
        }
    }

    public void buyThreeTrucks()
    {

        Message.instance.ShowResultMessage("Are you sure you want to buy 3 Truck Deal for <b>$4.99</b> \n This purchase will unlock the following trucks: <b>Thunder Tear </b>, <b> Country Boy </b>, and <b>Dominance</b>", MessageboxCase.IAP3Trucks);
    }

    public void EnableTrauckIAPButton(GameObject _TruckIAP)
    {
        // Shows the deal button only while Check3Trucks is false; nothing here hides it again.
        if (MonoSingleton<TruckShop>.Instance.Check3Trucks() == false)
        {
            _TruckIAP.SetActive(true);
        }
    }

    //Open Race 1 Ifo Panel
    public void RaceInfoPanelOpen(int _id)
    {
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);

        // Turning the panel off and then on again makes its components run OnEnable once more.
        RaceInfoPanel.SetActive(false);
        RefreshInfoPanel();
        RaceInfoPanel.SetActive(true);
        // _id is counted from 1, so id 1 selects race index 0 in both calls.
        MonoSingleton<RaceInventory>.Instance.GetRaceType(_id - 1);
        MonoSingleton<GameManager>.Instance.OpenVictory(_id - 1);
        Debug.Log(_id);
    }

    public void CareerInfoPanelOpen(int CareerId)
    {
        CareerPanel.SetActive(true);
        MonoSingleton<CareerManager>.Instance.OpenCareerMap(CareerId);
    }

    public void OpenCreerRacePanel()
    {
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        CareerInfoPanel.SetActive(false);
        RefreshInfoPanel();
        CareerInfoPanel.SetActive(true);
    }

    public void OpenOnlineRacePanel()
    {
        // Opens the panel after 0.3 seconds by method name, so renaming OpenOnlinePanel breaks the
        // call without a compile error.
        Invoke("OpenOnlinePanel", 0.3f);
    }

    void OpenOnlinePanel()
    {
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        // GetInt returns 0 for a missing key, so a first visit shows "Races Entered: 0" and "Races
        // Won: 0".
        RaceEnteredText.text = "Races Entered: " + PlayerPrefs.GetInt("OnlineEntered");
        RaceWonText.text = "Races Won: " + PlayerPrefs.GetInt("OnlineWon");
        Debug.Log(PlayerPrefs.GetString("OnlinePlayerNAme"));
        OnlineRacePanel.SetActive(false);

        RefreshInfoPanel();
        OnlineRacePanel.SetActive(true);
        // Fills the name field only when a name has been saved.
        if (PlayerPrefs.HasKey("OnlinePlayerNAme"))
            MonoSingleton<GameManager>.Instance.PlayerNameInput.text = PlayerPrefs.GetString("OnlinePlayerNAme");
    }





    //Open Item of Services
    public void OpenServiceItem(GameObject _services)
    {
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        // Hides every service item so that only the chosen one is shown.
        foreach (GameObject obj in AllServicesItems)
        {
            obj.SetActive(false);
        }

        ServicesPanel.SetActive(true);
        RefreshInfoPanel();

        _services.SetActive(true);

    }

    //Open Garage Item

    public void OpenSuspensionItems(GameObject _Slider)
    {
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
		// When suspension is not available, only a message appears and no garage item opens.
		if (MonoSingleton<TruckShop>.Instance.IsSuspensionAvailabke())
        {
            
            foreach (GameObject obj in AllGarageItems)
            {
                obj.SetActive(false);
            }
            // Camera position 1 is the garage view.
            MonoSingleton<MenuCameraPositions>.Instance.ChangePosition(1);
            GaragePanel.SetActive(true);
            RefreshInfoPanel();

            _Slider.SetActive(true);
            MonoSingleton<TruckShop>.Instance.PartName.text = _Slider.name;
        }
        else {
            Message.instance.AppearMessage("Buy Suspension");
        }
    }

    public void OpenGearItems(GameObject _Slider)
    {
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        // Each branch needs both an exact slider name and its unlock check. A name that matches
        // none, or an item that is still locked, does nothing beyond the click sound.
        if (_Slider.name == "ENGINE RPM" && MonoSingleton<TruckShop>.Instance.UnlockGarageItems(TruckShop.UnlockItems.RPM))
        {
            SetupGearEngine();

            _Slider.SetActive(true);
            MonoSingleton<TruckShop>.Instance.PartName.text = _Slider.name;
        }

        if (_Slider.name == "FINAL DRIVE" && MonoSingleton<TruckShop>.Instance.UnlockGarageItems(TruckShop.UnlockItems.FinalGearRatio))
        {
            SetupGearEngine();

            _Slider.SetActive(true);
            MonoSingleton<TruckShop>.Instance.PartName.text = _Slider.name;
        }

        if (_Slider.name == "SHIFT" && MonoSingleton<TruckShop>.Instance.UnlockGarageItems(TruckShop.UnlockItems.ShiftDuration))
        {
            SetupGearEngine();
            _Slider.SetActive(true);
            MonoSingleton<TruckShop>.Instance.PartName.text = _Slider.name;
        }

        if (_Slider.name == "SHIFT UP RPM" && MonoSingleton<TruckShop>.Instance.UnlockGarageItems(TruckShop.UnlockItems.ShiftUpRPM))
        {
            SetupGearEngine();
            _Slider.SetActive(true);
            MonoSingleton<TruckShop>.Instance.PartName.text = _Slider.name;
        }
    }

    /// <summary>
    /// Shared setup for the gear and engine sliders: it hides the other garage items, shows the
    /// garage panel, moves the camera and reopens the info panel.
    /// </summary>
    void SetupGearEngine()
    {
        foreach (GameObject obj in AllGarageItems)
        {
            obj.SetActive(false);
        }
        GaragePanel.SetActive(true);
        MonoSingleton<MenuCameraPositions>.Instance.ChangePosition(1);
        RefreshInfoPanel();
    }

    //Open Shop Items
    public void OpenShopItem(GameObject _Categorybtn)
    {
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        foreach (GameObject obj in AllUpgradeButtons)
        {
            obj.SetActive(false);
        }




        // Hides the points panel so the shop item takes its place.
        PointsPanel.SetActive(false);
        ShopItem.SetActive(true);
        RefreshInfoPanel();
        _Categorybtn.SetActive(true);

    }

    //Open wheels

    public void ShowWheelsInfo(int id)
    {
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        foreach (GameObject obj in AllUpgradeButtons)
        {
            obj.SetActive(false);
        }


        // Loads the wheel's details before the panel is shown.
        MonoSingleton<TruckShop>.Instance.GetWheelInformation(id);
        WheelInfoPanel.SetActive(true);
        RefreshInfoPanel();


    }



    public void ShowTruckInfo(int _id)
    {
        MonoSingleton<SoundManager>.Instance.PlaySoundFx(MonoSingleton<SoundManager>.Instance._buttonClick);
        foreach (GameObject obj in AllUpgradeButtons)
        {
            obj.SetActive(false);
        }

        // Loads the truck's details before both panels are shown.
        MonoSingleton<TruckShop>.Instance.GetTruckInformation(_id);
        TruckPanel.SetActive(true);
        TruckInfoPanel.SetActive(true);

        RefreshInfoPanel();
    }

    public void ShutDownBottomPanels()
    {
        // Hides every bottom bar.
        for (int i = 0; i <= AllBottomBars.Length - 1; i++)
        {
            AllBottomBars[i].SetActive(false);
        }
    }

    /// <summary>
    /// Every active slide moves 125 × 5 = 625 units per second. With a 0.02 second fixed step, that
    /// is 12.5 units per step. The stop tests run after each move, so a slide can pass its
    /// threshold by up to one step.
    /// </summary>
    void FixedUpdate()
    {

        if (startMoveanim == true)
        {
            SecondMenu.localPosition += Vector3.left * 125 * Time.deltaTime * 5;
            MainMenu.localPosition += Vector3.left * 125 * Time.deltaTime * 5;
            ThirdMenu.localPosition += Vector3.left * 125 * Time.deltaTime * 5;

            // The slide left stops once SecondMenu's anchored x is 0 or less.
            if (SecondMenu.GetComponent<RectTransform>().anchoredPosition.x <= 0f)
            {
                startMoveanim = false;
            }
        }

        if (thirdMoveanim == true)
        {
            ThirdMenu.localPosition += Vector3.left * 125 * Time.deltaTime * 5;
            SecondMenu.localPosition += Vector3.left * 125 * Time.deltaTime * 5;

            if (ThirdMenu.GetComponent<RectTransform>().anchoredPosition.x <= 0f)
            {
                thirdMoveanim = false;
            }
        }

        if (thirdbackAnim == true)
        {
            newtransform.localPosition += Vector3.right * 125 * Time.deltaTime * 5;
            SecondMenu.localPosition += Vector3.right * 125 * Time.deltaTime * 5;
            // The slide right stops once the moved rect's anchored x is 125 or more.
            if (newtransform.GetComponent<RectTransform>().anchoredPosition.x >= 125f)
            {
                thirdbackAnim = false;
                // Third-level containers are hidden only after the slide back has finished.
                for (int i = 0; i <= AllThirdContainers.Length - 1; i++)
                {
                    AllThirdContainers[i].SetActive(false);
                }

            }
        }

        if (startbackAnim == true)
        {
            newtransform.localPosition += Vector3.right * 125 * Time.deltaTime * 5;

            MainMenu.localPosition += Vector3.right * 125 * Time.deltaTime * 5;
            ThirdMenu.localPosition += Vector3.right * 125 * Time.deltaTime * 5;
            if (newtransform.GetComponent<RectTransform>().anchoredPosition.x >= 125f)
            {

                startbackAnim = false;
                // Hides all containers and bottom bars once the first level has slid back.
                for (int i = 0; i <= AllContainers.Length - 1; i++)
                {
                    AllContainers[i].SetActive(false);
                }
                ShutDownBottomPanels();
            }

        }
    }

    public void RefreshInfoPanel()
    {

        if (Message.instance.MessageBox.gameObject == isActiveAndEnabled)
        {

            Message.instance.CloseMessageBox();
        }

        // A close still pending from a slide would hide the panel that is opening now.
        CancelInvoke("CloseInfo");
        // Turning the panel off and on restarts it, and clearing IsClose keeps the animator from
        // closing it again.
        InfoPanel.SetActive(false);
        InfoPanel.SetActive(true);
        InfoPanel.GetComponent<Animator>().SetBool("IsClose", false);
    }

    

    


    

    public void SoundMessage() {
        Message.instance.CloseMessageBox();
        // A saved SoundPP key is read as sound being muted. Both prompts use the same
        // MessageboxCase.Sound, and the message box acts on the answer.
        if (PlayerPrefs.HasKey("SoundPP")) {
            Message.instance.ShowResultMessage("Do you want to UnMute Sound?", MessageboxCase.Sound);
        }
        else {
            Message.instance.ShowResultMessage("Do you want to Mute Sound?", MessageboxCase.Sound);
        }
    }

    public void MusicMessage() {
        Message.instance.CloseMessageBox();
        // A saved MusicPP key is read as music being muted, and both prompts share
        // MessageboxCase.Music.
        if (PlayerPrefs.HasKey("MusicPP")) {
            Message.instance.ShowResultMessage("Do you want to UnMute Music?", MessageboxCase.Music);
        } else {
            Message.instance.ShowResultMessage("Do you want to Mute Music?", MessageboxCase.Music);
        }
    }

    public void ControllerMessage() {
        Message.instance.ShowResultMessage("Is Joystick?", MessageboxCase.Tilt);
    }



    /// <summary>
    /// Sets the menu title shown at the top of the sliding levels.
    /// </summary>
    public void ChangeMenuText(string Text) {
        MenuName.text = Text;
    }
}
