/*
 * Edits the player's name and country in a modal panel and writes them to DataController and to
 * the player's avatar in RacingController. The input and country box only update the pending
 * enteredName and selectedCountry; nothing is stored until applyChanges runs, from OK, from Cancel
 * when no name was ever saved, or once in Start to normalise stored values. Country falls back to
 * the synced country code when none is saved, and any code getCountryFromCode does not recognise
 * becomes an empty string.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ProfileEditorController : MonoBehaviour
{
    public GameObject container;

    public InputField nameInput;
    public CountrySelectBox countrySelectBox;

    private string enteredName = string.Empty;
    private string selectedCountry;

    private static ProfileEditorController _instance;

    public static bool isOpen
    {
        get
        {
            return instance.container.activeSelf;
        }
    }

    public static ProfileEditorController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ProfileEditorController>();
            }

            return _instance;
        }
    }

    void Start()
    {
        _instance = this;

        enteredName = DataController.instance.playerName;

        selectedCountry = DataController.instance.playerCountry == string.Empty ? ApplicationController.instance.syncedData.countryCode :
                DataController.instance.playerCountry;

        // Example: no saved country and a synced code that getCountryFromCode does not know leaves
        // selectedCountry empty, which applyChanges then stores.
        if (ApplicationController.instance.getCountryFromCode(selectedCountry) == null)
        {
            selectedCountry = string.Empty;
        }

        applyChanges();
    }

    private void updateValues()
    {
        if (DataController.instance.playerName == string.Empty)
        {
            // Integer Random.Range excludes the upper bound, so a blank profile gets a name from
            // "Rider 1000" to "Rider 99999"; it is kept only if OK or Cancel applies it.
            enteredName = "Rider " + Random.Range(1000, 100000);
        }
        else
        {
            enteredName = DataController.instance.playerName;
        }

        selectedCountry = DataController.instance.playerCountry == string.Empty ? ApplicationController.instance.syncedData.countryCode :
                DataController.instance.playerCountry;

        if (ApplicationController.instance.getCountryFromCode(selectedCountry) == null)
        {
            selectedCountry = string.Empty;
        }

        nameInput.text = enteredName;
        countrySelectBox.setValue(selectedCountry);
    }

    public static void display()
    {
        instance.StartCoroutine(instance.displayDelayed());
    }

    /// <summary>
    /// Waits to the end of the frame, then shows the panel and refills both fields from stored
    /// data, dropping unsaved edits from an earlier opening.
    /// </summary>
    public IEnumerator displayDelayed()
    {
        yield return new WaitForEndOfFrame();

        container.SetActive(true);

        updateValues();
    }

    public void hide()
    {
        container.SetActive(false);

        countrySelectBox.close();

        // Closing by either button may chain into the scenario trainer when DataController asks
        // for it.
        if (DataController.instance.shouldDisplayTrainerForScenario)
        {
            TrainerController.display(TrainingTypes.Scenario, null, 60f, true);
        }
    }

    public void buttonOkClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        applyChanges();
        hide();
    }

    public void buttonCancelClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);

        // Cancel still commits when no name is saved, so a first-time player leaves with the
        // generated name rather than an empty one.
        if (DataController.instance.playerName == string.Empty)
        {
            applyChanges();
        }

        hide();
    }

    private void applyChanges()
    {
        DataController.instance.playerName = enteredName;
        DataController.instance.playerCountry = selectedCountry;

        RacerData playerData = RacingController.instance.getPlayerData();
        // Keeps the player's racer entry in step with the profile: its avatar name and flag come
        // from the values just stored.
        playerData.avatar.name = DataController.instance.playerName;
        playerData.avatar.flag = ApplicationController.instance.getCountryFromCode(DataController.instance.playerCountry).flag;
    }

    public void countryChanged(string newValue)
    {
        selectedCountry = newValue;
    }

    public void nameChanged(string newValue)
    {
        enteredName = newValue;
    }
}
