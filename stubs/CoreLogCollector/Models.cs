// Stand-in for the CoreLogCollector SDK, written for this build: the info records that StorageCoreManager's
// Add… methods collect (Assets/Scripts/TestGUI.cs) and its api writes out.
using System.Collections.Generic;
using CoreLogCollector.DataModel.Models.Enums;
using CoreLogCollector.DataModel.Models.NestedObject;

namespace CoreLogCollector.DataModel.Models.NestedObject
{
    public class PartnersInfo
    {
        public string partnerCode, partnerGrade;
        public int partnerLevel;
        public string partnerUniqueID;
        public int partnerStar, partnerPower;
        public PartnerType partnerType;
    }

    public class WearItemInfo
    {
        public string partnerID, itemCode, itemSeq, itemLevel, itemGrade;
        public int itemCount;
        public string itemName;
    }

    public class SkillInfo
    {
        public string partnerID;
        public int skillPoint, skillLevel;
        public string skillName, skillType;
    }

    public class ItemInfo
    {
        public string partnerID;
        public int itemCount, itemUseCount;
        public string itemName;
    }

    public class EnemyInfo
    {
        public string partnerID;
        public int enemyLevel, enemyPower;
        public string enemyCode;
        public int enemyGrade, enemyCount;
    }

    public class JoinContent
    {
        public int joinType, joinCount, joinRank;
    }

    public class ItemChangeInfo
    {
        public int itemType;
        public string itemGrade;
        public int itemCount, itemLevel;
        public string itemName, itemCode, moneyCode, moneyName;
        public int moneyAmount;
    }
}

namespace CoreLogCollector.DataModel.Models
{
    public class ItemChangeInfoSet
    {
        public FlowType flowType;
        public ChangeType changeType;
        public string changeDetail, contentName, contentCode;
        public List<ItemChangeInfo> items;
        public string changeName;
    }

    public class VMoneyChangeInfo
    {
        public FlowType flowType;
        public string moneyName;
        public MoneyChangeType moneyChangeType;
        public string changeDetail, contentName, contentCode;
        public MoneyType moneyType;
        public int amount, balance;
        public string changeName;
    }
}
