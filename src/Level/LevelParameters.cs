/*
 * Per-level tuning data. Clone copies it shallowly, so the numbers become independent while
 * LevelSegments stays the same shared array.
 */
using System;

namespace Level
{
	[Serializable]
	public sealed class LevelParameters
	{
		public LevelSegment[] LevelSegments;
		public float SpawnDistance;
		public string WallsPresetId;
		public bool Reusable;
		public float LevelFuelCapacity = 100f;
		public float LevelDistance = 100f;
		public float LevelReward = 100f;
		public int ZombiesForSpecialAbility = 3;

		public LevelParameters Clone()
		{
			return (LevelParameters)MemberwiseClone();
		}
	}
}
