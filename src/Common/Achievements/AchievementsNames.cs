/*
 * Lists the achievements; None is the zero value, so an unset field reads as None.
 */
namespace Common.Achievements
{
    public enum AchievementsNames
    {
        None,
        Rich,
        Mechanic,
        MadMechanic,
        Cleaner,
        Armorer,
        Slayer,
        Butcher,
        Survivor,
        Hero,
        RoadKeeper,
        Ambitious,
        Explorer,
        Racer,
        RoadHog
    }
}
