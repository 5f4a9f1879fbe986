/*
 * Holds a role's activity progress: a progress value plus two DData maps of claimed normal and VIP
 * bonuses, each read and written through a static FlagField keyed by index. BsonKnownTypes lets
 * the daily-sign subclass be stored and loaded as its own type.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    /// <summary>
    /// 角色的活动数据
    /// </summary>
    [BsonKnownTypes(typeof(ActivityDailySign))]
    public class Activity
    {
        public static readonly FlagField<Activity> BonusFlag = new FlagField<Activity>(activity => activity.Bonused);
        public static readonly FlagField<Activity> VipBonusFlag = new FlagField<Activity>(activity => activity.VipBonused);

        public int ProgValue;

        /// <summary>
        /// 已领的奖励、VIP奖励
        /// </summary>
        public DData Bonused = new DData(), VipBonused = new DData();

        /// <summary>
        /// Resets progress and both claim maps; the daily-sign counters are not reset here.
        /// </summary>
        public void Clear()
        {
            ProgValue = 0;
            Bonused.Clear();
            VipBonused.Clear();
        }
    }

    /// <summary>
    /// 每日签到: 已签次数、轮数、当日次数
    /// </summary>
    public class ActivityDailySign : Activity
    {
        public int Times, Loops, DailyTimes;
    }
}
