using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    /// <summary>
    /// 角色的活动数据
    /// </summary>
    [BsonKnownTypes(typeof(ActivityDailySign))]
    public partial class Activity
    {
        public int ProgValue;

        public void Clear()
        {
            ProgValue = 0;
            Flags.Clear();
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
