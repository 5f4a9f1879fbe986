/*
 * The role's themed activities: they are looked up by config id and created on demand from the
 * ThemeMainConfig's ThemeId. Progress is added across unexpired themes, and display-only rewards
 * and daily counters are recorded. Also holds the horn broadcast, added to the player's extra
 * messages, and the tutorial flag check.
 */
using System.Linq;
using ETHotfixExtensions;
using ETModel;

namespace ETHotfix
{
    public static partial class RoleExtension
    {
        /// <summary>
        /// 角色的活动，已配置而角色还没有时按配置创建
        /// </summary>
        public static T GetTheme<T>(this Role self, int id) where T : Theme
        {
            if (!self.Themes.TryGetValue(id.ToString(), out var theme))
            {
                // A missing config passes 0 to CreateTheme.
                theme = CreateTheme(ThemeMainConfigCategory.Instance.Get(id)?.ThemeId ?? 0);
                // Nothing is stored when no theme class matches, so each later call tries again.
                if (theme == null)
                    return null;
                theme.ID = id;
                self.Themes[id.ToString()] = theme;
            }
            // The as cast returns null if the stored theme is not a T, where GetActivity's cast
            // would throw.
            return theme as T;
        }

        private static Theme CreateTheme(int themeId) => themeId switch
        {
            ThemeType.IceSnowWish => new IceSnowWish(),
            ThemeType.SpringOutingWish => new SpringOutingWish(),
            ThemeType.DodgeBall => new DodgeBall(),
            ThemeType.PaperKite => new PaperKite(),
            ThemeType.IceSnowDraw => new IceSnowDraw(),
            ThemeType.SpringOutingDraw => new SpringOutingDraw(),
            ThemeType.IceSnowHouse => new IceSnowHouse(),
            ThemeType.IceSnowVip => new IceSnowVip(),
            ThemeType.SpringOutingVip => new SpringOutingVip(),
            ThemeType.MarketDraw or 204 => new MarketDraw(),
            ThemeType.NationalDay => new ThemePresent(),
            ThemeType.ThemeBoss => new ThemeBoss(),
            _ => null,
        };

        /// <summary>
        /// 该类型最晚结束的一期活动
        /// </summary>
        public static Theme GetThemeByType(this Role self, int type)
        {
            // The config with the latest EndTime wins. OrderBy is stable, so among equal EndTimes
            // the last one in config order is chosen.
            var config = ThemeMainConfigCategory.Instance.Values.Where(config => config.ThemeId == type).OrderBy(config => config.EndTime).LastOrDefault();
            return config == null ? null : self.GetTheme<Theme>(config.Id);
        }

        /// <summary>
        /// 推进所有进行中的活动的该类型进度
        /// </summary>
        public static void AddThemeProg(this Role self, int type, int value)
        {
            // Calling GetTheme for every configured id also creates and stores any theme the role
            // does not have yet.
            foreach (var id in ThemeMainConfigCategory.Instance.Keys)
            {
                var theme = self.GetTheme<Theme>(id);
                if (theme != null && !theme.IsExpired())
                    theme.AddProg(type, value);
            }
        }

        /// <summary>
        /// 只展示不发放的奖励(如活动积分)
        /// </summary>
        public static void AddReward(this Role self, int itemId, int num)
        {
            var uid = IdGenerater.GenerateId();
            // Only a reward entry is added; the item count is not changed, unlike GiveBonus.
            self.Rewards[uid.UID()] = RewardInfo.Create(uid, itemId, num).Export();
        }

        public static void AddDailyRecord(this Role self, int key, int num) => self.Daily.Records[key.ToString()] = self.Daily.Records.QueryInt(key.ToString()) + num;
    }

    public static partial class PlayerSystem
    {
        /// <summary>
        /// 全服喇叭: 推给在线玩家(单进程中即本玩家)
        /// </summary>
        public static void Horn(this Player self, HornType type, params object[] args) => self.ExtraMessages.Add(new DData { { "horn", (int)type }, { "args", args } });
    }

    public static partial class PlayerProfileSystem
    {
        public static bool GetTutorialFinish(this PlayerProfile self, string key) => self.Tutorials.QueryBoolean(key);
    }
}
