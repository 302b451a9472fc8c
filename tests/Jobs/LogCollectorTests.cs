using System.IO;
using System.Linq;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LogCollectorTests
{
    static TestGUI Gui => Object.FindObjectOfType<TestGUI>();
    static void Click(string button) => GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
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
        foreach (var b in new[] { "InitSDK" }.Concat(sends)) Click(b);
        Play.Frames(2);
        var records = Records(dir, "10.1.2.3_8080.log").Select(l => JsonDocument.Parse(l).RootElement).ToArray();
        Assert.Equal(new[] { "ConnectInfos", "ConnectInfos", "ContentActInfos", "AdPerformInfos", "FileDownloadInfos", "InstallInfos", "FriendshipInfos",
            "ItemChangeInfos", "VMoneyChangeInfos", "ResourceChangeInfos", "BuyInfos" }, records.Select(r => r.GetProperty("kind").GetString()));
        Assert.Equal("Logout", records[1].GetProperty("data").GetProperty("connectDetail").GetString());
        Assert.Equal(2, records[2].GetProperty("data").GetProperty("partners").GetArrayLength());
        Assert.Equal(5, records[7].GetProperty("data").GetProperty("itemChangeInfoList").GetArrayLength());
        Assert.Equal("BuyInfo...\nBuyInfo 성공\n", Gui.LogText.text);
        Assert.Empty(Play.Errors);
    }

    [Fact]
    public void TestGUISendsNothingUntilInitSDKHasTheTypedAddressAndKey()
    {
        var dir = Play.Boot("testgui-rules", "TestGUI");
        Click("InitSDK");
        Assert.StartsWith("서버주소 또는 인증키가 비어있습니다.", Gui.LogText.text);
        Gui.ServerIP.text = "10.9.9.9";
        Gui.AuthKey.text = "key-2";
        Click("Login");
        Assert.StartsWith("서버주소 또는 인증키 변경이 있습니다.", Gui.LogText.text);
        Click("InitSDK");
        Click("Login");
        Gui.AuthKey.text = "key-3";
        Click("Logout");
        Assert.Equal(new[] { "ConnectInfos" }, Records(dir, "10.9.9.9.log").Select(l => JsonDocument.Parse(l).RootElement.GetProperty("kind").GetString()));
    }

    [Fact]
    public void EmailCaptureGivesTheAddressToTheSdkAndAgainOnTheNextLaunch()
    {
        Play.Boot("email", "TestGUI");
        (EmailCapture, StorageCoreManager) build()
        {
            var sdk = Host.Scenes.Add<StorageCoreManager>("StorageCoreManager", null, false);
            sdk.serverIp = "10.1.2.3:8080";
            sdk.authKey = "key-1";
            var popup = Host.Scenes.AddUi<EmailCapture>("EmailCapture");
            popup.inputField = Host.Scenes.AddUi<TMP_InputField>("Input", popup.transform);
            popup.storageCoreManager = sdk;
            return (popup, sdk);
        }
        var (capture, sdk1) = build();
        capture.inputField.text = "  ";
        capture.Submit();
        Assert.False(PlayerPrefs.HasKey("ground_email") || sdk1.gameObject.activeSelf);
        capture.inputField.text = " player@example.com ";
        capture.Submit();
        Assert.Equal("player@example.com", PlayerPrefs.GetString("ground_email"));
        Assert.True(sdk1.gameObject.activeSelf && !capture.gameObject.activeSelf);
        Assert.Equal(("player@example.com", PlayerPrefs.GetString("ground_char_id")), (sdk1.memberID, sdk1.charID));
        capture.Show();
        Assert.False(capture.gameObject.activeSelf);

        var (next, sdk2) = build();
        next.Init();
        Assert.True(sdk2.gameObject.activeSelf);
        Assert.Equal((sdk1.memberID, sdk1.charID), (sdk2.memberID, sdk2.charID));
    }
}
