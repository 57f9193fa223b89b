/*
 * Drives the top bar shared by the menus and the pause panel: player name and avatar, coins,
 * tickets, level progress and VIP icon. While enabled it listens to DataController change events.
 * Each coin, ticket or level change starts a coroutine that animates from the cached old value to
 * the new one and stores the new value when the animation ends. The store buttons open the
 * matching store page and cancel any multiplayer search that is running.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles all scripts related to top level menus shown on both menus and pause panel.
/// </summary>
public class SharedMenusController : MonoBehaviour
{
    public GameObject containerGO;
    public Text usernameLabel;
    public Image userPicture;
    public Text coinsLabel;
    public Text ticketsLabel;
    public Text levelLabel;
    public Image levelBar;
    public Image levelGlow;
    public Image vipLevel;
    public GameObject topMenu;
	public GameObject maps;
	public GameObject carArea;
    public ParticleSystem coinParticles;
    public ParticleSystem ticketParticles;

    public Sprite[] vipIcons;

    private static SharedMenusController _instance;

    /// <summary>
    /// Animation lengths in seconds. They are static, so changing one affects every instance.
    /// </summary>
    public static float coinChangeAnimationDuration = 1.0f;
    public static float ticketChangeAnimationDuration = 1.0f;
    public static float levelChangeAnimationDuration = 1.0f;

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static SharedMenusController instance 
	{
		get
		{
			if (_instance == null)
			{
				_instance = GameObject.FindObjectOfType<SharedMenusController>(); 
			}
			return _instance;
		}
	}

    /// <summary>
    /// Last values shown on screen, which the animations start from; they hold -1 until Start reads
    /// the real data.
    /// </summary>
    int oldCoins = -1;
    int oldTickets = -1;
    float oldLevel = -1.0f;

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        _instance = this;
        oldCoins = DataController.instance.coins;
        coinsLabel.text = oldCoins.ToString("N0");
        oldTickets = DataController.instance.tickets;
        ticketsLabel.text = oldTickets.ToString("N0");
        oldLevel = DataController.instance.level;
        levelLabel.text = DataController.instance.playerLevel.ToString("N0");
        // The fractional progress maps to the 0.08–0.92 part of the bar: with level 4.5 and
        // playerLevel 4, the fill is 0.08 + 0.5 × 0.84 = 0.50.
        levelBar.fillAmount = 0.08f + (DataController.instance.level - DataController.instance.playerLevel) * 0.84f;
        updateVipLevel();
        updateUserInfo();
    }

    /// <summary>
    /// Shows the menu.
    /// </summary>
    public void display()
    {
        containerGO.SetActive(true);
    }

    /// <summary>
    /// Hides the menu.
    /// </summary>
    public void hide()
    {
        containerGO.SetActive(false);
    }

    void updateUserInfo()
    {
        usernameLabel.text = DataController.instance.playerName;
        userPicture.sprite = RacingController.instance.getPlayerData().avatar.photo;
    }

    void OnEnable()
    {
        // The handlers are removed again in OnDisable, so an inactive bar receives no updates.
        DataController.coinsChanged += updateCoins;
        DataController.ticketsChanged += updateTickets;
        DataController.levelChanged += updateLevel;
        DataController.vipLevelChanged += updateVipLevel;
        DataController.playerNameChanged += updateUserInfo;
        DataController.playerAvatarChanged += updateUserInfo;
    }

    void OnDisable()
    {
        DataController.coinsChanged -= updateCoins;
        DataController.ticketsChanged -= updateTickets;
        DataController.levelChanged -= updateLevel;
        DataController.vipLevelChanged -= updateVipLevel;
        DataController.playerNameChanged -= updateUserInfo;
        DataController.playerAvatarChanged -= updateUserInfo;
    }

    /// <summary>
    /// Handler for coin button click.
    /// </summary>
    public void buttonCoinClicked()
    {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        StoreController.instance.display(StoreTypes.Coins);
        // Opening the store cancels a matchmaking search that is in progress.
        if (MultiplayerConnection.isSearching)
        {
            MapController.instance.buttonCancelSearchClicked();
        }
    }

	/// <summary>
	/// Handler for ticket button click.
	/// </summary>
	public void buttonTicketClicked()
	{
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
		StoreController.instance.display(StoreTypes.Ticket);
        if (MultiplayerConnection.isSearching)
        {
            MapController.instance.buttonCancelSearchClicked();
        }
	}
	
	/// <summary>
	/// Displaies the maps only.
	/// </summary>
	public void displayMaps()
	{
		maps.SetActive(true);
	}
	
	/// <summary>
	/// Hides the maps only.
	/// </summary>
	public void hideMaps()
	{
		maps.SetActive(false);
	}

    /// <summary>
    /// Displaies the car area.
    /// </summary>
    public void displayCarArea()
    {
        carArea.SetActive(true);
    }

    /// <summary>
    /// Hides the car area.
    /// </summary>
    public void hideCarArea()
    {
        carArea.SetActive(false);
    }

    /// <summary>
    /// Handler for VIP level button click.
    /// </summary>
    public void buttonVipLevelClicked()
    {
		MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        StoreController.instance.display(StoreTypes.Vip);
        if (MultiplayerConnection.isSearching)
        {
            MapController.instance.buttonCancelSearchClicked();
        }
    }

    void updateCoins()
    {
        StartCoroutine(updateCoinsAnimation());
    }

    IEnumerator updateCoinsAnimation()
    {
        // The label flashes between the coin colour and a rise or fall colour while the number
        // counts from old to new.
        float startTime = Time.time;
        int newCoins = DataController.instance.coins;
        Color fontColor = GameColors.coinColor;
        coinsLabel.color = fontColor;
        Color oldColor = fontColor;
        Color newColor;
        // An equal value counts as an increase, so it still plays the counting sound and the
        // particles.
        if (oldCoins > newCoins)
        {
            newColor = GameColors.valueDecreaseColor;
        }
        else
        {
            newColor = GameColors.valueIncreaseColor;
            MenuSoundController.instance.playFromPool(AudioType.COIN_COUNTING);
            coinParticles.Play();
        }
        
        
        while (Time.time < startTime + coinChangeAnimationDuration)
        {
            float lerpPoint = (Time.time - startTime) / coinChangeAnimationDuration;
            // The colour cycle runs on a one-second period: the first half moves toward newColor,
            // the second half back. At 0.25 s the colour is halfway to newColor; at 0.75 s it is
            // halfway back.
            float colorLerpPoint = ((Time.time - startTime) % 1.0f);
            if (colorLerpPoint < 0.5f)
            {
                coinsLabel.color = Color.Lerp(oldColor, newColor, colorLerpPoint * 2.0f);
            }
            else
            {
                coinsLabel.color = Color.Lerp(newColor, oldColor, (colorLerpPoint - 0.5f) * 2.0f);
            }
            // The number moves linearly: from 100 to 300 coins it reads 200 halfway through, and
            // N0 rounds the float.
            coinsLabel.text = Mathf.Lerp(oldCoins, newCoins, lerpPoint).ToString("N0");
            yield return new WaitForEndOfFrame();
        }
        // Ends on the exact value and base colour. oldCoins changes only here, so a change
        // arriving mid-animation starts a second coroutine from the same old value.
        coinsLabel.text = newCoins.ToString("N0");
        coinsLabel.color = oldColor;
        oldCoins = newCoins;
    }

    void updateTickets()
    {
        StartCoroutine(updateTicketsAnimation());
    }

    /// <summary>
    /// Same count-and-flash pattern as the coins, except that an increase plays particles but no
    /// sound.
    /// </summary>
    IEnumerator updateTicketsAnimation()
    {
        float startTime = Time.time;
        int newTickets = DataController.instance.tickets;
        Color fontColor = GameColors.ticketColor;
        ticketsLabel.color = fontColor;
        Color oldColor = fontColor;
        Color newColor;
        if (oldTickets > newTickets)
        {
            newColor = GameColors.valueDecreaseColor;
        }
        else
        {
            newColor = GameColors.valueIncreaseColor;
            ticketParticles.Play();
        }


        while (Time.time < startTime + ticketChangeAnimationDuration)
        {
            float lerpPoint = (Time.time - startTime) / ticketChangeAnimationDuration;
            float colorLerpPoint = ((Time.time - startTime) % 1.0f);
            if (colorLerpPoint < 0.5f)
            {
                ticketsLabel.color = Color.Lerp(oldColor, newColor, colorLerpPoint * 2.0f);
            }
            else
            {
                ticketsLabel.color = Color.Lerp(newColor, oldColor, (colorLerpPoint - 0.5f) * 2.0f);
            }
            ticketsLabel.text = Mathf.Lerp(oldTickets, newTickets, lerpPoint).ToString("N0");
            yield return new WaitForEndOfFrame();
        }
        ticketsLabel.text = newTickets.ToString("N0");
        ticketsLabel.color = oldColor;
        oldTickets = newTickets;
    }

    void updateVipLevel()
    {
        // Indexes vipIcons directly, so the array needs an entry for every VIP level the data can
        // hold.
        vipLevel.sprite = vipIcons[DataController.instance.playerVipLevel];
    }

    void updateLevel()
    {
        StartCoroutine(updateLevelAnimation());
    }

    /// <summary>
    /// Animates the level bar across whole-level boundaries, bumping the level label each time
    /// progress passes another full level.
    /// </summary>
    IEnumerator updateLevelAnimation()
    {
        float startTime = Time.time;
        float newLevel = DataController.instance.level;
        float lerpPoint = 0.0f;
        float levelIncrease = 0;
        Color glowColor = levelGlow.color;
        while (Time.time < startTime + levelChangeAnimationDuration)
        {
            lerpPoint = (Time.time - startTime) / levelChangeAnimationDuration;
            // Progress is measured from the start of the old whole level. From 3.6 to 5.2, amount
            // runs from 0.6 to 2.2: at 1.0 the label shows 4 and the bar restarts, at 2.0 it shows
            // 5, and it ends at 0.08 + 0.2 × 0.84 ≈ 0.25.
            float amount = Mathf.Lerp(oldLevel, newLevel, lerpPoint) - Mathf.Floor(oldLevel);
            // At most one level is counted per frame, so a large jump in one frame catches up over
            // the following frames.
            if (amount - levelIncrease >= 1f)
            {
                levelIncrease++;
                levelLabel.text = Mathf.FloorToInt(Mathf.Floor(oldLevel) + levelIncrease).ToString();
            }
            levelBar.fillAmount = 0.08f + (amount - levelIncrease) * 0.84f;
            float colorLerpPoint = ((Time.time - startTime) % 1.0f);
            if (colorLerpPoint < 0.5f)
            {
                // Alpha eases from its current value toward 0.6, then toward 0, in each second.
                // The step never exceeds half the gap, so the glow pulses softly instead of
                // snapping.
                glowColor.a = Mathf.Lerp(levelGlow.color.a, 0.6f, colorLerpPoint);
            }
            else
            {
                glowColor.a = Mathf.Lerp(levelGlow.color.a, 0.0f, colorLerpPoint - 0.5f);
            }
            levelGlow.color = glowColor;
            yield return new WaitForEndOfFrame();
        }
        // The final label and bar come from DataController's current values rather than the
        // interpolated ones.
        levelLabel.text = DataController.instance.playerLevel.ToString();
        levelBar.fillAmount = 0.08f + (DataController.instance.level - DataController.instance.playerLevel) * 0.84f;
        oldLevel = newLevel;
    }

}
