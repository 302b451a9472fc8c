/*
 * Builds the TestGUI scene: a camera, a canvas holding the TestGUI component with its log text and
 * three input fields, and one labelled button per test action, each wired to the matching TestGUI
 * method.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // ---- TestGUI: the log-collector SDK's test screen ----
        static void TestGUI()
        {
            Camera("Main Camera");
            var canvas = Ui("Canvas");
            canvas.AddComponent<Canvas>();
            var gui = canvas.AddComponent<global::TestGUI>();
            gui.LogText = AddUi<Text>("LogText", canvas.transform);
            gui.ServerIP = AddUi<InputField>("ServerIP", canvas.transform);
            gui.AuthKey = AddUi<InputField>("AuthKey", canvas.transform);
            gui.TraceLog = AddUi<InputField>("TraceLog", canvas.transform);
            // Each pair gives a button's name, which is also its label text, and the TestGUI
            // method that its click calls.
            foreach (var (name, click) in new (string, Action)[] {
                ("InitSDK", gui.InitSDK), ("Login", gui.Login), ("Logout", gui.Logout), ("ContentActInfos", gui.ContentActInfos),
                ("AdPerformInfo", gui.AdPerformInfo), ("FileDownloadInfo", gui.FileDownloadInfo), ("InstallInfo", gui.InstallInfo),
                ("FriendshipInfo", gui.FriendshipInfo), ("ItemChangeInfo", gui.ItemChangeInfo), ("VMoneyChangeInfo", gui.VMoneyChangeInfo),
                ("ResourceChangeInfo", gui.ResourceChangeInfo), ("BuyInfo", gui.BuyInfo) })
            {
                var button = AddUi<Button>(name, canvas.transform);
                // The Action is wrapped in a UnityAction because onClick only takes UnityAction
                // listeners.
                button.onClick.AddListener(new UnityEngine.Events.UnityAction(click));
                AddUi<Text>("Text", button.transform).text = name;
            }
        }
    }
}
