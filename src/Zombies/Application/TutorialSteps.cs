namespace Zombies.Application
{
    /// <summary>
    /// Saved by member name in the player's account.
    /// </summary>
    public enum TutorialSteps
    {
        Input,
        Distance,
        Zombie,
        Upgrade
    }
}
