using System;

namespace Level
{
	/// <summary>
	/// Remote multipliers of every level's distance and reward.
	/// </summary>
	[Serializable]
	public sealed class GlobalLevelSettings
	{
		public float LevelDistance = 1f;
		public float LevelReward = 1f;
	}
}
