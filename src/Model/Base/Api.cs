/*
 * Exposes one shared RankApi that runs each leaderboard call synchronously against the common
 * Redis sorted set rank:{type} and wraps the result in an already completed ETTask, so awaiting
 * never suspends.
 */
using StackExchange.Redis;

namespace ETModel
{
    public static class Api
    {
        public static readonly RankApi Rank = new RankApi();
    }

    /// <summary>
    /// 排行榜: Redis有序集合 rank:{类型}
    /// </summary>
    public class RankApi
    {
        public static string Key(int type) => $"rank:{type}";

        public ETTask<bool> TryInsertAsync(int type, long id, long score)
        {
            // GreaterThan writes only when the new score beats the stored one or the member is
            // new; the result is true only for a newly added member.
            return ETTask<bool>.FromResult(Redis.COMMON.Database.SortedSetAdd(Key(type), id, score, SortedSetWhen.GreaterThan));
        }

        public ETTask<bool> DeleteAsync(int type, long id, int zone)
        {
            return ETTask<bool>.FromResult(Redis.COMMON.Database.SortedSetRemove(Key(type), id));
        }

        public ETTask DropAsync(int type)
        {
            return Redis.COMMON.RemoveKeyAsync(Key(type));
        }
    }
}
