/*
 * Compile-time constants: a database root name, string keys, and integer counts and trigger
 * thresholds used elsewhere.
 */
namespace Zombies.Application
{
    public sealed class ApplicationConstants
    {
        public const string FIREBASE_DATABASE_ROOT = "users";
        public const int DEATH_INTERSTITIAL_FREQUENCY = 3;
        public const string PERSONALIZED_ADS_KEY = "pps_content";
        public const string RATE_US_KEY = "rateUs";
        public const string LOG_OUT_KEY = "logout";
        public const int RATE_US_FIRST_TRIGGER = 2;
        public const int RATE_US_SECOND_TRIGGER = 7;
    }
}
