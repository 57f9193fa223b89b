/*
 * Shows a timed sales offer taken from the synced promotion list and handles its purchase or store
 * link. pickPromotion, also run by the hasPromotion getter, must come before display, because it
 * sets the shared static currentPromotion and timeLeft that the other methods read. display
 * downloads the offer image at the end of the frame and, on success, fills the labels, plays the
 * opening animation and enables the component so Update runs the countdown; on a download error it
 * moves straight to the next startup action. hide marks the offer as shown, disables the component
 * and also advances the startup sequence.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PromotionController : MonoBehaviour
{
    public GameObject container;
    public RectTransform box;

    public static Promotion currentPromotion;
    public static float timeLeft;
    public static bool isTimerActive;

    public RawImage image;
    public Text oldPriceLabel,
                priceLabel,
                timeLeftLabel;
    public GameObject bottomGO;

    public Animator popupAnimation;

    private static PromotionController _instance;

    public static PromotionController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PromotionController>();
            }

            return _instance;
        }
    }

    public static bool isOpen
    {
        get
        {
            return instance.container.activeSelf;
        }
    }

    void Awake()
    {
        _instance = this;
    }

    private void updateValues()
    {
        // An offer without a store link shows the bottom section and uses the taller 558 box; one
        // with a link hides it and shrinks the box to 470.
        if (currentPromotion.marketURL == null || currentPromotion.marketURL.Equals(string.Empty))
        {
            bottomGO.SetActive(true);
            box.sizeDelta = new Vector2(965.0f, 558.0f);
        }
        else
        {
            bottomGO.SetActive(false);
            box.sizeDelta = new Vector2(965.0f, 470f);
        }

        priceLabel.text = currentPromotion.getPrice;
        oldPriceLabel.text = currentPromotion.getOldPrice;

        updateTimer();
    }

    public void hide()
    {
        popupAnimation.Play("DEFAULT");
        popupAnimation.enabled = false;

        container.SetActive(false);

        // Marks the offer as shown so pickPromotion skips it next time; disabling the component
        // stops Update and with it the countdown.
        currentPromotion.isPromoted = true;

        instance.enabled = false;

        MenuController.executeNextStartupAction();
    }

    /// <summary>
    /// Starts well below any Time.time, so the first updateTimer call ticks at once.
    /// </summary>
    public static float lastTimerUpdate = -5;
    private void Update()
    {
        updateTimer();
    }

    private void updateTimer()
    {
        if (currentPromotion != null)
        {
            // Ticks at most once per second of game time, subtracting one each tick. Example:
            // timeLeft 125 becomes 124, shown as 02:04; only minutes and seconds are formatted, so
            // whole hours do not appear. Below 1 the popup closes itself.
            if (lastTimerUpdate < Time.time - 1)
            {
                lastTimerUpdate = Time.time;
                timeLeft--;

                System.TimeSpan t = System.TimeSpan.FromSeconds(timeLeft);

                timeLeftLabel.text = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);

                if (timeLeft < 1)
                {
                    hide();
                }
            }
        }
    }

    public IEnumerator displayDelayed()
    {
        yield return new WaitForEndOfFrame();

        WWW www = new WWW(currentPromotion.imageURL);
        yield return www;

        if (www.error == null)
        {
            image.texture = www.textureNonReadable;

            updateValues();
            popupAnimation.Play("popupOpen");

            PromotionController.instance.enabled = true;
        }
        else
        {
            MenuController.executeNextStartupAction();
        }
        www.Dispose();
    }

    public static bool pickPromotion()
    {
        // Picks the first offer in list order not yet marked isPromoted and resets its countdown
        // to the full duration; false when every offer was shown or the list is empty.
        foreach (Promotion p in ApplicationController.instance.syncedData.promotions)
        {
            if (p.isPromoted == false)
            {
                currentPromotion = p;
                timeLeft = currentPromotion.duration;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Not a pure query: reading it selects a promotion and resets the timer exactly as
    /// pickPromotion does.
    /// </summary>
    public static bool hasPromotion
    {
        get
        {
            return pickPromotion();
        }
    }

    public static void display()
    {
        PromotionController.instance.StartCoroutine(instance.displayDelayed());
    }

    public void buttonBuyClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        
        // Offers with a store link send the player there after the popup closes; the rest go
        // through an in-app purchase of the SKU with the "consume" option.
        if (!string.IsNullOrEmpty(currentPromotion.marketURL))
        {
            GGAnalytics.instance.SendDesignEvent("Promotion:Clicked:" + currentPromotion.id, 1.0f);
            hide();
            Application.OpenURL(currentPromotion.marketURL);
        }
        else
        {
            LoadingController.display(false, false);

            CyraRex.IAB.purchaseProduct(currentPromotion.SKU, "consume", (bool success, string message) =>
            {
                // Rewards are granted only here on success: coins, tickets, the car when carModel
                // is not empty, and ad removal when noAD is set. A failure shows the store message
                // in an error popup with one gray OK button and leaves the offer open.
                LoadingController.hide();

                if (success == true)
                {
                    DataController.instance.addCoins(currentPromotion.coins, CoinTransactionType.PROMOTION);
                    DataController.instance.tickets += currentPromotion.tickets;

                    if (!currentPromotion.carModel.Equals(string.Empty))
                    {
                        DataController.instance.setCarPurchased(currentPromotion.carModel, true);
                        MenuController.instance.displaySelectedCarModelInGarage(currentPromotion.carModel);
                    }

                    if (currentPromotion.noAD == true)
                    {
                        DataController.instance.adFree = true;
                    }

                    hide();
                }
                else
                {
                    PopupController.display(I2.Loc.ScriptLocalization.error, message);
                    PopupController.addButton(I2.Loc.ScriptLocalization.ok, null, PopupButtonColor.GRAY);
                }
            });

            // Sent right after the purchase request starts, whatever its outcome.
            GGAnalytics.instance.SendDesignEvent("Promotion:Clicked:" + currentPromotion.id, 1.0f);
        }
    }
}
