// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (Unity engine): forwards to the active platform.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Only these members of Unity's ISocialPlatform, ILocalUser, IAchievement and
    /// IAchievementDescription exist here. The Unity interfaces also declare leaderboard, score,
    /// friends and user-loading members.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
    }

    public interface ILocalUser
    {
        void Authenticate(Action<bool, string> callback);
        string id { get; }
        bool authenticated { get; }
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }

    public interface IAchievementDescription
    {
        string achievedDescription { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform active;

        /// <summary>Stand-in setter (the Play Games stand-in sets itself on Activate); null or EngineLoop.Reset
        /// restores the local platform, whose user never signs in.</summary>
        public static ISocialPlatform Active { get => active ??= new LocalPlatform(); set => active = value; }

        public static ILocalUser localUser => Active.localUser;
        public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();

        sealed class LocalPlatform : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser => this;
            public string id => "";
            public bool authenticated => false;
            /// <summary>
            /// Sign-in always reports failure here. Unity's own local platform instead
            /// authenticates a default local user and passes true to the callback.
            /// </summary>
            public void Authenticate(Action<bool, string> callback) => callback?.Invoke(false, "No social platform is active");
            public void LoadAchievements(Action<IAchievement[]> callback) => callback?.Invoke(new IAchievement[0]);
            public void ShowAchievementsUI() { }
        }
    }
}
