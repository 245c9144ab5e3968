using System;

public class ATAchievements
{
	[Serializable]
	public class Achievement
	{
		public string id;
		public int CurrentSteps;
		public int TotalSteps = 1;
		public bool revealed;
		public bool unlocked;
	}
}
