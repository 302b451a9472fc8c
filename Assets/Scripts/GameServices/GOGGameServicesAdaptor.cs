/*
 * Connects the achievement system to the Galaxy SDK. Init runs at load: it registers the adaptor,
 * starts Galaxy, creates a persistent GogHelper and signs in. The listeners then chain together:
 * auth success requests stats, and a successful retrieval copies each achievement's Galaxy state
 * into Submitted, then raises GameServices ready after a delay of 2. SubmitAchievement only sets
 * the achievement and raises helper.submit. GogHelper.Update stores on its next frame and calls
 * ProcessData, which delivers the listener callbacks, and a store success re-syncs the flags.
 */
using UnityEngine;
using Galaxy.Api;

public class GOGGameServicesAdaptor : GameServicesAdaptor
{
    public class AuthenticationListener : GlobalAuthListener
    {
        /// <summary>
        /// Auth failures and losses are only logged, and only in the editor; nothing retries
        /// sign-in here.
        /// </summary>
        public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
        {
            if (Application.isEditor)
            {
                Debug.LogError("GOG Auth failure");
            }
        }

        public override void OnAuthLost()
        {
            if (Application.isEditor)
            {
                Debug.LogError("GOG Auth lost");
            }
        }

        public override void OnAuthSuccess()
        {
            if (Application.isEditor)
            {
                Debug.Log("<color=magenta>GOG Auth success!!</color>");
            }

            // Only a successful sign-in starts the stats request.
            RequestAchievements();
        }
    }

    class UserStatsAndAchievementsRetrieveListener : GlobalUserStatsAndAchievementsRetrieveListener
    {
        public bool retrieved;
        public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
        {
            retrieved = true;

            if (Application.isEditor)
            {
                Debug.Log("<color=magenta>GOG retrieved!!</color>");
            }

            CheckAchievements();

            // The ready event fires only after the flags are synced, so AchievementManager sees
            // the platform state.
            DelayManager.Delay(2, GameServices.TriggerAdaptorReady);
        }

        public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
        {
            retrieved = false;
            // Each failure schedules another request after a delay of 120, so retries continue
            // until one succeeds.
            DelayManager.Delay(120, RequestAchievements);

            if (Application.isEditor)
            {
                Debug.LogError("GOG retrieve failed " + failureReason);
            }
        }
    }

    class StatsAndAchievementsStoreListener : GlobalStatsAndAchievementsStoreListener
    {
        public override void OnUserStatsAndAchievementsStoreFailure(IStatsAndAchievementsStoreListener.FailureReason failureReason)
        {
            Debug.LogWarning("OnUserStatsAndAchievementsStoreFailure: " + failureReason);
        }

        public override void OnUserStatsAndAchievementsStoreSuccess()
        {
            if (Application.isEditor)
            {
                Debug.Log("<color=magenta>GOG Achievement Store Success!!!</color>");
            }
            // Re-reading after a store marks newly set achievements Submitted, which ends their
            // Submitting window early.
            CheckAchievements();
        }
    }

    public class GogHelper : MonoBehaviour
    {
        /// <summary>
        /// SubmitAchievement sets this flag, so several submissions in one frame share a single
        /// store call.
        /// </summary>
        internal bool submit;

        void Update()
        {
            if (!initialized)
            {
                return;
            }

            if (submit)
            {
                GalaxyInstance.Stats().StoreStatsAndAchievements();
                submit = false;
            }

            // Runs every frame once initialized; Galaxy callbacks reach the listeners above only
            // through this call.
            GalaxyInstance.ProcessData();

            if (Application.isEditor && Input.GetKeyDown(KeyCode.G))
            {
                GameServices.Reset();
            }
        }

        void OnDestroy()
        {
            if (!initialized)
            {
                return;
            }
            GalaxyInstance.Shutdown(true);
        }
    }

    static GogHelper helper;
    /// <summary>
    /// Set only when Init finishes without a Galaxy error. Reset, SubmitAchievement and GogHelper
    /// return early while it is false.
    /// </summary>
    static bool initialized;

    /// <summary>
    /// The listener instances are kept referenced in static fields for the life of the app.
    /// </summary>
    static AuthenticationListener authListener;
    static UserStatsAndAchievementsRetrieveListener retrieveListener;
    static StatsAndAchievementsStoreListener storeListener;

    [RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        // The adaptor is registered before Galaxy starts, so it is set even if Galaxy fails; its
        // methods then return early.
        GameServices.SetAdaptor(new GOGGameServicesAdaptor());

        try
        {
            GalaxyInstance.Init(new InitParams("YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET"));

            if (Application.isEditor)
            {
                Debug.Log("<color=magenta>GOG initialized</color>");
            }


            helper = (new GameObject("GogHelper")).AddComponent<GogHelper>();
            GameObject.DontDestroyOnLoad(helper.gameObject);

            authListener = new AuthenticationListener();
            retrieveListener = new UserStatsAndAchievementsRetrieveListener();
            storeListener = new StatsAndAchievementsStoreListener();

            // The sign-in result arrives later through AuthenticationListener, once ProcessData
            // runs.
            GalaxyInstance.User().SignInGalaxy();

            initialized = true;
        }
        catch (GalaxyInstance.Error e)
        {
            Debug.LogError(e);
        }
    }

    public static void RequestAchievements()
    {
        GalaxyInstance.Stats().RequestUserStatsAndAchievements();
    }

    public override void Reset()
    {
        if (!initialized)
        {
            return;
        }

        // Exceptions are caught per achievement, so a missing ID or Galaxy error for one does not
        // stop the rest from being cleared.
        for (int i = 0; i < GameServicesAsset.instance.achievements.Count; ++i)
        {
            try
            {
                Achievement achievement = GameServicesAsset.instance.achievements[i];
                string id = achievement.GetID(GameServices.Platform.GOG);

                GalaxyInstance.Stats().ClearAchievement(id);
            }
            catch (System.Exception) { }
            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }
    }

    static void CheckAchievements()
    {
        for (int i = 0; i < GameServicesAsset.instance.achievements.Count; ++i)
        {
            bool achieved = false;
            uint achievementTime = 0;

            Achievement achievement = GameServicesAsset.instance.achievements[i];
            try
            {
                string id = achievement.GetID(GameServices.Platform.GOG);
                // If this throws, the assignment below is skipped and the local flag keeps its
                // value.
                GalaxyInstance.Stats().GetAchievement(id, ref achieved, ref achievementTime);
                if (Application.isEditor)
                {
                    Debug.Log("<color=magenta>" + id + " achieved? " + achieved + "</color>");
                }
                // The local flag is overwritten in both directions, so an achievement cleared on
                // Galaxy becomes unsubmitted again.
                achievement.Submitted = achieved;
            }
            catch (System.Exception) { }
        }
    }

    private GOGGameServicesAdaptor() { }

    public override void SubmitAchievement(Achievement achievement)
    {
        if (!initialized)
        {
            return;
        }

        // This returns before BeginSumitting, so the achievement stays eligible on the next
        // unlock.
        if (!GalaxyInstance.User().IsLoggedOn())
        {
            return;
        }

        string id = achievement.GetID(GameServices.Platform.GOG);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // The Submitting window is marked before the call, so UnlockAchievement will not retry for
        // 60 seconds even if SetAchievement throws and the exception is swallowed.
        achievement.BeginSumitting();

        try
        {
            GalaxyInstance.Stats().SetAchievement(id);
            if (Application.isEditor)
            {
                Debug.Log("<color=magenta>GOG Set Achievement " + id + "</color>");
            }
            helper.submit = true;
        }
        catch { }
    }
}
