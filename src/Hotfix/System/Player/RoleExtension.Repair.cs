/*
 * Role helpers that write daily, task and general records, clear explore data, get or create
 * activities, and time the charge buff and the days spent on the current level from the game
 * clock's day start.
 */
using ETModel;

namespace ETHotfix
{
    public static partial class RoleExtension
    {
        /// <summary>
        /// The two-key form stores "category_key", so (3, 7) writes "3_7"; the one-key form writes
        /// just "3".
        /// </summary>
        public static void SetDailyRecord(this Role self, int category, int key, int value) => self.Daily.Records[$"{category}_{key}"] = value;

        public static void SetDailyRecord(this Role self, int category, int value) => self.Daily.Records[category.ToString()] = value;

        public static void SetTaskRecord(this Role self, int type, int value) => self.TaskRecords[type.ToString()] = value;

        public static void SetRecord(this Role self, int type, int value) => self.Records[type.ToString()] = value;

        public static UnitEns GetUnit(this Role self, long id) => self.Player.GetUnit(id);

        public static void SetVipLevel(this Role self, int level) => self.VipLevel = level;

        public static void ExploreClear(this Role self, bool resetAward)
        {
            self.Explore.Clear();
            if (resetAward)
                self.ExploreAwards.Clear();
        }

        /// <summary>
        /// 取活动数据，没有时新建
        /// </summary>
        public static T GetActivity<T>(this Role self, int type) where T : Activity, new()
        {
            // A missing activity is created and stored, so later calls return the same instance.
            if (!self.Activities.TryGetValue(type.ToString(), out var activity))
                self.Activities[type.ToString()] = activity = new T();
            // If the stored activity is not a T, the cast throws InvalidCastException.
            return (T)activity;
        }

        public static Activity GetActivity(this Role self, int type) => self.GetActivity<Activity>(type);

        /// <summary>
        /// 充值2的日充buff: 从今天起持续day天
        /// </summary>
        public static void RefreshDailyChargeBuff2(this Role self, int day) => self.ChargeBuffs["2"] = DateMgr.Game.GetDayStartTime() + day * 86400L;

        /// <summary>
        /// 当前关卡停留天数，force时从今天重新计算
        /// </summary>
        public static void UpdateBattleLevelCache(this Role self, bool force)
        {
            var today = DateMgr.Game.GetDayStartTime();
            // A BattleLevelTime of 0 means unset, so counting starts today.
            if (force || self.BattleLevelTime == 0)
                self.BattleLevelTime = today;
            // Example: a level started two day-starts ago gives 172800 / 86400 = 2, and the same
            // day gives 0.
            self.BattleLevelDays = (int)((today - self.BattleLevelTime) / 86400);
        }
    }
}
