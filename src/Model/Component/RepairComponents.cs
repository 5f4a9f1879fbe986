/*
 * Declares server-wide components. Each RedisComponent subclass takes its Redis key from its
 * runtime type name, so renaming a class changes where its data is kept. LadderComponent holds
 * rank and team maps along with their hash key names.
 */
namespace ETModel
{
    /// <summary>
    /// 全服组件，数据存于Redis，键以类型名开头
    /// </summary>
    public class RedisComponent
    {
        /// <summary>
        /// GetType returns the runtime type, so AreaPlayServiceComponent gives
        /// "AreaPlayServiceComponent", not "PlayServiceComponent".
        /// </summary>
        public string Key => GetType().Name;
    }

    public class CastlePeakComponent : RedisComponent { }
    public class PlayServiceComponent : RedisComponent { }
    public class AreaPlayServiceComponent : PlayServiceComponent { }
    public class ZoneDanComponent : RedisComponent { }
    public class ZoneCupComponent : RedisComponent { }
    public class ZoneGodRegionComponent : RedisComponent { }
    public class ZoneThemeComponent : RedisComponent { }

    public class GameWorld : RedisComponent
    {
        public static GameWorld I { get; } = new GameWorld();
    }

    public class DebugComponent { }

    /// <summary>
    /// 竞技场: 角色guid -> 排名 / 防守阵容
    /// </summary>
    public class LadderComponent
    {
        public static LadderComponent Instance { get; } = new LadderComponent();

        public string HASH_KEY = "Ladder", TEAM_HASH_KEY = "LadderTeam";
        public DData Ranks = new DData(), Teams = new DData();
    }
}
