namespace Units.Abilities
{
    /// <summary>
    /// The car stat an ability upgrades.
    /// </summary>
    public enum AbilitiesTypes
    {
        Speed,
        Acceleration,
        Handling,
        Damage,
        Health
    }
}
