/*
 * Keeps achievements in an in-memory list. Each call by id looks up the first matching entry
 * through GetAchievement and does nothing when none is found. Both step setters go through
 * SetSteps, which caps progress and unlocks at the cap, while Unlock always reveals as well.
 */
using UnityEngine;
using System.Collections.Generic;

public class ATFakeSarver : MonoBehaviour
{
	public List<ATAchievements.Achievement> Achievements = new List<ATAchievements.Achievement>();
	
	public List<ATAchievements.Achievement> GetAllAchievements()
	{
		return Achievements;
	}
	public ATAchievements.Achievement GetAchievement(string id)
	{
		// When ids repeat, the first entry wins. An empty list or unknown id returns null.
		foreach (ATAchievements.Achievement achievement in Achievements)
		{
			if (achievement.Id == id)
				return achievement;
		}
		return null;
	}
	public void IncrementAchievement(string id, int numSteps)
	{
		ATAchievements.Achievement achievement = GetAchievement(id);
		if (achievement != null)
			SetSteps(achievement, achievement.CurrentSteps + numSteps);
	}
	public void SetStepsAchievement(string id, int numSteps)
	{
		ATAchievements.Achievement achievement = GetAchievement(id);
		if (achievement != null)
			SetSteps(achievement, numSteps);
	}
	public void RevealAchievement(string id)
	{
		ATAchievements.Achievement achievement = GetAchievement(id);
		if (achievement != null)
			achievement.Revealed = true;
	}
	public void UnlockAchievement(string id)
	{
		ATAchievements.Achievement achievement = GetAchievement(id);
		if (achievement != null)
			achievement.Revealed = achievement.Unlocked = true;
	}
	
	// Steps stop at TotalSteps, and reaching it unlocks the achievement.
	void SetSteps(ATAchievements.Achievement achievement, int numSteps)
	{
		// Setting 1 of 1 unlocks at once, while 0 of 1 leaves both flags as they were.
		achievement.CurrentSteps = Mathf.Min(numSteps, achievement.TotalSteps);
		if (achievement.CurrentSteps >= achievement.TotalSteps)
			achievement.Revealed = achievement.Unlocked = true;
	}
}
