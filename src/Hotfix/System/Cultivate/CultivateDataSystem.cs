/*
 * Rebuilds per-system attribute totals on a role's cultivate data as DData keyed by attribute id
 * strings. Hero spirit totals come from the player's currently selected plan.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static partial class CultivateDataSystem
    {
        /// <summary>
        /// The system's entry is replaced whole, so an attribute missing from attrs disappears
        /// instead of keeping its old value.
        /// </summary>
        private static void Refresh(this CultivateData self, string system, Dictionary<int, long> attrs)
        {
            var data = new DData();
            foreach (var pair in attrs)
                data[pair.Key.ToString()] = pair.Value;
            self.Attrs[system] = data;
        }

        /// <summary>
        /// 英魂属性: 当前方案的总属性
        /// </summary>
        public static void RefreshHeroSpirit(this CultivateData self)
        {
            var player = self.Role.Player;
            self.Refresh("HeroSpirit", player.HeroSpiritContainer.GetTotalAttr(player.HeroSpiritInfo.Plan));
        }
    }
}
