/*
 * Zone-side reset helpers that delete Redis keys built from a component's Key plus a suffix, a
 * Redis hash counter for theme boss damage, and loading and saving of the ladder's rank and team
 * hashes, including a player's entry into the ladder.
 */
using System.Linq;
using ETModel;
using StackExchange.Redis;

namespace ETHotfix
{
    public static class RedisComponentSystem
    {
        /// <summary>
        /// An empty part deletes the base key itself; other parts are appended, for example
        /// ":Players".
        /// </summary>
        public static ETTask Clear(this RedisComponent self, string part = "") => Redis.COMMON.RemoveKeyAsync(self.Key + part);
    }

    public static class CastlePeakSystem
    {
        /// <summary>
        /// 重置赛季，clear时连报名数据一起清除
        /// </summary>
        public static void Reset(this CastlePeakComponent self, bool clear = false)
        {
            // Reset is void and does not await the tasks from Clear, so it can return before the
            // keys are removed.
            self.Clear();
            if (clear)
                self.Clear(":Players");
        }
    }

    public static class PlayServiceSystem
    {
        public static ETTask ResetAsync(this PlayServiceComponent self, int serviceId) => self.Clear($":{serviceId}");
    }

    public static class GameWorldSystem
    {
        public static void ClearPassTohne(this GameWorld self) => self.Clear(":PassTohne");
    }

    public static class ZoneDanComponentSystem
    {
        public static void Reset(this ZoneDanComponent self) => self.Clear();
    }

    public static class ZoneCupComponentSystem
    {
        public static ETTask Reset(this ZoneCupComponent self) => self.Clear();
    }

    public static class ZoneGodRegionComponentSystem
    {
        public static void Reset(this ZoneGodRegionComponent self) => self.Clear();
    }

    public static class ZoneThemeComponentSystem
    {
        public static void Reset(this ZoneThemeComponent self, int themeId) => self.Clear($":{themeId}");

        /// <summary>
        /// 活动的区服总伤害
        /// </summary>
        public static long AddDamage(this ZoneThemeComponent self, int themeId, long damage) => Redis.COMMON.Database.HashIncrement($"{self.Key}:{themeId}", "Damage", damage);
    }

    public static class LadderComponentSystem
    {
        public static async ETTask Init(this LadderComponent self)
        {
            // Program calls Init once at startup, before any command runs.
            self.Ranks = await Redis.COMMON.LoadDDataAsync(self.HASH_KEY);
            self.Teams = await Redis.COMMON.LoadDDataAsync(self.TEAM_HASH_KEY);
        }

        /// <summary>
        /// 写回Redis
        /// </summary>
        public static ETTask Unload(this LadderComponent self)
        {
            // Each value is written as a string with synchronous HashSet calls, and the returned
            // task is already complete.
            Save(self.HASH_KEY, self.Ranks);
            Save(self.TEAM_HASH_KEY, self.Teams);
            return ETTask.CompletedTask;
        }

        private static void Save(string key, DData data) => Redis.COMMON.Database.HashSet(key, data.Select(pair => new HashEntry(pair.Key, pair.Value.ToString())).ToArray());
    }

    public static partial class RoleSystem
    {
        /// <summary>
        /// 进入竞技场: 未上榜排在末位，防守阵容为PvE队伍
        /// </summary>
        public static ETTask LoadLadder(Player player)
        {
            var ladder = LadderComponent.Instance;
            var key = player.Guid.ToString();
            // A player not yet ranked gets Count + 1; for example, with 10 ranked players it gets
            // 11. An existing rank is kept.
            var rank = ladder.Ranks.QueryInt(key, ladder.Ranks.Count + 1);
            ladder.Ranks[key] = rank;
            // The defence team is stored as comma-joined unit ids. With no PvE team, an empty
            // string is stored.
            ladder.Teams[key] = string.Join(",", player.Role.Teams.Get(TeamType.Pve)?.Units ?? new System.Collections.Generic.List<long>());
            player.Role.LadderInfo["Rank"] = rank;
            // The whole ladder is written back to Redis on every call.
            return ladder.Unload();
        }
    }
}
