// Stand-in for the CoreLogCollector SDK, written for this build from its callers (Assets/Scripts/TestGUI.cs,
// Assets/Scripts/menus/EmailCapture.cs). The collector server can't be reached here: the api appends each
// record as one JSON line to <persistentDataPath>/logcollector/<serverIp>.log, with the address and key given to InitApi.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using CoreLogCollector.DataModel.Models;
using CoreLogCollector.DataModel.Models.Enums;
using CoreLogCollector.DataModel.Models.NestedObject;
using UnityEngine;

public class StorageCoreManager : MonoBehaviour
{
    static StorageCoreManager instance;

    public string memberID = "";
    public string charID = "";
    public string serverIp = "";
    public string authKey = "";

    CoreLogCollector.CoreLogApi api;
    readonly List<PartnersInfo> partners = new List<PartnersInfo>();
    readonly List<WearItemInfo> wearItems = new List<WearItemInfo>();
    readonly List<SkillInfo> skills = new List<SkillInfo>();
    readonly List<ItemInfo> items = new List<ItemInfo>();
    readonly List<EnemyInfo> enemies = new List<EnemyInfo>();
    readonly List<JoinContent> joinContents = new List<JoinContent>();
    readonly List<ItemChangeInfo> itemChanges = new List<ItemChangeInfo>();
    readonly List<ItemChangeInfoSet> itemChangeSets = new List<ItemChangeInfoSet>();
    readonly List<VMoneyChangeInfo> vMoneyChanges = new List<VMoneyChangeInfo>();

    public static StorageCoreManager GetInstance()
    {
        if (instance == null)
        {
            var go = new GameObject("StorageCoreManager");
            instance = go.AddComponent<StorageCoreManager>();
            go.AddComponent<DoOnMainThread>();
            DontDestroyOnLoad(go);
        }
        return instance;
    }

    public static string GetReferrerName() => "";

    void Awake()
    {
        if (instance == null) instance = this;
    }

    void OnDestroy()
    {
        if (ReferenceEquals(instance, this)) instance = null;
    }

    public void InitApi(string ip, string key)
    {
        serverIp = ip ?? "";
        authKey = key ?? "";
        api = new CoreLogCollector.CoreLogApi(this, serverIp, authKey);
    }

    public CoreLogCollector.CoreLogApi GetApi() => api ??= new CoreLogCollector.CoreLogApi(this, serverIp, authKey);

    public void ClearPartnersInfo() => partners.Clear();
    public void AddPartnersInfo(string partnerCode, string partnerGrade, int partnerLevel, string partnerUniqueID, int partnerStar, int partnerPower, PartnerType partnerType)
        => partners.Add(new PartnersInfo { partnerCode = partnerCode, partnerGrade = partnerGrade, partnerLevel = partnerLevel, partnerUniqueID = partnerUniqueID, partnerStar = partnerStar, partnerPower = partnerPower, partnerType = partnerType });
    public List<PartnersInfo> GetPartnersInfo() => new List<PartnersInfo>(partners);

    public void ClearWearItemInfos() => wearItems.Clear();
    public void AddWearItemInfos(string partnerID, string itemCode, string itemSeq, string itemLevel, string itemGrade, int itemCount, string itemName)
        => wearItems.Add(new WearItemInfo { partnerID = partnerID, itemCode = itemCode, itemSeq = itemSeq, itemLevel = itemLevel, itemGrade = itemGrade, itemCount = itemCount, itemName = itemName });
    public List<WearItemInfo> GetWearItemInfos() => new List<WearItemInfo>(wearItems);

    public void ClearSkillInfos() => skills.Clear();
    public void AddSkillInfos(string partnerID, int skillPoint, int skillLevel, string skillName, string skillType)
        => skills.Add(new SkillInfo { partnerID = partnerID, skillPoint = skillPoint, skillLevel = skillLevel, skillName = skillName, skillType = skillType });
    public List<SkillInfo> GetSkillInfos() => new List<SkillInfo>(skills);

    public void ClearItemInfos() => items.Clear();
    public void AddItemInfos(string partnerID, int itemCount, int itemUseCount, string itemName)
        => items.Add(new ItemInfo { partnerID = partnerID, itemCount = itemCount, itemUseCount = itemUseCount, itemName = itemName });
    public List<ItemInfo> GetItemInfos() => new List<ItemInfo>(items);

    public void ClearEnemyInfos() => enemies.Clear();
    public void AddEnemyInfos(string partnerID, int enemyLevel, int enemyPower, string enemyCode, int enemyGrade, int enemyCount)
        => enemies.Add(new EnemyInfo { partnerID = partnerID, enemyLevel = enemyLevel, enemyPower = enemyPower, enemyCode = enemyCode, enemyGrade = enemyGrade, enemyCount = enemyCount });
    public List<EnemyInfo> GetEnemyInfos() => new List<EnemyInfo>(enemies);

    public void ClearJoinContents() => joinContents.Clear();
    public void AddJoinContents(int joinType, int joinCount, int joinRank)
        => joinContents.Add(new JoinContent { joinType = joinType, joinCount = joinCount, joinRank = joinRank });
    public List<JoinContent> GetJoinContents() => new List<JoinContent>(joinContents);

    public void ClearItemChangeInfos() => itemChanges.Clear();
    public void AddItemChangeInfos(int itemType, string itemGrade, int itemCount, int itemLevel, string itemName, string itemCode, string moneyCode, string moneyName, int moneyAmount)
        => itemChanges.Add(new ItemChangeInfo { itemType = itemType, itemGrade = itemGrade, itemCount = itemCount, itemLevel = itemLevel, itemName = itemName, itemCode = itemCode, moneyCode = moneyCode, moneyName = moneyName, moneyAmount = moneyAmount });
    public List<ItemChangeInfo> GetItemChangeInfos() => new List<ItemChangeInfo>(itemChanges);

    public void ClearItemChangeInfoList() => itemChangeSets.Clear();
    public void AddItemChangeInfoList(FlowType flowType, ChangeType changeType, string changeDetail, string contentName, string contentCode, List<ItemChangeInfo> itemChangeInfos, string changeName = "")
        => itemChangeSets.Add(new ItemChangeInfoSet { flowType = flowType, changeType = changeType, changeDetail = changeDetail, contentName = contentName, contentCode = contentCode, items = new List<ItemChangeInfo>(itemChangeInfos ?? new List<ItemChangeInfo>()), changeName = changeName });
    public List<ItemChangeInfoSet> GetItemChangeInfoList() => new List<ItemChangeInfoSet>(itemChangeSets);

    public void ClearVMoneyChangeInfoList() => vMoneyChanges.Clear();
    public void AddVMoneyChangeInfoList(FlowType flowType, string moneyName, MoneyChangeType moneyChangeType, string changeDetail, string contentName, string contentCode, MoneyType moneyType, int amount, int balance, string changeName)
        => vMoneyChanges.Add(new VMoneyChangeInfo { flowType = flowType, moneyName = moneyName, moneyChangeType = moneyChangeType, changeDetail = changeDetail, contentName = contentName, contentCode = contentCode, moneyType = moneyType, amount = amount, balance = balance, changeName = changeName });
    public List<VMoneyChangeInfo> GetVMoneyChangeInfoList() => new List<VMoneyChangeInfo>(vMoneyChanges);
}

public class DoOnMainThread : MonoBehaviour
{
    public static readonly Queue<Action> ExecuteOnMainThread = new Queue<Action>();

    void Update()
    {
        while (true)
        {
            Action action;
            lock (ExecuteOnMainThread)
            {
                if (ExecuteOnMainThread.Count == 0) return;
                action = ExecuteOnMainThread.Dequeue();
            }
            action?.Invoke();
        }
    }
}

namespace CoreLogCollector
{
    public class CoreLogApi
    {
        static readonly object fileLock = new object();
        static readonly JsonSerializerOptions json = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonStringEnumConverter() },
        };

        readonly StorageCoreManager owner;
        readonly string serverIp, authKey;

        internal CoreLogApi(StorageCoreManager owner, string serverIp, string authKey)
        {
            this.owner = owner;
            this.serverIp = serverIp;
            this.authKey = authKey;
        }

        public void ConnectInfos(ConnectType connectType, string connectDetail, FlowType flowType)
            => Send(nameof(ConnectInfos), new { connectType, connectDetail, flowType });

        public void ContentActInfos(StageType stageType, string stageName, AutoType autoType, string stageGrade, string stageResultGrade, int playTime,
            ResultType result, List<PartnersInfo> partners, int gainExp, int gainGold, List<WearItemInfo> wearItems, List<SkillInfo> skills,
            List<ItemInfo> items, int enemyCount, List<EnemyInfo> enemies)
            => Send(nameof(ContentActInfos), new { stageType, stageName, autoType, stageGrade, stageResultGrade, playTime, result, partners, gainExp, gainGold, wearItems, skills, items, enemyCount, enemies });

        public void AdPerformInfos(ContentType contentType, AdsActType adsActType, string promoteContentName, string promoteContent, string promoteJoinKey,
            List<JoinContent> joinContents, string referrerPageName)
            => Send(nameof(AdPerformInfos), new { contentType, adsActType, promoteContentName, promoteContent, promoteJoinKey, joinContents, referrerPageName });

        public void FileDownloadInfos(string fileName, int downloadResult, string fileVersion, string errorMessage)
            => Send(nameof(FileDownloadInfos), new { fileName, downloadResult, fileVersion, errorMessage });

        public void InstallInfos(InstallType installType, string referrerName, string appVersion, StateType state, ResultType result, string errorMessage, string etc)
            => Send(nameof(InstallInfos), new { installType, referrerName, appVersion, state, result, errorMessage, etc });

        public void FriendshipInfos(RequestType requestType, string friendMemberID, string charID, string friendNickName, string friendCharID, int friendCount)
            => Send(nameof(FriendshipInfos), new { requestType, friendMemberID, charID, friendNickName, friendCharID, friendCount });

        public void ItemChangeInfos(List<ItemChangeInfoSet> itemChangeInfoList)
            => Send(nameof(ItemChangeInfos), new { itemChangeInfoList });

        public void VMoneyChangeInfos(List<VMoneyChangeInfo> vMoneyChangeInfoList)
            => Send(nameof(VMoneyChangeInfos), new { vMoneyChangeInfoList });

        public void ResourceChangeInfos(ObjectType objectType, string uniqueCode, int count, string name, string targetUniqueCode, string targetSeqCode,
            string targetName, ChangeActType changeActType, string beforeLevel, string afterLevel, string beforeLevelDesc, string afterLevelDesc,
            ResultType result, string moneyCode, string moneyName, int moneyAmount)
            => Send(nameof(ResourceChangeInfos), new { objectType, uniqueCode, count, name, targetUniqueCode, targetSeqCode, targetName, changeActType, beforeLevel, afterLevel, beforeLevelDesc, afterLevelDesc, result, moneyCode, moneyName, moneyAmount });

        public void BuyInfos(string orderNo, string goodsCode, PurchaseType purchaseType, string itemCode, string itemName, int itemCount, CurrencyType currencyType,
            float price, ToolCodeType toolCode, DateTime buyDate, DateTime expireDate, string receiveMemberID, int quantity, ResultType payResult, string payResultMessage)
            => Send(nameof(BuyInfos), new { orderNo, goodsCode, purchaseType, itemCode, itemName, itemCount, currencyType, price, toolCode, buyDate, expireDate, receiveMemberID, quantity, payResult, payResultMessage });

        void Send(string kind, object data)
        {
            if (string.IsNullOrWhiteSpace(serverIp) || string.IsNullOrWhiteSpace(authKey))
            {
                Debug.LogWarning("CoreLogCollector: " + kind + " dropped, InitApi was not given a server address and key");
                return;
            }
            var record = new
            {
                time = DateTime.UtcNow.ToString("o"),
                kind,
                memberID = owner != null ? owner.memberID : "",
                charID = owner != null ? owner.charID : "",
                data,
            };
            string line = JsonSerializer.Serialize(record, json);
            string name = string.Join("_", serverIp.Trim().Split(Path.GetInvalidFileNameChars().Concat(new[] { ':', '/', '\\' }).ToArray()));
            string dir = Path.Combine(Application.persistentDataPath, "logcollector");
            lock (fileLock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, name + ".log"), line + "\n");
            }
        }
    }
}
