/*
 * Places in the game where an ad may appear: the default banner and every third death.
 */
namespace Common.Advertisement
{
    public enum AdvertisementPlaces
    {
        DefaultBanner,
        Every3rdDeath
    }
}
