/// <summary>
/// Kinds of racing session: normal, campaign, daily, customized and RESPECTIVE.
/// </summary>
public enum RacingType {
	NormalRacing, CampaignRacing, DailyRacing, Customized, RESPECTIVE
}
