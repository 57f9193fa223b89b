/*
 * In-game tutorial overlay that shows one of three panels at a time: high speed, front lift or
 * nitro. Each display call shows the matching panel, stores it in the static activeStep, and
 * raises tutorialVisibilityChanged. This also happens when everything is hidden with EMPTY.
 * Closing hides the overlay, turns off that tutorial's DataController flag, and raises that step's
 * own ended event. activeStep is static, so it outlives any one TutorialController component.
 */
using UnityEngine;

public class TutorialController : MonoBehaviour
{
    public delegate void TutorialEndedHandler();
    public delegate void TutorialVisibilityHandler(TutorialStep step);
    public static event TutorialEndedHandler tutorialEnded, frontLiftTutorialEnded, nitroTutorialEnded, highSpeedTutorialEnded;
    public static event TutorialVisibilityHandler tutorialVisibilityChanged;

    public GameObject container;
    public GameObject highSpeedGO;
    public GameObject frontLiftGO;
    public GameObject nitroGO;

    private static TutorialStep activeStep = TutorialStep.EMPTY;

    private static TutorialController _instance;
    public static TutorialController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TutorialController>();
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

    public static void displayHighSpeed()
    {
        display(TutorialStep.HIGHSPEED);
    }

    public static void displayfrontLift()
    {
        display(TutorialStep.FRONTLIFT);
    }

    public static void displayNitro()
    {
        display(TutorialStep.NITRO);
    }

    private static void display(TutorialStep step)
    {
        activeStep = step;
        instance.highSpeedGO.SetActive(step == TutorialStep.HIGHSPEED);
        instance.frontLiftGO.SetActive(step == TutorialStep.FRONTLIFT);
        instance.nitroGO.SetActive(step == TutorialStep.NITRO);
        // EMPTY hides the whole container along with all three panels.
        instance.container.SetActive(step != TutorialStep.EMPTY);

        if (tutorialVisibilityChanged != null)
        {
            tutorialVisibilityChanged(step);
        }
    }

    public static void closeActiveTutorial()
    {
        // Read before display, which resets activeStep to EMPTY.
        TutorialStep step = activeStep;
        display(TutorialStep.EMPTY);

        // tutorialEnded fires only when no known step was active. A specific step fires only its
        // own event, never both.
        TutorialEndedHandler ended = tutorialEnded;
        if (step == TutorialStep.HIGHSPEED)
        {
            DataController.instance.shouldDisplayTutorialForHighSpeed = false;
            ended = highSpeedTutorialEnded;
        }
        else if (step == TutorialStep.FRONTLIFT)
        {
            DataController.instance.shouldDisplayTutorialForFrontLift = false;
            ended = frontLiftTutorialEnded;
        }
        else if (step == TutorialStep.NITRO)
        {
            DataController.instance.shouldDisplayTutorialForNitro = false;
            ended = nitroTutorialEnded;
        }

        // If nobody subscribed to the chosen event, closing still hides the overlay and clears the
        // flag.
        if (ended != null)
        {
            ended();
        }
    }

    public void buttonCloseClicked()
    {
        closeActiveTutorial();
    }
}
