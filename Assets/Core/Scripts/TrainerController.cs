/*
 * Shows a one-off training hint popup for a TrainingTypes value, can spotlight a UI image, and
 * clears that hint's "show again" flag in DataController when the player presses Next. The static
 * display call stores the type on the scene's single instance, which is how buttonNextClicked
 * knows which flag to clear. A second display before Next replaces the stored type. The instance
 * getter falls back to FindObjectOfType until Awake has run, so isOpen and display both need a
 * TrainerController in the loaded scene.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class TrainerController : MonoBehaviour
{
    public GameObject container;
    public GameObject background;
    public Image highlight;
    public Text messageLabel;

    private TrainingTypes trainingType;

    private static TrainerController _instance;
    public static TrainerController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TrainerController>();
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

    public static void display(TrainingTypes type, Image target = null, float size = 60f, bool blockScreen = true)
    {
        instance.trainingType = type;
        // The text key is built from the enum name, so TrainingTypes.Map looks up "trainingMap".
        instance.messageLabel.text = ScriptLocalization.Get("training" + type);
        // With no target the highlight is hidden. Otherwise it copies the target's sprite and
        // on-screen position and becomes a square of size, 60 by 60 by default.
        instance.highlight.gameObject.SetActive(target != null);
        if (target != null)
        {
            instance.highlight.sprite = target.sprite;
            instance.highlight.rectTransform.position = target.rectTransform.position;
            instance.highlight.rectTransform.sizeDelta = new Vector2(size, size);
        }
        // With blockScreen false, only the message and the highlight show, and the background
        // stays hidden.
        instance.background.SetActive(blockScreen);
        instance.container.SetActive(true);
        MenuSoundController.instance.playFromPool(AudioType.UI_POPUP);
    }

    public void buttonNextClicked()
    {
        MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
        container.SetActive(false);

        // The types with no case here (SelfMoto, NewMap, Boss, CaseOpen, OnlineMode, PoliceMode,
        // FreeMode, CustomizableMode) only close the popup and clear no flag.
        switch (trainingType)
        {
            case TrainingTypes.Scenario:
                DataController.instance.shouldDisplayTrainerForScenario = false;
                // Scenario also opens the garage when no car model is recorded. A null model is
                // not equal to string.Empty, so it skips this.
                if (DataController.instance.lastSelectedCarModel == string.Empty)
                {
                    MenuController.instance.buttonGarageClicked();
                }
                break;
            case TrainingTypes.Map:
                DataController.instance.shouldDisplayTrainerForMap = false;
                break;
            case TrainingTypes.Police:
                DataController.instance.shouldDisplayTrainerForPolice = false;
                break;
            case TrainingTypes.Upgrade:
                DataController.instance.shouldDisplayTrainerForUpgrade = false;
                break;
            case TrainingTypes.FinalRace:
                DataController.instance.shouldDisplayTrainerForFinalRace = false;
                break;
            case TrainingTypes.TheEnd:
                DataController.instance.shouldDisplayTrainerForTheEnd = false;
                break;
        }
    }
}
