/*
 * Declares config rows and their tables on the shared ConfigCategory loader, a few query helpers
 * that scan the loaded rows, and two service id constants.
 */
using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    public class TaskMainConfig : Config { }
    public class TaskMainConfigCategory : ConfigCategory<TaskMainConfigCategory, TaskMainConfig>
    {
        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by callers alter the shared
        /// table.
        /// </summary>
        public Dictionary<int, TaskMainConfig> GetAllMainTaskConfig() => dict;
    }

    public class TaskPoolConfig : Config
    {
        public int Category;
    }
    public class TaskPoolConfigCategory : ConfigCategory<TaskPoolConfigCategory, TaskPoolConfig>
    {
        /// <summary>
        /// Filters lazily, so each enumeration reads the current dictionary; it matches Category
        /// against TaskCategory.Daily, which is 1.
        /// </summary>
        public IEnumerable<KeyValuePair<int, TaskPoolConfig>> GetDailyTasks() => dict.Where(pair => pair.Value.Category == TaskCategory.Daily);
    }

    /// <summary>
    /// 英雄表
    /// </summary>
    public class UnitConfig : Config
    {
        public int UnitType;
    }
    public class UnitConfigCategory : ConfigCategory<UnitConfigCategory, UnitConfig>
    {
        /// <summary>
        /// Counts every key in the unit table as a hero, whatever its UnitType.
        /// </summary>
        public IEnumerable<int> GetAllHero() => Keys;
    }

    /// <summary>
    /// 头像，Unit为对应英雄
    /// </summary>
    public class FigureItemConfig : Config
    {
        public int Unit;
    }
    public class FigureItemConfigCategory : ConfigCategory<FigureItemConfigCategory, FigureItemConfig>
    {
        /// <summary>
        /// Gives the id of the first matching row found while enumerating, or 0 when no row names
        /// that unit.
        /// </summary>
        public int GetUnitIcon(int unitId) => Values.FirstOrDefault(config => config.Unit == unitId)?.Id ?? 0;
    }

    public class OriginAltarMapConfig : Config
    {
        public int Map;
        public int Node;
    }
    public class OriginAltarMapConfigCategory : ConfigCategory<OriginAltarMapConfigCategory, OriginAltarMapConfig>
    {
        /// <summary>
        /// First throws InvalidOperationException when no row has that map and node, unlike the 0
        /// fallback in GetUnitIcon.
        /// </summary>
        public int GetMapNodeKey(int map, int node) => Values.First(config => config.Map == map && config.Node == node).Id;
    }

    public class HomeGuardHeroConfig : Config
    {
        public int Unit;
        public bool IsStar;
    }
    public class HomeGuardHeroConfigCategory : ConfigCategory<HomeGuardHeroConfigCategory, HomeGuardHeroConfig> { }

    public class ShapeFetterConfig : Config { }
    public class ShapeFetterConfigCategory : ConfigCategory<ShapeFetterConfigCategory, ShapeFetterConfig> { }
    public class EngineLevelConfig : Config { }
    public class EngineLevelConfigCategory : ConfigCategory<EngineLevelConfigCategory, EngineLevelConfig> { }
    public class ExerciseRewardConfig : Config { }
    public class ExerciseRewardConfigCategory : ConfigCategory<ExerciseRewardConfigCategory, ExerciseRewardConfig> { }
    public class ExerciseDataConfig : Config { }
    public class ExerciseDataConfigCategory : ConfigCategory<ExerciseDataConfigCategory, ExerciseDataConfig> { }
    public class HomeGuardLevelConfig : Config { }
    public class HomeGuardLevelConfigCategory : ConfigCategory<HomeGuardLevelConfigCategory, HomeGuardLevelConfig> { }
    public class FishConfig : Config { }
    public class FishConfigCategory : ConfigCategory<FishConfigCategory, FishConfig> { }
    public class TitleLevelTaskConfig : Config { }
    public class TitleLevelTaskConfigCategory : ConfigCategory<TitleLevelTaskConfigCategory, TitleLevelTaskConfig> { }
    public class CollectionGroupConfig : Config { }
    public class CollectionGroupConfigCategory : ConfigCategory<CollectionGroupConfigCategory, CollectionGroupConfig> { }
    public class CollectValueAttrConfig : Config { }
    public class CollectValueAttrConfigCategory : ConfigCategory<CollectValueAttrConfigCategory, CollectValueAttrConfig> { }

    /// <summary>
    /// 跨服玩法服务
    /// </summary>
    public class PlayServiceConfig : Config { }
    public class PlayServiceConfigCategory : ConfigCategory<PlayServiceConfigCategory, PlayServiceConfig> { }

    public static class AreaTrainConfig
    {
        public const int AreaTrainService = 11;
    }

    public static class AreaGodFallConfig
    {
        public const int AreaGodFallService = 51;
    }
}
