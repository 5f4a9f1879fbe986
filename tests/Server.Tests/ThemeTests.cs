/*
 * Runs theme and market commands for the ice snow, spring outing and market themes through the
 * player's command line. It checks error codes, item counts, theme progress and saved state. xUnit
 * builds a new instance for each test, so every test starts from the same player: 60 of item 1002,
 * theme items 3001, 3101, 3201, 3204 and 3221, and both mini-game tutorials marked done. Several
 * tests set theme fields directly, such as a seed, a draw count or a task flag, to reach a case.
 */
using System.Collections.Generic;
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Server.Tests
{
    public class ThemeTests
    {
        private readonly Player player = TestHelper.NewPlayer((1002, 60), (3001, 5), (3101, 3), (3201, 2), (3204, 1), (3221, 1));

        /// <summary>
        /// The chained assignment marks both tutorials done.
        /// </summary>
        public ThemeTests() => player.Profile.Tutorials["DodgeBall"] = player.Profile.Tutorials["PaperKite"] = true;

        private string Err(string line) => player.Run(line).Error();

        private int Num(int item) => player.GetItemNum(item);

        /// <summary>
        /// 回复中的奖励数, 不计喇叭推送
        /// </summary>
        private int Rewards(string line) => player.Run(line).Keys.Count(key => key != "messages");

        [Fact]
        public void WishSelect()
        {
            var wish = player.Role.GetTheme<IceSnowWish>(1);
            // Items 1 and 2 can be picked, but a third pick, 3, is refused with
            // Theme_Select_Limit. Picking 1 again is not refused.
            Assert.Null(Err("ICESNOW_WISH_SELECT {'id':1,'item':1}"));
            Err("ICESNOW_WISH_SELECT {'id':1,'item':2}");
            Assert.Equal("Theme_Select_Limit", Err("ICESNOW_WISH_SELECT {'id':1,'item':3}"));
            Err("ICESNOW_WISH_SELECT {'id':1,'item':1}");
            Assert.Null(Err("ICESNOW_WISH_SELECT {'id':1,'item':4}"));
            // Only item 2 is expected to remain selected after those picks.
            Assert.Equal(new[] { "2" }, wish.BonusSelects.Keys);
            // Item 9 is outside the choices.
            Assert.Equal("Data_Error", Err("ICESNOW_WISH_SELECT {'id':1,'item':9}"));
            Assert.Null(Err("SPRINGOUTING_WISH_SELECT {'id':7,'item':1}"));
            Assert.True(player.Role.GetTheme<SpringOutingWish>(7).CheckBonusSelect(1));
        }

        [Fact]
        public void DodgeBall()
        {
            var theme = player.Role.GetTheme<DodgeBall>(2);
            // Slot -1 is invalid. Slot 1 starts one game, and a second start hits the times limit.
            Assert.Equal("Data_Error", Err("ICESNOW_DODGEBALL_START {'id':2,'no':-1}"));
            Assert.Null(Err("ICESNOW_DODGEBALL_START {'id':2,'no':1}"));
            Assert.Equal("Theme_Times_Limit", Err("ICESNOW_DODGEBALL_START {'id':2,'no':1}"));
            // A balance whose seed differs from the stored one is rejected.
            Assert.Equal("Data_Error", Err($"ICESNOW_DODGEBALL_BALANCE {{'id':2,'seed':{theme.Seed + 1}}}"));
            // 血量 4*1.5=6: 无敌超过8秒、积分超过道具所得都是作弊
            Assert.Equal("Data_Error", Err($"ICESNOW_DODGEBALL_BALANCE {{'id':2,'seed':{theme.Seed},'totalInvincible':9,'score':0}}"));
            // The seed is set back to 7 before every balance call, so each attempt is checked
            // against the same seed whatever the previous attempt did to it.
            theme.Seed = 7;
            // Score 60 with four counts is rejected, and so is a negative time below.
            Assert.Equal("Data_Error", Err("ICESNOW_DODGEBALL_BALANCE {'id':2,'seed':7,'score':60,'nums':[2,2,3,1]}"));
            theme.Seed = 7;
            Assert.Equal("Data_Error", Err("ICESNOW_DODGEBALL_BALANCE {'id':2,'seed':7,'score':50,'nums':[2,2,3,1,1,2],'time':-100}"));
            theme.Seed = 7;
            // The accepted balance stores a rank score of 509694 both on the theme and in the
            // rank:100002 sorted set, and adds one to the ice snow VIP progress.
            Assert.Null(Err("ICESNOW_DODGEBALL_BALANCE {'id':2,'seed':7,'score':50,'nums':[2,2,3,1,1,2],'time':30.5}"));
            Assert.Equal(509694, theme.MaxRankScore);
            Assert.Equal(509694, Redis.COMMON.Database.SortedSetScore("rank:100002", player.Guid));
            Assert.Equal(1, player.Role.GetTheme<IceSnowVip>(5).ProgValue);
            // A Mongo JSON round trip keeps the theme as DodgeBall with MaxScore 50.
            var loaded = MongoHelper.FromJson<Player>(MongoHelper.ToJson(player));
            Assert.Equal(50, ((DodgeBall)loaded.Role.Themes["2"]).MaxScore);
        }

        [Fact]
        public void GameBuy()
        {
            // A negative count is invalid and 3 is over the buy limit. One buy costs 50 of 1002,
            // leaving 10.
            Assert.Equal("Data_Error", Err("ICESNOW_DODGEBALL_BUY {'id':2,'num':-1}"));
            Assert.Equal("Theme_Buy_Limit", Err("ICESNOW_DODGEBALL_BUY {'id':2,'num':3}"));
            Assert.Null(Err("ICESNOW_DODGEBALL_BUY {'id':2,'num':1}"));
            Assert.Equal(10, Num(1002));
            // With 10 of 1002 left the paper kite buy fails, and with 50 it succeeds and counts
            // one buy.
            Assert.Equal("NotEnough_Item", Err("SPRINGOUTING_PAPERKITE_BUY {'id':8,'num':1}"));
            player.Items["1002"] = 50;
            Assert.Null(Err("SPRINGOUTING_PAPERKITE_BUY {'id':8,'num':1}"));
            Assert.Equal(1, player.Role.GetTheme<PaperKite>(8).BuyTimes);
        }

        [Fact]
        public void PaperKite()
        {
            var theme = player.Role.GetTheme<PaperKite>(8);
            Assert.Null(Err("SPRINGOUTING_PAPERKITE_START {'id':8}"));
            // The seed is kept after starting so each balance below can be sent with that same
            // seed.
            var seed = theme.Seed;
            // A negative score is rejected, and each cheat line then resets the seed and is
            // rejected.
            Assert.Equal("Data_Error", Err($"SPRINGOUTING_PAPERKITE_BALANCE {{'id':8,'seed':{seed},'score':-1}}"));
            foreach (var cheat in new[] { "'score':10,'nums':[2,1],'totalInvincible':1.5", "'score':200,'time':2,'nums':[3,10]" })
            {
                theme.Seed = seed;
                Assert.Equal("Data_Error", Err($"SPRINGOUTING_PAPERKITE_BALANCE {{'id':8,'seed':{seed},{cheat}}}"));
            }
            theme.Seed = seed;
            // The valid balance caches its shield count on the theme.
            Assert.Null(Err($"SPRINGOUTING_PAPERKITE_BALANCE {{'id':8,'seed':{seed},'score':40,'time':20,'nums':[2,2,3,1,1,1],'totalInvincible':1.2,'shield':1}}"));
            Assert.Equal(1, theme.Cache.QueryInt("shield"));
            // Auto play is refused until TotalTimes is raised to 3. It then scores between 100 and
            // 199, adds that to the 40 already banked, and raises the spring outing VIP progress
            // to 2.
            Assert.Equal("Data_Error", Err("SPRINGOUTING_PAPERKITE_AUTO {'id':8}"));
            theme.TotalTimes = 3;
            var score = player.Run("SPRINGOUTING_PAPERKITE_AUTO {'id':8}").QueryInt("score");
            Assert.InRange(score, 100, 199);
            Assert.Equal(40 + score, theme.TotalScore);
            Assert.Equal(2, player.Role.GetTheme<SpringOutingVip>(9).ProgValue);
        }

        [Fact]
        public void Draw()
        {
            // Six draws need more than the 5 of 3001.
            Assert.Equal("NotEnough_Item", Err("ICESNOW_DRAW {'id':3,'num':6}"));
            // Three draws give 4 reward keys.
            Assert.Equal(4, Rewards("ICESNOW_DRAW {'id':3,'num':3}"));
            // Counts one 3011 as one draw and five 3012 as one draw, so the sum equals the 3
            // draws.
            Assert.Equal(3, Num(3011) + Num(3012) / 5);
            // Item 3001 falls from 5 to 2, and 3002 reaches 3.
            Assert.Equal(new[] { 2, 3 }, new[] { Num(3001), Num(3002) });
            // Pool 7 is invalid, and pool 103 can be chosen.
            Assert.Equal("Data_Error", Err("ICESNOW_DRAW_CHANGE {'id':3,'pool':7}"));
            Assert.Null(Err("ICESNOW_DRAW_CHANGE {'id':3,'pool':103}"));
            // 卡池103: 大奖权重0，只有第200次保底出
            player.Role.GetTheme<IceSnowDraw>(3).DrawCount = 199;
            // At draw count 199, two more draws are expected to produce exactly one horn message,
            // with horn 1 and 3013 as its second argument. They should also give one 3013, two
            // 3014 and a daily record 1022 of 5.
            var horn = Assert.Single(player.Run("ICESNOW_DRAW {'id':3,'num':2}").Query<List<DData>>("messages"));
            Assert.Equal(new[] { 1, 2, 5 }, new[] { Num(3013), Num(3014), player.Role.Daily.Records.QueryInt("1022") });
            Assert.Equal((1, 3013), (horn.QueryInt("horn"), horn.Query<object[]>("args")[1]));
            // Theme 11 is over for both drawing and changing pool.
            Assert.Equal("Activity_Over", Err("ICESNOW_DRAW {'id':11,'num':1}"));
            Assert.Equal("Activity_Over", Err("ICESNOW_DRAW_CHANGE {'id':11,'pool':11}"));
            // The spring outing draws, two before and one after changing to pool 106, use up all
            // three 3101.
            player.Run("SPRINGOUTING_DRAW {'id':6,'num':2}");
            Assert.Null(Err("SPRINGOUTING_DRAW_CHANGE {'id':6,'pool':106}"));
            player.Run("SPRINGOUTING_DRAW {'id':6,'num':1}");
            Assert.Equal(new[] { 0, 6, 6, 1 }, new[] { Num(3101), Num(3102), Num(3112), Num(3113) });
        }

        [Fact]
        public void HouseAndVip()
        {
            var house = player.Role.GetTheme<IceSnowHouse>(4);
            house.DiamondTaskProgs["0"] = 1;
            // Task 3 is invalid. Refreshing task 0 sets its flag to 1 or 2 and clears the stored
            // progress.
            Assert.Equal("Data_Error", Err("ICESNOW_HOUSE_REFRESH {'id':4,'task':3}"));
            Assert.Null(Err("ICESNOW_HOUSE_REFRESH {'id':4,'task':0}"));
            Assert.InRange(IceSnowHouse.DiamondTaskFlag.Get(house, 0), 1, 2);
            Assert.Empty(house.DiamondTaskProgs);
            // The box stays empty until the task flag is 1 and theme progress 82 gets 2. Opening
            // it then raises 1002 from 60 to 80 and house progress to 1, and leaves Diamond at 0.
            Assert.Equal("Theme_IceSnow_House_Empty", Err("ICESNOW_HOUSE_BOX {'id':4}"));
            IceSnowHouse.DiamondTaskFlag.Set(house, 0, 1);
            player.Role.AddThemeProg(82, 2);
            Assert.Null(Err("ICESNOW_HOUSE_BOX {'id':4}"));
            Assert.Equal(new[] { 80, 1, 0 }, new[] { Num(1002), house.ProgValue, house.Diamond });
            // The VIP reward gives 2 of 3301 once and then answers empty. The spring outing VIP
            // reward gives 3302 after progress 107.
            Assert.Null(Err("ICESNOW_VIP_REC {'id':5}"));
            Assert.Equal(2, Num(3301));
            Assert.Equal("Theme_IceSnow_Vip_Empty", Err("ICESNOW_VIP_REC {'id':5}"));
            player.Role.AddThemeProg(107, 1);
            Assert.Null(Err("SPRINGOUTING_VIP_REC {'id':9}"));
            Assert.Equal(1, Num(3302));
        }

        [Fact]
        public void Market()
        {
            // Drawing before a token is chosen fails. Item 3205 cannot be chosen as the token,
            // while 3204 can.
            Assert.Equal("Data_Error", Err("MARKET_DRAW {'id':10,'num':1}"));
            Assert.Equal("Data_Error", Err("MARKET_CHANGETOKEN {'id':10,'item':3205}"));
            Assert.Null(Err("MARKET_CHANGETOKEN {'id':10,'item':3204}"));
            // One 3204 covers one draw, not two.
            Assert.Equal("NotEnough_Item", Err("MARKET_DRAW {'id':10,'num':2}"));
            player.Run("MARKET_DRAW {'id':10,'num':1}");
            var theme = player.Role.GetTheme<MarketDraw>(10);
            // After one draw, 3204 is used up, and there is one draw's worth of 3211 or 3212 (two
            // 3212 count as one) and one 3206. ProgValue2 is 10 and DrawToken reads 3201.
            Assert.Equal(new[] { 0, 1, 1, 10, 3201 }, new[] { Num(3204), Num(3211) + Num(3212) / 2, Num(3206), theme.ProgValue2, theme.DrawToken });
            // Two more draws give 3 reward keys and raise ProgValue2 to 12.
            Assert.Equal(3, Rewards("MARKET_DRAW {'id':10,'num':2}"));
            Assert.Equal(new[] { 0, 12 }, new[] { Num(3205), theme.ProgValue2 });
            // Exchange slot 2 is invalid. Two of slot 1 cost 20 of 1002 and give 2 of 3207, and
            // one more hits Theme_Exchange_Limit.
            Assert.Equal("Data_Error", Err("MARKET_EXCHANGE {'id':10,'no':2,'num':1}"));
            Assert.Null(Err("MARKET_EXCHANGE {'id':10,'no':1,'num':2}"));
            Assert.Equal(new[] { 40, 2 }, new[] { Num(1002), Num(3207) });
            Assert.Equal("Theme_Exchange_Limit", Err("MARKET_EXCHANGE {'id':10,'no':1,'num':1}"));
            // ThemeId 204: 积分为代币奖励的第二项
            Err("MARKET_CHANGETOKEN {'id':14,'item':3221}");
            player.Run("MARKET_DRAW {'id':14,'num':1}");
            // One draw on theme 14 is expected to credit 20 to both ProgValue2 and item 3226.
            Assert.Equal(new[] { 20, 20 }, new[] { player.Role.GetTheme<MarketDraw>(14).ProgValue2, Num(3226) });
        }
    }
}
