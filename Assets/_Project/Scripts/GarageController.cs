/*
 * Runs the garage screen. It spawns the chosen car model into a showroom, shows its stats and
 * upgrade levels, and lets the player preview and buy paints, decals, tires and stat upgrades with
 * coins. displaySelectedCar is the hub: Start, the next and previous car buttons, displayCarModel
 * and a cancelled car purchase all go through it to rebuild the car, the stat bars and the tab
 * lists. An unowned item is previewed on the car while currentGarageItem holds it and the buy bar
 * is up. Leaving the preview puts back the lastSelectedUsable values, and each committed change is
 * pushed to the multiplayer car snapshot.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;


public class GarageController : MonoBehaviour
{
    /// <summary>
    /// Raised with true when a tab opens and with false when a tab closes while the garage
    /// container is visible. It is only invoked when it has subscribers.
    /// </summary>
    public static event bottomMenuExpandedHandler bottomMenuExpanded;


    // Main container of the garage screen
    public GameObject containerGO;
    // Camera where the cars are shown
    public GameObject showroomCamera;
    // The cubemap image set to the shader as reflection
    public Cubemap showroomReflection;

    // Buttons to navigate between cars
    public GameObject nextCarGO, previousCarGO;
    // Texts related to the Hour Car feature
    public GameObject testDriveGO;
    public Text testDriveText;


    // Container for cars in the garage with given names
    public Transform carContainer;

    // Bars in properties section to show the features of a car with given names
    public RectTransform barMaxSpeed, barAcceleration, barHandling, barBraking, barNitro;
    public RectTransform barMaxSpeedUpgrade, barAccelerationUpgrade, barHandlingUpgrade, barBrakingUpgrade, barNitroUpgrade;
    public Text barMaxSpeedValue, barAccelerationValue, barHandlingValue, barBrakingValue, barNitroValue;
    public Text carPRValue;
    /// <summary>
    /// Holds the color, decal or tire being previewed but not yet owned while the buy bar is shown.
    /// It is null when nothing is being tried, and disablePurchaseBar resets it to null.
    /// </summary>
    private GarageItem currentGarageItem;

    // Last selected usable item per type
    private CarColor lastSelectedUsableColor;
    /// <summary>
    /// Together with lastSelectedUsableColor and lastSelectedUsableTires, these are the owned
    /// selections the car is put back to when a preview ends without a purchase. Each one is
    /// overwritten before disablePurchaseBar runs whenever an item is committed.
    /// </summary>
    private CarDecal lastSelectedUsableDecal;
    private CarTire lastSelectedUsableTires;
    /// <summary>
    /// Index of the last purchased car that was shown or bought. buttonCancelClicked returns to it
    /// when the player backs out of an unpurchased car.
    /// </summary>
    private int lastSelectedUsableCarIndex;

    // Texts related to purchase panel
    public GameObject purchasePriceContainerGO;
    public Text purchasePrice;
    public Image extraLifeSprite;
    public Sprite itemUnselectedSprite;
    public Sprite itemSelectedSprite;

    // Lists and prefabs for colors
    public UnityEngine.UI.ScrollRect colorDragScrollView;
    public GameObject carColorPrefab;
    // Lists and prefabs for decals
    public UnityEngine.UI.ScrollRect decalDragScrollView;
    public GameObject carDecalPrefab;
    // Lists and prefabs for tires
    public UnityEngine.UI.ScrollRect tireDragScrollView;
    public GameObject carTirePrefab;

    // Index of the current selected car
    public int currentCarIndex = 0;
    /// <summary>
    /// The spawned showroom instance of the selected car. It is replaced each time
    /// displaySelectedCar runs.
    /// </summary>
    [HideInInspector]
    public GameObject currentCarGO;
    [HideInInspector]
    public CarController currentCar;
    /// <summary>
    /// Shared static flag that is true between a drag start and a drag finish. It can be read
    /// through the class without the instance.
    /// </summary>
    public static bool isScrollerDragging = false;
    public static TouchScreenKeyboard keyboard;

    /// <summary>
    /// Backing field for the singleton. Awake sets it to this component, and the getter falls back
    /// to a scene search if it is read before Awake has run.
    /// </summary>
    private static GarageController _instance;
    public static GarageController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<GarageController>();
            }
            return _instance;
        }
    }

    // Called for setting unique value for singleton
    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// The four drag handlers below only set or clear the shared isScrollerDragging flag. The tire
    /// handlers behave the same as the scroller handlers.
    /// </summary>
    public void scrollerDragStarted()
    {
        isScrollerDragging = true;
    }

    public void scrollerDragFinished()
    {
        isScrollerDragging = false;
    }

    public void tireDragStarted()
    {
        isScrollerDragging = true;
    }

    public void tireDragFinished()
    {
        isScrollerDragging = false;
    }

    void Start()
    {
        // Starts on the car whose model DataController remembers as last selected.
        // ApplicationController.getCarWithModel turns that model into an index into
        // ApplicationController.instance.cars.
        currentCarIndex = ApplicationController.getCarWithModel(DataController.instance.lastSelectedCarModel).index;
        displaySelectedCar();
    }

    /// <summary>
    /// Destroys every generated button under the first child of the decal, color and tire tab
    /// containers. This is needed because updateCarColors, updateCarTires and updateCarDecals skip
    /// building when their list already has children. Without it, a newly shown car would keep the
    /// previous car's buttons. Unity's Destroy takes effect at the end of the frame, so the
    /// children still count until then.
    /// </summary>
    void cleanDecalsTiresColors()
    {
        Transform childTransform = decalsTab.container.transform.GetChild(0);
        // Walks backwards so that child indices stay valid while children are removed.
        for (int i = childTransform.childCount - 1; i >= 0; i--)
        {
            Destroy(childTransform.GetChild(i).gameObject);
        }
        childTransform = colorsTab.container.transform.GetChild(0);
        for (int i = childTransform.childCount - 1; i >= 0; i--)
        {
            Destroy(childTransform.GetChild(i).gameObject);
        }
        childTransform = tiresTab.container.transform.GetChild(0);
        for (int i = childTransform.childCount - 1; i >= 0; i--)
        {
            Destroy(childTransform.GetChild(i).gameObject);
        }
    }


    // Displays the car in 3D world and updates the UI by set stats and customizations of the car
    void displaySelectedCar()
    {
        // Removes the previous showroom model so that only one car sits under carContainer.
        if (currentCarGO != null)
        {
            Destroy(currentCarGO);
        }
        // Loads the prefab from Resources at Cars/ followed by the model name of the car at
        // currentCarIndex. The model string must match a prefab path for this to work.
        currentCarGO = Instantiate(Resources.Load("Cars/" + ApplicationController.instance.cars[currentCarIndex].model) as GameObject) as GameObject;
        currentCar = currentCarGO.GetComponent<CarController>();
        //Turn off headlights, mirrors, turnsignals, stoplights, rimlights
        currentCar.SetLights(false);
        currentCar.SetMirrors(false);

        // Strips the collider and rigidbody so the showroom copy is purely visual and physics does
        // not move it away from the container origin.
        Destroy(currentCarGO.GetComponent<BoxCollider>());
        Destroy(currentCarGO.GetComponent<Rigidbody>());
        // Parents the car under carContainer and zeroes its local position and rotation, so the
        // container's transform alone decides where the car stands.
        currentCarGO.transform.SetParent(carContainer);
        currentCarGO.transform.localPosition = Vector3.zero;
        currentCarGO.transform.localEulerAngles = Vector3.zero;
        

        // The usable selections are copied from the car data before the lists are cleared and the
        // customizations are applied. They are the baseline that later previews revert to.
        lastSelectedUsableColor = currentCar.carData.lastSelectedColor;
        lastSelectedUsableDecal = currentCar.carData.lastSelectedDecal;
        lastSelectedUsableTires = currentCar.carData.lastSelectedTire;
        currentCar.turnStopsOn();
        updateCarStats();
        // Clearing the lists here makes the next tab opening rebuild the buttons for this car.
        // updateCarUpgrades and updateCarStats refresh the stats and upgrade panels right away.
        cleanDecalsTiresColors();
        updateCarUpgrades();

        setCarDecal(currentCar, lastSelectedUsableDecal);
        setCarTire(currentCar, lastSelectedUsableTires);
        setCarColor(currentCar, lastSelectedUsableColor);

        // The extra-life icon is fully opaque when the car has that feature and drawn at 0.2 alpha
        // when it does not.
        if (ApplicationController.getCarWithModel(currentCar.model).hasExtraLife)
        {
            extraLifeSprite.color = Color.white;
        }
        else
        {
            extraLifeSprite.color = new Color(1, 1, 1, 0.2f);
        }

        shareIcon.gameObject.SetActive(ApplicationController.getCarWithModel(currentCar.model).isPurchased);

        // The free-car text is shown only when hours remain. The %1 placeholder in the localized
        // text is replaced with that hour count.
        if (DataController.instance.hoursLeftForFreeCar(currentCar.model) > 0)
        {
            testDriveGO.SetActive(true);
            testDriveText.text = I2.Loc.ScriptLocalization.freecardescription.Replace("%1", DataController.instance.hoursLeftForFreeCar(currentCar.model).ToString());
        }
        else
        {
            testDriveGO.SetActive(false);
        }

        // Car is purchased make it usable
        if (currentCar.carData.isPurchased)
        {
            // Only a purchased car becomes the remembered car, so cancelling on a later
            // unpurchased car comes back here.
            lastSelectedUsableCarIndex = currentCarIndex;
            DataController.instance.lastSelectedCarModel = currentCar.carData.model;
            disablePurchaseBar();
        }
            // Car is not purchased make it unusable until given price is paid
        else
        {
            // An unpurchased car closes every tab and shows its price instead. tabClicked also
            // ignores tab clicks while the car is unowned.
            deactivateAllTabs();
            activatePurchaseBar(currentCar);
        }

        //Reset shader back to UI
        Shader.SetGlobalFloat("_Lights", 1f);
        Shader.SetGlobalFloat("_TrafficLights", 1f);
    }

    // Shows the purchase panel by given state
    void activatePurchaseBar(object item)
    {
        if (item is GarageItem)
        {
            currentGarageItem = (GarageItem)item;
        }
        else if (item is CarController)
        {
            purchasePriceContainerGO.SetActive(true);
            // N0 formats with group separators for the current culture, for example 25000 shows as
            // 25,000© under an English culture.
            purchasePrice.text = ((CarController)item).carData.price.ToString("N0") + "©";
            colorsTab.button.SetActive(false);
            decalsTab.button.SetActive(false);
            tiresTab.button.SetActive(false);
            upgradesTab.button.SetActive(false);
        }
        nextButtonGO.SetActive(false);
        buyButtonGO.SetActive(true);
    }

    /// <summary>
    /// Undoes activatePurchaseBar by showing the tab buttons and the next button again. If a color,
    /// decal or tire was being previewed, the last usable item of that type is reapplied to the
    /// car. Callers that commit a new item set lastSelectedUsable first, so the reapply shows the
    /// new item rather than the old one. The preview slot is cleared last.
    /// </summary>
    void disablePurchaseBar()
    {
        purchasePriceContainerGO.SetActive(false);
        colorsTab.button.SetActive(true);
        decalsTab.button.SetActive(true);
        tiresTab.button.SetActive(true);
        upgradesTab.button.SetActive(true);
        nextButtonGO.SetActive(true);
        buyButtonGO.SetActive(false);

        if (currentGarageItem is CarColor)
        {
            setCarColor(currentCar, lastSelectedUsableColor);
        }
        if (currentGarageItem is CarDecal)
        {
            setCarDecal(currentCar, lastSelectedUsableDecal);
        }
        if (currentGarageItem is CarTire)
        {
            setCarTire(currentCar, lastSelectedUsableTires);
        }
        currentGarageItem = null;
    }

    /// <summary>
    /// Linear search that maps a generated list button back to its color through relatedGameObject.
    /// It returns null when no color owns that button. The tire and decal lookups below work the
    /// same way.
    /// </summary>
    CarColor getCarColorByGameObject(GameObject go)
    {
        for (int i = 0; i < currentCar.carData.availableColors.Length; i++)
        {
            if (currentCar.carData.availableColors[i].relatedGameObject == go)
            {
                return (currentCar.carData.availableColors[i]);
            }
        }
        return null;
    }

    CarTire getCarTireByGameObject(GameObject go)
    {
        for (int i = 0; i < currentCar.carData.availableTires.Length; i++)
        {
            if (currentCar.carData.availableTires[i].relatedGameObject == go)
            {
                return (currentCar.carData.availableTires[i]);
            }
        }
        return null;
    }

    CarDecal getCarDecalByGameObject(GameObject go)
    {
        for (int i = 0; i < currentCar.carData.availableDecals.Length; i++)
        {
            if (currentCar.carData.availableDecals[i].relatedGameObject == go)
            {
                return (currentCar.carData.availableDecals[i]);
            }
        }
        return null;
    }

    /// <summary>
    /// Handles a color button. It returns early if that color is already being previewed. Because
    /// &amp;&amp; binds before ||, it also returns early if the color is the car's current choice
    /// and no preview is open. A priced color that is not owned for this car model opens the buy
    /// bar as a preview. Any other color is committed to the car data and pushed to multiplayer.
    /// The color is painted on the car in both cases. buttonTireClicked and buttonDecalClicked
    /// follow the same flow.
    /// </summary>
    public void buttonColorClicked(CarColor color)
    {
        if (currentGarageItem == color || currentCar.carData.lastSelectedColor == color && currentGarageItem == null)
        {
            return;
        }
        MenuSoundController.instance.playFromPool(AudioType.UI_SPRAY);

        // A price of 0 counts as owned, so free items skip the buy bar.
        if (color.price > 0 && !DataController.instance.isGarageItemPurchased(currentCar.model, color))
        {
            activatePurchaseBar(color);
        }
        else
        {
            lastSelectedUsableColor = color;
            currentCar.carData.lastSelectedColor = color;
            // disablePurchaseBar may reapply a previewed item of another type. For example, an
            // unbought decal preview is reverted when a free color is chosen.
            disablePurchaseBar();
            currentCarChanged(currentCar.model);
        }

        // Applied after the branch so the car always shows the clicked item, whether it is
        // previewed or committed.
        setCarColor(currentCar, color);
    }

    public void buttonTireClicked(CarTire tire)
    {
        if (currentGarageItem == tire || currentCar.carData.lastSelectedTire == tire && currentGarageItem == null)
        {
            return;
        }
        MenuSoundController.instance.playFromPool(AudioType.UI_WRENCH);

        if (tire.price > 0 && !DataController.instance.isGarageItemPurchased(currentCar.model, tire))
        {
            activatePurchaseBar(tire);
        }
        else
        {
            lastSelectedUsableTires = tire;
            currentCar.carData.lastSelectedTire = tire;
            disablePurchaseBar();
            currentCarChanged(currentCar.model);
        }

        setCarTire(currentCar, tire);
    }

    public void buttonDecalClicked(CarDecal decal)
    {
        // Item is already being tested
        if(currentGarageItem == decal || currentCar.carData.lastSelectedDecal == decal && currentGarageItem == null)
        {
            return;
        }
        MenuSoundController.instance.playFromPool(AudioType.UI_STICKER);

        if (decal.price > 0 && !DataController.instance.isGarageItemPurchased(currentCar.model, decal))
        {
            activatePurchaseBar(decal);
        }
        else
        {
            lastSelectedUsableDecal = decal;
            currentCar.carData.lastSelectedDecal = decal;
            disablePurchaseBar();
            currentCarChanged(currentCar.model);
        }

        setCarDecal(currentCar, decal);
    }

    public void buttonNextCarClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        // Wraps forward through the car list. With 5 cars, index 4 becomes (4 + 1) % 5 = 0.
        currentCarIndex = (currentCarIndex + 1) % ApplicationController.instance.cars.Count;
        displaySelectedCar();
    }

    /// <summary>
    /// Puts the decal on the car model and then moves the selected marker: every decal button's
    /// marker is hidden and only the given decal's marker is shown. Items whose list has not been
    /// built yet have no marker and are skipped. setCarTire and setCarColor do the same for their
    /// types.
    /// </summary>
    void setCarDecal(CarController car, CarDecal decal)
    {
        car.setDecal(decal);

        foreach (var item in car.carData.availableDecals)
        {
            if (item.selected != null)
            {
                item.selected.SetActive(false);
            }
        }

        if (decal.selected != null)
        {
            decal.selected.SetActive(true);
        }
    }

    void setCarTire(CarController car, CarTire tire)
    {
        car.setTires(tire);
        foreach (var item in car.carData.availableTires)
        {
            if (item.selected != null)
            {
                item.selected.SetActive(false);
            }
        }
        if (tire.selected != null)
        {
            tire.selected.SetActive(true);
        }
    }

    void setCarColor(CarController car, CarColor col)
    {
        car.setColor(col);
        foreach (var item in car.carData.availableColors)
        {
            if (item.selected != null)
            {
                item.selected.SetActive(false);
            }
        }
        if (col.selected != null)
        {
            col.selected.SetActive(true);
        }
    }

    /// <summary>
    /// Leaves the garage: it hides this screen, hides the active menu screen and shows the map with
    /// display(false).
    /// </summary>
    public void buttonNextClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        instance.hide();
        MenuController.instance.hideActiveScreen();
        MapController.instance.display(false);
    }

    /// <summary>
    /// Sets the player's car model and rebuilds the multiplayer car snapshot from the current car's
    /// PR, its selected color, decal and tire indices, and its upgraded stats. It reads currentCar
    /// rather than its argument. The string parameter lets it subscribe to
    /// DataController.carChanged in OnEnable.
    /// </summary>
    void currentCarChanged(string carModel)
    {
        ApplicationController.playerCar = currentCar.model;
        MultiplayerConnection.CarData = new MultiPlayerCarData(currentCar.model, currentCar.carData.currentPR,
                                                               currentCar.carData.lastSelectedColor.index,
                                                                currentCar.carData.lastSelectedDecal.index,
                                                                 currentCar.carData.lastSelectedTire.index,
                                                                  currentCar.carData.upgradedMaxSpeed,
                                                                   currentCar.carData.upgradedBraking,
                                                                    currentCar.carData.upgradedHandling,
                                                                     currentCar.carData.upgradedAcceleration, 
                                                                      currentCar.carData.upgradedNitro);
    }

    /// <summary>
    /// Shows the car with the given model. The whole list is scanned, so the last matching entry
    /// wins. An unknown model falls back to index 0.
    /// </summary>
    public void displayCarModel(string model)
    {
        currentCarIndex = 0;
        for (int i = 0; i < ApplicationController.instance.cars.Count; i++)
        {
            if (ApplicationController.instance.cars[i].model == model)
            {
                currentCarIndex = i;
            }
        }
        displaySelectedCar();
    }

    /// <summary>
    /// Handles the buy button in three ways. An unpurchased car is bought if the player can afford
    /// it. On an owned car, the previewed item is bought if the player can afford it. Otherwise a
    /// not-enough-coins popup offers a trip to the coin store.
    /// </summary>
    public void buttonBuyClicked()
    {
        int coinNeeded = 0;
        //If purchasing a new vehicle and sufficient funds
        if (!currentCar.carData.isPurchased && DataController.instance.coins >= currentCar.carData.price)
        {
            // The car is marked purchased and remembered before disablePurchaseBar runs, so the
            // tab buttons come back for a car that is now usable.
            currentCar.carData.isPurchased = true;
            lastSelectedUsableCarIndex = currentCarIndex;
            DataController.instance.lastSelectedCarModel = currentCar.carData.model;
            DataController.instance.removeCoins(currentCar.carData.price, CoinTransactionType.CARPURCHASE);
            disablePurchaseBar();
            MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);

            // One specific model string also opens a training display right after purchase.
            if (currentCar.carData.model == "kawasaki_ninja_zx10r")
            {
                TrainerController.display(TrainingTypes.SelfMoto, null, 60, true);
            }
            GGAnalytics.instance.SendDesignEvent("Garage:Car Purchased:" + currentCar.model, 1f);
        }
            // If purchasing a new decal/paint/tire and sufficient funds
        else if (currentCar.carData.isPurchased && DataController.instance.coins >= currentGarageItem.price)
        {
            // The purchase is recorded per car model. The item's button is then switched to the
            // owned layout built by updateCarColors and the other list builders: full 92-high
            // image and hidden purchase overlay.
            DataController.instance.setGarageItemPurchased(currentCar.model, currentGarageItem);
            DataController.instance.removeCoins(currentGarageItem.price, CoinTransactionType.GARAGEITEM);
            GetChild.RectTransform(currentGarageItem.relatedGameObject, "image").sizeDelta = new Vector2(146, 92);
            currentGarageItem.relatedGameObject.transform.FindChild("purchase").gameObject.SetActive(false);

            if (currentGarageItem is CarColor)
            {
                GGAnalytics.instance.SendDesignEvent("Garage:Color Purchased:" + currentGarageItem.index, 1f);
                if (CyraRex.PGS.IsSignedIn)
                {
                    CyraRex.PGS.IncrementEvent("PLAY_GAMES_EVENT_ID_COLOR", 1);
                }
                // The bought item is made the usable and saved selection before
                // disablePurchaseBar. The bar's revert step then reapplies this item instead of
                // the old one.
                lastSelectedUsableColor = (CarColor)currentGarageItem;
                currentCar.carData.lastSelectedColor = (CarColor)currentGarageItem;
            }
            else if (currentGarageItem is CarDecal)
            {
                GGAnalytics.instance.SendDesignEvent("Garage:Decal Purchased:" + currentGarageItem.index, 1f);
                if (CyraRex.PGS.IsSignedIn)
                {
                    CyraRex.PGS.IncrementEvent("PLAY_GAMES_EVENT_ID_DECAL", 1);
                }
                lastSelectedUsableDecal = (CarDecal)currentGarageItem;
                currentCar.carData.lastSelectedDecal = (CarDecal)currentGarageItem;
            }
            else if (currentGarageItem is CarTire)
            {
                GGAnalytics.instance.SendDesignEvent("Garage:Tire Purchased:" + currentGarageItem.index, 1f);
                if (CyraRex.PGS.IsSignedIn)
                {
                    CyraRex.PGS.IncrementEvent("PLAY_GAMES_EVENT_ID_TIRE", 1);
                }
                lastSelectedUsableTires = (CarTire)currentGarageItem;
                currentCar.carData.lastSelectedTire = (CarTire)currentGarageItem;
            }
            disablePurchaseBar();
            MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
            currentCarChanged(currentCar.model);
        }
        else
        {    //Insufficient Funds fool
            // The shortfall is taken from the previewed item when the car is owned and from the
            // car price otherwise. For example, a price of 30000 with 8000 coins needs 22000.
            if (currentCar.carData.isPurchased)
            {
                coinNeeded = currentGarageItem.price - DataController.instance.coins;
            }
            else
            {
                coinNeeded = currentCar.carData.price - DataController.instance.coins;
            }

            PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.notenoughcoinsforitem);
            PopupController.addButton(I2.Loc.ScriptLocalization.no, null, PopupButtonColor.GRAY);
            PopupController.addButton(I2.Loc.ScriptLocalization.yes, () =>
            {
                StoreController.instance.display(StoreTypes.Coins);
                // The lambda captures coinNeeded. A shortfall of at least 20000 also calls
                // tabCoinsClicked(true) after the coin store opens, so 22000 takes that path and
                // 5000 does not.
                if (coinNeeded >= 20000)
                {
                    StoreController.instance.tabCoinsClicked(true);
                }
            }, PopupButtonColor.YELLOW);
        }
    }

    /// <summary>
    /// Backs out of a purchase. An unpurchased car is swapped back to the last usable car. On an
    /// owned car, the previewed item is replaced on the model by the last usable item of its type.
    /// The bar is then reset.
    /// </summary>
    public void buttonCancelClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        if (!currentCar.carData.isPurchased)
        {
            //Return to previous Car if not purchased
            currentCarIndex = lastSelectedUsableCarIndex;
            displaySelectedCar();
        }
        else
        {
            if (currentGarageItem is CarColor)
            {
                setCarColor(currentCar, lastSelectedUsableColor);
            }
            else if (currentGarageItem is CarTire)
            {
                setCarTire(currentCar, lastSelectedUsableTires);
            }
            else if (currentGarageItem is CarDecal)
            {
                setCarDecal(currentCar, lastSelectedUsableDecal);
            }
        }
        disablePurchaseBar();
    }

    public void buttonPreviousCarClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        // Wraps backwards. Adding the count before the modulo keeps the result non-negative: with
        // 5 cars, index 0 becomes (0 - 1 + 5) % 5 = 4.
        currentCarIndex = (currentCarIndex - 1 + ApplicationController.instance.cars.Count) % ApplicationController.instance.cars.Count;
        displaySelectedCar();
    }


    // Actions to perform when upgrading speed/accel/handling/nitro outlined in the Properties Tab
    private delegate void IncreaseUpgradeLevelDelegate();
    /// <summary>
    /// Maps the upgrade name to its level check, price and level-raising method. The names are
    /// maxSpeed, acceleration, handling and braking, and any other string is treated as nitro. It
    /// returns silently when the stat is already at its maximum level. The price is read before the
    /// level rises, so the player pays the price shown on the label.
    /// </summary>
    public void buttonUpgradeClicked(string upgradeType)
    {
        int price;
        IncreaseUpgradeLevelDelegate upgradeDelegate;
        switch (upgradeType)
        {
            case "maxSpeed":
                if (currentCar.carData.maxSpeedUpgradeLevel >= currentCar.carData.maxSpeedMaxUpgrades)
                {
                    return;
                }
                price = currentCar.carData.upgradeMaxSpeedPrice;
                // The delegate holds the car data's level-raising method so it runs only after the
                // coins have been removed.
                upgradeDelegate = currentCar.carData.increaseMaxSpeedUpgradeLevel;
                break;
            case "acceleration":
                if (currentCar.carData.accelerationUpgradeLevel >= currentCar.carData.accelerationMaxUpgrades)
                {
                    return;
                }
                price = currentCar.carData.upgradeAccelerationPrice;
                upgradeDelegate = currentCar.carData.increaseAccelerationUpgradeLevel;
                break;
            case "handling":
                if (currentCar.carData.handlingUpgradeLevel >= currentCar.carData.handlingMaxUpgrades)
                {
                    return;
                }
                price = currentCar.carData.upgradeHandlingPrice;
                upgradeDelegate = currentCar.carData.increaseHandlingUpgradeLevel;
                break;
            case "braking":
                if (currentCar.carData.brakingUpgradeLevel >= currentCar.carData.brakingMaxUpgrades)
                {
                    return;
                }
                price = currentCar.carData.upgradeBrakingPrice;
                upgradeDelegate = currentCar.carData.increaseBrakingUpgradeLevel;
                break;
            default: //nitro
                if (currentCar.carData.nitroUpgradeLevel >= currentCar.carData.nitroMaxUpgrades)
                {
                    return;
                }
                price = currentCar.carData.upgradeNitroPrice;
                upgradeDelegate = currentCar.carData.increaseNitroUpgradeLevel;
                break;
        }

        if (DataController.instance.coins >= price)
        {
            DataController.instance.removeCoins(price, CoinTransactionType.CARUPGRADE);
            upgradeDelegate();

            // Stats and upgrade labels are refreshed and the multiplayer snapshot is rebuilt so
            // the new level shows everywhere.
            updateCarStats();
            updateCarUpgrades();
            currentCarChanged(currentCar.model);
            MenuSoundController.instance.playFromPool(AudioType.UI_PURCHASE);
        }
        else
        {
            // Passes the shortfall. For example, a 5000 upgrade with 3000 coins passes 2000.
            displayInsufficentCreditsForUpgradeMessage(price - DataController.instance.coins);
        }

    }

    /// <summary>
    /// Same popup flow as the purchase shortfall in buttonBuyClicked, using the upgrade message.
    /// The yes button opens the coin store, and a shortfall of 20000 or more also calls
    /// tabCoinsClicked(true).
    /// </summary>
    void displayInsufficentCreditsForUpgradeMessage(int coinsNeeded)
    {
        PopupController.display(I2.Loc.ScriptLocalization.warning, I2.Loc.ScriptLocalization.notenoughcoinsforupgrade);
        PopupController.addButton(I2.Loc.ScriptLocalization.no, null, PopupButtonColor.GRAY);
        PopupController.addButton(I2.Loc.ScriptLocalization.yes, () =>
        {
            StoreController.instance.display(StoreTypes.Coins);
            if (coinsNeeded >= 20000) {
                StoreController.instance.tabCoinsClicked(true);
            }
        }, PopupButtonColor.YELLOW);
    }


    /// <summary>
    /// Fills each upgrade row with level over maximum, for example 3/5. A stat at its maximum shows
    /// the localized done text in gray. Otherwise its price is shown with a leading © in the coin
    /// color. The nitro rows are shown only when the car's base nitro is above 0. The PR line shows
    /// current PR over maximum PR.
    /// </summary>
    private void updateCarUpgrades()
    {
        // Update max speed section in Properties Tab
        upgradeMaxSpeedPercent.text = currentCar.carData.maxSpeedUpgradeLevel + "/" + currentCar.carData.maxSpeedMaxUpgrades;
        if (currentCar.carData.maxSpeedUpgradeLevel >= currentCar.carData.maxSpeedMaxUpgrades)
        {
            upgradeMaxSpeedCoinLabel.text = I2.Loc.ScriptLocalization.done;
            upgradeMaxSpeedCoinLabel.color = GameColors.grayColor;
        }
        else
        {
            upgradeMaxSpeedCoinLabel.text = "©" + currentCar.carData.upgradeMaxSpeedPrice.ToString("N0");
            upgradeMaxSpeedCoinLabel.color = GameColors.coinColor;
        }

        // Update acceleration section in Properties Tab
        upgradeAccelerationPercent.text = currentCar.carData.accelerationUpgradeLevel + "/" + currentCar.carData.accelerationMaxUpgrades;
        if (currentCar.carData.accelerationUpgradeLevel >= currentCar.carData.accelerationMaxUpgrades)
        {
            upgradeAccelerationCoinLabel.text = I2.Loc.ScriptLocalization.done;
            upgradeAccelerationCoinLabel.color = GameColors.grayColor;
        }
        else
        {
            upgradeAccelerationCoinLabel.text = "©" + currentCar.carData.upgradeAccelerationPrice.ToString("N0");
            upgradeAccelerationCoinLabel.color = GameColors.coinColor;
        }

        // Update handling section in Properties Tab
        upgradeHandlingPercent.text = currentCar.carData.handlingUpgradeLevel + "/" + currentCar.carData.handlingMaxUpgrades;
        if (currentCar.carData.handlingUpgradeLevel >= currentCar.carData.handlingMaxUpgrades)
        {
            upgradeHandlingCoinLabel.text = I2.Loc.ScriptLocalization.done;
            upgradeHandlingCoinLabel.color = GameColors.grayColor;
        }
        else
        {
            upgradeHandlingCoinLabel.text = "©" + currentCar.carData.upgradeHandlingPrice.ToString("N0");
            upgradeHandlingCoinLabel.color = GameColors.coinColor;
        }

        // Update braking section in Properties Tab
        upgradeBrakingPercent.text = currentCar.carData.brakingUpgradeLevel + "/" + currentCar.carData.brakingMaxUpgrades;
        if (currentCar.carData.brakingUpgradeLevel >= currentCar.carData.brakingMaxUpgrades)
        {
            upgradeBrakingCoinLabel.text = I2.Loc.ScriptLocalization.done;
            upgradeBrakingCoinLabel.color = GameColors.grayColor;
        }
        else
        {
            upgradeBrakingCoinLabel.text = "©" + currentCar.carData.upgradeBrakingPrice.ToString("N0");
            upgradeBrakingCoinLabel.color = GameColors.coinColor;
        }

        // Update nitro section in Properties Tab
        upgradeNitroPercent.text = currentCar.carData.nitroUpgradeLevel + "/" + currentCar.carData.nitroMaxUpgrades;
        if (currentCar.carData.nitroUpgradeLevel >= currentCar.carData.nitroMaxUpgrades)
        {
            upgradeNitroCoinLabel.text = I2.Loc.ScriptLocalization.done;
            upgradeNitroCoinLabel.color = GameColors.grayColor;
        }
        else
        {
            upgradeNitroCoinLabel.text = "©" + currentCar.carData.upgradeNitroPrice.ToString("N0");
            upgradeNitroCoinLabel.color = GameColors.coinColor;
        }

        if (currentCar.carData.nitro > 0)
        {
            upgradeNitroGO.SetActive(true);
            propertiesNitroGO.SetActive(true);
        }
        else
        {
            upgradeNitroGO.SetActive(false);
            propertiesNitroGO.SetActive(false);
        }
        carPRValue.text = currentCar.carData.currentPR + "/" + currentCar.carData.maxPR;
    }


    // Lists available car colors and allow player to test colors in Colors Tab
    void updateCarColors()
    {
        // Builds the color buttons only when the list is empty. cleanDecalsTiresColors empties it
        // whenever a new car is displayed, so the list is rebuilt once per car.
        Transform childTransform = colorsTab.container.transform.GetChild(0);
        int children = childTransform.childCount;

        if (children > 0)
        {
            //Colors already loaded
            return;
        }
        // The position of each color in the car's array becomes its index. currentCarChanged sends
        // these indices in the multiplayer snapshot.
        for (int i = 0; i < currentCar.carData.availableColors.Length; i++)
        {
            CarColor col = currentCar.carData.availableColors[i];
            col.index = i;
        }
        for (int i = 0; i < currentCar.carData.availableColors.Length; i++)
        {
            CarColor col = currentCar.carData.availableColors[i];
            col.index = i;

            GameObject button = Utilities.AddChild(childTransform.gameObject, carColorPrefab);
            // col is declared inside the loop body, so each listener captures its own color rather
            // than the last one.
            button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => buttonColorClicked(col));
            // Links the data item to its button. buttonBuyClicked uses this link to restyle the
            // button after a purchase, and getCarColorByGameObject uses it to map a button back to
            // its color.
            col.relatedGameObject = button;

            var image = GetChild.RectTransform(button, "image");
            GetChild.Image(button, "image").color = col.mainColor;
            GetChild.Image(button, "image", "specular").color = col.specColor;
            // The swatch stacks the main color, the specular color and a white layer whose alpha
            // is the color's reflection value.
            GetChild.Image(button, "image", "reflection").color = new Color(1, 1, 1, col.reflection);

            // Unowned priced items get the shorter 56-high image, the price text and the purchase
            // overlay. Owned or free items get the 92-high image and an empty price.
            if (col.price > 0 && !DataController.instance.isGarageItemPurchased(currentCar.model, col))
            {
                GetChild.Text(button, "price").text = col.price.ToString("N0") + "©";
                image.sizeDelta = new Vector2(146, 56);
                GetChild.Object(button, "purchase").SetActive(true);
            }
            else
            {
                image.sizeDelta = new Vector2(146, 92);
                GetChild.Text(button, "price").text = string.Empty;
            }
            col.selected = GetChild.Object(button, "selected");
            // Only the button of the last usable color starts with its selected marker on.
            col.selected.SetActive(col == lastSelectedUsableColor);
        }
    }

    // Lists available car tires and allow player to test tires in Tires Tab
    void updateCarTires()
    {
        // Same lazy, build-once-per-car flow as updateCarColors, applied to tires with the tire
        // prefab and tire listeners.
        Transform childTransform = tiresTab.container.transform.GetChild(0);
        int children = childTransform.childCount;
        if (children > 0)
        {
            // Tires already loaded
            return;
        }
        for (int i = 0; i < currentCar.carData.availableTires.Length; i++)
        {
            CarTire tire = currentCar.carData.availableTires[i];
            tire.index = i;
        }
        for (int i = 0; i < currentCar.carData.availableTires.Length; i++)
        {
            CarTire tire = currentCar.carData.availableTires[i];
            tire.index = i;

            GameObject button = Utilities.AddChild(childTransform.gameObject, carTirePrefab);
            button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => buttonTireClicked(tire));
            tire.relatedGameObject = button;

            var image = GetChild.RectTransform(button, "image");
            GetChild.Image(button, "image").color = tire.mainColor;
            GetChild.Image(button, "image", "specular").color = tire.specColor;
            GetChild.Image(button, "image", "reflection").color = new Color(1, 1, 1, tire.reflection);
            if (tire.price > 0 && !DataController.instance.isGarageItemPurchased(currentCar.model, tire))
            {
                GetChild.Text(button, "price").text = tire.price.ToString("N0") + "©";
                image.sizeDelta = new Vector2(146, 56);
                GetChild.Object(button, "purchase").SetActive(true);
            }
            else
            {
                image.sizeDelta = new Vector2(146, 92);
                GetChild.Text(button, "price").text = string.Empty;
            }

            tire.selected = GetChild.Object(button, "selected");
            tire.selected.SetActive(tire == lastSelectedUsableTires);
        }    
    }

    // Lists available car decals and allow player to test decals in Decals Tab
    void updateCarDecals()
    {
        // Same lazy build as the color list. Each decal button shows an icon loaded from Resources
        // at Decals/ followed by the decal's folder and /icon.
        Transform childTransform = decalsTab.container.transform.GetChild(0);
        int children = childTransform.childCount;
        
        if (children > 0)
        {
            // Decals already loaded
            return;
        }
        for (int i = children - 1; i >= 0; i--)
        {
            Destroy(childTransform.GetChild(i).gameObject);
        }
        for (int i = 0; i < currentCar.carData.availableDecals.Length; i++)
        {
            CarDecal decal = currentCar.carData.availableDecals[i];
            decal.index = i;
        }
        for (int i = 0; i < currentCar.carData.availableDecals.Length; i++)
        {
            CarDecal decal = currentCar.carData.availableDecals[i];
            decal.index = i;

            GameObject button = Utilities.AddChild(childTransform.gameObject, carDecalPrefab);
            button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => buttonDecalClicked(decal));

            decal.relatedGameObject = button;
            var image = GetChild.RectTransform(button, "image");
            var decalImage = GetChild.RawImage(button, "image", "decal");
            decalImage.texture = Resources.Load("Decals/" + decal.folder + "/icon") as Texture2D;
            if (decal.price > 0 && !DataController.instance.isGarageItemPurchased(currentCar.model, decal))
            {
                GetChild.Text(button, "price").text = decal.price.ToString("N0") + "©";
                image.sizeDelta = new Vector2(146, 56);
                GetChild.Object(button, "purchase").SetActive(true);
            }
            else
            {
                image.sizeDelta = new Vector2(146, 92);
                GetChild.Text(button, "price").text = string.Empty;
            }
            decal.selected = GetChild.Object(button, "selected");
            decal.selected.SetActive(decal == lastSelectedUsableDecal); 
        }     
    }

    // Updates the car stats based on car customizations
    private void updateCarStats()
    {
        // Update bar rects
        barMaxSpeed.anchorMax = new Vector2(currentCar.carData.maxSpeed / 450, 1);
        barAcceleration.anchorMax = new Vector2(currentCar.carData.acceleration / 100, 1);
        barHandling.anchorMax = new Vector2(currentCar.carData.handling / 250, 1);
        barBraking.anchorMax = new Vector2(currentCar.carData.braking / 250, 1);
        barNitro.anchorMax = new Vector2(currentCar.carData.nitro / 8, 1);

        barMaxSpeedUpgrade.anchorMax = new Vector2(currentCar.carData.upgradedMaxSpeed / 450, 1);
        barAccelerationUpgrade.anchorMax = new Vector2(currentCar.carData.upgradedAcceleration / 100, 1);
        barHandlingUpgrade.anchorMax = new Vector2(currentCar.carData.upgradedHandling / 250, 1);
        barBrakingUpgrade.anchorMax = new Vector2(currentCar.carData.upgradedBraking / 250, 1);
        barNitroUpgrade.anchorMax = new Vector2(currentCar.carData.upgradedNitro / 8, 1);

        // Max speed and nitro show the upgraded value itself. Acceleration, handling and braking
        // show the same ratio as their bar, times 100 and rounded, behind a % sign.
        barMaxSpeedValue.text = Mathf.RoundToInt(currentCar.carData.upgradedMaxSpeed).ToString();
        barAccelerationValue.text = "%" + Mathf.Round((currentCar.carData.upgradedAcceleration / 100) * 100);
        barHandlingValue.text = "%" + Mathf.Round((currentCar.carData.upgradedHandling / 250) * 100);
        barBrakingValue.text = "%" + Mathf.Round((currentCar.carData.upgradedBraking / 250) * 100);
        barNitroValue.text = currentCar.carData.upgradedNitro.ToString();
    }




    /// <summary>
    /// Opens the garage with the current car. It sets the car-select menu state, turns on the
    /// showroom camera and the car arrows, and sets the showroom cubemap as the global reflection
    /// texture. An unowned car gets the buy bar again because hide reset it. Showing the screen
    /// also sends an analytics screen event.
    /// </summary>
    public void display()
    {
        MenuController.menuState = MenuState.CARSELECT;
        containerGO.SetActive(true);
        showroomCamera.SetActive(true);
        nextCarGO.SetActive(true);
        previousCarGO.SetActive(true);
        Shader.SetGlobalTexture("_ReflectionTex", showroomReflection);

        if (!currentCar.carData.isPurchased)
        {
            activatePurchaseBar(currentCar);
        }
        shareIconGO.SetActive(true);
        checkHighlights();
        GGAnalytics.instance.SendDesignEvent("Screen:Car Selection", 1f);
    }

    void checkHighlights()
    {
    }

    /// <summary>
    /// Hides the garage. Closing all tabs and resetting the bar also reverts any previewed item on
    /// the car.
    /// </summary>
    public void hide()
    {
        containerGO.SetActive(false);
        showroomCamera.SetActive(false);
        deactivateAllTabs();
        disablePurchaseBar();
        nextCarGO.SetActive(false);
        previousCarGO.SetActive(false);
    }


    #region TAB_CONTROLLERS
    // Colors of the tabs
    public Color selectedTabColor, normalTabColor;
    /// <summary>
    /// Each tab bundles a button, a content container, a highlight and an icon. getTabByGameobject
    /// maps a clicked button to its tab.
    /// </summary>
    public GarageTab colorsTab;
    public GarageTab tiresTab;
    public GarageTab decalsTab;
    public GarageTab upgradesTab;
    public GameObject carProperties;
    // Opens the selected tab in bottom scroller and loads the items of that tab
    public IEnumerator openTab(GarageTab tab)
    {
        if (GarageController.bottomMenuExpanded != null)
        {
            GarageController.bottomMenuExpanded(true);
        }

        switch (tab.type)
        {
            case GarageTabType.Color:
                updateCarColors();
                disablePurchaseBar();
                colorDragScrollView.content.anchoredPosition = new Vector2(1500f, -51f);
                break;
            case GarageTabType.Decal:
                updateCarDecals();
                disablePurchaseBar();
                decalDragScrollView.content.anchoredPosition = new Vector2(1500f, -51f);
                break;
            case GarageTabType.Tires:
                updateCarTires();
                disablePurchaseBar();
                tireDragScrollView.content.anchoredPosition = new Vector2(1500f, -51f);
                break;
            default:
                break;
        }
        // Show car properties panel with current stats
        if (tab.type == GarageTabType.Upgrades)
        {
            // On the upgrades tab the properties panel is shown at y 100 with input and raycasts
            // turned off. closeTab turns both back on and moves the panel to y 63.
            carProperties.SetActive(true);
            disablePurchaseBar();
            carProperties.GetComponent<CanvasGroup>().interactable = false;
            carProperties.GetComponent<CanvasGroup>().blocksRaycasts = false;
            carProperties.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 100);
        }
        else
        {
            carProperties.SetActive(false);
        }

        // Main part that shows the tab
        tab.container.SetActive(true);
        tab.highlight.SetActive(true);
        tab.icon.color = selectedTabColor;
        yield return false;
    }

    // Close the selected tab by given
    public void closeTab(GarageTab tab)
    {
        // Closing an already closed tab does nothing. This lets deactivateAllTabs call it on all
        // four tabs.
        if (!tab.container.activeSelf)
        {
            return;
        }

        tab.container.SetActive(false);
        tab.highlight.SetActive(false);
        tab.icon.color = normalTabColor;
        carProperties.SetActive(true);
        carProperties.GetComponent<CanvasGroup>().interactable = true;
        carProperties.GetComponent<CanvasGroup>().blocksRaycasts = true;
        carProperties.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 63);

        // The collapse event is raised only while the garage container is visible.
        if (containerGO.activeSelf)
        {
            if (bottomMenuExpanded != null)
            {
                bottomMenuExpanded(false);
            }
        }
    }

    // Opens close the tab based on its current status
    public void tabClicked(GameObject go)
    {
        // Tabs cannot be opened or closed while the shown car is not purchased.
        if (!currentCar.carData.isPurchased) { return; }
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        GarageTab tab = getTabByGameobject(go);
        if (tab.container.activeSelf)
        {
            closeTab(tab);
        }
        else
        {
            // All tabs are closed before opening, so at most one tab container is active at a
            // time.
            deactivateAllTabs();

            StartCoroutine(openTab(tab));
        }
    }

    // Gets the tab of the buttons
    public GarageTab getTabByGameobject(GameObject go)
    {
        // Compares the clicked object with each tab's button in turn and returns null when none
        // match.
        if (colorsTab.button == go)
        {
            return colorsTab;
        }
        if (decalsTab.button == go)
        {
            return decalsTab;
        }
        if (upgradesTab.button == go)
        {
            return upgradesTab;
        }
        if (tiresTab.button == go)
        {
            return tiresTab;
        }

        return null;
    }
    // Closes all tabs
    public void deactivateAllTabs()
    {
        closeTab(colorsTab);
        closeTab(decalsTab);
        closeTab(upgradesTab);
        closeTab(tiresTab);
    }
    #endregion
    #region BUTTON_CONTROLLERS
    public GameObject nextButtonGO, buyButtonGO, upgradesButtonGO, rimsButtonGO;

    public Text upgradeMaxSpeedCoinLabel, upgradeAccelerationCoinLabel, upgradeHandlingCoinLabel, upgradeBrakingCoinLabel, upgradeNitroCoinLabel;
    public Text upgradeMaxSpeedPercent, upgradeAccelerationPercent, upgradeHandlingPercent, upgradeBrakingPercent, upgradeNitroPercent;

    public GameObject upgradeNitroGO;

    public GameObject propertiesNitroGO;
    #endregion

    public GameObject shareIconGO;
    public Image shareIcon;

    void OnEnable()
    {
        // Subscribing while enabled and unsubscribing in OnDisable means DataController.carChanged
        // rebuilds the multiplayer snapshot only while this controller is active, and the static
        // event stops holding a disabled controller.
        DataController.carChanged += currentCarChanged;
    }

    void OnDisable()
    {
        DataController.carChanged -= currentCarChanged;
    }

    /// <summary>
    /// Signature of the bottomMenuExpanded event. Its argument is true when a tab opens and false
    /// when one closes.
    /// </summary>
    public delegate void bottomMenuExpandedHandler(bool isExpanded);
}
