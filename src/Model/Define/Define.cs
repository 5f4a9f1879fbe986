/*
 * Collects shared constants: string keys, fixed item ids, shop and rank type numbers, message and
 * query enums, and task types.
 */
namespace ETModel
{
    public static class CommonKey
    {
        public const string Plan = "plan";
        public const string ConfigId = "configId";
        public const string IsQuick = "isQuick";
        public const string Chapter = "chapter";
        public const string Key = "key";
        public const string Num = "num";
        public const string Name = "name";
        public const string From = "from";
        public const string To = "to";
        public const string Index = "index";
        public const string Value = "value";
        public const string Orders = "orders";
        public const string Disables = "disables";
        public const string Values = "values";
    }

    public static class ItemFixedId
    {
        public const int Diamond = 1002;
        public const int HeroSpiritCoin = 1294;
        public const int SkillPoint = 1295;
    }

    public static class ShopType
    {
        public const int HeroSpirit = 12;
    }

    public static class RankType
    {
        public const int HeroSpirit = 30;
        public const int Ladder = 1, TrialTowerRankRate = 41, TrialTowerRankFloor = 42;
        /// <summary>
        /// 主题活动榜: 加活动配置id
        /// </summary>
        public const int Theme = 100000;
    }

    public enum MessageType
    {
        RefreshCultivateData = 11,
    }

    public enum QueryType
    {
        HeroSpirit = 20,
        /// <summary>
        /// PowerChip is 21 and the members after it count up: Zodiac 22, HeroPicture 23,
        /// OriginAltar 24, CollectInfo 25, VipInfo 26.
        /// </summary>
        PowerChip = 21, Zodiac, HeroPicture, OriginAltar, CollectInfo, VipInfo,
    }

    public static class MessageArg
    {
        /// <summary>
        /// Derived from QueryType, so these numbers follow any change to that enum.
        /// </summary>
        public const int MessHeroSpirit = (int)QueryType.HeroSpirit;
        public const int MessPowerChip = (int)QueryType.PowerChip, MessZodiac = (int)QueryType.Zodiac, MessHeroPicture = (int)QueryType.HeroPicture;
        public const int MessOriginAltar = (int)QueryType.OriginAltar, MessCollectInfo = (int)QueryType.CollectInfo, MessVipInfo = (int)QueryType.VipInfo;
    }

    public enum TaskType
    {
        HeroSpiritActive = 301,
        HeroSpiritDraw = 302,
    }
}
