/*
 * Runs the gm repair_data command for one module at a time and checks what each module clears or
 * rebuilds. This covers player fields and records, derived attributes, Redis hashes and sorted
 * sets, and the ladder and theme boss state. Several tests write Redis keys through the shared
 * Redis.COMMON database before the repair, and the zone and area modules are checked only by the
 * keys they delete.
 */
using System;
using System.IO;
using ETHotfix;
using ETModel;
using Xunit;

namespace Server.Tests
{
    public class RepairDataTests
    {
        /// <summary>
        /// Puts module into a JSON body, and extra fields must begin with a comma. For example,
        /// passing ,"id":13 for themeBoss runs gm repair_data {"module":"themeBoss","id":13}.
        /// </summary>
        private static DData Repair(Player player, string module, string more = "") => player.Run($"gm repair_data {{\"module\":\"{module}\"{more}}}");

        private static StackExchange.Redis.IDatabase Db => Redis.COMMON.Database;

        [Fact]
        public void GmLineRunsTheCommand()
        {
            var player = TestHelper.NewPlayer();
            player.Daily.RewardBoardRefreshTimes = 3;
            // A supported module answers code 0, and here it resets the reward board refresh
            // count.
            Assert.Equal(0, Repair(player, "rewardboard").QueryInt("code"));
            Assert.Equal(0, player.Daily.RewardBoardRefreshTimes);
            // Console.Error is swapped for a StringWriter so the unsupported-module message can be
            // read, and is then restored.
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);
            // An unknown module still answers code 0, and the failure shows only in the error log.
            Assert.Equal(0, Repair(player, "nosuch").QueryInt("code"));
            Console.SetError(error);
            Assert.Contains("Not support data repair of nosuch", log.ToString());
            // An unknown gm command, unlike an unknown module, gives Unknown_Command.
            Assert.Equal("Unknown_Command", player.Run("gm nosuch {}").Error());
        }

        [Fact]
        public void PlayerResets()
        {
            var player = TestHelper.NewPlayer();
            player.TaskInfo.SetTaskLevel(101, 5);
            player.Role.Daily.Active = 80;
            // The mtask module clears task level 101 and the daily active value.
            Repair(player, "mtask");
            Assert.Equal(0, player.TaskInfo.Levels.QueryInt("101"));
            Assert.Equal(0, player.Role.Daily.Active);

            // Two of fish 1 with rod level 3 give 4 in attribute 3 of the Fishs group after a
            // refresh. The fish repair empties the fish and the rod level and drops that attribute
            // to 0.
            player.Fishs["1"] = 2;
            player.FishingInfo.RodLevel = 3;
            player.Role.CultivateData.RefreshFishsAttr();
            Assert.Equal(4, player.Role.CultivateData.Attrs["Fishs"].QueryLong("3"));
            Repair(player, "fish");
            Assert.Empty(player.Fishs);
            Assert.Equal(0, player.FishingInfo.RodLevel);
            Assert.Equal(0, player.Role.CultivateData.Attrs["Fishs"].QueryLong("3"));

            // Emblem 7 is recorded both on the unit and in the emblem list, and the repair is
            // expected to clear both sides.
            var unit = player.Role.Units.New("1");
            unit.Emblems.Add(7);
            player.Role.Emblems.New("7").Equiper = unit.Id;
            Repair(player, "emblem");
            Assert.Empty(unit.Emblems);
            Assert.Empty(player.Role.Emblems.Items);

            // The national day bonus record and the daily sign bonus flag are cleared. With Times
            // set to 4, the sign progress is expected to read 5 afterwards.
            var present = (ThemePresent)player.Role.GetThemeByType(ThemeType.NationalDay);
            present.Bonused["1"] = 1;
            var sign = player.Role.GetActivity<ActivityDailySign>(ActivityType.DailySignIn);
            Activity.BonusFlag.Set(sign, 1);
            sign.Times = 4;
            Repair(player, "nationalday");
            Repair(player, "dailysign");
            Assert.Empty(present.Bonused);
            Assert.False(Activity.BonusFlag.Check(sign, 1));
            Assert.Equal(5, sign.ProgValue);

            // After hero 1001 is unlocked, the figure repair leaves head icon 5001 as the only
            // one.
            player.SetRecord(RecordType.HeroUnlock, 1001, true);
            Repair(player, "figure");
            Assert.Equal(new[] { "5001" }, player.Profile.HeadIcons.Keys);

            // Adventure is expected to leave VIP attribute 3 at 0 even with VipLevel 5, and to
            // send a MessVipInfo message.
            player.Role.VipLevel = 5;
            var reply = Repair(player, "adventure");
            Assert.Equal(0, player.Role.CultivateData.Attrs["VIP"].QueryLong("3"));
            Assert.Equal(MessageArg.MessVipInfo, reply.Query<System.Collections.Generic.List<DData>>("messages")[0].QueryInt("arg"));
        }

        [Fact]
        public void ZoneRouting()
        {
            var player = TestHelper.NewPlayer();
            // The zonedan repair deletes the whole ZoneDanComponent hash.
            Db.HashSet("ZoneDanComponent", "1", 7);
            Assert.Equal(0, Repair(player, "zonedan").QueryInt("code"));
            Assert.False(Db.KeyExists("ZoneDanComponent"));
            // Sending repair_data straight to the zone with module draw answers an error text for
            // that module.
            var reply = SingleComponent<DebugComponent>.Instance.SendZone("repair_data", new DData("module", "draw")).Wait();
            Assert.Equal("未支持draw", reply.Error());
        }

        [Fact]
        public void AreaRouting()
        {
            var player = TestHelper.NewPlayer();
            // The areagodfall repair deletes both the play service hash and the area play service
            // hash for 51.
            Db.HashSet("PlayServiceComponent:51", "Floor", 2);
            Db.HashSet("AreaPlayServiceComponent:51", "Floor", 2);
            Assert.Equal(0, Repair(player, "areagodfall").QueryInt("code"));
            Assert.False(Db.KeyExists("PlayServiceComponent:51"));
            Assert.False(Db.KeyExists("AreaPlayServiceComponent:51"));
        }

        [Fact]
        public void LadderResetKeepsOnlyThePlayer()
        {
            var player = TestHelper.NewPlayer();
            var ladder = LadderComponent.Instance;
            // Seeds guid 111 in the Redis hash and rank set and 222 in memory. After the reset the
            // rank set is gone, and the hash holds only this player at rank 1, which also becomes
            // the player's own Rank.
            Db.HashSet(ladder.HASH_KEY, "111", 1);
            Db.SortedSetAdd(RankApi.Key(RankType.Ladder), 111, 100);
            ladder.Ranks["222"] = 2;
            player.Role.LadderInfo["Rank"] = 5;
            Repair(player, "ladderrest");
            Assert.False(Db.KeyExists(RankApi.Key(RankType.Ladder)));
            var ranks = Redis.COMMON.LoadDDataAsync(ladder.HASH_KEY).Wait();
            Assert.Equal(new DData(player.Guid.ToString(), "1"), ranks);
            Assert.Equal(1, player.Role.LadderInfo.QueryInt("Rank"));
        }

        [Fact]
        public void ThemeBossDamageCountsUntilZoneReset()
        {
            var player = TestHelper.NewPlayer();
            // The key is deleted first so the totals start at zero whatever earlier runs left in
            // Redis.
            Db.KeyDelete("ZoneThemeComponent:13");
            Repair(player, "themeBossDamage", ",\"id\":13,\"damage\":300");
            // Damage accumulates: 300 + 200 gives 500 for both damage and total.
            var reply = Repair(player, "themeBossDamage", ",\"id\":13,\"damage\":200");
            Assert.Equal(500, reply.QueryLong("damage"));
            Assert.Equal(500, reply.QueryLong("total"));
            // The themeBoss module resets the zone total, so the next 200 gives a total of 200
            // rather than 700.
            Assert.Equal(0, Repair(player, "themeBoss", ",\"id\":13").QueryInt("code"));
            Assert.Equal(200, Repair(player, "themeBossDamage", ",\"id\":13,\"damage\":200").QueryLong("total"));
            // Theme 1 is not running and answers Activity_Over.
            Assert.Equal("Activity_Over", Repair(player, "themeBossDamage", ",\"id\":1,\"damage\":5").Error());
        }

        [Fact]
        public void HomeGuard()
        {
            var player = TestHelper.NewPlayer();
            player.HomeGuardInfo.Level = 3;
            player.HomeGuardInfo.SetReward(2, 1, true);
            long old = 0;
            // Adds a home guard special unit for 1002 and writes its id into old.
            player.AddSpecialUnit(ref old, 1002, "test", UnitEnsType.HomeGuard, 5, 4);
            // The repair is expected to reset the level and rewards, set BattleNum to 5, remove
            // that unit and leave units 1001 and 1003, each at level 1.
            Repair(player, "homeguard");
            Assert.Equal(0, player.HomeGuardInfo.Level);
            Assert.Equal(5, player.HomeGuardInfo.BattleNum);
            Assert.False(player.HomeGuardInfo.CheckReward(2, 1));
            Assert.Null(player.GetUnit(old));
            var units = player.SpecialUnit.GetUnitEnsList(UnitEnsType.HomeGuard);
            Assert.Equal(new[] { 1001, 1003 }, units.ConvertAll(unit => unit.Unit).ToArray());
            Assert.All(units, unit => Assert.Equal(1, unit.Level));
        }

        [Fact]
        public void Draw()
        {
            var player = TestHelper.NewPlayer();
            player.SetRecord(RecordType.CantSeeAdv, 3, true);
            player.SetRecord(RecordType.HeroOwnWeight, 40);
            player.SetRecord(RecordType.DrawFreeTime, true);
            player.DrawInfo.TotalRaceTimes = 7;
            // All three records and the race count are expected to return to 0.
            Repair(player, "draw");
            Assert.Equal(0, player.GetRecord(RecordType.CantSeeAdv, 3));
            Assert.Equal(0, player.GetRecord(RecordType.HeroOwnWeight));
            Assert.Equal(0, player.GetRecord(RecordType.DrawFreeTime));
            Assert.Equal(0, player.DrawInfo.TotalRaceTimes);
        }

        [Fact]
        public void HeroSpiritFullRecordsPlanItemsOnly()
        {
            // One 1301 and one 1295 cover an activation of config 1 and an awakening of config 6.
            var player = TestHelper.NewPlayer((1301, 1), (1295, 1));
            player.Run("HEROSPIRIT_ACTIVE {\"configId\":1}");
            Assert.Null(player.Run("HEROSPIRIT_SKILL_AWAKE {\"configId\":6}").Error());
            // The full repair is expected to record plan 0 items of 4 of 1301, 3 of 1302 and 6 of
            // 1295, while the bag keeps 0 of 1301. It should also build config 1 at 3 stars with
            // 480 in attribute 1 and build no entry for config 7.
            Repair(player, "herospiritfull");
            var items = player.HeroSpiritInfo.GetPlanItems(0);
            Assert.Equal(4, items.QueryInt("1301"));
            Assert.Equal(3, items.QueryInt("1302"));
            Assert.Equal(6, items.QueryInt("1295"));
            Assert.Equal(0, player.GetItemNum(1301));
            Assert.Null(player.HeroSpiritContainer.Get(HeroSpiritEns.GetEnsId(0, 7)));
            Assert.Equal(3, player.HeroSpiritContainer.Get(HeroSpiritEns.GetEnsId(0, 1)).Star);
            Assert.Equal(480, player.Role.CultivateData.Attrs["HeroSpirit"].QueryLong("1"));
        }
    }
}
