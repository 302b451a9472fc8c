/*
 * Drives the TestGUI scene's buttons and input fields, both directly and through scripted clicks
 * and typing, then reads back the JSON lines the log collector writes, one file per server and one
 * line per record sent. It also checks the error panel that a logged error raises. For a GRound
 * store build, it checks the address popup in the menus and that the address reaches the storage
 * SDK again on the next start.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LogCollectorTests
{
    /// <summary>
    /// Looked up on each use so it finds the TestGUI of the scene booted last.
    /// </summary>
    static TestGUI Gui => Object.FindObjectOfType<TestGUI>();
    static void Click(string button) => GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
    /// <summary>
    /// Returns the lines written for one server, or none when nothing was ever sent there; the file
    /// is named from the typed host:port with its colon turned into an underscore.
    /// </summary>
    static string[] Records(string dir, string file)
    {
        var path = Path.Combine(dir, "logcollector", file);
        return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
    }

    [Fact]
    public void TestGUIButtonsSendEachRecordToTheTypedServer()
    {
        var dir = Play.Boot("testgui", "TestGUI");
        Gui.ServerIP.text = "10.1.2.3:8080";
        Gui.AuthKey.text = "key-1";
        var sends = new[] { "Login", "Logout", "ContentActInfos", "AdPerformInfo", "FileDownloadInfo", "InstallInfo", "FriendshipInfo",
            "ItemChangeInfo", "VMoneyChangeInfo", "ResourceChangeInfo", "BuyInfo" };
        // InitSDK goes first because sends only reach the log after it has taken the typed address
        // and key.
        foreach (var b in new[] { "InitSDK" }.Concat(sends)) Click(b);
        Play.Frames(2);
        var records = Records(dir, "10.1.2.3_8080.log").Select(l => JsonDocument.Parse(l).RootElement).ToArray();
        // Login and Logout both write a ConnectInfos record, told apart by connectDetail, while
        // every other kind gains a trailing s; the records keep the click order.
        Assert.Equal(new[] { "ConnectInfos", "ConnectInfos", "ContentActInfos", "AdPerformInfos", "FileDownloadInfos", "InstallInfos", "FriendshipInfos",
            "ItemChangeInfos", "VMoneyChangeInfos", "ResourceChangeInfos", "BuyInfos" }, records.Select(r => r.GetProperty("kind").GetString()));
        Assert.Equal("Logout", records[1].GetProperty("data").GetProperty("connectDetail").GetString());
        Assert.Equal(2, records[2].GetProperty("data").GetProperty("partners").GetArrayLength());
        Assert.Equal(5, records[7].GetProperty("data").GetProperty("itemChangeInfoList").GetArrayLength());
        Assert.Equal("BuyInfo...\nBuyInfo 성공\n", Gui.LogText.text);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TestGUIIsTypedIntoAndClickedFromTheKeysAndTheErrorPanelClosesWithItsButton()
    {
        var dir = Play.Boot("testgui-keys", "TestGUI");
        // Each step gives a frame count, an action and its target; clicking a field focuses it, so
        // the Type that follows fills that field.
        Play.Keys("1 Click Canvas/ServerIP", "3 Type 127.0.0.1:8080", "4 Click Canvas/AuthKey", "6 Type key-1", "7 Click Canvas/InitSDK", "10 Click Canvas/Login");
        Assert.Equal(("127.0.0.1:8080", "key-1"), (Gui.ServerIP.text, Gui.AuthKey.text));
        Assert.Equal("Login", JsonDocument.Parse(Records(dir, "127.0.0.1_8080.log").Single()).RootElement.GetProperty("data").GetProperty("connectDetail").GetString());

        Play.ToMenus("error-panel");
        Debug.LogError("something broke");
        var panel = Object.FindObjectOfType<Debugger>();
        Assert.Contains(nameof(TestGUIIsTypedIntoAndClickedFromTheKeysAndTheErrorPanelClosesWithItsButton), panel.label.text); // the stack of the call
        Play.Keys("1 Click Canvas/Debugger/Close");
        Assert.False(panel.gameObject.activeSelf);
    }

    [Fact]
    public void TestGUISendsNothingUntilInitSDKHasTheTypedAddressAndKey()
    {
        var dir = Play.Boot("testgui-rules", "TestGUI");
        Click("InitSDK");
        // InitSDK with blank fields only writes a message to the log text and sends nothing.
        Assert.StartsWith("서버주소 또는 인증키가 비어있습니다.", Gui.LogText.text);
        Gui.ServerIP.text = "10.9.9.9";
        Gui.AuthKey.text = "key-2";
        Click("Login");
        // Values typed after InitSDK are not taken until InitSDK runs again, so this Login is
        // refused with another message.
        Assert.StartsWith("서버주소 또는 인증키 변경이 있습니다.", Gui.LogText.text);
        Click("InitSDK");
        Click("Login");
        // Changing the key after InitSDK blocks the Logout as well, so the Login is the only
        // record written.
        Gui.AuthKey.text = "key-3";
        Click("Logout");
        Assert.Equal(new[] { "ConnectInfos" }, Records(dir, "10.9.9.9.log").Select(l => JsonDocument.Parse(l).RootElement.GetProperty("kind").GetString()));
    }

    [Fact]
    public void AGRoundBuildAsksForTheAddressInTheMenusAndHandsItToTheSdkAgainAtTheNextStart()
    {
        // The store is switched on the shared active preset and put back in finally, so later
        // tests see the default store again.
        var preset = BuildManager.instance.activePreset;
        preset.store = BuildManager.Store.GRound;
        try
        {
            var dir = Play.ToMenus("email");
            var popup = EmailCapture.instance;
            Assert.True(popup.gameObject.activeSelf);
            Play.Keys("1 Click Canvas/EmailCapture/Input", "3 Type   ", "4 Click Canvas/EmailCapture/Confirm");
            Assert.True(popup.gameObject.activeSelf && !PlayerPrefs.HasKey("ground_email"));   // a blank address is not taken
            // The trailing space is trimmed: the SDK gets the bare address, and the character id
            // comes from PlayerPrefs.
            Play.Keys("1 Click Canvas/EmailCapture/Input", "3 Type player@example.com ", "4 Click Canvas/EmailCapture/Confirm");
            var sdk = popup.storageCoreManager;
            Assert.True(sdk.gameObject.activeSelf && !popup.gameObject.activeSelf);
            Assert.Equal(("player@example.com", PlayerPrefs.GetString("ground_char_id")), (sdk.memberID, sdk.charID));

            PlayerPrefs.Save();                                                         // written at quit
            // A restart on the same data folder finds the stored address, skips the popup and
            // starts the SDK with the same ids.
            Play.ToMenus("email", dir);
            Assert.False(EmailCapture.instance.gameObject.activeSelf);
            Assert.Equal((sdk.memberID, sdk.charID), (EmailCapture.instance.storageCoreManager.memberID, EmailCapture.instance.storageCoreManager.charID));
            Assert.True(EmailCapture.instance.storageCoreManager.gameObject.activeSelf);
        }
        finally { preset.store = BuildManager.Store.GOG; }
    }
}
