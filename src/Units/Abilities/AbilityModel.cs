/*
 * Keeps the upgrade grades of one ability and scales a stat by the grade currently bought. Grade 0
 * and a grade with no matching entry leave the value unchanged.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Units.Abilities
{
    [Serializable]
    public sealed class AbilityGradeLevel
    {
        public int GradeLevel;
        public float Value;
        public int Price;
    }

    [Serializable]
    public sealed class AbilityModel : ICloneable
    {
        public AbilitiesTypes AbilityType;
        public int CurrentGradeLevel;
        public AbilityGradeLevel[] GradeLevels;

        /// <summary>
        /// Finds the first entry whose GradeLevel equals CurrentGradeLevel and uses its Value as a
        /// multiplier. For example, at grade 2 with an entry Value of 1.5, an input of 10 returns
        /// 15.
        /// </summary>
        public float ApplyAbility(float currentValue)
        {
            if (CurrentGradeLevel == 0)
            {
                return currentValue;
            }

            AbilityGradeLevel levelValue = GradeLevels.FirstOrDefault(g => g.GradeLevel == CurrentGradeLevel);
            if (levelValue == null)
            {
                return currentValue;
            }

            return currentValue * levelValue.Value;
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone shares the same GradeLevels array.
        /// Changing an entry affects both copies.
        /// </summary>
        public AbilityModel Clone()
        {
            return (AbilityModel)MemberwiseClone();
        }
        
        #region ICloneable implementation

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
