/*
 * One timed level segment with its zombie and obstacle spawn entries.
 */
using System;

namespace Level
{
	[Serializable]
	public sealed class LevelSegment
	{

		public float SegmentTime;
		public LevelUnitParameters[] ZombiesParameters;
		public LevelUnitParameters[] ObstaclesParameters;
	}
}
