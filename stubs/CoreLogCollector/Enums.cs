// Stand-in for the CoreLogCollector SDK (log collector client), written for this build: the enums that
// Assets/Scripts/TestGUI.cs passes to the api; the Korean identifiers are the SDK's member names.
namespace CoreLogCollector.DataModel.Models.Enums
{
    public enum ConnectType { Client }
    public enum FlowType { IN, OUT }
    public enum PartnerType { 영입 }
    public enum StageType { ST }
    public enum AutoType { 비자동 }
    public enum ResultType { 성공 }
    public enum ContentType { Promotion }
    public enum AdsActType { 프로모션콘텐츠관전 }
    public enum InstallType { Install }
    public enum StateType { Succeed }
    public enum RequestType { Invitation }
    public enum ChangeType { 구매, 선물, 제작, 패키지개봉, 우편발송 }
    public enum MoneyChangeType { 신규충전, 정액권충전, 행운의클로버보너스, 상품환불, 적립 }
    public enum MoneyType { VCash }
    public enum ObjectType { Character }
    public enum ChangeActType { 성장 }
    public enum PurchaseType { 모바일인앱 }
    public enum CurrencyType { ETC }
    public enum ToolCodeType { 일반 }
}
