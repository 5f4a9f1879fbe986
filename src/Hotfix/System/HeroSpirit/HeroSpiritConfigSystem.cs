/*
 * Rules that a hero spirit config enforces for one plan: whether activation or a star-up can
 * proceed (possibly buying missing items from the hero spirit shop), talent awakening conditions,
 * how many levels a one-click upgrade can add within item and achievement limits, and adding or
 * removing a star's attributes in a running total. Checks return an error code string, and null
 * means allowed.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class HeroSpiritConfigSystem
    {
        /// <summary>
        /// 激活/升星条件: 未满星，章节已解锁，道具足够(快捷模式可从商店补足)
        /// </summary>
        public static string IsSatisfy(this HeroSpiritConfig self, Player player, int plan, bool isQuick)
        {
            if (player.HeroSpiritContainer.IsMaxStar(plan, self.Id))
                return "HeroSpirit_MaxStar";
            if (!player.HeroSpiritContainer.IsChapterUnlock(plan, self.Chapter))
                return "HeroSpirit_ChapterLock";
            var needShop = false;
            // price is the running diamond total across all missing items, so each CanBuy checks
            // its goods against what earlier purchases already need.
            var price = 0;
            foreach (var need in self.Needs)
            {
                // Any remaining count above zero for the plan counts as having the item.
                if (player.HeroSpiritInfo.GetPlanItemRemain(plan, need) > 0)
                    continue;
                // Outside quick mode, any missing item fails. In quick mode, the check fails only
                // if the shop cannot supply the item within the diamond budget.
                if (!isQuick || !CanBuy(player, need, ref price))
                    return "NotEnough_Item";
                needShop = true;
            }
            // HeroSpirit_Need_Shop is returned when every missing item can be bought. Null comes
            // back only when every item is already held.
            return needShop ? "HeroSpirit_Need_Shop" : null;
        }

        /// <summary>
        /// 商店可买到该道具，且钻石够付price加上它的价格(计入price)
        /// </summary>
        private static bool CanBuy(Player player, int itemId, ref int price)
        {
            var shop = player.Shops.Get(ShopType.HeroSpirit);
            if (shop == null)
                return false;
            foreach (var pair in shop.ShopItems)
            {
                // Shop item keys are converted back to goods ids with RadixHelper.UID before the
                // config lookup.
                var id = (int)RadixHelper.UID(pair.Key);
                var config = shop.GetGoodsConfig(id);
                // The first goods entry that matches, is not sold out and is affordable wins.
                // Example: with 100 already counted, a price of 50 and 140 diamonds fails, and
                // price stays at 100.
                if (config != null && config.Item == itemId && !shop.IsSellout(id) && player.GetItemNum(ItemFixedId.Diamond) >= price + config.Price)
                {
                    price += config.Price;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 天赋觉醒条件
        /// </summary>
        public static string IsSatisfySkill(this HeroSpiritConfig self, HeroSpiritContainer container, int plan)
        {
            // The skill config is looked up by the chapter, not by this config's id.
            var skillConfig = HeroSpiritSkillConfigCategory.Instance.Get(self.Chapter);
            if (!self.IsSkill() || skillConfig == null)
                return "Data_Error";
            var star = container.GetEns(plan, self.Id)?.Star ?? 0;
            // The star is capped by both the config's Star and the length of the skill config's
            // Needs. Example: Star 3, two Needs and current star 2 gives MaxStar.
            if (star >= self.Star || star >= skillConfig.Needs.Length)
                return "HeroSpirit_MaxStar";
            if (!container.IsChapterUnlock(plan, self.Chapter))
                return "HeroSpirit_ChapterLock";
            return null;
        }

        /// <summary>
        /// 一键升级可提升的级数(未激活时第一级为激活)，受剩余星级、道具与章节成就上限限制
        /// </summary>
        public static int GetMaxUpdateStar(this HeroSpiritConfig self, Player player, int plan, int remainAchieve)
        {
            var container = player.HeroSpiritContainer;
            // Skill entries, disabled configs and locked chapters allow no levels.
            if (self.IsSkill() || self.Disable || !container.IsChapterUnlock(plan, self.Chapter))
                return 0;
            var ens = container.GetEns(plan, self.Id);
            var active = ens != null && ens.IsActive;
            // If the entry is inactive, the first level is activation. Example: Star 5 gives 6
            // levels when inactive and 3 when active at star 2.
            var levels = active ? self.Star - ens.Star : self.Star + 1;
            foreach (var need in self.Needs)
                levels = Math.Min(levels, player.HeroSpiritInfo.GetPlanItemRemain(plan, need));
            var num = 0;
            var achieve = 0L;
            while (num < levels)
            {
                // Example: inactive, Achieve 10, StarAchieve 5 and remainAchieve 22. Running
                // totals are 10, 15 and 20, then 25 exceeds 22, so 3 is returned.
                achieve += num == 0 && !active ? self.Achieve : self.StarAchieve;
                if (achieve > remainAchieve)
                    break;
                num++;
            }
            return num;
        }

        /// <summary>
        /// 增减该星级的属性，star为-1(未激活)时不处理
        /// </summary>
        public static void RefreshAttr(this HeroSpiritConfig self, Dictionary<int, long> total, int star, bool add)
        {
            if (star < 0)
                return;
            // Attrs holds triples of attribute id, base value and per-star value; an incomplete
            // trailing triple is ignored. Example: base 100 and per-star 20 at star 3 give 160.
            for (var i = 0; i + 2 < self.Attrs.Length; i += 3)
            {
                var value = (long)self.Attrs[i + 1] + self.Attrs[i + 2] * star;
                // A missing key reads as 0. Subtracting keeps the key and may leave 0 or a
                // negative value.
                total.TryGetValue(self.Attrs[i], out var old);
                total[self.Attrs[i]] = old + (add ? value : -value);
            }
        }
    }
}
