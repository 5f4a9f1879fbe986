/*
 * Keeps the container's cached attribute and achievement totals in step with its entries.
 * HeroSpiritContainerExtension.Bind adds or removes one entry's contribution. The full Bind clears
 * every cache and adds back each entry, and a single-entry refresh removes the old contribution
 * and then adds the new one.
 */
using ETModel;

namespace ETHotfix
{
    public static class HeroSpiritContainerSystem
    {
        /// <summary>
        /// 重建各方案的属性与成就缓存
        /// </summary>
        public static void Bind(this HeroSpiritContainer self)
        {
            self.TotalAttrs.Clear();
            self.ChapterAchieves.Clear();
            self.TotalAchieves.Clear();
            foreach (var ens in self.Values)
            {
                ens.Parent = self;
                // Each entry's Achieve is zeroed because the caches were just cleared.
                ens.Achieve = 0;
                HeroSpiritContainerExtension.Bind(self, ens, true);
            }
        }

        /// <summary>
        /// 数据变化后: 先解绑旧值，再绑定新值
        /// </summary>
        public static void AfterEnsRefresh(this HeroSpiritEns self, object changes = null, bool force = false)
        {
            // Unbinding comes first so the entry's old contribution is removed before the current
            // values are added.
            HeroSpiritContainerExtension.Bind(self.Parent, self, false);
            HeroSpiritContainerExtension.Bind(self.Parent, self, true);
        }

        public static int CalAchieve(this HeroSpiritEns self)
        {
            var config = self.Config();
            // Example: Achieve 10 and StarAchieve 5 at star 3 give 25; an inactive entry gives 0.
            return self.IsActive ? config.Achieve + config.StarAchieve * self.Star : 0;
        }

        /// <summary>
        /// 由绑定时的成就反推当时的星级
        /// </summary>
        public static int CalStar(this HeroSpiritEns self)
        {
            var config = self.Config();
            // Example: a stored Achieve of 25 with Achieve 10 and StarAchieve 5 gives (25 - 10) /
            // 5 = 3. A StarAchieve of 0 returns 0 instead of dividing.
            return config.StarAchieve > 0 ? (self.Achieve - config.Achieve) / config.StarAchieve : 0;
        }
    }
}
