/*
 * A test screen that drives a logging SDK through StorageCoreManager. InitSDK configures the
 * server address and auth key. Every other public method fills the manager's staging lists with
 * fixed sample data and sends one kind of record through its API. Each send first runs
 * CheckServerIpAuthKey, which refuses when a field is blank or differs from the last initialized
 * values. The screen's own status lines go to LogText, while every Unity log message is queued for
 * the main thread and prepended to TraceLog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using CoreLogCollector.DataModel.Models;
using CoreLogCollector.DataModel.Models.NestedObject;
using CoreLogCollector.DataModel.Models.Enums;

public class TestGUI : MonoBehaviour
{
    /// <summary>
    /// Status area for this screen's messages: Log appends to it and LogClear empties it.
    /// </summary>
    public Text LogText;

    public InputField ServerIP;
    public InputField AuthKey;

    /// <summary>
    /// Shows Unity log output, newest entry first.
    /// </summary>
    public InputField TraceLog;

    private void Awake()
    {
        Screen.orientation = ScreenOrientation.Portrait;

        // The threaded event can fire off the main thread, which is why the handler queues its UI
        // update.
        Application.logMessageReceivedThreaded += Application_logMessageReceived;

        Log("SDK 초기화...");

        // Gets the API once at startup with whatever configuration the manager already holds; the
        // return value is discarded.
        StorageCoreManager.GetInstance().GetApi();

        Log("SDK 초기화 성공");
    }

    private void OnDestroy()
    {
        // Unsubscribes so the static event doesn't keep calling into destroyed UI.
        Application.logMessageReceivedThreaded -= Application_logMessageReceived;
    }

    private void Update()
    {
        // On Android the back button arrives as KeyCode.Escape, so holding it quits the app.
        if (Application.platform == RuntimePlatform.Android && Input.GetKey(KeyCode.Escape))
        {
            Application.Quit();
            return;
        }
    }

    public bool CheckServerIpAuthKey()
    {
        // Trim is used only for the blank test; the comparison below uses the raw text, so an
        // added space counts as a change.
        if (ServerIP.text.Trim().Equals("") || AuthKey.text.Trim().Equals(""))
        {
            LogClear();
            Log("서버주소 또는 인증키가 비어있습니다.");
            Log("입력후 InitSDK 진행후 다시 시도해주세요.");

            return false;
        }

        //이전 정보와 입력정보가 다를경우 DataMoel 초기화 필요
        if (StorageCoreManager.GetInstance().serverIp.Equals(ServerIP.text) == false || StorageCoreManager.GetInstance().authKey.Equals(AuthKey.text) == false)
        {
            // This includes differences in whitespace only; every send stays blocked until InitSDK
            // runs again with the current text.
            LogClear();
            Log("서버주소 또는 인증키 변경이 있습니다.");
            Log("InitSDK 진행후 다시 시도해주세요.");

            return false;
        }

        // Returns true only when both fields are filled and exactly match the stored values.
        return true;

    }

    public void InitSDK()
    {
        // The same blank check as CheckServerIpAuthKey, but the untrimmed text is what gets passed
        // to InitApi.
        if (ServerIP.text.Trim().Equals("") || AuthKey.text.Trim().Equals(""))
        {
            LogClear();
            Log("서버주소 또는 인증키가 비어있습니다.");

            return;
        }

        LogClear();
        Log("SDK 초기화...");

        // The result of InitApi isn't inspected; the next message is logged whenever the call
        // returns.
        StorageCoreManager.GetInstance().InitApi(ServerIP.text, AuthKey.text);

        Log("SDK 초기화 성공");
    }

    public void Login()
    {
        // Every send method opens with this guard and returns silently, after CheckServerIpAuthKey
        // has logged the reason.
        if (CheckServerIpAuthKey() == false) return;
        
        LogClear();
        Log("Send Login...");

        // Login and Logout differ only in the action name and in FlowType IN versus OUT.
        StorageCoreManager.GetInstance().GetApi().ConnectInfos(ConnectType.Client,
                                                            "Login",
                                                            FlowType.IN);

        Log("Send Login 성공");
    }

    public void Logout()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("Send Logout...");

        StorageCoreManager.GetInstance().GetApi().ConnectInfos(ConnectType.Client,
                                                            "Logout",
                                                            FlowType.OUT);

        Log("Send Logout 성공");
    }

    public void ContentActInfos()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("ContentActInfos...");

        StorageCoreManager storageCoreManager = StorageCoreManager.GetInstance();

        //PartnersInfo
        storageCoreManager.ClearPartnersInfo();
        // Each list is cleared before it is filled, because the manager's staging lists are shared
        // state and would otherwise keep entries from earlier presses.
        storageCoreManager.AddPartnersInfo("1000", "2", 100, "1001", 10, 50, PartnerType.영입);
        storageCoreManager.AddPartnersInfo("1000", "3", 105, "1002", 11, 55, PartnerType.영입);

        //WearItemInfo
        storageCoreManager.ClearWearItemInfos();
        storageCoreManager.AddWearItemInfos("PartnerID", "1", "1", "1", "A", 1, "Helmet");
        storageCoreManager.AddWearItemInfos("PartnerID", "2", "1", "1", "B", 1, "Shield");

        //SkillInfo
        storageCoreManager.ClearSkillInfos();
        storageCoreManager.AddSkillInfos("PartnerID", 100, 10, "Fire Ball", "Magic");
        storageCoreManager.AddSkillInfos("PartnerID", 50, 5, "ICE Ball", "Magic");

        //UsedItemInfo
        storageCoreManager.ClearItemInfos();
        storageCoreManager.AddItemInfos("PartnerID", 10, 4, "Potion");
        storageCoreManager.AddItemInfos("PartnerID", 1, 5, "Mana Potion");

        //EnemyInfo
        storageCoreManager.ClearEnemyInfos();
        storageCoreManager.AddEnemyInfos("PartnerID", 40, 10, "1001", 2, 10);
        storageCoreManager.AddEnemyInfos("PartnerID", 50, 20, "1002", 3, 20);

        // Sends one stage record that combines the five staged lists with fixed sample values.
        storageCoreManager.GetApi().ContentActInfos(StageType.ST,
                                "StageName01",
                                AutoType.비자동,
                                "StageGrade",
                                "StageResultGrade",
                                100,
                                ResultType.성공,
                                storageCoreManager.GetPartnersInfo(),
                                100,
                                100,
                                storageCoreManager.GetWearItemInfos(),
                                storageCoreManager.GetSkillInfos(),
                                storageCoreManager.GetItemInfos(),
                                10,
                                storageCoreManager.GetEnemyInfos());


        Log("ContentActInfos 성공");
    }

    public void AdPerformInfo()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("AdPerformInfo...");

        StorageCoreManager storageCoreManager = StorageCoreManager.GetInstance();

        // The same clear-then-add pattern, here for join contents.
        storageCoreManager.ClearJoinContents();
        storageCoreManager.AddJoinContents(1, 10, 2);
        storageCoreManager.AddJoinContents(2, 12, 1);

        StorageCoreManager.GetInstance().GetApi().AdPerformInfos(ContentType.Promotion,
                                                AdsActType.프로모션콘텐츠관전,
                                                "promotecontentname",
                                                "promotecontent",
                                                "promotejoinkey",
                                                storageCoreManager.GetJoinContents(),
                                                "referrerPageaName"
                                                );

        Log("AdPerformInfo 성공");
    }

    public void FileDownloadInfo()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("FileDownloadInfo...");

        StorageCoreManager.GetInstance().GetApi().FileDownloadInfos("FileName",
                                                                  1,
                                                                  "FileVersion",
                                                                  "ErrorMessage");

        Log("FileDownloadInfo 성공");
    }

    public void InstallInfo()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("InstallInfo...");

        // The referrer name comes from the manager's static GetReferrerName rather than a literal.
        StorageCoreManager.GetInstance().GetApi().InstallInfos(InstallType.Install,
                                                            StorageCoreManager.GetReferrerName(),
                                                            "APPVersion",
                                                            StateType.Succeed,
                                                            ResultType.성공,
                                                            "InstallErrorMessage",
                                                            "");

        Log("InstallInfo 성공");
    }

    public void FriendshipInfo()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("FriendshipInfo...");

        StorageCoreManager.GetInstance().GetApi().FriendshipInfos(RequestType.Invitation,
                                                                "FriendMemberId",
                                                                "TestCharID",
                                                                "FriendNickName",
                                                                "FriendCharID",
                                                                1
                                                                );

        Log("FriendshipInfo 성공");
    }

    public void ItemChangeInfo()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("ItemChangeInfo...");

        StorageCoreManager storageCoreManager = StorageCoreManager.GetInstance();

        storageCoreManager.ClearItemChangeInfos();
        // These two items are staged first; each of the five AddItemChangeInfoList calls below is
        // then passed GetItemChangeInfos(), holding the same two items.
        storageCoreManager.AddItemChangeInfos(1, "B", 2, 1, "Wood Shield", "1001", "MoneyCode", "MoneyName", 100);
        storageCoreManager.AddItemChangeInfos(1, "A", 2, 1, "Iron Shield", "1002", "MoneyCode", "MoneyName", 100);

        // The outer list has its own clear, separate from the item list above.
        storageCoreManager.ClearItemChangeInfoList();
        storageCoreManager.AddItemChangeInfoList(FlowType.IN, ChangeType.구매, "ChangeDetail1", "ContentName", "ContentCode", storageCoreManager.GetItemChangeInfos());
        storageCoreManager.AddItemChangeInfoList(FlowType.IN, ChangeType.선물, "ChangeDetail2", "ContentName", "ContentCode", storageCoreManager.GetItemChangeInfos());
        storageCoreManager.AddItemChangeInfoList(FlowType.OUT, ChangeType.제작, "ChangeDetail3", "ContentName", "ContentCode", storageCoreManager.GetItemChangeInfos());
        storageCoreManager.AddItemChangeInfoList(FlowType.OUT, ChangeType.패키지개봉, "ChangeDetail4", "ContentName", "ContentCode", storageCoreManager.GetItemChangeInfos());
        // Only this entry passes the optional trailing name argument.
        storageCoreManager.AddItemChangeInfoList(FlowType.IN, ChangeType.우편발송, "ChangeDetail5", "ContentName", "ContentCode", storageCoreManager.GetItemChangeInfos(), "ChangeName");

        StorageCoreManager.GetInstance().GetApi().ItemChangeInfos(storageCoreManager.GetItemChangeInfoList());

        Log("ItemChangeInfo 성공");
    }

    public void VMoneyChangeInfo()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("VMoneyChangeInfo...");

        StorageCoreManager storageCoreManager = StorageCoreManager.GetInstance();

        storageCoreManager.ClearVMoneyChangeInfoList();
        // The five sample entries differ in change type, detail text and amounts; only the last
        // one passes a change name.
        storageCoreManager.AddVMoneyChangeInfoList(FlowType.IN,  "MoneyName", MoneyChangeType.신규충전, "MoneyChangeDetail1", "ContentName", "ContentCode", MoneyType.VCash, 1000, 50000, "");
        storageCoreManager.AddVMoneyChangeInfoList(FlowType.IN,  "MoneyName", MoneyChangeType.정액권충전, "MoneyChangeDetail2", "ContentName", "ContentCode", MoneyType.VCash, 2000, 40000, "");
        storageCoreManager.AddVMoneyChangeInfoList(FlowType.IN,  "MoneyName", MoneyChangeType.행운의클로버보너스, "MoneyChangeDetail3", "ContentName", "ContentCode", MoneyType.VCash, 3000, 30000, "");
        storageCoreManager.AddVMoneyChangeInfoList(FlowType.IN,  "MoneyName", MoneyChangeType.상품환불, "MoneyChangeDetail4", "ContentName", "ContentCode", MoneyType.VCash, 4000, 20000, "");
        storageCoreManager.AddVMoneyChangeInfoList(FlowType.IN,  "MoneyName", MoneyChangeType.적립, "MoneyChangeDetail5", "ContentName", "ContentCode", MoneyType.VCash, 5000, 10000, "MoneyChangeName");

        StorageCoreManager.GetInstance().GetApi().VMoneyChangeInfos(storageCoreManager.GetVMoneyChangeInfoList());

        Log("VMoneyChangeInfo 성공");
    }

    public void ResourceChangeInfo()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("ResourceChangeInfo...");

        StorageCoreManager.GetInstance().GetApi().ResourceChangeInfos(ObjectType.Character,
                                                                    "UniqueCode",
                                                                    2,
                                                                    "Name",
                                                                    "TargetUniqueCode",
                                                                    "TargetSeqCode",
                                                                    "TargetName",
                                                                    ChangeActType.성장,
                                                                    "1",
                                                                    "2",
                                                                    "BeforeLevelDesc",
                                                                    "AfterLevelDesc",
                                                                    ResultType.성공,
                                                                    "MoneyCode",
                                                                    "MoneyName", 100
                                                                   );

        Log("ResourceChangeInfo 성공");
    }

    public void BuyInfo()
    {
        if (CheckServerIpAuthKey() == false) return;

        LogClear();
        Log("BuyInfo...");

        // The purchase time is local now; the second date passed is ten days later.
        DateTime buyDatetime = DateTime.Now;

        StorageCoreManager.GetInstance().GetApi().BuyInfos("OrderNO",
                                                        "GoodsCode",
                                                        PurchaseType.모바일인앱,
                                                        "ItemCode", "ItemName",
                                                        100,
                                                        CurrencyType.ETC,
                                                        100.99f,
                                                        ToolCodeType.일반,
                                                        buyDatetime,
                                                        buyDatetime.AddDays(10),
                                                        "ReceiveMemberID",
                                                        100,
                                                        ResultType.성공,
                                                        "PayResultMessage"
                                                        );

        Log("BuyInfo 성공");
    }

    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        // The handler may run on a worker thread and the UI may only be touched from the main
        // thread, so the update is queued rather than applied here.
        DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
        {
            string log = $"[{type}] {condition}";

            TraceLog.text = log + "\n\n" + TraceLog.text;

            // Moves the caret to the start without selecting, keeping the newest entry in view.
            TraceLog.MoveTextStart(false);
        });

    }

    private void Log(string log)
    {
        // Each message goes on its own line.
        LogText.text = LogText.text + log + "\n";
    }

    private void LogClear()
    {
        LogText.text = "";
    }

}
