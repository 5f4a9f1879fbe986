/*
 * Describes theme activities: one main config per activity, and a shared pool of sub-table rows
 * tagged by MainId and Table. ThemeConfigCategory.Create filters that pool into one activity's
 * table keyed by No, runs AfterLoad, and returns null when no row matched. The main config's
 * GetCategory methods request tables 1 to 3 this way. The draw category groups its rows into pools
 * and exposes weights per pool. BsonKnownTypes lets the shared pool hold the listed subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    /// <summary>
    /// 主题活动配置，子表的行在ThemeConfig
    /// </summary>
    public class ThemeMainConfig : Config
    {
        public string Name;
        public int ThemeId;
        public long EndTime;
        public int ProgType;
        /// <summary>
        /// 小游戏免费次数、可购买次数；许愿可挑选数
        /// </summary>
        public int Times;
        public int BuyTimes;
        public int SelectCount;
        public int Item;
        public int[] Items;

        public int GetItem() => Item;

        public int[] GetItems() => Items;

        /// <summary>
        /// 排行同分的先后: 距活动结束的秒数，越早达成越大
        /// </summary>
        public long GetStepTime(Theme theme) => Math.Max(0, EndTime - DateMgr.Game.Now);

        /// <summary>
        /// Each call builds a new category by scanning every row. Table 1 comes back as the base
        /// type, while tables 2 and 3 use the subclass the caller names.
        /// </summary>
        public ThemeConfigCategory GetCategory() => ThemeConfigCategory.Create<ThemeConfigCategory>(Id, 1);

        public T GetCategory2<T>() where T : ThemeConfigCategory, new() => ThemeConfigCategory.Create<T>(Id, 2);

        public T GetCategory3<T>() where T : ThemeConfigCategory, new() => ThemeConfigCategory.Create<T>(Id, 3);
    }

    public class ThemeMainConfigCategory : ConfigCategory<ThemeMainConfigCategory, ThemeMainConfig>
    {
    }

    /// <summary>
    /// 主题子表的行: 属于活动MainId的第Table张子表，表内以No为键
    /// </summary>
    [BsonKnownTypes(typeof(IceSnowWishConfig), typeof(HalloweenWishConfig), typeof(SpringOutingWishConfig), typeof(ThemeDrawPropConfig))]
    public class ThemeConfig : Config
    {
        public int MainId;
        public int Table;
        public int Group;
        public int No;
        /// <summary>
        /// 奖励: [道具, 数量, ...]
        /// </summary>
        public int[] Bonus = new int[0];
        public DData Args = new DData();

        public int QueryInt(string key) => Args.QueryInt(key);

        /// <summary>
        /// Example: Bonus [5, 2, 7, 1] yields two rewards, (5, 2) and (7, 1). An odd trailing value
        /// is dropped by the integer division.
        /// </summary>
        public List<RewardInfo> GetBonusInfos() => Enumerable.Range(0, Bonus.Length / 2).Select(i => RewardInfo.Create(0, Bonus[2 * i], Bonus[2 * i + 1])).ToList();

        /// <summary>
        /// Index 0 is read directly, so an empty Bonus throws here.
        /// </summary>
        public RewardInfo GetFirstBonus() => GetBonusInfos()[0];
    }

    public class ThemeWishConfig : ThemeConfig
    {
        public bool HasLock;
    }

    public class IceSnowWishConfig : ThemeWishConfig
    {
    }

    public class HalloweenWishConfig : ThemeWishConfig
    {
    }

    public class SpringOutingWishConfig : ThemeWishConfig
    {
    }

    /// <summary>
    /// 抽奖行: Group为卡池
    /// </summary>
    public class ThemeDrawPropConfig : ThemeConfig
    {
        public int ItemId;
        public int Num;
        public int Weight;
        public bool IsBroadcast;
    }

    /// <summary>
    /// 主题子表: Instance为全部行，Create取一个活动的一张子表
    /// </summary>
    public class ThemeConfigCategory : ConfigCategory<ThemeConfigCategory, ThemeConfig>
    {
        public static T Create<T>(int mainId, int table) where T : ThemeConfigCategory, new()
        {
            var category = new T();
            foreach (var config in Instance.Values.Where(config => config.MainId == mainId && config.Table == table))
                category.dict[config.No] = config;
            // AfterLoad runs after the table is filled, so overrides such as the draw pools see
            // every matched row.
            category.AfterLoad();
            // An empty table returns null, so callers get no category rather than an empty one.
            return category.dict.Count > 0 ? category : null;
        }

        public ThemeConfig GetConfig(int no) => Get(no);

        /// <summary>
        /// Returns the row only when its Group matches. A missing No or a different group gives
        /// null.
        /// </summary>
        public ThemeConfig GetConfig(int group, int no) => Get(no)?.Group == group ? Get(no) : null;
    }

    /// <summary>
    /// 抽奖子表按卡池分组，按行序，下标0为保底大奖
    /// </summary>
    public class ThemeDrawPropConfigCategory : ThemeConfigCategory
    {
        public Dictionary<int, List<ThemeDrawPropConfig>> Pools;

        /// <summary>
        /// OfType skips rows of other types, and each pool's list is keyed by the rows' Group.
        /// </summary>
        protected override void AfterLoad() => Pools = dict.Values.OfType<ThemeDrawPropConfig>().GroupBy(config => config.Group).ToDictionary(group => group.Key, group => group.ToList());

        /// <summary>
        /// An unknown pool throws KeyNotFoundException from the dictionary indexer; GetWeights
        /// behaves the same.
        /// </summary>
        public List<ThemeDrawPropConfig> GetConfigs(int pool) => Pools[pool];

        /// <summary>
        /// The weights line up by index with GetConfigs for the same pool.
        /// </summary>
        public int[] GetWeights(int pool) => Pools[pool].Select(config => config.Weight).ToArray();
    }

    public static partial class CommonConfig
    {
        public static int[] DodgeBallHero;
        /// <summary>
        /// 除妖角色数据，[0]为血量倍率
        /// </summary>
        public static Dictionary<string, float[]> DodgeBallUnitData;
        public static float[] DodgeBallStdData;
        public static float[] DodgeBallGift1;
        public static float[] DodgeBallGift2;
        public static float[] PaperKiteGift1;
        public static float[] PaperKiteGift2;
        public static int[] PaperKiteAutoScore;
        public static int[] IceSnowDrawExtraItems;
        public static int[] SpringOutingDrawExtraItems;
        public static int[] MarketDrawExtraItems;
        public static int[] MarketDrawScore;
    }
}
