/*
 * Names of game-wide events: day, balance, car change and car upgrade.
 */
namespace Zombies.Application
{
    public enum GlobalEvents
    {
        DayChanged,
        BalanceChanged,
        CarChanged,
        CarUpgrade
    }
}
