/*
 * Mirrors achievement operations to an optional FakeServer and reports them through Unity's Social
 * API. Each change calls the base implementation first, then FakeServer, then reports progress to
 * Social. Lookups read only from FakeServer, so without one they return null and the step-based
 * methods report nothing.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using UnityEngine.UI;

public class ATMacAppStoreMethods : ATMethods
{
	
	/// <summary>
	/// Optional source of achievement data; when it is not set, GetAllAchievements and
	/// GetAchievement return null.
	/// </summary>
	public ATFakeSarver FakeServer;
	
	public override void Ini()
	{
		base.Ini();
	}
	
	public override List<ATAchievements.Achievement> GetAllAchievements()
	{
		if(FakeServer)
		return FakeServer.GetAllAchievements();
		return null;
	}
	public override ATAchievements.Achievement GetAchievement(string id)
	{
		if(FakeServer)
			return FakeServer.GetAchievement(id);
		return null;
	}
	public override void IncrementAchievement(string id, int numSteps)
	{
		base.IncrementAchievement(id, numSteps);
		if(FakeServer)
			FakeServer.IncrementAchievement(id, numSteps);
		
		// Read back after the update so the report uses the stored step count rather than
		// numSteps. Nothing is reported when the id is not found or no FakeServer is assigned.
		ATAchievements.Achievement achievement = GetAchievement(id);
		if (achievement != null)
		{
			Social.ReportProgress(
				id, 
				((double)achievement.CurrentSteps/achievement.TotalSteps)*100, 
				result => {
					Debug.Log(result ? "Reported achievement" : "Failed to report achievement");
				});
		}
	}
	public override void RevealAchievement(string id)
	{
		base.RevealAchievement(id);
		if(FakeServer)
			FakeServer.RevealAchievement(id);
	}
	public override void SetStepsAchievement(string id, int numSteps)
	{
		base.SetStepsAchievement(id, numSteps);
		if(FakeServer)
			FakeServer.SetStepsAchievement(id,  numSteps);
		ATAchievements.Achievement achievement = GetAchievement(id);
		if (achievement != null)
		{
			// Casting to double keeps the fraction: 3 of 4 steps reports 75, where integer
			// division would give 0.
			Social.ReportProgress(
				id, 
				((double)achievement.CurrentSteps/achievement.TotalSteps)*100, 
				result => {
					Debug.Log(result ? "Reported achievement" : "Failed to report achievement");
				});
		}
	}
	public override void UnlockAchievement(string id)
	{
		base.UnlockAchievement(id);
		if(FakeServer)
			FakeServer.UnlockAchievement(id);
		// Reports full completion whether or not FakeServer is assigned, unlike the step-based
		// methods.
		Social.ReportProgress(id, 100.0f,
		                      (bool result) => {
			Debug.Log(result ? "Reported achievement" : "Failed to report achievement");
		});
	}
	
	
	public override void DisplayAchievements()
	{
		base.DisplayAchievements();
		// Opens the platform's own achievements screen after the base handling.
		Social.ShowAchievementsUI();
	}
}
