// Stand-in for the GOG Galaxy SDK (namespace Galaxy.Api), written for this build from the way
// Assets/Scripts/GameServices/GOGGameServicesAdaptor.cs uses it: a local sign-in and an in-memory achievement store,
// no network. Listener callbacks are queued and delivered only from GalaxyInstance.ProcessData().
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        public class Error : Exception
        {
            internal Error(string message) : base(message) { }
        }

        static bool initialized;
        static bool signedIn;
        static readonly IUser user = new IUser();
        static readonly IStats stats = new IStats();
        static readonly List<object> listeners = new List<object>();
        static readonly Queue<Action> pending = new Queue<Action>();
        /// <summary>
        /// Every callback reports this fixed GalaxyID of 1, whereas the real SDK reports the
        /// signed-in user's own ID.
        /// </summary>
        internal static readonly GalaxyID localUser = new GalaxyID(1);

        public static void Init(InitParams initParams)
        {
            if (initParams == null || string.IsNullOrEmpty(initParams.clientID) || string.IsNullOrEmpty(initParams.clientSecret))
                throw new Error("Init: client ID and client secret are required");
            initialized = true;
        }

        public static void ProcessData()
        {
            Check();
            int count = pending.Count; // callbacks queued while delivering wait for the next call
            for (int i = 0; i < count && pending.Count > 0; i++) pending.Dequeue()();
        }

        public static void Shutdown(bool unregisterAllListeners)
        {
            initialized = false;
            signedIn = false;
            pending.Clear();
            if (unregisterAllListeners) listeners.Clear();
        }

        public static IUser User() { Check(); return user; }

        public static IStats Stats() { Check(); return stats; }

        static void Check()
        {
            if (!initialized) throw new Error("Galaxy Peer not initialized");
        }

        internal static void Register(object listener) => listeners.Add(listener);

        internal static void Post<T>(Action<T> callback, Action first = null)
        {
            pending.Enqueue(() =>
            {
                first?.Invoke();
                foreach (object listener in listeners.ToArray())
                    if (listener is T l) callback(l);
            });
        }

        internal static bool SignedIn { get => signedIn; set => signedIn = value; }
    }

    public class InitParams
    {
        internal readonly string clientID, clientSecret;

        public InitParams(string clientID, string clientSecret)
        {
            this.clientID = clientID;
            this.clientSecret = clientSecret;
        }
    }

    public class GalaxyID
    {
        internal readonly ulong id;

        internal GalaxyID(ulong id) { this.id = id; }

        public override string ToString() => id.ToString();
    }

    public class IUser
    {
        internal IUser() { }

        public bool IsLoggedOn() => GalaxyInstance.SignedIn;

        public void SignInGalaxy()
        {
            // Sign-in here always succeeds on the next ProcessData, so OnAuthFailure and
            // OnAuthLost are never called; the real SDK signs in through the Galaxy client and can
            // fail or later lose authentication.
            GalaxyInstance.Post<IAuthListener>(l => l.OnAuthSuccess(), () => GalaxyInstance.SignedIn = true);
        }
    }

    public class IStats
    {
        readonly Dictionary<string, (bool unlocked, uint time)> achievements = new Dictionary<string, (bool, uint)>();

        internal IStats() { }

        public void RequestUserStatsAndAchievements()
        {
            GalaxyInstance.Post<IUserStatsAndAchievementsRetrieveListener>(l =>
            {
                if (GalaxyInstance.SignedIn) l.OnUserStatsAndAchievementsRetrieveSuccess(GalaxyInstance.localUser);
                else l.OnUserStatsAndAchievementsRetrieveFailure(GalaxyInstance.localUser,
                    IUserStatsAndAchievementsRetrieveListener.FailureReason.FAILURE_REASON_UNDEFINED);
            });
        }

        public void StoreStatsAndAchievements()
        {
            // No server is involved, so the store reports success whenever the local sign-in flag
            // is set and achievements live only in memory until the process ends, unlike the real
            // SDK, which sends them to GOG and can fail on connection.
            GalaxyInstance.Post<IStatsAndAchievementsStoreListener>(l =>
            {
                if (GalaxyInstance.SignedIn) l.OnUserStatsAndAchievementsStoreSuccess();
                else l.OnUserStatsAndAchievementsStoreFailure(IStatsAndAchievementsStoreListener.FailureReason.FAILURE_REASON_UNDEFINED);
            });
        }

        public void SetAchievement(string name)
        {
            Name(name);
            if (!achievements.TryGetValue(name, out var a) || !a.unlocked)
                achievements[name] = (true, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        public void ClearAchievement(string name)
        {
            Name(name);
            achievements[name] = (false, 0);
        }

        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            Name(name);
            achievements.TryGetValue(name, out var a);
            unlocked = a.unlocked;
            unlockTime = a.time;
        }

        static void Name(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new GalaxyInstance.Error("Invalid achievement name");
        }
    }

    public interface IAuthListener
    {
        enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_CONNECTION_FAILURE,
        }

        void OnAuthSuccess();
        void OnAuthFailure(FailureReason failureReason);
        void OnAuthLost();
    }

    public interface IUserStatsAndAchievementsRetrieveListener
    {
        enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_CONNECTION_FAILURE,
        }

        void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
        void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
    }

    public interface IStatsAndAchievementsStoreListener
    {
        enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_CONNECTION_FAILURE,
        }

        void OnUserStatsAndAchievementsStoreSuccess();
        void OnUserStatsAndAchievementsStoreFailure(FailureReason failureReason);
    }

    public abstract class GlobalAuthListener : IAuthListener
    {
        protected GlobalAuthListener() { GalaxyInstance.Register(this); }

        public abstract void OnAuthSuccess();
        public abstract void OnAuthFailure(IAuthListener.FailureReason failureReason);
        public abstract void OnAuthLost();
    }

    public abstract class GlobalUserStatsAndAchievementsRetrieveListener : IUserStatsAndAchievementsRetrieveListener
    {
        protected GlobalUserStatsAndAchievementsRetrieveListener() { GalaxyInstance.Register(this); }

        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason);
    }

    public abstract class GlobalStatsAndAchievementsStoreListener : IStatsAndAchievementsStoreListener
    {
        protected GlobalStatsAndAchievementsStoreListener() { GalaxyInstance.Register(this); }

        public abstract void OnUserStatsAndAchievementsStoreSuccess();
        public abstract void OnUserStatsAndAchievementsStoreFailure(IStatsAndAchievementsStoreListener.FailureReason failureReason);
    }
}
