/*
 * Exercises the hero spirit commands end to end through the player's command line: activation,
 * star-up, resets of one entry, one chapter or a whole plan, wishes, skill awakening, draws with a
 * pity record, and plan switching, updating, renaming, ordering and disabling. Results are checked
 * as item counts, values in the HeroSpirit attribute group, entries of the per-plan container,
 * task records and the hero spirit rank in Redis. Each test builds its own player from the helpers
 * below.
 */
using ETHotfix;
using ETModel;
using Xunit;

namespace Server.Tests
{
    public class HeroSpiritTests
    {
        /// <summary>
        /// Gives nine each of items 1301 to 1304 and 1295, plus 100 of item 1002. The item counts
        /// asserted below start from these nines.
        /// </summary>
        private static Player Ready() => TestHelper.NewPlayer((1301, 9), (1302, 9), (1303, 9), (1304, 9), (1295, 9), (1002, 100));

        /// <summary>
        /// Returns the value of an attribute id in the HeroSpirit group of the role's cultivate
        /// data, as a long. The tests expect 0 once everything giving it is reset.
        /// </summary>
        private static long Attr(Player player, int id) => player.Role.CultivateData.Attrs["HeroSpirit"].QueryLong(id.ToString());

        /// <summary>
        /// Returns the entry of a config in a plan, plan 0 by default. The tests expect null for
        /// entries that were never built or were removed by a reset.
        /// </summary>
        private static HeroSpiritEns Ens(Player player, int configId, int plan = 0) => player.HeroSpiritContainer.GetEns(plan, configId);

        [Fact]
        public void ActiveAndStar()
        {
            var player = Ready();
            // Activating config 1 is expected to cost one 1301 (9 to 8), put 100 into attribute 1,
            // count one HeroSpiritActive task, give a rank score of 5 and send a first message of
            // type 11.
            var reply = player.Run("HEROSPIRIT_ACTIVE {\"configId\":1}");
            Assert.Equal(11, reply.Query<System.Collections.Generic.List<DData>>("messages")[0].QueryInt("type"));
            Assert.Equal(8, player.GetItemNum(1301));
            Assert.Equal(100, Attr(player, 1));
            Assert.Equal(1, player.Role.TaskRecords.QueryInt(((int)TaskType.HeroSpiritActive).ToString()));
            Assert.Equal(5d, Redis.COMMON.Database.SortedSetScore(RankApi.Key(RankType.HeroSpirit), player.Guid));
            // A second activation of the same config and an activation of config 6 both answer
            // Data_Error.
            Assert.Equal("Data_Error", player.Run("HEROSPIRIT_ACTIVE {\"configId\":1}").Error());
            Assert.Equal("Data_Error", player.Run("HEROSPIRIT_ACTIVE {\"configId\":6}").Error());
            // Three star-ups succeed and raise attribute 1 from 100 to 160, and a fourth is
            // refused with NotEnough_Item.
            for (var i = 0; i < 3; i++)
                Assert.Null(player.Run("HEROSPIRIT_STAR {\"configId\":1}").Error());
            Assert.Equal(160, Attr(player, 1));
            Assert.Equal("NotEnough_Item", player.Run("HEROSPIRIT_STAR {\"configId\":1}").Error());
            // MaxAchieve 11 and gift pack "1" are expected after one activation and three stars.
            Assert.Equal(11, player.HeroSpiritInfo.MaxAchieve);
            Assert.True(player.Role.GiftPacks.ContainsKey("1"));
        }

        [Fact]
        public void QuickBuysMissingItemFromShop()
        {
            // The player has only 15 of item 1002 and none of 1301.
            var player = TestHelper.NewPlayer((1002, 15));
            Assert.Equal("NotEnough_Item", player.Run("HEROSPIRIT_ACTIVE {\"configId\":1}").Error());
            // With isQuick the missing 1301 is bought and spent at once: 1002 falls from 15 to 5,
            // 1301 stays at 0, and the reply has no rewards key.
            var reply = player.Run("HEROSPIRIT_ACTIVE {\"configId\":1,\"isQuick\":true}");
            Assert.Null(reply.Error());
            Assert.False(reply.ContainsKey("rewards"));
            Assert.Equal(5, player.GetItemNum(1002));
            Assert.Equal(0, player.GetItemNum(1301));
            // The remaining 5 of 1002 cannot cover the star-up, and a quick activation on plan 1
            // answers Data_Error.
            Assert.Equal("NotEnough_Item", player.Run("HEROSPIRIT_STAR {\"configId\":1,\"isQuick\":true}").Error());
            Assert.Equal("Data_Error", player.Run("HEROSPIRIT_ACTIVE {\"plan\":1,\"configId\":2,\"isQuick\":true}").Error());
            // 1302与1303各自买得起，合计30买不起: 一件也不买
            player.Items["1002"] = 25;
            Assert.Equal("NotEnough_Item", player.Run("HEROSPIRIT_ACTIVE {\"configId\":2,\"isQuick\":true}").Error());
            // Neither count moves, so a failed quick buy spends nothing and buys nothing.
            Assert.Equal((25, 0), (player.GetItemNum(1002), player.GetItemNum(1302)));
        }

        [Fact]
        public void ChapterUnlocksByAchieveAndWishSurvivesReset()
        {
            var player = Ready();
            // Config 3 is refused with NotEnough_Item before the chapter is unlocked.
            Assert.Equal("NotEnough_Item", player.Run("HEROSPIRIT_ACTIVE {\"configId\":3}").Error());
            player.Run("HEROSPIRIT_ACTIVE {\"configId\":1}");
            player.Run("HEROSPIRIT_STAR {\"configId\":1}");
            player.Run("HEROSPIRIT_ACTIVE {\"configId\":2}");
            // After config 1 with one star and config 2, config 3 can be activated.
            Assert.Null(player.Run("HEROSPIRIT_ACTIVE {\"configId\":3}").Error());
            Assert.Null(player.Run("HEROSPIRIT_WISH {\"configId\":2}").Error());
            Assert.True(Ens(player, 2).IsWish);
            // Resetting chapter 1 keeps the wished config 2 as an inactive entry but removes
            // configs 1 and 3. It also returns 1301 and 1304 to 9 and zeroes the total achieve and
            // attribute 1.
            Assert.Null(player.Run("HEROSPIRIT_RESET_CHAPTER {\"chapter\":1}").Error());
            Assert.False(Ens(player, 2).IsActive);
            Assert.Null(Ens(player, 1));
            Assert.Null(Ens(player, 3));
            Assert.Equal(9, player.GetItemNum(1301));
            Assert.Equal(9, player.GetItemNum(1304));
            Assert.Equal(0, player.HeroSpiritContainer.GetTotalAchieve(0));
            Assert.Equal(0, Attr(player, 1));
            // An immediate second chapter reset hits the reset cooldown.
            Assert.Equal("HeroSpirit_ResetCoolDown2", player.Run("HEROSPIRIT_RESET_CHAPTER {\"chapter\":1}").Error());
        }

        [Fact]
        public void ResetRefundsStarsAndRemovesAttributes()
        {
            var player = Ready();
            player.Run("HEROSPIRIT_ACTIVE {\"configId\":1}");
            player.Run("HEROSPIRIT_STAR {\"configId\":1}");
            // Resetting an activated and starred config refunds the items of both steps, bringing
            // 1301 back to 9, and removes its attribute.
            Assert.Null(player.Run("HEROSPIRIT_RESET {\"configId\":1}").Error());
            Assert.Equal(9, player.GetItemNum(1301));
            Assert.Equal(0, Attr(player, 1));
            // The entry is no longer active, so a second reset answers Data_Error.
            Assert.Equal("Data_Error", player.Run("HEROSPIRIT_RESET {\"configId\":1}").Error());
        }

        [Fact]
        public void SkillAwakeAndPlanReset()
        {
            var player = Ready();
            // Two awakenings of config 6 need no activation, and together they are expected to
            // spend 3 of 1295 and give 30 to attribute 4.
            Assert.Null(player.Run("HEROSPIRIT_SKILL_AWAKE {\"configId\":6}").Error());
            Assert.Null(player.Run("HEROSPIRIT_SKILL_AWAKE {\"configId\":6}").Error());
            Assert.Equal(6, player.GetItemNum(1295));
            Assert.Equal(30, Attr(player, 4));
            player.Items["1295"] = 2;
            // With only 2 of 1295 left, the next awakening is refused.
            Assert.Equal("HeroSpirit_Awake_NoEnoughItem", player.Run("HEROSPIRIT_SKILL_AWAKE {\"configId\":6}").Error());
            // A plan reset refunds the 3 spent (2 + 3 = 5) and removes attribute 4.
            Assert.Null(player.Run("HEROSPIRIT_PLAN_RESET {}").Error());
            Assert.Equal(5, player.GetItemNum(1295));
            Assert.Equal(0, Attr(player, 4));
            // Config 1 cannot be awakened.
            Assert.Equal("Data_Error", player.Run("HEROSPIRIT_SKILL_AWAKE {\"configId\":1}").Error());
            // 许愿建出的未激活天赋, 觉醒后激活
            player.Run("HEROSPIRIT_WISH {\"configId\":6}");
            // One awakening after the reset gives 20 to attribute 4.
            Assert.Null(player.Run("HEROSPIRIT_SKILL_AWAKE {\"configId\":6}").Error());
            Assert.Equal(20, Attr(player, 4));
        }

        [Fact]
        public void DrawPityGivesTopQualityOnce()
        {
            var player = TestHelper.NewPlayer((1323, 2), (1320, 1));
            // Record 1088 is set to 1 before drawing. The draw is expected to give the top item
            // 1306 and set the record to -1, so the pity pays once.
            player.SetRecord(1088, 1);
            var reply = player.Run("HEROSPIRIT_DRAW {\"key\":1323,\"num\":1}");
            Assert.Equal(new[] { 1306 }, reply.Query<System.Collections.Generic.List<int>>("items"));
            // The single draw is also expected to pay 100 coin and use one of the two 1323 keys.
            Assert.Equal(100, reply.QueryInt("coin"));
            Assert.Equal(-1, player.GetRecord(1088));
            Assert.Equal(1, player.GetItemNum(1323));
            // Two draws with a single 1320 are refused, and key 1330 answers Data_Error.
            Assert.Equal("NotEnough_Item", player.Run("HEROSPIRIT_DRAW {\"key\":1320,\"num\":2}").Error());
            Assert.Equal("Data_Error", player.Run("HEROSPIRIT_DRAW {\"key\":1330,\"num\":1}").Error());
        }

        [Fact]
        public void PlanSwitchMovesItemsBetweenPlans()
        {
            var player = Ready();
            player.Run("HEROSPIRIT_ACTIVE {\"configId\":1}");
            // Activating on plan 1 while plan 0 is current leaves 1302 in the bag at 9.
            Assert.Null(player.Run("HEROSPIRIT_ACTIVE {\"plan\":1,\"configId\":2}").Error());
            Assert.Equal(9, player.GetItemNum(1302));
            // Switching to plan 1 is expected to give back the 1301 used by plan 0 and take the
            // 1302 used by plan 1. It also swaps attribute 1, now 0, for attribute 2, now 50.
            Assert.Null(player.Run("HEROSPIRIT_PLAN_SWITCH {\"plan\":1}").Error());
            Assert.Equal(1, player.HeroSpiritInfo.Plan);
            Assert.Equal(9, player.GetItemNum(1301));
            Assert.Equal(8, player.GetItemNum(1302));
            Assert.Equal(50, Attr(player, 2));
            Assert.Equal(0, Attr(player, 1));
            // Switching straight back hits the same cooldown error as a repeated chapter reset.
            Assert.Equal("HeroSpirit_ResetCoolDown2", player.Run("HEROSPIRIT_PLAN_SWITCH {\"plan\":0}").Error());
        }

        [Fact]
        public void PlanUpdateLevelsAvailableConfigs()
        {
            var player = Ready();
            // The update that follows is expected to raise config 1 to 3 stars and config 2 to 2,
            // give chapter 2 an achieve of 6, and build no entry for config 5.
            Assert.Null(player.Run("HEROSPIRIT_PLAN_CHAPTERCONFIG {\"orders\":[0,1],\"disables\":[false,false,true],\"values\":[0,6]}").Error());
            Assert.Null(player.Run("HEROSPIRIT_PLAN_UPDATE {}").Error());
            Assert.Equal(3, Ens(player, 1).Star);
            Assert.Equal(2, Ens(player, 2).Star);
            Assert.Equal(6, player.HeroSpiritContainer.GetChapterAchieve(0, 2));
            Assert.Null(Ens(player, 5));
            // With nothing left to raise, a second update answers HeroSpirit_Refresh_Null, while
            // UPDATEALL still succeeds and keeps config 1 at 3 stars.
            Assert.Equal("HeroSpirit_Refresh_Null", player.Run("HEROSPIRIT_PLAN_UPDATE {}").Error());
            Assert.Null(player.Run("HEROSPIRIT_PLAN_UPDATEALL {}").Error());
            Assert.Equal(3, Ens(player, 1).Star);
            // Four orders are rejected with Data_Error.
            Assert.Equal("Data_Error", player.Run("HEROSPIRIT_PLAN_CHAPTERCONFIG {\"orders\":[0,1,2,3],\"disables\":[],\"values\":[]}").Error());
        }

        [Fact]
        public void PlanNameOrderAndDisable()
        {
            var player = Ready();
            // A long name is cut to its first five characters.
            Assert.Null(player.Run("HEROSPIRIT_PLAN_RENAME {\"name\":\"攻击方案很长的名字\"}").Error());
            Assert.Equal("攻击方案很", player.HeroSpiritInfo.Plans["0"].QueryString("Name"));
            // A name made of only a space counts as empty.
            Assert.Equal("Name_Empty", player.Run("HEROSPIRIT_PLAN_RENAME {\"name\":\" \"}").Error());
            // The expected order {2,3,4,1} is the first entry moved to index 3. A target index of
            // 4 is rejected.
            Assert.Null(player.Run("HEROSPIRIT_PLAN_ATTR_ORDER {\"from\":0,\"to\":3}").Error());
            Assert.Equal(new[] { 2, 3, 4, 1 }, player.HeroSpiritInfo.GetPlanOrder(0));
            Assert.Equal("Data_Error", player.Run("HEROSPIRIT_PLAN_ATTR_ORDER {\"from\":0,\"to\":4}").Error());
            // Disabling index 2 is expected to leave a three-entry list with only that index true.
            Assert.Null(player.Run("HEROSPIRIT_PLAN_ATTR_DISABLE {\"index\":2,\"value\":true}").Error());
            Assert.Equal(new[] { false, false, true }, player.HeroSpiritInfo.Plans["0"].Query<System.Collections.Generic.List<bool>>("Disables"));
        }
    }
}
