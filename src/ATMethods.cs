/*
 * Start calls the virtual Ini once, so a subclass does its setup there. GetAchievement searches
 * whatever GetAllAchievements returns, so overriding the list alone also gives lookup by id. Every
 * other call only logs the runtime type name with its arguments.
 */
using UnityEngine;
using System.Collections.Generic;

// Base of the platform achievement methods: it keeps no achievements itself and logs what it is asked.
public class ATMethods : MonoBehaviour
{
	void Start()
	{
		Ini();
	}
	
	public virtual void Ini()
	{
		Debug.Log(GetType().Name + ": Ini");
	}
	
	public virtual List<ATAchievements.Achievement> GetAllAchievements()
	{
		// A new empty list on each call, so the base lookup finds nothing and returns null.
		return new List<ATAchievements.Achievement>();
	}
	public virtual ATAchievements.Achievement GetAchievement(string id)
	{
		// The first matching id wins.
		foreach (ATAchievements.Achievement achievement in GetAllAchievements())
		{
			if (achievement.Id == id)
				return achievement;
		}
		return null;
	}
	public virtual void IncrementAchievement(string id, int numSteps)
	{
		Debug.Log(GetType().Name + ": IncrementAchievement " + id + " by " + numSteps);
	}
	public virtual void RevealAchievement(string id)
	{
		Debug.Log(GetType().Name + ": RevealAchievement " + id);
	}
	public virtual void SetStepsAchievement(string id, int numSteps)
	{
		Debug.Log(GetType().Name + ": SetStepsAchievement " + id + " to " + numSteps);
	}
	public virtual void UnlockAchievement(string id)
	{
		Debug.Log(GetType().Name + ": UnlockAchievement " + id);
	}
	public virtual void DisplayAchievements()
	{
		Debug.Log(GetType().Name + ": DisplayAchievements");
	}
}
