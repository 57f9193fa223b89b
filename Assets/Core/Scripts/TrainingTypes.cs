/// <summary>
/// Kinds of training hint popups; TrainerController builds each text key from the name.
/// </summary>
public enum TrainingTypes {
	Scenario, SelfMoto, Map, NewMap, Upgrade, Police, Boss, FinalRace, TheEnd,
	CaseOpen, OnlineMode, PoliceMode, FreeMode, CustomizableMode
}
