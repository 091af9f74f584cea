/*
 * A database row that ties an achievement name to its platform id and sprite. The private fields
 * are filled through Unity serialization and exposed only through get-only properties, so code
 * cannot change a row.
 */
using System;

using UnityEngine;

using Common.Achievements;
using ValviLix.UnityDatabase.Records;

namespace Data.Records
{
    [Serializable]
    public sealed class AchievementRecord : BaseRecord
    {
        /// <summary>
        /// The platform's achievement id.
        /// </summary>
        [SerializeField]
        private string achievementId;
        [SerializeField]
        private Sprite achievementSprite;
        /// <summary>
        /// Links the row to an AchievementsNames value; a row where this is unset reads as None.
        /// </summary>
        [SerializeField]
        private AchievementsNames achievementsName;

        public string AchievementId
        {
            get { return achievementId; }
        }

        public Sprite AchievementSprite
        {
            get { return achievementSprite; }
        }

        public AchievementsNames AchievementsName
        {
            get { return achievementsName; }
        }
    }
}
