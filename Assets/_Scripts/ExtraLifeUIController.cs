/*
 * Offers the player a chance to keep playing for tickets after a failure. display records whether
 * this is a race, shows the price and the player's tickets, and shows Continue only when the
 * player can pay. Continue hands over to GameController.playerContinuesWithTicket. Closing instead
 * ends the race as lost, or ends the game. Unlike the other popups, display is an instance method
 * reached through instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExtraLifeUIController : MonoBehaviour
{
    public GameObject container;
    public GameObject continueButtonGO;
    public Text priceLabel;
    public Text ticketsLabel;

    private bool isRace;

    private static ExtraLifeUIController _instance;
    public static ExtraLifeUIController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ExtraLifeUIController>();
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

    private int price
    {
        get
        {
            // Races cost 5 tickets and other games cost 1.
            return isRace ? 5 : 1;
        }
    }

    public void display(bool isRace)
    {
        this.isRace = isRace;
        priceLabel.text = price.ToString();
        ticketsLabel.text = DataController.instance.tickets.ToString();
        // With 3 tickets in a race, 3 < 5, so Continue stays hidden and the player can only close.
        continueButtonGO.SetActive(DataController.instance.tickets >= price);
        container.SetActive(true);
    }

    public void buttonContinueClicked()
    {
        container.SetActive(false);
        GameController.instance.playerContinuesWithTicket(isRace);
    }

    public void buttonCloseClicked()
    {
        container.SetActive(false);
        if (isRace)
        {
            GameController.instance.displayRaceEnd(false);
        }
        else
        {
            GameController.instance.endGame();
        }
    }
}
