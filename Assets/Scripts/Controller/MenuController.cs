/*
 * Drives the main menu scene: it picks the opening screen, swaps between the home, garage and map
 * screens, and animates the logo between them. It also queues one-off startup popups and shows the
 * side icons for offers, the starter pack and free tickets. On entry, Start reads forwarding flags
 * set elsewhere to choose a screen; otherwise it shows the home screen and queues popups. The
 * static menuState names the current screen. Screen changes go through hideActiveScreen, a change
 * of menuState, then displayActiveScreen, in that order. Popups run one per
 * executeNextStartupAction call, after a three-frame delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Per-level settings edited in the Inspector; weathers lists the weather variants a level offers.
/// </summary>
[Serializable]
public class LevelData
{
    public LevelType type;
    public GameObject racePoints;
    public Sprite mapSprite;
    public Sprite mapBossBgSprite;
    public LevelWeatherData[] weathers;
    public int mapBackgroundLength;
}

[Serializable]
public class WeatherUI
{
    public WeatherType type;

    public GameObject containerGO;
    public Image image;
    public Image icon;
    public Text score;
    public GameObject selection;
    public GameObject lockGO;
}

/// <summary>
/// isUnlocked is hidden from the Inspector, so it is meant to be set at runtime rather than
/// authored.
/// </summary>
[Serializable]
public class LevelWeatherData
{
    public WeatherType type;
    public int price;
    public int level;
    public Sprite sprite;
    [HideInInspector]
    public bool isUnlocked;
}

public class MenuController : MonoBehaviour
{
    public delegate void StartupActions();

    public GameObject roadCam;
    public RoadCameraController roadCameraController;
    public GarageCameraController garageCameraController;
    public GameObject containerGO;
    /// <summary>
    /// Static, so the value survives scene reloads; Awake resets it to the home screen each time
    /// the scene starts.
    /// </summary>
    public static MenuState menuState = MenuState.PLAYNOWSCREEN;
    /// <summary>
    /// Screen to return to when the garage is closed; set by buttonGarageClicked and read by
    /// buttonGarageBackClicked.
    /// </summary>
    public static MenuState prevMenuState;
    public Camera menuCamera;
    public GameObject starterPackIconGO;
    public GameObject miniGameIconGO;

    public GameObject logoGO;
    public CanvasGroup logoGroup;
    public RectTransform logoRect;

    public GameObject freeTicketGO;

    public GameObject gameOfferIconGO;
    public RawImage gameOfferImageGO;
    public Text gameOfferCoinsLabel;

    public GameObject rateIconGO;
    public GameObject rateIconCoinsGO;
    public Text rateIconCoinsLabel;

    public GameObject likeIconGO;
    public GameObject likeIconCoinsGO;
    public Text likeIconCoinsLabel;

    public GarageController garageController;
    public GameObject dailyLoginRewardButton;

    /// <summary>
    /// Holds the running logo animation so a new screen change can stop it before starting another;
    /// both animations set it back to null when they finish.
    /// </summary>
    IEnumerator playNowAnimationEnumerator = null;
    IEnumerator startupActionEnumerator = null;
    /// <summary>
    /// Static, so the review prompt is offered at most once per application run, even if the menu
    /// scene is loaded again.
    /// </summary>
    static bool didAskForReview = false;

    /// <summary>
    /// Logo rest position captured in Awake; both logo animations start from it and forwardToRooms
    /// restores it.
    /// </summary>
    Vector2 logoRectPos;
    /// <summary>
    /// Queue of one-shot popups shown on entering the menu; executeNextStartupAction runs and
    /// removes only the first entry per call.
    /// </summary>
    List<StartupActions> startupActions = new List<StartupActions>();

    public Image starterPackIcon;
    public Image questsIcon;

    private static MenuController _instance;
    /// <summary>
    /// Falls back to a scene search if accessed before Awake has assigned the field, or after the
    /// object was destroyed.
    /// </summary>
    public static MenuController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MenuController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Resets the static screen state on each scene load, because the static fields keep their
    /// values from the previous visit.
    /// </summary>
    void Awake()
    {
        _instance = this;
        menuState = MenuState.PLAYNOWSCREEN;
        prevMenuState = menuState;
        logoRectPos = logoRect.anchoredPosition;
        AudioListener.volume = 1f;
    }

    void Start()
    {
        MenuSoundController.startMenuMusic();
        MenuSoundController.instance.sfxVolumeChanged(DataController.instance.sfxVolume);

        // Branches are checked in priority order and only the first match runs. A missing player
        // name opens the profile editor first, then a missing car starts the tutorial. After that,
        // the forwarding flags set before the scene loaded apply. Each flag is cleared once used
        // so a later reload shows the home screen.
        if (DataController.instance.playerName == string.Empty)
        {
            buttonProfileClicked();
        }
        else if(DataController.instance.lastSelectedCarModel == string.Empty)
        {
            TrainerController.display(TrainingTypes.Scenario, null, 60.0f, true);
        }
        else if(ApplicationController.shouldForwardToGarage)
        {
            // The home screen is hidden before menuState changes, because hideActiveScreen
            // switches on the current value.
            hideActiveScreen();
            menuState = MenuState.CARSELECT;
            displayActiveScreen();
            ApplicationController.shouldForwardToGarage = false;
        }
        else if(ApplicationController.shouldForwardToMap || ApplicationController.shouldForwardToRaces)
        {
            hideActiveScreen();
            menuState = MenuState.MODESELECT;
            MapController.instance.display(ApplicationController.shouldForwardToRaces);
            ApplicationController.shouldForwardToRaces = false;
            ApplicationController.shouldForwardToMap = false;
        }
        else if(ApplicationController.shouldForwardToStore)
        {
            menuState = MenuState.PLAYNOWSCREEN;
            StoreController.instance.display(StoreTypes.Coins);
            ApplicationController.shouldForwardToStore = false;
        }
        else if(ApplicationController.shouldForwardToRooms && MultiplayerConnection.isConnected)
        {
            // When not connected, the rooms request is dropped rather than kept, since the flag is
            // cleared below for every branch.
            MultiPlayerRoomsController.instance.Display();
        }
        else
        {
            menuState = MenuState.PLAYNOWSCREEN;
            displayActiveScreen();

            checkNewVersion();

            if(PromotionController.hasPromotion)
            {
                startupActions.Add(PromotionController.display);
            }

            if(DataController.launchCount > 1)
            {
                checkHighlights();
            }

            // displayActiveScreen above already started a run; this call restarts it. Because the
            // run waits three frames, the review and daily login actions added just below are in
            // the queue before the first action is taken.
            executeNextStartupAction();

            checkIfReviewShouldBeAsked();

            checkIfDailyLoginBonusShouldBeDisplayed();
        }

        ApplicationController.shouldForwardToRooms = false;
        GGAnalytics.instance.SendDesignEvent("Screen:Main Menu", 1);
    }

    /// <summary>
    /// Undoes whatever the current menuState shows. CUSTOMIZE is hidden here but has no display
    /// case in displayActiveScreen.
    /// </summary>
    public void hideActiveScreen()
    {
        switch (menuState)
        {
            case MenuState.PLAYNOWSCREEN:
                containerGO.SetActive(false);
                logoGO.SetActive(false);
                miniGameIconGO.SetActive(false);
                starterPackIconGO.SetActive(false);
                dailyLoginRewardButton.SetActive(false);
                roadCameraController.HideMoto();
                roadCam.SetActive(false);
                SharedMenusController.instance.hideCarArea();
                break;
            case MenuState.CARSELECT:
                garageController.hide();
                break;
            case MenuState.MODESELECT:
                MapController.instance.hide();
                break;
            case MenuState.CUSTOMIZE:
                CustomizeUIController.instance.hide();
                break;
        }
    }

    /// <summary>
    /// Shows the screen for the current menuState. For the home screen it also resumes the startup
    /// queue, so the next queued popup appears whenever the player comes back to it.
    /// </summary>
    public void displayActiveScreen()
    {
        switch (menuState)
        {
            case MenuState.PLAYNOWSCREEN:
                displayNextOfferIcon();
                containerGO.SetActive(true);
                logoGO.SetActive(true);
                miniGameIconGO.SetActive(true);
                displayStarterPackIcon();
                dailyLoginRewardButton.SetActive(true);

                showMainMenuUI();

                executeNextStartupAction();

                displayFreeTicketBadge();

                roadCam.SetActive(true);
                roadCameraController.ShowMoto();
                playNowAnimationEnumerator = homePageAnimation();
                StartCoroutine(playNowAnimationEnumerator);

                SharedMenusController.instance.displayCarArea();
                break;
            case MenuState.CARSELECT:
                garageController.display();
                break;
            case MenuState.MODESELECT:
                MapController.instance.display(false);
                break;
        }
    }

    void hideAllUI()
    {
        SharedMenusController.instance.hide();
        containerGO.SetActive(false);
    }

    /// <summary>
    /// Shows the starter pack icon only while the current time is inside [installTimeStamp,
    /// installTimeStamp + duration). With duration 86400 and install at T, a check at T+100 leaves
    /// 86300 seconds, so the icon shows. Once the window has passed, the stored timestamp is moved
    /// to now + 5 × duration. This makes the "install time is in the past" test fail until then,
    /// after which the icon shows again for one duration.
    /// </summary>
    public void displayStarterPackIcon()
    {
        if(ApplicationController.instance.syncedData.starterPack == null)
        {
            starterPackIconGO.SetActive(false);
            return;
        }
        
        // Seconds since the Unix epoch in UTC, truncated to int.
        int currentServerTime = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        int installTimeStamp = DataController.instance.installTimeStamp;
        if(installTimeStamp + ApplicationController.instance.syncedData.starterPack.duration - currentServerTime > 0 &&
            installTimeStamp - currentServerTime < 0)
        {              
            starterPackIconGO.SetActive(true);
        }
        else
        {
            starterPackIconGO.SetActive(false);
            // A stored timestamp of 0 or 1 is left untouched, so no future window is set for it.
            if (DataController.instance.installTimeStamp > 1)
            {
                DataController.instance.installTimeStamp = currentServerTime + ApplicationController.instance.syncedData.starterPack.duration * 5;
            }
        }
    }

    void OnEnable()
    {
        // Removal in OnDisable works with a fresh delegate, because delegate equality compares
        // target and method, not the instance.
        DataController.ticketsChanged += new DataController.ticketsChangedDelegate(displayFreeTicketBadge);
        StoreController.offersChanged += new StoreController.offersChangedHandler(offersChanged);
    }

    void OnDisable()
    {
        DataController.ticketsChanged -= new DataController.ticketsChangedDelegate(displayFreeTicketBadge);
        StoreController.offersChanged -= new StoreController.offersChangedHandler(offersChanged);
    }

    void offersChanged()
    {
        displayNextOfferIcon();
    }
    
    void checkNewVersion()
    {
        // Reminds at most once an hour: the stored remind time must be more than 3600 seconds old,
        // and it is refreshed before the popup is shown.
        if(ApplicationController.instance.syncedData.newVersion &&
            DataController.instance.lastVersionRemindTime < Utilities.currentTimestamp - 3600)
        {
            DataController.instance.lastVersionRemindTime = Utilities.currentTimestamp;
            PopupController.display(I2.Loc.ScriptLocalization.newversiontitle,
                I2.Loc.ScriptLocalization.newversiondescription);
            PopupController.addButton(I2.Loc.ScriptLocalization.cancel, null, PopupButtonColor.GRAY);
            PopupController.addButton(I2.Loc.ScriptLocalization.ok, delegate ()
                {
                    Application.OpenURL("market://details?id=com.example.motoracing");
                }, PopupButtonColor.YELLOW);
        }
    }

    // STARTUP ACTIONS
    
    public static void executeNextStartupAction()
    {
        // Only one queue run exists at a time; a pending one is stopped and replaced, so rapid
        // calls still take just one action.
        if(instance.startupActionEnumerator != null)
        {
            instance.StopCoroutine(instance.startupActionEnumerator);
        }
        instance.startupActionEnumerator = instance.executeNextStartupActionIEnumerator();
        instance.StartCoroutine(instance.startupActionEnumerator);
    }

    IEnumerator executeNextStartupActionIEnumerator()
    {
        // Three end-of-frame waits delay the action until screen changes made in the same frame
        // have finished drawing.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if(startupActions.Count > 0)
        {
            // The action runs before it is removed. If it throws, RemoveAt is skipped and the same
            // action stays at the head of the queue.
            startupActions[0].Invoke();
            startupActions.RemoveAt(0);
        }
    }

    /// <summary>
    /// Queues the daily bonus popup when it can be claimed and reports whether it was queued.
    /// Nothing in this class calls it.
    /// </summary>
    public bool checkIfDailyBonusShouldBeDisplayed()
    {
        if(DailyBonusController.canClaimBonus)
        {
            startupActions.Add(DailyBonusController.display);
            return true;
        }
        return false;
    }

    public bool checkIfDailyLoginBonusShouldBeDisplayed()
    {
        if(DailyLoginBonusController.canClaimBonus)
        {
            startupActions.Add(DailyLoginBonusController.display);
            return true;
        }
        return false;
    }

    public bool checkIfReviewShouldBeAsked()
    {
        int reminderUserSuccesses = DataController.launchCount;
        // Launch counts that trigger the prompt. The count must equal one of them exactly, so
        // launches 5, 10 and 30 qualify and launch 6 does not.
        List<int> reminderRounds = new List<int>(new int[] { 5, 10, 30 });
        if (didAskForReview == false && reminderRounds.IndexOf(reminderUserSuccesses) >= 0 &&
            DataController.instance.offerRateCompleted == false)
        {
            startupActions.Add(askForReview);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Both answers advance the startup queue. Only "yes" marks rating as done, which also stops
    /// the rate icon from showing in displayNextOfferIcon.
    /// </summary>
    void askForReview()
    {
        didAskForReview = true;
        PopupController.display(I2.Loc.ScriptLocalization.askforreviewtitle,
        I2.Loc.ScriptLocalization.askforreview);
        PopupController.addButton(I2.Loc.ScriptLocalization.no, delegate ()
        {
            executeNextStartupAction();
        }, PopupButtonColor.GRAY);
        PopupController.addButton(I2.Loc.ScriptLocalization.yes, delegate ()
        {
            DataController.instance.offerRateCompleted = true;
            executeNextStartupAction();
            Application.OpenURL("market://details?id=com.example.motoracing");
        }, PopupButtonColor.YELLOW);
    }

    void checkHighlights()
    {
        // Queues the quests highlight when it was last shown more than ten days ago (10 × 24 ×
        // 3600 seconds). The timestamp is refreshed when the action runs, not when it is queued.
        if (DataController.instance.featureUsageQuests < Utilities.currentTimestamp - 10 * 24 * 3600)
        {
            startupActions.Add(delegate {
                DataController.instance.featureUsageQuests = Utilities.currentTimestamp;
                HighlightController.show(questsIcon, 50f, I2.Loc.ScriptLocalization.featureQuestsTitle,
                    I2.Loc.ScriptLocalization.featureQuestsDescription);
            });                
        }
    }

    /// <summary>
    /// Also runs through the ticketsChanged subscription, so the badge follows the ticket count
    /// while this object is enabled.
    /// </summary>
    void displayFreeTicketBadge()
    {
        if(DataController.instance.tickets > 0)
        {
            freeTicketGO.SetActive(true);
        }
        else
        {
            freeTicketGO.SetActive(false);
        }
    }

    //FREE OFFER SECTION
    public void displayNextOfferIcon()
    {
        likeIconGO.SetActive(false);
        rateIconGO.SetActive(false);
        gameOfferIconGO.SetActive(false);

        FreeOffer rateOffer = StoreController.instance.getOfferWithType(FreeOfferType.RATE);
        FreeOffer likeOffer = StoreController.instance.getOfferWithType(FreeOfferType.FBLIKE);
        FreeOffer appOffer = StoreController.instance.getOfferWithType(FreeOfferType.APP);

        if(appOffer != null)
        {
            // The icon loads asynchronously; the callback checks the image still exists because
            // the menu may be gone when the texture arrives.
            Utilities.loadImageWithCache(appOffer.offerData.appIcon, this, delegate(Texture2D iconTexture)
            {
                if (iconTexture != null && gameOfferImageGO != null)
                {
                    gameOfferImageGO.texture = iconTexture;
                }
            });
            gameOfferCoinsLabel.text = appOffer.offerData.coins.ToString("N0");
            gameOfferIconGO.SetActive(true);
        }
        else if(DataController.instance.offerRateCompleted == false)
        {
            if(rateOffer != null)
            {
                rateIconCoinsGO.SetActive(true);
                rateIconCoinsLabel.text = rateOffer.offerData.coins.ToString("N0");
            }
            else 
            {
                rateIconCoinsGO.SetActive(false);
            }
            rateIconGO.SetActive(true);
        }
        else if(DataController.instance.offerFacebookCompleted == false)
        {
            if (likeOffer != null)
            {
                likeIconCoinsGO.SetActive(true);
                likeIconCoinsLabel.text = likeOffer.offerData.coins.ToString("N0");
            }
            else
            {
                likeIconCoinsGO.SetActive(false);
            }
            likeIconGO.SetActive(true);
        }
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            buttonBackClicked();
        }
    }

    // UI EVENTS

    public void buttonBackClicked()
    {
        if (LoadingController.isOpen == true)
        {
            return;
        }
        if (TrainerController.isOpen == true)
        {
            TrainerController.instance.buttonNextClicked();
        }
        else if(MultiplayerConnection.isSearching == true)
        {
            MapController.instance.buttonCancelSearchClicked();
        }
        else if (PopupController.isOpen == true)
        {
            PopupController.hide();
        }
        else if (PromotionController.isOpen == true)
        {
           PromotionController.instance.hide();
        }
        else if (StoreController.isOpen == true)
        {
            StoreController.instance.hide(false);
        }
        else if (ExitController.isOpen == true)
        {
            ExitController.instance.hide();
        }
        else if (SettingsController.isOpen == true)
        {
            SettingsController.instance.hide();
        }
        else if (PlayCenterController.isOpen == true)
        {
            PlayCenterController.instance.hide();
        }
        else if (ProfileEditorController.isOpen == true)
        {
            ProfileEditorController.instance.hide();
        }
        else if (CustomizeUIController.isOpen == true)
        {
            CustomizeUIController.instance.hide();
        }
        else if (StarterPackController.isOpen == true)
        {
            StarterPackController.instance.hide();
        }
        else if (HighlightController.isOpen == true)
        {
            HighlightController.instance.hide();
        }
        else if (MiniGameController.isOpen == true)
        {
            MiniGameController.instance.hide();
        }
        else if(menuState == MenuState.CARSELECT)
        {
            if (ShareController.isOpen == true)
            {
                ShareController.instance.buttonPictureCloseClicked();
            }
            else
            {
                buttonGarageBackClicked();
            }
        }
        else if(menuState == MenuState.PLAYNOWSCREEN)
        {
            ExitController.display();
        }
        else if(menuState == MenuState.MODESELECT)
        {
            MapController.instance.buttonBackClicked();
        }
        else if(menuState == MenuState.CUSTOMIZE)
        {
            CustomizeUIController.instance.buttonCloseClicked();
        }
    }

    public void buttonProfileClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        ProfileEditorController.display();
        if(MultiplayerConnection.isSearching)
        {
            MapController.instance.buttonCancelSearchClicked();
        }
    }

    public void buttonSettingsClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        SettingsController.display();
    }

    public void buttonDailyBonusClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        DailyBonusController.display();
    }

    public void buttonStarterPackClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        StarterPackController.display();
    }

    public void buttonPlayCenterClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        PlayCenterController.display();
    }

    /// <summary>
    /// Without a selected car, the player is sent to the garage instead of the race map.
    /// </summary>
    public void buttonPlaynowClicked()
    {
        if(DataController.instance.lastSelectedCarModel != string.Empty)
        {
            MenuSoundController.instance.playFromPool(AudioType.UI_PASSBY);
            if (playNowAnimationEnumerator != null)
            {
                StopCoroutine(playNowAnimationEnumerator);
            }

            starterPackIconGO.SetActive(false);
            miniGameIconGO.SetActive(false);
            dailyLoginRewardButton.SetActive(false);
            // Called with false, so the animation ends by opening the map.
            playNowAnimationEnumerator = playNowAnimation(false);
            StartCoroutine(playNowAnimationEnumerator);
            GGAnalytics.instance.SendDesignEvent("Button:Clicked:Play", 1);
        }
        else
        {
            buttonGarageClicked();
        }
    }

    public void buttonGarageClicked()
    {
        if (playNowAnimationEnumerator != null)
        {
            StopCoroutine(playNowAnimationEnumerator);
        }
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        starterPackIconGO.SetActive(false);
        hideActiveScreen();
        // Saved before menuState changes, so buttonGarageBackClicked can restore the screen the
        // garage was opened from.
        prevMenuState = menuState;
        menuState = MenuState.CARSELECT;
        displayActiveScreen();
        GGAnalytics.instance.SendDesignEvent("Button:Clicked:Garage", 1);
    }

    public void forwardToRooms()
    {
        containerGO.SetActive(false);
        logoRect.anchoredPosition = logoRectPos;
        logoGroup.alpha = 0;
        logoGO.SetActive(false);
        starterPackIconGO.SetActive(false);
    }

    /// <summary>
    /// Over 0.2 seconds, slides the logo from its rest x toward 20 and fades it out. SmoothStep
    /// eases the motion and clamps t to [0, 1]; at 0.1 seconds t = 0.5, giving alpha 0.5. The home
    /// screen is then hidden and either the garage or the map is opened. menuState is not changed
    /// here.
    /// </summary>
    IEnumerator playNowAnimation(bool goToGarage)
    {
        float startTime = Time.time;
        float duration = 0.2f;
        float endTime = startTime + duration;
        float endX = 20;
        float startAlpha = 1;
        float endAlpha = 0;

        roadCameraController.GoMoto();
        while(Time.time < endTime)
        {
            logoRect.anchoredPosition = new Vector2(Mathf.SmoothStep(logoRectPos.x, endX, (Time.time - startTime) / duration), logoRectPos.y);
            logoGroup.alpha = Mathf.SmoothStep(startAlpha, endAlpha, (Time.time - startTime) / duration);
            yield return new WaitForEndOfFrame();
        }
        roadCameraController.HideMoto();
        logoGO.SetActive(false);
        roadCam.SetActive(false);
        containerGO.SetActive(false);

        if(goToGarage)
        {
            garageController.display();
        }
        else
        {
            MapController.instance.display(false);
        }

        playNowAnimationEnumerator = null;
    }

    /// <summary>
    /// Over 0.4 seconds, slides the logo from its rest x toward -52 while fading it from 0 to 1,
    /// using the same eased progress as playNowAnimation.
    /// </summary>
    System.Collections.IEnumerator homePageAnimation()
    {
        float startTime = Time.time;
        float duration = 0.4f;
        float endTime = startTime + duration;
        float endX = -52;
        float startAlpha = 0;
        float endAlpha = 1;

        while(Time.time < endTime)
        {
            logoRect.anchoredPosition = new Vector2(Mathf.SmoothStep(logoRectPos.x, endX, (Time.time - startTime) / duration), logoRectPos.y);
            logoGroup.alpha = Mathf.SmoothStep(startAlpha, endAlpha, (Time.time - startTime) / duration);
			yield return new WaitForEndOfFrame();
		}

        playNowAnimationEnumerator = null;
    }

    /// <summary>
    /// Shows the given model in the garage, then runs the normal play flow, which opens the map
    /// once a car is selected.
    /// </summary>
    public void displaySelectedCarModelInGarage(string model)
    {
        GarageController.instance.displayCarModel(model);            
        buttonPlaynowClicked();
    }

    /// <summary>
    /// Reverses buttonGarageClicked: the garage is hidden, its pending changes are cancelled, and
    /// the screen saved in prevMenuState is shown again.
    /// </summary>
    public void buttonGarageBackClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        hideActiveScreen();
        garageController.buttonCancelClicked();
        menuState = prevMenuState;
        displayActiveScreen();
    }

    public void buttonBonusGameClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        MiniGameController.instance.display();
    }

    /// <summary>
    /// With a store rate offer, the store handles the reward; without one, the store page opens and
    /// rating is marked done with no reward.
    /// </summary>
    public void buttonRateUsClicked()
    {
        FreeOffer offer = StoreController.instance.getOfferWithType(FreeOfferType.RATE);
        if (offer != null)
        {
            StoreController.instance.buttonOfferClicked(offer);
        }
        else
        {
            Application.OpenURL("market://details?id=com.example.motoracing");
            DataController.instance.offerRateCompleted = true;
        }
    }

    public void buttonDailyLoginRewardsClicked()
    {
        DailyLoginBonusController.display();
    }

    public void buttonGameOfferClicked()
    {
        FreeOffer offer = StoreController.instance.getOfferWithType(FreeOfferType.APP);
        if (offer != null)
        {
            StoreController.instance.buttonOfferClicked(offer);
            displayNextOfferIcon();
        }
    }

    public void buttonLikeClicked()
    {
        FreeOffer offer = StoreController.instance.getOfferWithType(FreeOfferType.FBLIKE);
        if (offer != null)
        {
            StoreController.instance.buttonOfferClicked(offer);
        }
        else 
        {
            DataController.instance.offerFacebookCompleted = true;
            StoreController.instance.displayFacebookPage();
        }
    }

    /// <summary>
    /// Hiding the garage here keeps its view from staying on top of the home screen.
    /// </summary>
    void showMainMenuUI()
    {
        containerGO.SetActive(true);
        garageController.hide();
    }
}
