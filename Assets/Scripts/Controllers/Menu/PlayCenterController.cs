/*
 * Runs the Play Games panel: the sign-in and sign-out buttons, the player's name and photo, and
 * the leaderboard, achievement and quest buttons. Pressing a feature button while signed out
 * stores the requested screen in taskAfterSignIn and starts sign-in; the authentication success
 * handler opens that screen and then resets the task to NONE. Login state lives in
 * ApplicationController.isLoggedIn and DataController.rejectedSignIn, and updateButtons redraws
 * the buttons from it. The GarnodorManager events are only handled while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using CyraRex;
using I2.Loc;
using System.Collections;

/// <summary>
/// The screen to open once a sign-in started by a feature button succeeds.
/// </summary>
public enum TaskAfterSignIn {
  DISPLAYACHIEVEMENTS,
  DISPLAYLEADERBOARDS,
  DISPLAYQUEST,
  NONE
}

public class PlayCenterController : MonoBehaviour {

  public GameObject container;
  public GameObject loginButtonGO;
  public GameObject missionButtonGO;
  public GameObject signoutIconGO;
  public Button leaderbordButton;
  public Button achievementButton;
  public Button missionButton;
  public RawImage userPhoto;
  public Texture2D defaultPhoto;
  public Text userName;
  public Text loginLabel;
  public Text logedLabel;

  public Image leaderboardIcon;
  public Image achievementsIcon;
  public Sprite leaderboardSprite;
  public Sprite achievementsSprite;
  public Sprite leaderboardSpriteIos;
  public Sprite achievementsSpriteIos;

  private TaskAfterSignIn taskAfterSignIn;

  private static PlayCenterController _instance;
  public static PlayCenterController instance
  {
    get
    {
      if(_instance == null)
      {
        _instance = FindObjectOfType<PlayCenterController>();
      }
      return _instance;
    }
  }

  /// <summary>
  /// Reports whether the panel is showing by reading its container's active state.
  /// </summary>
  public static bool isOpen {
    get {
      return instance.container.activeSelf;
    }
  }

  void Start() {
    _instance = this;
    updateButtons ();
  }

  void OnEnable() {
    GarnodorManager.authenticationSucceededEvent += authenticationSucceeded;
    GarnodorManager.authenticationFailedEvent += authenticationFailed;
    // A sign-out event goes through the same handler as the sign-out button, which acts only if
    // PGS still reports a signed-in player.
    GarnodorManager.userSignedOutEvent += buttonSignoutClicked;
  }
  
  void OnDisable() {
    GarnodorManager.authenticationSucceededEvent -= authenticationSucceeded;
    GarnodorManager.authenticationFailedEvent -= authenticationFailed;
    GarnodorManager.userSignedOutEvent -= buttonSignoutClicked;
  }

  /// <summary>
  /// The pending task is run only after the profile, flags and buttons are updated, and it is
  /// cleared whatever it was.
  /// </summary>
  void authenticationSucceeded(string userId) {
    updateGoogleProfile ();
    ApplicationController.isLoggedIn = true;
    DataController.instance.rejectedSignIn = false;
    updateButtons ();
    ApplicationController.userProfileChanged ();

    switch (taskAfterSignIn) {
    case TaskAfterSignIn.DISPLAYACHIEVEMENTS:
      PGS.ShowAchievements ();
      break;
    case TaskAfterSignIn.DISPLAYLEADERBOARDS:
      PGS.ShowLeaderboards ();
      break;
    case TaskAfterSignIn.DISPLAYQUEST:
      PGS.ShowQuestList ();
      break;
    }
    taskAfterSignIn = TaskAfterSignIn.NONE;
  }

  void authenticationFailed(int error) {
    // A failure counts only when the player was logged in; a failed attempt while logged out
    // changes nothing.
    if (!ApplicationController.isLoggedIn)
      return;

    Debug.Log ("auth_fail");
    ApplicationController.isLoggedIn = false;
    DataController.instance.rejectedSignIn = true;
    updateButtons ();
    ApplicationController.userProfileChanged ();
  }

  void updateGoogleProfile() {
    // The default photo is set first so the previous picture is not shown while the new one
    // downloads.
    userPhoto.texture = defaultPhoto;
    PlayerInfo player = PGS.GetLocalPlayerInfo ();
    if (player != null) {
      userName.text = player.name;
      StartCoroutine (updatePicture (player.avatarUrl));
    }
    else {
      userName.text = "...";
    }
  }

  IEnumerator updatePicture(string playerImageURL) {
    var www = new WWW(playerImageURL);
    yield return www;
    // A failed download yields no texture.
    Texture2D texture = www.error == null ? www.texture : null;

    // Textures of 8 pixels or less in either dimension are ignored, so the default photo stays.
    if (   texture != null
        && texture.width > 8 
        && texture.height > 8)
    {
      ApplicationController.playerImageTexture = texture;
      userPhoto.texture = ApplicationController.playerImageTexture;
    }
    www.Dispose ();
  }

  public void updateButtons() {
    loginLabel.text = ScriptLocalization.Get("signin", false);
    logedLabel.text = ScriptLocalization.Get("signout", false);

    leaderboardIcon.sprite = leaderboardSprite;
    leaderboardIcon.SetNativeSize();
    achievementsIcon.sprite = achievementsSprite;
    achievementsIcon.SetNativeSize();

    // We show/hide different play games menu items depending on if we're logged in.
    if (ApplicationController.isLoggedIn) {
      signoutIconGO.SetActive(true);
      loginButtonGO.SetActive(false);
      leaderbordButton.interactable = true;
      achievementButton.interactable = true;
      missionButton.interactable = true;
    } 
    else {
      signoutIconGO.SetActive(false);
      loginButtonGO.SetActive(true); 
      leaderbordButton.interactable = false;
      achievementButton.interactable = false;
      missionButton.interactable = false;
    }
  }

  public void buttonLoginClicked() {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
    // A plain sign-in clears any pending task, so no screen opens afterwards.
    this.taskAfterSignIn = TaskAfterSignIn.NONE;
    PGS.SignIn ();
  }

  public void buttonSignoutClicked()
  {
    MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
    // Does nothing when already signed out.
    if (PGS.IsSignedIn) {
      ApplicationController.isLoggedIn = false;
      DataController.instance.rejectedSignIn = true;
      PGS.SignOut ();
      updateButtons ();
      ApplicationController.userProfileChanged ();
    }
  }

  public void buttonHighScoresClicked()
  {
    MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
    if (PGS.IsSignedIn) {
      PGS.ShowLeaderboards ();
    }
    else {
      this.taskAfterSignIn = TaskAfterSignIn.DISPLAYLEADERBOARDS;
      PGS.SignIn ();
    }
  }

  public void buttonAchievementsClicked()
  {
    MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
    if (PGS.IsSignedIn) {
      PGS.ShowAchievements ();
    }
    else {
      this.taskAfterSignIn = TaskAfterSignIn.DISPLAYACHIEVEMENTS;
      PGS.SignIn ();
    }
  }

  public void buttonQuestsClicked()
  {
    MenuSoundController.instance.playFromPool (AudioType.UI_CLICK);
    // The feature is recorded as used even when the press leads to a sign-in first.
    DataController.instance.featureUsageQuests = Utilities.currentTimestamp;
    if (PGS.IsSignedIn) {
      PGS.ShowQuestList ();
    }
    else {
      this.taskAfterSignIn = TaskAfterSignIn.DISPLAYQUEST;
      PGS.SignIn ();
    }
  }

  /// <summary>
  /// The profile and buttons are refreshed before the panel is shown, so it never opens with stale
  /// state.
  /// </summary>
  public static void display() {
    instance.updateGoogleProfile();
    instance.updateButtons();
    instance.container.SetActive(true);
  }

  public void buttonCloseClicked() {
    MenuSoundController.instance.playFromPool(AudioType.UI_CLICK);
    this.hide();
  }

  public void hide() {
    this.container.SetActive(false);
  }
}
