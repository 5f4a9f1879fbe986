/*
 * Persistent per-role theme state. BsonKnownTypes lets the serializer restore every listed
 * subclass from a stored Theme. The base class finds its config by ID, tests expiry against the
 * game clock and keeps generic progress counters. Subclasses add the state of a single activity
 * kind. IceSnowHouse replaces AddProg to feed its task slots instead of ProgValue.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    public partial class ThemeComponent
    {
    }

    /// <summary>
    /// 角色的主题活动，ID为活动配置id
    /// </summary>
    [BsonKnownTypes(typeof(IceSnowWish), typeof(SpringOutingWish), typeof(DodgeBall), typeof(PaperKite), typeof(IceSnowDraw), typeof(SpringOutingDraw),
        typeof(IceSnowHouse), typeof(IceSnowVip), typeof(SpringOutingVip), typeof(MarketDraw), typeof(ThemePresent), typeof(ThemeBoss))]
    public class Theme
    {
        public int ID;
        public int ProgValue;
        public int ProgValue2;
        public int ProgValue3;
        public bool IsVip;

        public ThemeMainConfig GetConfig() => ThemeMainConfigCategory.Instance.Get(ID);

        public ThemeConfigCategory GetCategory() => GetConfig().GetCategory();

        /// <summary>
        /// A config EndTime equal to the current game time already counts as expired.
        /// </summary>
        public bool IsExpired() => GetConfig().EndTime <= DateMgr.Game.Now;

        /// <summary>
        /// 活动进度: 配置监听该进度类型时累加ProgValue(VIP为待领奖励数)
        /// </summary>
        public virtual void AddProg(int type, int value)
        {
            // Progress of other types is ignored.
            if (GetConfig().ProgType == type)
                ProgValue += value;
        }
    }

    /// <summary>
    /// 许愿: 挑选的奖励
    /// </summary>
    public class ThemeWish : Theme
    {
        /// <summary>
        /// Stores the selection flags inside BonusSelects, so CheckWish compares the BonusSelects
        /// count against SelectCount.
        /// </summary>
        public static readonly FlagField<ThemeWish> BonusSelectFlag = new FlagField<ThemeWish>(wish => wish.BonusSelects);
        public DData BonusSelects = new DData();

        public bool CheckBonusSelect(int itemNo) => BonusSelectFlag.Check(this, itemNo);

        /// <summary>
        /// Selecting twice or clearing an item that is not selected goes through the same flag
        /// calls.
        /// </summary>
        public void SetBonusSelect(int itemNo, bool selected)
        {
            if (selected)
                BonusSelectFlag.Set(this, itemNo);
            else
                BonusSelectFlag.Clear(this, itemNo);
        }
    }

    public class IceSnowWish : ThemeWish
    {
    }

    public class SpringOutingWish : ThemeWish
    {
    }

    /// <summary>
    /// 小游戏: 开始时发种子，结算时核对；JoinTimes为已用次数，TotalTimes为0时是新手局
    /// </summary>
    public class ThemeGame : Theme
    {
        /// <summary>
        /// Compared with the config's Times plus BuyTimes when a game starts.
        /// </summary>
        public int JoinTimes;
        public int TotalTimes;
        public int BuyTimes;
        public long Seed;
        public int DailyScore;
        public int TotalScore;
        public int MaxScore;
        public int MaxRankScore;
    }

    public class DodgeBall : ThemeGame
    {
        public int UnitNo;
    }

    public class PaperKite : ThemeGame
    {
        public DData Cache;
    }

    /// <summary>
    /// 抽奖: 当前卡池与保底计数
    /// </summary>
    public class ThemeDraw : Theme
    {
        public int DrawPool;
        /// <summary>
        /// Draws made in the current pool.
        /// </summary>
        public int DrawCount;

        public Dictionary<int, List<ThemeDrawPropConfig>> GetConfigs() => GetConfig().GetCategory3<ThemeDrawPropConfigCategory>().Pools;
    }

    public class IceSnowDraw : ThemeDraw
    {
    }

    public class SpringOutingDraw : ThemeDraw
    {
    }

    public class IceSnowVip : Theme
    {
    }

    public class SpringOutingVip : Theme
    {
    }

    /// <summary>
    /// 雪夜小屋: 钻石任务栏位，任务完成的钻石存进宝箱，ProgValue为开箱次数
    /// </summary>
    public class IceSnowHouse : Theme
    {
        public const int TaskCount = 3;

        /// <summary>
        /// 栏位 -> 任务编号
        /// </summary>
        public static readonly FlagField<IceSnowHouse> DiamondTaskFlag = new FlagField<IceSnowHouse>(house => house.DiamondTasks);
        public DData DiamondTasks = new DData();
        public DData DiamondTaskProgs = new DData();
        public int Diamond;

        /// <summary>
        /// Draws one task uniformly from the theme's category and returns it with the slot, without
        /// storing it in DiamondTasks.
        /// </summary>
        public (int, int) GetRandomTask(int taskNo)
        {
            var tasks = GetCategory().GetAll();
            return (taskNo, tasks[RandomX.I.Next(tasks.Length)].No);
        }

        /// <summary>
        /// The next AddProg for this slot starts again from 0.
        /// </summary>
        public void ClearDiamondTaskProg(int taskNo) => DiamondTaskProgs.Remove(taskNo.ToString());

        /// <summary>
        /// 任务行Args: ProgType 进度类型, Need 目标, Diamond 完成得钻石
        /// </summary>
        public override void AddProg(int type, int value)
        {
            // Runs instead of the base AddProg, so ProgValue is not changed here.
            for (var taskNo = 0; taskNo < TaskCount; taskNo++)
            {
                var task = GetCategory().Get(DiamondTaskFlag.Get(this, taskNo));
                var prog = DiamondTaskProgs.QueryInt(taskNo.ToString());
                // Slots without a task, tasks of another progress type and finished tasks are
                // skipped, so a task pays only once.
                if (task == null || task.QueryInt("ProgType") != type || prog >= task.QueryInt("Need"))
                    continue;
                DiamondTaskProgs[taskNo.ToString()] = prog += value;
                // For example, Need 10 with progress 8 and value 5 gives 13 and adds the task's
                // Diamond once; later calls skip the slot.
                if (prog >= task.QueryInt("Need"))
                    Diamond += task.QueryInt("Diamond");
            }
        }
    }

    /// <summary>
    /// 年货市集: 当前代币与兑换次数
    /// </summary>
    public class MarketDraw : Theme
    {
        public int DrawToken;
        public DData ExchangeTimes = new DData();

        /// <summary>
        /// 代币的抽取配置(子表2，以代币为键)
        /// </summary>
        public ThemeConfig GetConfig(int drawToken) => GetConfig().GetCategory2<ThemeConfigCategory>().GetConfig(drawToken);

        /// <summary>
        /// A `no` that was never exchanged reads as 0.
        /// </summary>
        public int GetExchangeTimes(int no) => ExchangeTimes.QueryInt(no.ToString());

        public void AddExchangeTimes(int no, int num) => ExchangeTimes[no.ToString()] = GetExchangeTimes(no) + num;
    }
}
