/*
 * Names the application's startup steps, with None as the empty state.
 */
namespace Zombies.Application
{
    public enum ApplicationInstallerStates
    {
        None,
        ApplicationManagerInstall,
        ConnectToServer,
        Authorization,
        AdsInstall,
        UpdateDatabase,
        CreateInputStrategy
    }
}
