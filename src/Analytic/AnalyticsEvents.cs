namespace Analytic
{
    /// <summary>
    /// The member name is the tracked event name.
    /// </summary>
    public enum AnalyticsEvents
    {
        CarFullUpgrade,
        CrosspromoClicked,
        DailyRewardOpen,
        GDPRAccept,
        IapPurchase,
        LevelComplete,
        LevelFailed,
        LevelStart,
        PreloaderComplete,
        ReviveAccept,
        ReviveClose,
        ReviveShow,
        RewardedDaily,
        SkinUnlocked,
        SkinUsed
    }
}
