/*
 * Names the three analytics parameter keys: car name, level number and skin id.
 */
namespace Analytic
{
    public enum AnalyticsParameters
    {
        CarName,
        LevelNumber,
        SkinId
    }
}
