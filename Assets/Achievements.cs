/*
 * Collects achievement IDs in a static list, skipping duplicates, and later hands each one to
 * PGS.UnlockAchievement in the order they were added.
 */
using UnityEngine;
using System.Collections.Generic;
using CyraRex;

public class Achievements : MonoBehaviour {
	public static List<string> pendingAchievements;

	public static void prepareAchievementForUnlock(string achievement){
		if(pendingAchievements == null){
			pendingAchievements = new List<string>();
		}

		if(!pendingAchievements.Contains(achievement))
			pendingAchievements.Add(achievement);
	}

	public static void unlockPendingAchievements(){
		// Null means nothing was ever queued.
		if(pendingAchievements == null || pendingAchievements.Count == 0){
			return;
		}

		foreach (string achievement in pendingAchievements) {
			PGS.UnlockAchievement (achievement);
		}
	}
}
