/*
 * Serializable record of one achievement's id, step progress, and revealed and unlocked flags.
 */
using System;

public class ATAchievements
{
	[Serializable]
	public class Achievement
	{
		public string Id;
		public int CurrentSteps;
		public int TotalSteps = 1;
		public bool Revealed;
		public bool Unlocked;
	}
}
