/*
 * Validates theme activity actions before they run. Every Check returns null when the action is
 * allowed, or else an error code string. Checks are chained with ??, so the first failure wins,
 * and a missing or expired theme is always tested first. The public per-theme methods reuse
 * private checks written for the base types. DoDraw carries out a market draw, and TryInsertRank
 * posts the resulting score to the theme's ranking.
 */
using System;
using ETModel;

namespace ETHotfix
{
    public static partial class ThemeComponentSystem
    {
        /// <summary>
        /// 小游戏每次购买的钻石，与购买命令一致
        /// </summary>
        private const int GameTimesPrice = 50;

        /// <summary>
        /// A null theme and an expired theme give the same code.
        /// </summary>
        private static string CheckTheme(Theme theme) => theme == null || theme.IsExpired() ? "Activity_Over" : null;

        /// <summary>
        /// Returns null when the role can pay num of itemId.
        /// </summary>
        private static string CheckCost(Role role, int itemId, int num) => role.CheckCost(itemId, num) ? null : "NotEnough_Item";

        /// <summary>
        /// 新挑选不能超过可挑选数，取消总可以
        /// </summary>
        private static string CheckWish(ThemeWish theme, int itemNo) => CheckTheme(theme)
            ?? (!theme.CheckBonusSelect(itemNo) && theme.BonusSelects.Count >= theme.GetConfig().SelectCount ? "Theme_Select_Limit" : null);

        public static string CheckIceSnowWish(ThemeComponent self, Role role, IceSnowWish theme, int itemNo) => CheckWish(theme, itemNo);

        public static string CheckSpringOutingWish(ThemeComponent self, Role role, SpringOutingWish theme, int itemNo) => CheckWish(theme, itemNo);

        private static string CheckGameStart(ThemeGame theme) => CheckTheme(theme)
            ?? (theme.JoinTimes >= theme.GetConfig().Times + theme.BuyTimes ? "Theme_Times_Limit" : null);

        public static string CheckDodgeBallStart(ThemeComponent self, Role role, DodgeBall theme, int unitNo) => CheckGameStart(theme)
            ?? (unitNo < 0 || unitNo >= CommonConfig.DodgeBallHero.Length ? "Data_Error" : null);

        public static string CheckPaperKiteStart(ThemeComponent self, Role role, PaperKite theme) => CheckGameStart(theme);

        private static string CheckGameBuy(Role role, ThemeGame theme, int num)
        {
            if (theme == null || theme.IsExpired())
                return "Activity_Over";
            // Zero or negative amounts are refused before the cost check, so a negative num cannot
            // lower the diamond cost.
            if (num <= 0)
                return "Data_Error";
            // For example, a config BuyTimes of 5 with 4 already bought refuses num 2.
            if (theme.BuyTimes + num > theme.GetConfig().BuyTimes)
                return "Theme_Buy_Limit";
            // For example, num 3 costs 150 diamonds.
            return CheckCost(role, ItemFixedId.Diamond, num * GameTimesPrice);
        }

        public static string CheckDodgeBallBuy(this ThemeComponent self, Role role, DodgeBall theme, int num) => CheckGameBuy(role, theme, num);

        public static string CheckPaperKiteBuy(this ThemeComponent self, Role role, PaperKite theme, int num) => CheckGameBuy(role, theme, num);

        /// <summary>
        /// num is checked against the draw item named by the theme's config.
        /// </summary>
        private static string CheckDraw(Role role, ThemeDraw theme, int num) => CheckTheme(theme) ?? CheckCost(role, theme.GetConfig().GetItem(), num);

        public static string CheckIceSnowDraw(this ThemeComponent self, Role role, IceSnowDraw theme, int num) => CheckDraw(role, theme, num);

        public static string CheckSpringOutingDraw(this ThemeComponent self, Role role, SpringOutingDraw theme, int num) => CheckDraw(role, theme, num);

        public static string CheckIceSnowHouseTaskRefresh(ThemeComponent self, Role role, IceSnowHouse theme, int taskNo) => CheckTheme(theme)
            ?? (taskNo < 0 || taskNo >= IceSnowHouse.TaskCount ? "Data_Error" : null);

        public static string CheckIceSnowHouseReceive(ThemeComponent self, Role role, IceSnowHouse theme) => CheckTheme(theme)
            ?? (theme.Diamond <= 0 ? "Theme_IceSnow_House_Empty" : null);

        /// <summary>
        /// 代币须有抽取配置
        /// </summary>
        public static string CheckMarketChange(ThemeComponent self, Role role, MarketDraw theme, int itemNo) => CheckTheme(theme)
            ?? (theme.GetConfig(itemNo) == null ? "Data_Error" : null);

        public static string CheckMarketDraw(ThemeComponent self, Role role, MarketDraw theme, int num) => CheckTheme(theme)
            ?? CheckMarketChange(self, role, theme, theme.DrawToken) ?? CheckCost(role, theme.DrawToken, num);

        /// <summary>
        /// 兑换行Args: Diamond 单价, Limit 可兑换次数
        /// </summary>
        public static string CheckMarketExchange(this ThemeComponent self, Role role, MarketDraw theme, int no, int num)
        {
            if (theme == null || theme.IsExpired())
                return "Activity_Over";
            var config = theme.GetCategory().GetConfig(no);
            if (num <= 0 || config == null)
                return "Data_Error";
            // For example, Limit 5 with 3 used refuses num 3; a missing Limit reads as 0 and
            // refuses every exchange.
            if (theme.GetExchangeTimes(no) + num > config.QueryInt("Limit"))
                return "Theme_Exchange_Limit";
            // For example, a Diamond price of 20 and num 2 costs 40 diamonds.
            return CheckCost(role, ItemFixedId.Diamond, config.QueryInt("Diamond") * num);
        }

        /// <summary>
        /// 市集抽取: 消耗代币，按卡池权重发奖(计入本次奖励)，积分累计上榜
        /// </summary>
        private static async ETTask<bool> DoDraw(ThemeComponent self, Role role, MarketDraw theme, int num, int[] extraItems, int costItem, int score)
        {
            // Callers should run CheckMarketDraw first; this method charges without checking
            // again.
            var config = theme.GetConfig();
            var drawCategory = config.GetCategory3<ThemeDrawPropConfigCategory>();
            // Returns false before anything is charged when the theme has no draw pool.
            if (drawCategory == null)
                return false;
            role.CostItem(costItem, num, config.Name, true);
            var items = config.GetItems();
            // extraItems[i] pairs with the config's items[i], and only the pairs both arrays have
            // are used. Each positive entry gives extraItems[i] × num of that item.
            for (int i = 0, len = Math.Min(items.Length, extraItems.Length); i < len; i++)
            {
                if (extraItems[i] > 0)
                    role.GiveBonus(items[i], extraItems[i] * num, config.Name);
            }
            theme.ProgValue += num;
            // ProgValue counts draws and ProgValue2 counts score; for example, num 10 with score 2
            // adds 20 to ProgValue2.
            theme.ProgValue2 += num * score;
            var configs = drawCategory.GetConfigs(theme.ID);
            var weights = drawCategory.GetWeights(theme.ID);
            for (var i = 0; i < num; i++)
            {
                // Each of the num draws picks one pool entry by weight, so one entry can be won
                // more than once.
                var itemConfig = configs[RandomX.I.Select(weights)];
                role.GiveBonus(itemConfig.ItemId, itemConfig.Num, config.Name);
                if (itemConfig.IsBroadcast)
                    role.Player.Horn(HornType.MarketDraw, role.Name, itemConfig.ItemId, itemConfig.Num);
            }
            // The rank uses the running ProgValue2 total, not the score gained by this draw.
            self.TryInsertRank(role, theme, theme.ProgValue2, config.GetStepTime(theme));
            return true;
        }

        /// <summary>
        /// 活动排行，每个活动一张榜；time为抽奖榜同分的先后
        /// </summary>
        public static void TryInsertRank(this ThemeComponent self, Role role, Theme theme, int score, long time = 0)
        {
            // Each theme has its own board, RankType.Theme + ID. With a time, the value is score ×
            // 1,000,000,000 + time, so score 12 and time 345 give 12000000345. Without a time the
            // raw score is used.
            Api.Rank.TryInsertAsync(RankType.Theme + theme.ID, role.Player.Guid, time > 0 ? score * 1000000000L + time : score);
        }

        /// <summary>
        /// Returns null when the unit has no DodgeBallUnitData entry.
        /// </summary>
        public static float[] GetDodgeUnitData(this ThemeComponent self, int unitId) => CommonConfig.DodgeBallUnitData.TryGetValue(unitId.ToString(), out var data) ? data : null;
    }
}
