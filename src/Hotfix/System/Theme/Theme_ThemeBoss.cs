/*
 * Theme boss damage. A handler is built by reflection with the activity id and adds a role's
 * damage to both its own theme and the zone-wide total in Redis.
 */
using System;
using ETModel;

namespace ETHotfix
{
    public static partial class ThemeComponentSystem
    {
        /// <summary>
        /// 活动id对应的玩法处理
        /// </summary>
        public static T GetHandler<T>(this ThemeComponent self, int id) => (T)Activator.CreateInstance(typeof(T), id);
    }

    /// <summary>
    /// 活动Boss: 角色的伤害累计在活动上，并计入区服总伤害
    /// </summary>
    public class Theme_ThemeBoss
    {
        private readonly int id;

        public Theme_ThemeBoss(int id)
        {
            this.id = id;
        }

        public async ETTask<DData> AddDamageAsync(Role role, long damage)
        {
            var theme = role.GetTheme<ThemeBoss>(id);
            // A missing or expired theme returns Activity_Over and records no damage.
            if (theme == null || theme.IsExpired())
                return ResponseUtil.CommonError("Activity_Over");
            theme.Damage += damage;
            // The zone total comes back already incremented by this damage.
            var total = SingleComponent<ZoneThemeComponent>.Instance.AddDamage(id, damage);
            return new DData { { "code", 0 }, { "damage", theme.Damage }, { "total", total } };
        }
    }
}
