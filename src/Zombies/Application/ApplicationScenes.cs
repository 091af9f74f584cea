namespace Zombies.Application
{
    /// <summary>
    /// The member name is the scene name.
    /// </summary>
    public enum ApplicationScenes
    {
        MainMenu,
        Level
    }
}
