// Stand-in for the Spil Games SDK (SpilGames.Unity, a service): init, privacy status, server time, remote config, push.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SpilGames.Unity
{
    public static class Spil
    {
        private static SpilInstance instance;

        static Spil()
        {
            EngineLoop.Resetting += () =>
            {
                instance = null;
                IsInited = false;
            };
        }

        /// <summary>True from the step after the first use of Instance.</summary>
        public static bool IsInited { get; private set; }

        /// <summary>Created on first use; the next step marks Spil inited and raises OnPrivacyPolicyStatus(true).</summary>
        public static SpilInstance Instance
        {
            get
            {
                if (instance == null)
                {
                    var created = instance = new SpilInstance();
                    Debug.Log("Spil: initialising");
                    EngineLoop.RunNextStep(() =>
                    {
                        IsInited = true;
                        created.RaisePrivacyPolicyStatus(true);
                    });
                }
                return instance;
            }
        }
    }

    public partial class SpilInstance
    {
        private readonly FirebaseRemoteConfig remoteConfig;

        internal SpilInstance() { remoteConfig = new FirebaseRemoteConfig(this); }

        public event Action<bool> OnPrivacyPolicyStatus;
        public event Action<long> OnServerTimeRequestSuccess;
        public event Action OnFirebaseRemoteConfigUpdated;

        internal void RaisePrivacyPolicyStatus(bool accepted)
        {
            Debug.Log("Spil: privacy policy status " + accepted);
            OnPrivacyPolicyStatus?.Invoke(accepted);
        }

        internal void RaiseFirebaseRemoteConfigUpdated() => OnFirebaseRemoteConfigUpdated?.Invoke();

        public void EnablePushNotifications() => Debug.Log("Spil: push notifications enabled");

        /// <summary>Answers OnServerTimeRequestSuccess(DateTime.UtcNow.Ticks) on the next step.</summary>
        public void RequestServerTime() =>
            EngineLoop.RunNextStep(() =>
            {
                Debug.Log("Spil: server time answered");
                OnServerTimeRequestSuccess?.Invoke(DateTime.UtcNow.Ticks);
            });

        public FirebaseRemoteConfig GetFirebaseRemoteConfig() => remoteConfig;

        public void ShowPrivacyPolicySettings() => Debug.Log("Spil: privacy policy settings shown");

        /// <summary>
        /// This is a fixed id, the same for every user and run, unlike the SDK's per-user id.
        /// </summary>
        public string GetSpilUserId() => "spil-stand-in-user";
    }

    public sealed class FirebaseRemoteConfig
    {
        private readonly SpilInstance owner;
        private Dictionary<string, string> values = new Dictionary<string, string>();

        internal FirebaseRemoteConfig(SpilInstance owner) { this.owner = owner; }

        /// <summary>Reads the JSON object in the file named by SPIL_REMOTE_CONFIG now; raises OnFirebaseRemoteConfigUpdated on the next step.</summary>
        public void RequestRemoteConfig(long cacheExpirationSeconds)
        {
            var loaded = new Dictionary<string, string>();
            var path = Environment.GetEnvironmentVariable("SPIL_REMOTE_CONFIG");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                foreach (var property in JObject.Parse(File.ReadAllText(path)).Properties())
                {
                    loaded[property.Name] = property.Value.Type == JTokenType.String
                        ? (string)property.Value
                        : property.Value.ToString(Newtonsoft.Json.Formatting.None);
                }
            }
            values = loaded;
            EngineLoop.RunNextStep(owner.RaiseFirebaseRemoteConfigUpdated);
        }

        /// <summary>The fetched value, or "" for an absent key.</summary>
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : "";
    }
}
