/*
 * Fills one room tile from a MultiPlayerGameType: its name and colour, a background chosen by
 * level, the online count, the bet and twice the bet as the winner's payout, the target (a
 * distance if one is set, otherwise points) and the locked or unlocked state. Its info button
 * opens a popup that explains the same target.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class Room : MonoBehaviour {

	public MultiPlayerGameType GameType;
	public RawImage BgImage;
	public Image OverlayImage;
	public Text NameLabel;
  	public string Level;
  	public Text OnlineCountText;
  	public Text WinnerPaidText;
  	public Text TargetText;
  	public Text BetText;
  	public Button InfoClickable;
	public Texture2D LevelDesertTexture;
	public Texture2D LevelVillageTexture;
	public Texture2D LevelCityTexture;
	public Texture2D LevelWinterTexture;
	public Text RoomLockedDescription;
	public GameObject LockedGroup;
	public GameObject UnlockedGroup;

	public void Setup(MultiPlayerGameType gameType)
	{
		this.GameType = gameType;
		this.NameLabel.text = this.GameType.Name;
		this.NameLabel.color = this.GameType.Color;

    // A level other than these four leaves the background texture as it was.
    switch(gameType.Level)
    {
    case LevelType.Desert:
      this.BgImage.texture = LevelDesertTexture;
      break;
    case LevelType.Village:
      this.BgImage.texture = LevelVillageTexture;
      break;
    case LevelType.City:
      this.BgImage.texture = LevelCityTexture;
      break;
    case LevelType.Winter:
      this.BgImage.texture = LevelWinterTexture;
      break;
    }
    this.OverlayImage.color = this.GameType.Color;

    this.OnlineCountText.text = gameType.Online.ToString("N0");
    // The payout is double the bet: a bet of 500 shows as "1,000" in a culture that groups
    // thousands with commas.
    this.WinnerPaidText.text = (this.GameType.Bet*2).ToString("N0");
    this.BetText.text = (this.GameType.Bet).ToString("N0");
    // A positive distance takes precedence; otherwise the target is shown as points.
    if (this.GameType.TargetDistance > 0)
	    this.TargetText.text = this.GameType.TargetDistance + " KM";
	  else
	  	TargetText.text = this.GameType.TargetPoint.ToString ("N0");

    // Both groups follow the same check, so exactly one is active; the room counts as unlocked
    // once Day weather is unlocked for its level.
    LockedGroup.SetActive(!DataController.instance.isWeatherUnlockedForLevel(gameType.Level, WeatherType.Day));
    UnlockedGroup.SetActive(DataController.instance.isWeatherUnlockedForLevel(gameType.Level, WeatherType.Day));
    RoomLockedDescription.text = string.Format(ScriptLocalization.roomnotunlockedshort, this.GameType.Level);

  }
		
  public void InfoClickableClicked() {
		string text;
		// The "%1" placeholder in the localized text is replaced with the target value.
		if (this.GameType.TargetDistance > 0)
			text = ScriptLocalization.firstwhoreachdistance.Replace("%1", this.GameType.TargetDistance.ToString());
		else
			text = ScriptLocalization.firstwhoreachscore.Replace("%1", this.GameType.TargetPoint.ToString());
		PopupController.display(ScriptLocalization.multiplayergametype, text);
		PopupController.addButton(ScriptLocalization.ok, null, PopupButtonColor.YELLOW);
  }
    
}
