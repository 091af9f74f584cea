// Stand-in for Google Play Games (GooglePlayGames, a service): sign-in as PLAY_GAMES_PLAYER_ID and achievements in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public sealed class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
        private readonly Dictionary<string, double> progress = new Dictionary<string, double>();

        static PlayGamesPlatform()
        {
            EngineLoop.Resetting += () => instance = null;
        }

        private PlayGamesPlatform() { }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        /// <summary>Stand-in: set by ShowAchievementsUI.</summary>
        public bool AchievementsUIShown { get; private set; }

        public ILocalUser localUser => user;

        /// <summary>
        /// The configuration is ignored here, while the real plugin builds its client from it.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { instance = new PlayGamesPlatform(); }

        /// <summary>Makes the instance the active Social platform.</summary>
        public static PlayGamesPlatform Activate()
        {
            UnityEngine.Social.Active = Instance;
            return Instance;
        }

        public void SignOut()
        {
            user.id = "";
            user.authenticated = false;
            Debug.Log("PlayGames: signed out");
        }

        /// <summary>Adds the steps to the achievement's progress when signed in; answers whether it did.</summary>
        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            // Steps are added to the same value ReportProgress keeps as a percent, so 40 then 30
            // steps read as 70 percent; the real plugin counts steps against the achievement's
            // total.
            progress.TryGetValue(achievementID, out var current);
            ReportProgress(achievementID, current + steps, callback);
        }

        /// <summary>Keeps id → percent; answers true when signed in, else false and keeps nothing.</summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (user.authenticated)
            {
                this.progress[achievementID] = progress;
            }
            callback?.Invoke(user.authenticated);
        }

        public void LoadAchievements(Action<IAchievement[]> callback) =>
            callback?.Invoke(progress.Select(p => (IAchievement)new Achievement { id = p.Key, percentCompleted = p.Value }).ToArray());

        /// <summary>
        /// Only sets AchievementsUIShown and logs; the real plugin opens the native achievements
        /// screen.
        /// </summary>
        public void ShowAchievementsUI()
        {
            AchievementsUIShown = true;
            Debug.Log("PlayGames: achievements UI shown");
        }

        private sealed class PlayGamesLocalUser : ILocalUser
        {
            public string id { get; set; } = "";
            public bool authenticated { get; set; }

            /// <summary>Answers on the next step: signed in as PLAY_GAMES_PLAYER_ID (read now), or an error when unset.</summary>
            public void Authenticate(Action<bool, string> callback)
            {
                var playerId = Environment.GetEnvironmentVariable("PLAY_GAMES_PLAYER_ID");
                EngineLoop.RunNextStep(() =>
                {
                    if (string.IsNullOrEmpty(playerId))
                    {
                        callback(false, "PLAY_GAMES_PLAYER_ID is not set");
                        return;
                    }
                    id = playerId;
                    authenticated = true;
                    Debug.Log("PlayGames: signed in as " + playerId);
                    callback(true, null);
                });
            }
        }

        private sealed class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed => percentCompleted >= 100.0;
        }
    }
}
