/*
 * Resets or rebuilds one area of game data, chosen by the "module" query argument. Handle works on
 * the calling player in place for most modules and then returns success. Some modules reset shared
 * singleton components or world state instead. "themeBoss" and the four zone modules are forwarded
 * through SendZone, and ProcessZone runs the matching reset on the zone side. "areatrain" and
 * "areagodfall" reset a local play service and then send the same args to the area service, where
 * ProcessArea handles them. Many branches clear stored data first and then call a CultivateData
 * Refresh method and AddExtraMessage, so that derived attributes and the client notice come after
 * the cleared state.
 */
using ETModel;
using MongoDB.Driver.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ETHotfix
{
    /// <summary>
    /// 数据修复
    /// module 可以在内存中的数据结构内寻找
    /// </summary>
    public class repair_data : IGMCommand
    {
        /// <summary>
        /// Dispatches on module and edits the player's data in place. Forwarded and damage modules
        /// return the remote or handler response directly; every other path ends in
        /// ResponseUtil.Success, including unknown modules.
        /// </summary>
        public override async ETTask<DData> Handle(Player player, DData args)
        {
            // If the argument is missing and QueryString yields null, a null string matches no
            // case label and the switch falls to default.
            string module = args.QueryString("module");
            switch (module)
            {
                case "rewardboard": //还原刷新武林悬赏点数
                    // Only the daily refresh count is reset; nothing else on the reward board is
                    // touched.
                    player.Daily.RewardBoardRefreshTimes = 0;
                    break;
                case "artifact": //还原作者之力
                    ClearCollection(player);
                    break;
                case "mtask": //还原主线任务
                    // Main task levels, each daily task record, the DailyFinish count and daily
                    // Active are all zeroed together, so no daily progress is left over from the
                    // old task state.
                    foreach (var pair in TaskMainConfigCategory.Instance.GetAllMainTaskConfig())
                        player.TaskInfo.SetTaskLevel(pair.Key, 0);
                    foreach (var pair in TaskPoolConfigCategory.Instance.GetDailyTasks())
                        player.Role.SetDailyRecord(TaskCategory.Daily, pair.Key, 0);
                    player.Role.SetDailyRecord(TaskCategory.DailyFinish, 0);
                    player.Role.Daily.Active = 0;
                    break;
                case "explore":
                    player.Role.ExploreClear(resetAward: true);
                    break;
                case "ark":
                    // Every team hero, the shape container and the player figure are set to shape
                    // 100. The container is cleared and then given 100, so all three agree on one
                    // shape.
                    foreach (var hero in player.Role.Teams.Values)
                    {
                        hero.Shape = 100;
                    }
                    player.Profile.ArtisanLevel = 1;
                    // A new empty DData replaces the skill slot data instead of removing entries
                    // one by one.
                    player.Profile.SkillSlotsData = new DData();
                    player.Role.ShapeContainer.Clear();
                    player.Role.ShapeContainer.AddShape(100);
                    player.Role.SetTaskRecord(RoleTaskType.ShapeLibraryFinish, 0);
                    player.Role.SetRecord(RoleRecordType.ShapeLibraryFinish, 1);
                    player.Figure.Shape = 100;
                    // Every configured fetter is set to level 0 before the two refreshes, so they
                    // recompute from the reset levels.
                    foreach (var shapeFetterId in ShapeFetterConfigCategory.Instance.Keys)
                    {
                        player.Profile.SetShapeFetterLevel(shapeFetterId, 0);
                    }
                    player.Role.CultivateData.RefreshShapeFetter();
                    player.Role.CultivateData.RefreshShapesAttr();
                    break;
                case "adventure":
                    ClearAdventure(player);
                    break;
                case "question":
                    // Two flags are set false, while the daily finish record is removed outright.
                    player.SetRecord(RecordType.QuestionGameFinish, false);
                    player.RemoveRecord(RecordType.QuestionDailyFinish);
                    player.SetRecord(RecordType.QuestionGameFirstAward, false);
                    break;
                case "profitdata":
                    // Both "profitdata" and "playerattr" end in FixPlayerAttrs; the second goes
                    // through ReCalcPlayerAttrs.
                    player.FixPlayerAttrs();
                    break;
                case "playerattr":
                    ReCalcPlayerAttrs(player);
                    break;
                case "ladderrest": //竞技场重置
                    // Awaited because ResetLadder rebuilds the server-wide ladder, not just this
                    // player's entry.
                    await ResetLadder(player);
                    break;
                case "figure":
                    // Only grants icons and never removes any. A hero's icon is marked as obtained
                    // only when the config gives an icon id above 0 and the player has the
                    // HeroUnlock record for that unit. A hero with icon 0, or one still locked, is
                    // skipped.
                    foreach (var unitId in UnitConfigCategory.Instance.GetAllHero())
                    {
                        var icon = FigureItemConfigCategory.Instance.GetUnitIcon(unitId);
                        if (icon > 0 && player.HasRecord(RecordType.HeroUnlock, unitId))
                            player.Profile.SetGotHeadIcon(icon);
                    }
                    break;
                case "lode":
                    // Clear is called on each value, so the Lodes collection keeps its keys while
                    // each entry is emptied.
                    foreach (var item in player.Lodes.Values)
                        item.Clear();
                    break;
                case "thrones":
                    player.Thrones.Clear();
                    break;
                case "trial":
                    // Rebuilds trial data through RefreshData rather than clearing it.
                    player.Trial.RefreshData(player);
                    break;
                case "powerchip":
                    // Chips are cleared before the engine attributes are refreshed, so the refresh
                    // no longer counts them.
                    player.PowerChip.Clear();
                    player.Role.CultivateData.RefreshEngineAttr();
                    player.AddExtraMessage((int)MessageType.RefreshCultivateData, MessageArg.MessPowerChip);
                    break;
                case "zodiac":
                    player.Zodiac.Clear();
                    player.Role.CultivateData.RefreshZodiacAttr();
                    player.AddExtraMessage((int)MessageType.RefreshCultivateData, MessageArg.MessZodiac);
                    break;
                case "heropicture":
                    foreach (var hero in UnitConfigCategory.Instance.GetAllHero())
                    {
                        // Charger units use the super picture record and every other unit type
                        // uses the normal one. Both the all-pictures record and that sub record
                        // are zeroed for each hero.
                        var subType = UnitConfigCategory.Instance.Get(hero).UnitType == UnitType.Charger ? RecordType.HeroPictureSuper : RecordType.HeroPictureNormal;
                        player.SetRecord(RecordType.HeroPictureAll, hero, 0);
                        player.SetRecord(subType, hero, 0);
                    }
                    player.Role.CultivateData.RefreshPictureAttr();
                    player.AddExtraMessage((int)MessageType.RefreshCultivateData, MessageArg.MessHeroPicture);
                    break;
                case "originaltar":
                    player.Role.OriginAltarInfo.Clear();
                    player.Role.CultivateData.RefreshOriginAltarAttr();
                    // After clearing, the altar is given the node that the map config returns for
                    // arguments 1 and 11.
                    var nodeKey = OriginAltarMapConfigCategory.Instance.GetMapNodeKey(1, 11);
                    player.Role.OriginAltarInfo.SetNode(nodeKey);
                    player.AddExtraMessage((int)MessageType.RefreshCultivateData, MessageArg.MessOriginAltar);
                    break;
                case "refreshengine":
                    // The crystal reset is given the highest engine level id, then the level drops
                    // to 0. The refresh and the message reuse the power chip argument.
                    player.Profile.ResetEngineCrystal(EngineLevelConfigCategory.Instance.MaxId);
                    player.Profile.EngineLevel = 0;
                    player.Role.CultivateData.RefreshEngineAttr();
                    player.AddExtraMessage((int)MessageType.RefreshCultivateData, MessageArg.MessPowerChip);
                    break;
                case "exercise":
                    // Every configured exercise reward and every exercise entry is marked false.
                    foreach (var item in ExerciseRewardConfigCategory.Instance.Values)
                        player.Profile.SetExerciseReward(item.Id, false);
                    foreach (var item in ExerciseDataConfigCategory.Instance.Values)
                        player.Profile.SetExercise(item.Id, false);
                    break;
                case "dailysign":
                    // The daily sign-in activity has its bonus and VIP bonus flags cleared for 1
                    // and its loop and daily counters zeroed. ProgValue is then set one past
                    // Times; for example, Times 5 gives ProgValue 6.
                    var sign = player.Role.GetActivity<ActivityDailySign>(ActivityType.DailySignIn);
                    Activity.BonusFlag.Clear(sign, 1);
                    Activity.VipBonusFlag.Clear(sign, 1);
                    sign.Loops = 0;
                    sign.DailyTimes = 0;
                    sign.ProgValue = sign.Times + 1;
                    break;
                case "draw":
                    // Slots 0 through 3 of the CantSeeAdv record are cleared one at a time, then
                    // the draw counters and the once-only and receipt records are reset.
                    player.SetRecord(RecordType.CantSeeAdv, 0, false);
                    player.SetRecord(RecordType.CantSeeAdv, 1, false);
                    player.SetRecord(RecordType.CantSeeAdv, 2, false);
                    player.SetRecord(RecordType.CantSeeAdv, 3, false);
                    player.SetRecord(RecordType.AllHeroSkinPage, false);
                    player.SetRecord(RecordType.CultivateFree, false);
                    player.DrawInfo.TotalNormalTimes = 0;
                    player.DrawInfo.TotalNormalDiamondTimes = 0;
                    player.DrawInfo.TotalNormalTokenTimes = 0;
                    player.DrawInfo.GuardNormalTimes = 0;
                    player.DrawInfo.OrangeSSSNormalTimes = 0;
                    player.DrawInfo.DimmingNormalTimes = 0;
                    player.SetRecord(RecordType.HeroOwnWeight, 0);
                    player.SetRecord(RecordType.HeroUpWeight, 0);
                    player.SetRecord(RecordType.DrawFreeTime, false);
                    player.SetRecord(RecordType.DrawReceipt, false);
                    player.SetRecord(RecordType.DrawReceiptLast, false);
                    player.DrawInfo.TotalRaceTimes = 0;
                    player.SetRecord(RecordType.HeroSSPOnce, false);
                    player.SetRecord(RecordType.HeroSpacialOnce, false);
                    player.SetRecord(RecordType.ActivityReceipt, 0);
                    player.SetRecord(RecordType.ActivityReceiptLast, 0);
                    break;
                case "castlepeakreset":
                    // "castlepeakreset" and "castlepeakclear" call the same shared Reset; only the
                    // second passes true.
                    CastlePeakSystem.Reset(SingleComponent<CastlePeakComponent>.Instance);
                    break;
                case "castlepeakclear":
                    CastlePeakSystem.Reset(SingleComponent<CastlePeakComponent>.Instance, true);
                    break;
                case "areatrain":
                    // The local PlayServiceComponent is reset first, then the unchanged args are
                    // sent to the area service, where ProcessArea resets its
                    // AreaPlayServiceComponent. The area reply becomes this command's result.
                    await PlayServiceSystem.ResetAsync(SingleComponent<PlayServiceComponent>.Instance, AreaTrainConfig.AreaTrainService);
                    return await SingleComponent<DebugComponent>.Instance.SendArea(AreaTrainConfig.AreaTrainService, "repair_data", args);
                case "areatrainrole":
                    // Unlike "areatrain", this clears only the calling player's camp info.
                    player.CastleTrainCampInfo.Clear();
                    break;
                case "areagodfall":
                    // Same two steps as "areatrain", applied to the god fall service.
                    await PlayServiceSystem.ResetAsync(SingleComponent<PlayServiceComponent>.Instance, AreaGodFallConfig.AreaGodFallService);
                    return await SingleComponent<DebugComponent>.Instance.SendArea(AreaGodFallConfig.AreaGodFallService, "repair_data", args);
                case "areagodfallrole":
                    player.Role.GodFallInfo.Clear();
                    break;
                case "horn":
                    // Acts on the shared GameWorld instance, not on this player.
                    GameWorldSystem.ClearPassTohne(GameWorld.I);
                    break;
                case "emblem":
                    // Each equipped emblem is first replaced with 0 on the unit holding it, and
                    // only then is the emblem collection cleared. This order means no unit still
                    // points at an emblem IID that is gone.
                    foreach (EmblemEns emblem in player.Role.Emblems.Values)
                    {
                        if (emblem.IsEquip)
                            player.Role.GetUnit(emblem.Equiper).ReplaceEmblem(emblem.IID, 0);
                    }
                    player.Role.Emblems.Clear();
                    break;
                case "homeguard":
                    // Levels and endless reward go back to 0, battle count to 5, and slots to a
                    // new empty DData.
                    player.HomeGuardInfo.Level = 0;
                    player.HomeGuardInfo.EndlessLevel = 0;
                    player.HomeGuardInfo.BattleNum = 5;
                    player.HomeGuardInfo.Slots = new DData();
                    player.HomeGuardInfo.EndlessReward = 0;
                    foreach (var item in HomeGuardLevelConfigCategory.Instance.Values)
                    {
                        // For every level config and every reward index below the HomeGuardReward
                        // length, only rewards that CheckReward reports as set are turned off.
                        for (int i = 0; i < CommonConfig.HomeGuardReward.Length; i++)
                            if (player.HomeGuardInfo.CheckReward(item.Id, i))
                                player.HomeGuardInfo.SetReward(item.Id, i, false);
                    }
                    // A null list is skipped. Otherwise every existing home guard special unit is
                    // removed by IID before the new ones are added.
                    var list = player.SpecialUnit.GetUnitEnsList(UnitEnsType.HomeGuard);
                    if (list != null)
                    {
                        foreach (var item in list)
                            player.RemoveSpecialUnit(item.IID, "家园守卫");
                    }
                    // A new home guard unit is added for each hero config marked IsStar.
                    // AddSpecialUnit writes the new id into ensId through ref.
                    foreach (var heroConfig in HomeGuardHeroConfigCategory.Instance.Values)
                    {
                        if (heroConfig.IsStar)
                        {
                            long ensId = 0;
                            player.AddSpecialUnit(ref ensId, heroConfig.Unit, "家园守卫", (int)UnitEnsType.HomeGuard, 1, 3);
                            var unit = player.GetUnit(ensId);
                            // Level is forced to 1 only when the unit was found and has the
                            // HomeGuard type.
                            if (unit != null && unit.Type == (int)UnitEnsType.HomeGuard)
                                unit.Level = 1;
                        }
                    }
                    break;
                case "trialtower":
                    // Both tower levels are set to 100 before OnDaily runs. The player's entries
                    // are then deleted from the rate and floor rankings.
                    player.TrialTowerInfo.SingleLevel = 100;
                    player.TrialTowerInfo.AllLevel = 100;
                    player.TrialTowerInfo.OnDaily();
                    await Api.Rank.DeleteAsync((int)RankType.TrialTowerRankRate, player.Guid, 0);
                    await Api.Rank.DeleteAsync((int)RankType.TrialTowerRankFloor, player.Guid, 0);
                    break;
                case "cacheDay":
                    Log.Info("关卡停留天数重置"); 
                    // Passes true to UpdateBattleLevelCache, which the log line ties to resetting
                    // stage stay days.
                    player.Role.UpdateBattleLevelCache(true);
                    break;
                case "themeBoss":
                    Log.Info("活动Boss重置");
                    // Forwarded to the zone; ProcessZone resets the zone theme for the "id"
                    // argument.
                    return await SendZone(args);
                case "themeBossDamage":
                    Log.Info("活动Boss伤害增加");
                    // Finds the theme boss handler by the "id" argument and adds the "damage"
                    // argument for this player's role. The handler's response is returned.
                    return await SingleComponent<ThemeComponent>.Instance.GetHandler<Theme_ThemeBoss>(args.QueryInt("id"))
                        .AddDamageAsync(player.Role, args.QueryLong("damage"));
                case "cleargift":
                    player.Role.GiftPacks.Clear();
                    break;
                case "firstcharge":
                    player.SetRecord(RecordType.ChargeFirst, false);
                    break;
                case "zonedan":
                // All four zone modules fall through to SendZone, and each has its own branch in
                // ProcessZone.
                case "zonecup":
                case "zonegod":
                case "zonevoidclash":
                    return await SendZone(args);
                case "heropoetry":
                    player.Role.HeroPoetryInfo.Clear();
                    break;
                case "fish":
                    // Fishing info and fish are cleared, free bait is zeroed, and balance time is
                    // set to the start of the current game day. Every fish reward is then cleared,
                    // both fishing attribute sets are refreshed, and the daily fishing task is
                    // zeroed.
                    player.FishingInfo.Clear();
                    player.Fishs.Clear();
                    player.FishingInfo.FreeBait = 0;
                    player.FishingInfo.BalanceTime = DateMgr.Game.GetDayStartTime();
                    foreach (var item in FishConfigCategory.Instance.Values)
                        player.SetRecord(RecordType.FishReward, item.Id, false);
                    player.Role.CultivateData.RefreshFishRodAttr();
                    player.Role.CultivateData.RefreshFishsAttr();
                    player.Role.SetTaskRecord(RoleTaskType.DailyFishFinish, 0);
                    break;
                case "title":
                    player.Figure.TitleLevel = 0;
                    var maxTitleLevel = TitleLevelTaskConfigCategory.Instance.MaxId;
                    // Runs from 1 to MaxId inclusive; for example, MaxId 10 clears bonus flags for
                    // levels 1 through 10.
                    for (var i = 1; i <= maxTitleLevel; i++)
                    {
                        player.Profile.SetTitleTaskBonused(i, false);
                    }
                    break;
                case "nationalday":
                    var activity = player.Role.GetThemeByType(ThemeType.NationalDay) as ThemePresent;
                    // If the theme is missing or is not a ThemePresent, the "as" cast gives null
                    // and the command still returns success.
                    if (activity == null)
                        break;
                    activity.ClearBonused();
                    break;
                case "resonance":
                    // All three formation resonance unlocks are turned off before resonance data
                    // is cleared.
                    player.SetUnlock(UnlockType.中阵型共鸣, false);
                    player.SetUnlock(UnlockType.后阵型共鸣, false);
                    player.SetUnlock(UnlockType.前阵型共鸣, false);
                    player.ResonanceInfo.Clear();
                    break;
                case "maze":
                    // The maze team is dropped and rebuilt from the PVE team before maze data is
                    // refreshed.
                    player.Role.Teams.Drop(TeamType.RoundGardenPlayer);
                    player.Role.Teams.CopyFromPve(TeamType.RoundGardenPlayer);
                    await player.MazeInfo.RefreshData(player);
                    break;
                case "collectionstele":
                    player.CollectionStele.Clear();
                    player.Role.CultivateData.RefreshCollectSteleAttr();
                    break;
                case "herospirit":
                    {
                        var shop = player.Shops.Get(ShopType.HeroSpirit);
                        // Shop goods are refreshed only when the player has that shop.
                        if (shop != null)
                            shop.RefreshShopGood();
                        player.HeroSpiritInfo.ResetTime = 0;
                        player.HeroSpiritInfo.MaxAchieve = 0;
                        // Chapters run from 1 to MaxChapter inclusive.
                        for (int i = 1; i <= HeroSpiritConfigCategory.Instance.MaxChapter; i++) //重置精神图鉴商店刷新
                        {
                            player.HeroSpiritInfo.SetChapterResetTime(i, 0);
                        }
                    }
                    break;
                case "herospiritfull":
                    {
                        // Raises every enabled hero spirit entry in the current plan to its
                        // configured star, marks it active, and records the items that would have
                        // been spent as plan item use.
                        var c = player.HeroSpiritContainer;
                        var plan = player.HeroSpiritInfo.Plan;
                        var datas = HeroSpiritConfigCategory.Instance.GetAll();
                        for (int i = 0; i < datas.Length; i++)
                        {
                            var now = datas[i];
                            if (now.Disable)
                                continue;
                            var ensId = HeroSpiritEns.GetEnsId(plan, now.Id);
                            // An existing entity is reused. A new one is created from the UID of
                            // ensId and starts from whatever Star and IsActive it holds.
                            var old = c.Get(ensId);
                            int useNum = 0;
                            if (old == null)
                            {
                                old = c.New(RadixHelper.UID(ensId));
                            }
                            if (now.IsSkill())
                            {
                                var skillConfig = HeroSpiritSkillConfigCategory.Instance.Get(now.Chapter);
                                // Skill entries sum Needs[k] for each star from the stored star up
                                // to one below the target. A missing config or a short Needs array
                                // adds 0 for that star. For example, stored star 1, target 3 and
                                // Needs [5,10,20] charge 10+20=30 skill points.
                                for (int k = old.Star; k < now.Star; k++)
                                {
                                    var cost = skillConfig != null && skillConfig.Needs.Length > k ? skillConfig.Needs[k] : 0;
                                    useNum += cost;
                                }
                                player.HeroSpiritInfo.AddPlanItemUse(plan, ItemFixedId.SkillPoint, useNum);
                            }
                            else
                            {
                                // Other entries charge one unit per missing star, plus one more
                                // when the entry was not yet active, and charge that amount for
                                // each item in Needs. For example, stored star 2, inactive, target
                                // 5 charges 4 of each item.
                                useNum = now.Star - old.Star;
                                if (!old.IsActive)
                                    useNum++;
                                for (int k = 0; k < now.Needs.Length; k++)
                                {
                                    player.HeroSpiritInfo.AddPlanItemUse(plan, now.Needs[k], useNum);
                                }
                            }
                            // After the charge is recorded, the entity is set active and to the
                            // target star, and then refreshed.
                            old.IsActive = true;
                            old.Star = now.Star;
                            old.AfterEnsRefresh(null, true);
                        }
                        // The attribute refresh and the client message run once, after all entries
                        // are updated.
                        player.Role.CultivateData.RefreshHeroSpirit();
                        player.AddExtraMessage((int)MessageType.RefreshCultivateData, MessageArg.MessHeroSpirit);
                    }
                    break;
                case "herospiritfullitem":
                    {
                        var datas = HeroSpiritConfigCategory.Instance.GetAll();
                        // The HashSet keeps each item id once, even when several entries need the
                        // same item, so each item is given a single time.
                        HashSet<int> danIds = new HashSet<int>();
                        for (int i = 0; i < datas.Length; i++)
                        {
                            var now = datas[i];
                            if (!now.IsSkill() && !now.Disable)
                            {
                                //给这些丹药
                                for (int k = 0; k < now.Needs.Length; k++)
                                {
                                    danIds.Add(now.Needs[k]);
                                }
                            }
                        }
                        // A missing or zero "num" still gives 1 of each item.
                        var num = Math.Max(1, args.QueryInt("num"));
                        foreach (var dan in danIds)
                        {
                            player.GiveBonus(dan, num, "GM");
                        }
                    }
                    break;
                case "charge2"://充值ID2
                    {
                        // Any day value of 0 or less falls back to 128.
                        int day = args.QueryInt("num");
                        if (day <= 0)
                            day = 128;
                        player.Role.RefreshDailyChargeBuff2(day);
                    }
                    break;
                case "tohno":
                    break;
                case "areagodfalllocal":
                    break;
                default:
                    // Unknown modules are only logged, and Handle still returns success after the
                    // switch.
                    Log.Error("Not support data repair of " + args.QueryString("module"));
                    break;
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Collection group levels and attribute bonuses are reset first, then skill data, collect
        /// value and collections. Player attributes are fixed before the two collection refreshes
        /// and the client message.
        /// </summary>
        private void ClearCollection(Player player)
        {
            foreach (var groupId in CollectionGroupConfigCategory.Instance.Keys)
                player.Profile.SetCollectionGroupLevel(groupId, 0);
            foreach (var targetId in CollectValueAttrConfigCategory.Instance.Keys)
                player.Profile.ResetCollectAttrBonus(targetId);
            player.Profile.CollectionSkillsData = new DData();
            player.Profile.CollectValue = 0;
            player.Collections.Clear();

            player.FixPlayerAttrs();

            player.Role.CultivateData.RefreshCollectAttr();
            player.Role.CultivateData.RefreshCollectValueAttr();
            player.AddExtraMessage((int)MessageType.RefreshCultivateData, MessageArg.MessCollectInfo);
        }

        /// <summary>
        /// VIP level is set to None and attributes are fixed before the adventure activity is
        /// cleared and VIP attributes are refreshed.
        /// </summary>
        private void ClearAdventure(Player player)
        {
            player.Role.SetVipLevel(VipType.None);
            player.FixPlayerAttrs();
            player.Role.GetActivity(ActivityType.Adventure).Clear();

            player.Role.CultivateData.RefreshVIPAttr();
            player.AddExtraMessage((int)MessageType.RefreshCultivateData, MessageArg.MessVipInfo);
        }

        /// <summary>
        /// Wraps FixPlayerAttrs for the "playerattr" module.
        /// </summary>
        private void ReCalcPlayerAttrs(Player player)
        {
            player.FixPlayerAttrs();
        }

        /// <summary>
        /// Resets the whole ladder in this order: unload the component, drop the ladder ranking,
        /// delete both Redis hashes, and then run Init. Because Init comes after the deletions, it
        /// starts with the old rank and hash data already gone. The caller's ladder info is then
        /// cleared and reloaded from the new state.
        /// </summary>
        private async ETTask ResetLadder(Player player)
        {
            await LadderComponentSystem.Unload(LadderComponent.Instance);
            await Api.Rank.DropAsync((int)RankType.Ladder);
            await Redis.COMMON.RemoveKeyAsync(LadderComponent.Instance.HASH_KEY);
            await Redis.COMMON.RemoveKeyAsync(LadderComponent.Instance.TEAM_HASH_KEY);
            await LadderComponentSystem.Init(LadderComponent.Instance);
            // Reads the team hash back after Init and writes its contents to the log.
            Log.Error((await Redis.COMMON.LoadDDataAsync(LadderComponent.Instance.TEAM_HASH_KEY)).ToString());
            player.Role.LadderInfo.Clear();
            await RoleSystem.LoadLadder(player);
        }

        /// <summary>
        /// Adds no handling of its own and defers to the base command.
        /// </summary>
        public override ETTask<DData> ProcessDist(DData args)
        {
            return base.ProcessDist(args);
        }

        /// <summary>
        /// Runs on the zone side for modules sent through SendZone. "themeBoss" and "zonevoidclash"
        /// both reset the zone theme for the "id" argument. Unsupported modules return an error
        /// here, unlike Handle.
        /// </summary>
        public override async ETTask<DData> ProcessZone(DData args)
        {
            string module = args.QueryString("module");
            switch (module)
            {
                case "zonedan":
                    ZoneDanComponentSystem.Reset(SingleComponent<ZoneDanComponent>.Instance);
                    break;
                case "zonecup":
                    // Only the cup reset is awaited, since it is the one asynchronous Reset here.
                    await ZoneCupComponentSystem.Reset(SingleComponent<ZoneCupComponent>.Instance);
                    break;
                case "zonegod":
                    ZoneGodRegionComponentSystem.Reset(SingleComponent<ZoneGodRegionComponent>.Instance);
                    break;
                case "themeBoss":
                    ZoneThemeComponentSystem.Reset(SingleComponent<ZoneThemeComponent>.Instance, args.QueryInt("id"));
                    break;
                case "zonevoidclash":
                    ZoneThemeComponentSystem.Reset(SingleComponent<ZoneThemeComponent>.Instance, args.QueryInt("id"));
                    break;
                default:
                    return ResponseUtil.CommonError($"未支持{module}");
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Runs on the area side for the two area modules, resetting the named service in
        /// AreaPlayServiceComponent rather than in the local PlayServiceComponent that Handle
        /// reset. Other modules return an error.
        /// </summary>
        public override async ETTask<DData> ProcessArea(PlayServiceConfig service, DData args)
        {
            string module = args.QueryString("module");
            switch (module)
            {
                case "areatrain":
                    await PlayServiceSystem.ResetAsync(SingleComponent<AreaPlayServiceComponent>.Instance, AreaTrainConfig.AreaTrainService);
                    break;
                case "areagodfall":
                    await PlayServiceSystem.ResetAsync(SingleComponent<AreaPlayServiceComponent>.Instance, AreaGodFallConfig.AreaGodFallService);
                    break;
                default:
                    return ResponseUtil.CommonError($"未支持{module}");
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Sends the unchanged args under the command name "repair_data", so the zone side routes
        /// on the same module value in ProcessZone.
        /// </summary>
        private ETTask<DData> SendZone(DData args)
        {
            return SingleComponent<DebugComponent>.Instance.SendZone("repair_data", args);
        }
    }
}
