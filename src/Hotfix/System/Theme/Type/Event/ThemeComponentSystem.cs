/*
 * Handles client commands for several seasonal theme activities: wish reward selection, the
 * dodge-ball and paper-kite mini games, prize draws, house tasks, VIP reward claims, and a market
 * draw and exchange. Each command looks up the role's theme instance by the "id" argument. Most
 * then call a Check... validator that returns an error key or null, and only then change theme
 * state, spend items or grant items. The mini games use two steps: START stores a new Seed, and
 * BALANCE settles a result only if the client sends that seed back, then zeroes it, so each start
 * can be settled only once. The draw helpers share one flow: spend tokens, grant fixed extras,
 * roll weighted prizes with a guarantee every 200 draws, and update the rank.
 */
using System;
using System.Linq;
using ETModel;
using ETHotfixExtensions;

namespace ETHotfix
{
    public static partial class ThemeComponentSystem
    {
        #region 雪夜许愿

        /// <summary>
        /// Toggles whether a wish reward is selected. A selected item can always be deselected. An
        /// unselected item is selected only if its config has no lock.
        /// </summary>
        public static async ETTask<DData> CMD_ICESNOW_WISH_SELECT(this ThemeComponent self, Role role, DData args)
        {
            int itemNo = args.QueryInt("item");
            var theme = role
                .GetTheme<IceSnowWish>(args.QueryInt("id"));
            // The config is looked up before validation, so an unknown item number fails with
            // "Data_Error" before CheckIceSnowWish runs.
            var config = theme.GetCategory().Get(itemNo);
            if (config == null)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            var err = CheckIceSnowWish(self, role, theme, itemNo);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            // Deselecting skips the lock check, so a locked item that is already selected can
            // still be cleared.
            if (theme.CheckBonusSelect(itemNo))
            {
                theme.SetBonusSelect(itemNo, false);
            }
            else
            {
                // Two wish config types carry HasLock. Any other config type is selected without
                // condition.
                if (config is IceSnowWishConfig wishConfig)
                {
                    if (!wishConfig.HasLock)
                    {
                        theme.SetBonusSelect(itemNo, true);
                    }
                }
                else if (config is HalloweenWishConfig halloweenConfig)
                {
                    if (!halloweenConfig.HasLock)
                    {
                        theme.SetBonusSelect(itemNo, true);
                    }
                }
                else
                {
                    theme.SetBonusSelect(itemNo, true);
                }
            }
            return ResponseUtil.Success;
        }

        #endregion

        #region 除妖
        #region 新手
        /// <summary>
        /// Starts a dodge-ball run. It validates the start, counts the play if the tutorial is
        /// finished, then records a fresh Seed and the chosen hero index for BALANCE.
        /// </summary>
        public static async ETTask<DData> CMD_ICESNOW_DODGEBALL_START(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<DodgeBall>(args.QueryInt("id"));
            var unitNo = args.QueryInt("no");
            var err = CheckDodgeBallStart(self, role, theme, unitNo);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            if (PlayerProfileSystem.GetTutorialFinish(role.Profile, "DodgeBall"))
            {
                theme.JoinTimes++;
                theme.TotalTimes++;
            }
            else
            {
                // A run before the tutorial is finished sets TotalTimes to 0. BALANCE then accepts
                // the result but records no score.
                theme.TotalTimes = 0;
            }
            // The seed acts as a one-time ticket. BALANCE must receive this exact value, and it
            // clears the value once used.
            theme.Seed = IdGenerater.GenerateId();
            theme.UnitNo = unitNo;
            return ResponseUtil.Success;
        }


        /// <summary>
        /// Settles a dodge-ball run. It checks that the seed matches, then checks the reported
        /// invincibility time, the pickups against score and hits against hp, and the time before
        /// it adds scores and updates the rank.
        /// </summary>
        public static async ETTask<DData> CMD_ICESNOW_DODGEBALL_BALANCE(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<DodgeBall>(args.QueryInt("id"));
            if (theme == null || theme.IsExpired())
            {
                return ResponseUtil.CommonError("Activity_Over");
            }
            var seed = args.QueryLong("seed");
            // Rejecting a seed of 0 or less also rejects replays, because a settled run leaves
            // theme.Seed at 0.
            if (seed <= 0 || seed != theme.Seed)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            // A stored hero index past the end of DodgeBallHero falls back to index 0. For
            // example, with three heroes and UnitNo 5, hero 0 is used.
            var unitNo = CommonConfig.DodgeBallHero.Length > theme.UnitNo ? theme.UnitNo : 0;
            var unitId = CommonConfig.DodgeBallHero[unitNo];
            var unitData = SingleComponent<ThemeComponent>.Instance.GetDodgeUnitData(unitId);
            if (unitData == null)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            // The seed is cleared before the tutorial check, so a tutorial run also uses up its
            // ticket.
            theme.Seed = 0;
            if (theme.TotalTimes <= 0)
            {
                return ResponseUtil.Success;
            }
            var std = CommonConfig.DodgeBallStdData;
            var score = args.QueryInt("score");
            // Max hp is the standard value times the hero factor, truncated. For example, 3 × 1.5
            // = 4.5 becomes 4, and an IceSnow VIP adds 1 to make 5.
            var hp = (int)(std[0] * unitData[0]);
            if (role.GetThemeByType(ThemeType.IceSnowVip)?.IsVip ?? false)
            {
                hp++;
            }
            var totalInvincible = args.QueryFloat("totalInvincible");

            // 总无敌时间校验：hp+2 秒宽限。
            // 客户端计时存在帧偏差，只有当总无敌时间远超理论上限时才视为作弊。
            // 例：hp=5 时理论上限 7 秒，多拿 2 个复活也是 9 秒，不会误判为作弊
            if (totalInvincible > hp * 1f + 2f)
            {
                role.LogError($"DodgeBall 总无敌时间太长，疑似作弊: {totalInvincible} 秒 积分: {score}");
                return ResponseUtil.CommonError("Data_Error");
            }
            // nums is a flat list of (itemNo, count) pairs. Item 1 counts hits taken, and items 2
            // and 3 add their gift's score for each pickup.
            var nums = args.QueryIntArray("nums", false);
            var score2 = 0;
            var hp2 = 0;
            for (var i = 0; i < nums.Length; i += 2)
            {
                // In an odd-length list, the unpaired last element is ignored instead of being
                // read past the end.
                if (i == nums.Length - 1)
                {
                    break;
                }
                var itemNo = nums[i];
                var itemNum = nums[i + 1];
                switch (itemNo)
                {
                    case 1:
                        hp2 += itemNum;
                        break;
                    case 2:
                        score2 += (int)CommonConfig.DodgeBallGift1[0] * itemNum;
                        break;
                    case 3:
                        score2 += (int)CommonConfig.DodgeBallGift2[0] * itemNum;
                        break;
                    default:
                        break;
                }
            }
            // The claimed score may not exceed what the pickups can explain, and hits may not
            // exceed hp. For example, if Gift1[0] is 10, two gift-1 pickups allow at most 20
            // points, so a claim of 25 is rejected.
            if (score2 < score || hp2 > hp)
            {
                role.LogError($"DodgeBall 疑似作弊: 积分: {score}|{score2}  实际扣除血量: {hp2}");
                return ResponseUtil.CommonError("Data_Error");
            }
            // Time is checked only after the score checks pass, and a negative time is rejected.
            var time = args.QueryFloat("time");
            if (time < 0)
            {
                role.LogError($"DodgeBall 存在负值参数，疑似作弊: time={time}");
                return ResponseUtil.CommonError("Data_Error");
            }
            // Daily and total scores grow on every settled run. MaxScore changes only when this
            // run beats it.
            theme.DailyScore += score;
            theme.TotalScore += score;
            if (score > theme.MaxScore)
            {
                theme.MaxScore = score;
            }
            // Packs the score into the upper digits and a time tiebreak into the lower four. Time
            // is counted in tenths of a second, capped at 9999, and subtracted, so a faster run
            // ranks higher at equal score. For example, score 120 and time 35.4 give 1200000 +
            // (9999 − 354) = 1209645.
            var rankScore = score * 10000 + (9999 - Math.Min(9999, (int)(time * 10)));
            // The leaderboard is updated only when the packed score beats the role's previous best
            // packed score.
            if (rankScore > theme.MaxRankScore)
            {
                theme.MaxRankScore = rankScore;
                self.TryInsertRank(role, theme, rankScore);
            }
            // 活动进度
            role.AddThemeProg(82, 1);
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Buys extra dodge-ball plays at a fixed 50 diamonds each. For example, num 3 costs 150
        /// diamonds and adds 3 to BuyTimes.
        /// </summary>
        public static async ETTask<DData> CMD_ICESNOW_DODGEBALL_BUY(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<DodgeBall>(args.QueryInt("id"));
            var num = args.QueryInt("num");
            var err = self.CheckDodgeBallBuy(role, theme, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            var config = theme.GetConfig();
            var cost = num * 50;
            RoleExtension.UseDiamond(role, cost, config.Name);
            theme.BuyTimes += num;
            return ResponseUtil.Success;
        }
        #endregion

        #region 雪夜抽奖

        /// <summary>
        /// Runs IceSnow draws from the pool the role last chose. It returns the exported rewards,
        /// or "Data_Error" if the theme config has no draw table.
        /// </summary>
        public static async ETTask<DData> CMD_ICESNOW_DRAW(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<IceSnowDraw>(args.QueryInt("id"));
            var num = args.QueryInt("num");
            // num is checked to be positive before CheckIceSnowDraw, so zero or negative counts
            // never reach the item cost.
            if (num <= 0)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            var err = self.CheckIceSnowDraw(role, theme, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            var result = self.DoIceSnowDraw(role, theme, num, theme.DrawPool);
            if (!result.Item2)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            return result.Item1;
        }

        /// <summary>
        /// Chooses which draw pool later draws use. The pool must be a key in the theme's configs.
        /// </summary>
        public static async ETTask<DData> CMD_ICESNOW_DRAW_CHANGE(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<IceSnowDraw>(args.QueryInt("id"));
            if (theme == null || theme.IsExpired())
            {
                return ResponseUtil.CommonError("Activity_Over");
            }
            var pool = args.QueryInt("pool");
            if (!theme.GetConfigs().ContainsKey(pool))
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            theme.DrawPool = pool;
            return ResponseUtil.Success;
        }
        #endregion

        #region 雪夜小屋
        /// <summary>
        /// Replaces one diamond task with a random task and resets that task's progress. Validation
        /// runs against the shared ThemeComponent instance, not against self.
        /// </summary>
        public static async ETTask<DData> CMD_ICESNOW_HOUSE_REFRESH(this ThemeComponent self, Role role, DData args)
        {
            int taskNo = args.QueryInt("task");
            var theme = role.GetTheme<IceSnowHouse>(args.QueryInt("id"));
            var err = CheckIceSnowHouseTaskRefresh(SingleComponent<ThemeComponent>.Instance, role, theme, taskNo);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            var task = theme.GetRandomTask(taskNo);
            // GetRandomTask returns a pair that is stored as the task's flag. The progress is
            // cleared after it, so the new task starts from zero.
            IceSnowHouse.DiamondTaskFlag.Set(theme, task.Item1, task.Item2);
            theme.ClearDiamondTaskProg(taskNo);
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Claims the diamonds stored in the house box. The amount is granted first, then ProgValue
        /// counts the claim, and Diamond is reset to 0 so the same diamonds cannot be claimed
        /// twice.
        /// </summary>
        public static async ETTask<DData> CMD_ICESNOW_HOUSE_BOX(this ThemeComponent self, Role role, DData args)
        {
            var theme = role.GetTheme<IceSnowHouse>(args.QueryInt("id"));
            var err = CheckIceSnowHouseReceive(SingleComponent<ThemeComponent>.Instance, role, theme);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            var config = theme.GetConfig();
            role.GiveBonus(ItemFixedId.Diamond, theme.Diamond, config.Name);
            theme.ProgValue += 1;
            theme.Diamond = 0;
            return ResponseUtil.Success;
        }

        #endregion

        #region 雪夜VIP
        /// <summary>
        /// Grants ProgValue units of the first bonus item from config (0, 0), then resets ProgValue
        /// to 0. A value of 0 or less is refused with a dedicated error key.
        /// </summary>
        public static async ETTask<DData> CMD_ICESNOW_VIP_REC(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<IceSnowVip>(args.QueryInt("id"));
            if (theme == null || theme.IsExpired())
            {
                return ResponseUtil.CommonError("Activity_Over");
            }
            if (theme.ProgValue <= 0)
            {
                return ResponseUtil.CommonError("Theme_IceSnow_Vip_Empty");
            }
            var config = theme.GetConfig().GetCategory2<ThemeConfigCategory>().GetConfig(0, 0);
            role.GiveBonus(config.GetFirstBonus().ClassId, theme.ProgValue, theme.GetConfig().Name);
            theme.ProgValue = 0;
            return ResponseUtil.Success;
        }
        #endregion
        #endregion


        #region 流光抽奖


        /// <summary>
        /// Performs num draws. It spends num draw tokens, grants fixed extra items, updates three
        /// progress counters, rolls each prize from the pool's weights, and submits ProgValue2 to
        /// the rank. It returns (null, false) without spending anything if the draw table is
        /// missing.
        /// </summary>
        private static (DData, bool) DoIceSnowDraw(this ThemeComponent self, Role role, IceSnowDraw theme, int num, int pool = 0, int scoreValue = 1)
        {
            var config = theme.GetConfig();
            var drawCategory = config.GetCategory3<ThemeDrawPropConfigCategory>();
            if (drawCategory == null)
            {
                return (null, false);
            }
            role.CostItem(config.GetItem(), num, config.Name, true);
            var items = config.GetItems();
            // Fixed extras go in step with num. For each index present in both arrays with a
            // positive amount, items[i] is granted amount × num times. For example, with extras
            // [0, 2] and num 5, items[1] gives 10 and items[0] gives nothing.
            for (int i = 0, len = Math.Min(items.Length, CommonConfig.IceSnowDrawExtraItems.Length); i < len; i++)
            {
                if (CommonConfig.IceSnowDrawExtraItems[i] > 0)
                {
                    role.GiveBonus(items[i], CommonConfig.IceSnowDrawExtraItems[i] * num, config.Name);
                }
            }
            // The extras granted just above are exported into the result first. Each rolled prize
            // is then added to the result under its own key.
            var extraRewards = role.ExportBonus();
            theme.ProgValue += num;
            theme.ProgValue2 += num * scoreValue;
            theme.ProgValue3 += num;
            // A pool of 0 falls back to the theme's own ID as the pool key.
            pool = pool > 0 ? pool : theme.ID;
            var configs = drawCategory.GetConfigs(pool);
            var weights = drawCategory.GetWeights(pool);
            // DrawCount acts as a pity counter. Below 200, the index is rolled by weight. When the
            // counter reaches 200, the index stays 0, which forces the index-0 prize. Any index-0
            // result, rolled or forced, resets the counter. For example, after 199 draws without
            // index 0, the 200th draw is index 0.
            for (int i = 0; i < num; i++)
            {
                theme.DrawCount++;
                var index = 0;
                if (theme.DrawCount < 200)
                {
                    index = RandomX.I.Select(weights);
                }
                if (index == 0)
                {
                    theme.DrawCount = 0;
                }
                var itemConfig = configs[index];
                role.GiveBonus(itemConfig.ItemId, itemConfig.Num, config.Name, 1);
                if (itemConfig.IsBroadcast)
                {
                    role.Player.Horn(HornType.IceSnowDraw, role.Name, itemConfig.ItemId, itemConfig.Num);
                }
                // A new generated id keys each prize entry, so repeated prizes in one batch do not
                // overwrite each other in extraRewards.
                var uid = IdGenerater.GenerateId();
                extraRewards.Add(uid.UID(), RewardInfo.Create(uid, itemConfig.ItemId, itemConfig.Num).Export());
            }
            role.AddDailyRecord(1022, num);
            var time = config.GetStepTime(theme);
            // The rank entry uses the accumulated ProgValue2 with the step time from the config.
            self.TryInsertRank(role, theme, theme.ProgValue2 * scoreValue, time);
            return (extraRewards, true);
        }

        #endregion

        #region 舞狮寻春

        /// <summary>
        /// Works like the IceSnow VIP claim for the SpringOuting VIP theme, and it reuses the same
        /// empty-reward error key.
        /// </summary>
        public static async ETTask<DData> CMD_SPRINGOUTING_VIP_REC(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<SpringOutingVip>(args.QueryInt("id"));
            if (theme == null || theme.IsExpired())
            {
                return ResponseUtil.CommonError("Activity_Over");
            }
            if (theme.ProgValue <= 0)
            {
                return ResponseUtil.CommonError("Theme_IceSnow_Vip_Empty");
            }
            var config = theme.GetConfig().GetCategory2<ThemeConfigCategory>().GetConfig(0, 0);
            role.GiveBonus(config.GetFirstBonus().ClassId, theme.ProgValue, theme.GetConfig().Name);

            theme.ProgValue = 0;
            return ResponseUtil.Success;
        }
        #region 奇妙宝箱
        /// <summary>
        /// Runs SpringOuting draws from the chosen pool. num is checked to be positive before the
        /// theme-specific validation.
        /// </summary>
        public static async ETTask<DData> CMD_SPRINGOUTING_DRAW(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<SpringOutingDraw>(args.QueryInt("id"));
            var num = args.QueryInt("num");
            if (num <= 0)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            var err = self.CheckSpringOutingDraw(role, theme, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            var result = self.DoSpringOutingDraw(role, theme, num, theme.DrawPool);
            if (!result.Item2)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            return result.Item1;
        }

        /// <summary>
        /// Follows the same flow as DoIceSnowDraw, including the pity counter at 200 and the pool
        /// fallback. Only the extras table, the broadcast horn type and the daily record key
        /// differ.
        /// </summary>
        private static (DData, bool) DoSpringOutingDraw(this ThemeComponent self, Role role, SpringOutingDraw theme, int num, int pool = 0, int scoreValue = 1)
        {
            var config = theme.GetConfig();
            var drawCategory = config.GetCategory3<ThemeDrawPropConfigCategory>();
            if (drawCategory == null)
            {
                return (null, false);
            }
            role.CostItem(config.GetItem(), num, config.Name, true);
            var items = config.GetItems();
            for (int i = 0, len = Math.Min(items.Length, CommonConfig.SpringOutingDrawExtraItems.Length); i < len; i++)
            {
                if (CommonConfig.SpringOutingDrawExtraItems[i] > 0)
                {
                    role.GiveBonus(items[i], CommonConfig.SpringOutingDrawExtraItems[i] * num, config.Name);
                }
            }
            var extraRewards = role.ExportBonus();
            theme.ProgValue += num;
            theme.ProgValue2 += num * scoreValue;
            theme.ProgValue3 += num;
            pool = pool > 0 ? pool : theme.ID;
            var configs = drawCategory.GetConfigs(pool);
            var weights = drawCategory.GetWeights(pool);
            for (int i = 0; i < num; i++)
            {
                theme.DrawCount++;
                var index = 0;
                if (theme.DrawCount < 200)
                {
                    index = RandomX.I.Select(weights);
                }
                if (index == 0)
                {
                    theme.DrawCount = 0;
                }
                var itemConfig = configs[index];
                role.GiveBonus(itemConfig.ItemId, itemConfig.Num, config.Name, 1);
                if (itemConfig.IsBroadcast)
                {
                    role.Player.Horn(HornType.SpringOutingDraw, role.Name, itemConfig.ItemId, itemConfig.Num);
                }
                var uid = IdGenerater.GenerateId();
                extraRewards.Add(uid.UID(), RewardInfo.Create(uid, itemConfig.ItemId, itemConfig.Num).Export());
            }
            role.AddDailyRecord(1027, num);
            var time = config.GetStepTime(theme);
            self.TryInsertRank(role, theme, theme.ProgValue2 * scoreValue, time);
            return (extraRewards, true);
        }

        /// <summary>
        /// Chooses the SpringOuting draw pool. The pool must exist in the theme configs.
        /// </summary>
        public static async ETTask<DData> CMD_SPRINGOUTING_DRAW_CHANGE(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<SpringOutingDraw>(args.QueryInt("id"));
            if (theme == null || theme.IsExpired())
            {
                return ResponseUtil.CommonError("Activity_Over");
            }
            var pool = args.QueryInt("pool");
            if (!theme.GetConfigs().ContainsKey(pool))
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            theme.DrawPool = pool;
            return ResponseUtil.Success;
        }
        #endregion

        #region 新愿想号
        //新愿想号 挑选奖励
        public static async ETTask<DData> CMD_SPRINGOUTING_WISH_SELECT(this ThemeComponent self, Role role, DData args)
        {
            // The config is looked up before validation, so an unknown item fails with
            // "Data_Error". Deselecting is always allowed, and selecting requires the
            // SpringOutingWishConfig to have no lock.
            int itemNo = args.QueryInt("item");
            var theme = role.GetTheme<SpringOutingWish>(args.QueryInt("id"));
            var config = theme.GetCategory().Get(itemNo);
            if (config == null)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            var err = CheckSpringOutingWish(self, role, theme, itemNo);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            if (theme.CheckBonusSelect(itemNo))
            {
                theme.SetBonusSelect(itemNo, false);
            }
            else if (!(config as SpringOutingWishConfig).HasLock)
            {
                theme.SetBonusSelect(itemNo, true);
            }
            return ResponseUtil.Success;
        }
        #endregion

        #region 纸鸢回忆录

        /// <summary>
        /// Starts a paper-kite run the same way the dodge-ball start does, without a hero choice.
        /// An unfinished tutorial sets TotalTimes to 0 so the result is not scored.
        /// </summary>
        public static async ETTask<DData> CMD_SPRINGOUTING_PAPERKITE_START(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<PaperKite>(args.QueryInt("id"));
            var err = CheckPaperKiteStart(self, role, theme);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            if (PlayerProfileSystem.GetTutorialFinish(role.Profile, "PaperKite"))
            {
                theme.JoinTimes++;
                theme.TotalTimes++;
            }
            else
            {
                theme.TotalTimes = 0;
            }
            theme.Seed = IdGenerater.GenerateId();
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Settles a paper-kite run. After the seed check, the result must pass several checks: no
        /// negative inputs, a cap on invincibility, pickups against score and hits, invincibility
        /// in line with hits taken, and a score-per-second limit. Only then are scores, the
        /// best-run cache and the rank updated.
        /// </summary>
        public static async ETTask<DData> CMD_SPRINGOUTING_PAPERKITE_BALANCE(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<PaperKite>(args.QueryInt("id"));
            if (theme == null || theme.IsExpired())
            {
                return ResponseUtil.CommonError("Activity_Over");
            }
            var seed = args.QueryLong("seed");
            if (seed <= 0 || seed != theme.Seed)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            // The seed is cleared before the tutorial check, so a tutorial run uses up its ticket
            // too.
            theme.Seed = 0;
            if (theme.TotalTimes <= 0)
            {
                return ResponseUtil.Success;
            }
            var score = args.QueryInt("score");
            var time = args.QueryFloat("time");
            var totalInvincible = args.QueryFloat("totalInvincible");
            var clientShield = args.QueryInt("shield");
            var maxCombo = args.QueryInt("maxCombo");
            // Every client-reported number must be non-negative. One negative field rejects the
            // whole result.
            if (score < 0 || time < 0 || totalInvincible < 0 || clientShield < 0 || maxCombo < 0)
            {
                role.LogError($"PaperKite 存在负值参数，疑似作弊: score={score} time={time} invincible={totalInvincible} shield={clientShield} combo={maxCombo}");
                return ResponseUtil.CommonError("Data_Error");
            }
            // Shields count at most 10. hp is 3 plus shields, plus 1 for a SpringOuting VIP. For
            // example, shield 15 becomes 10, giving hp 13, or 14 with VIP.
            clientShield = Math.Min(clientShield, 10);
            var hp = 3 + clientShield;
            if (role.GetThemeByType(ThemeType.SpringOutingVip)?.IsVip ?? false)
            {
                hp++;
            }

            // 总无敌时间校验：hp+2 秒宽限。
            // 客户端计时存在帧偏差，只有当总无敌时间远超理论上限时才视为作弊。
            // 例：hp=5 时理论上限 7 秒，多拿 2 个复活也是 9 秒，不会误判为作弊
            if (totalInvincible > hp * 1f + 2f)
            {
                role.LogError($"PaperKite 总无敌时间太长，疑似作弊: {totalInvincible} 秒 积分: {score}");
                return ResponseUtil.CommonError("Data_Error");
            }
            // Uses the same (itemNo, count) pair format as dodge ball. Here any negative count
            // rejects the result, because it could lower hp2 or score2.
            var nums = args.QueryIntArray("nums", false);
            var score2 = 0;
            var hp2 = 0;
            for (var i = 0; i < nums.Length; i += 2)
            {
                if (i == nums.Length - 1)
                {
                    break;
                }
                var itemNo = nums[i];
                var itemNum = nums[i + 1];
                if (itemNum < 0)
                {
                    role.LogError($"PaperKite 道具数量为负，疑似作弊: itemNo={itemNo} itemNum={itemNum}");
                    return ResponseUtil.CommonError("Data_Error");
                }
                switch (itemNo)
                {
                    case 1:
                        hp2 += itemNum;
                        break;
                    case 2:
                        score2 += (int)CommonConfig.PaperKiteGift1[0] * itemNum;
                        break;
                    case 3:
                        score2 += (int)CommonConfig.PaperKiteGift2[0] * itemNum;
                        break;
                    default:
                        break;
                }
            }
            // The score may be up to twice the score explained by pickups. For example, pickups
            // worth 40 allow a claim of up to 80. Hits may not exceed hp.
            if (score2 * 2 < score || hp2 > hp)
            {
                role.LogError($"PaperKite 疑似作弊: 积分: {score}|{score2}  实际扣除血量: {hp2}");
                return ResponseUtil.CommonError("Data_Error");
            }
            // Each hit is expected to give about 1 second of invincibility, with a tolerance of
            // 0.5 per hit plus 1. For example, 4 hits allow up to 4 + 3 = 7 seconds. A run with no
            // hits may report at most 1 second.
            if (hp2 > 0)
            {
                var expectedInvincible = hp2 * 1f;
                var maxInvincibleTolerance = hp2 * 0.5f + 1f;
                if (totalInvincible > expectedInvincible + maxInvincibleTolerance)
                {
                    role.LogError($"PaperKite 无敌时间与受击次数不匹配，疑似作弊: totalInvincible={totalInvincible} expectedInvincible={expectedInvincible} costHp={hp2}");
                    return ResponseUtil.CommonError("Data_Error");
                }
            }
            else if (totalInvincible > 1f)
            {
                role.LogError($"PaperKite 未受击但存在无敌时间，疑似作弊: totalInvincible={totalInvincible}");
                return ResponseUtil.CommonError("Data_Error");
            }

            // The rate check applies only to runs longer than 1 second. Above 50 points per second
            // is rejected. For example, 3000 points in 50 seconds is 60 per second and fails.
            if (time > 1f)
            {
                var scoreRate = score / time;
                if (scoreRate > 50f)
                {
                    role.LogError($"PaperKite 得分速率异常，疑似作弊: scoreRate={scoreRate:F1}/s score={score} time={time}");
                    return ResponseUtil.CommonError("Data_Error");
                }
            }
            theme.DailyScore += score;
            theme.TotalScore += score;
            // A new best replaces Cache with this run's shield, time and max combo, so the stored
            // details always match MaxScore.
            if (score > theme.MaxScore)
            {
                theme.MaxScore = score;
                theme.Cache = new DData();
                theme.Cache.Set("shield", clientShield);
                theme.Cache.SetFloat("time", time);
                theme.Cache.SetInt("maxCombo", maxCombo);
            }
            // Uses the same packing as dodge ball: score × 10000 plus 9999 minus the time in
            // tenths, capped at 9999.
            var rankScore = score * 10000 + (9999 - Math.Min(9999, (int)(time * 10)));
            if (rankScore > theme.MaxRankScore)
            {
                theme.MaxRankScore = rankScore;
                self.TryInsertRank(role, theme, rankScore);
            }
            // 活动进度
            role.AddThemeProg(107, 1);
            return ResponseUtil.Success;
        }

        /// <summary>
        /// Buys extra paper-kite plays at 50 diamonds each after CheckPaperKiteBuy passes.
        /// </summary>
        public static async ETTask<DData> CMD_SPRINGOUTING_PAPERKITE_BUY(this ThemeComponent self, Role role, DData args)
        {
            var theme = role
                .GetTheme<PaperKite>(args.QueryInt("id"));
            var num = args.QueryInt("num");
            var err = self.CheckPaperKiteBuy(role, theme, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            var config = theme.GetConfig();
            var cost = num * 50;
            RoleExtension.UseDiamond(role, cost, config.Name);
            theme.BuyTimes += num;
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 自动参赛: 后端随机生成积分, 不走校验
        /// </summary>
        public static async ETTask<DData> CMD_SPRINGOUTING_PAPERKITE_AUTO(this ThemeComponent self, Role role, DData args)
        {
            // Auto play needs the normal start checks, at least 3 counted plays, and a score range
            // of at least two values in PaperKiteAutoScore.
            var theme = role.GetTheme<PaperKite>(args.QueryInt("id"));

            // 基础校验: 活动期/主题状态
            var err = CheckPaperKiteStart(self, role, theme);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            // 校验次数
            if (theme.TotalTimes < 3 || CommonConfig.PaperKiteAutoScore.Length < 2)
            {
                return ResponseUtil.CommonError("Data_Error");
            }

            // 后端随机积分, 客户端没法干预
            var score = RandomX.I.Next(CommonConfig.PaperKiteAutoScore[0], CommonConfig.PaperKiteAutoScore[1]);

            // 不生成种子
            theme.Seed = 0;
            theme.JoinTimes++;
            theme.TotalTimes++;
            theme.DailyScore += score;
            theme.TotalScore += score;
            if (score > theme.MaxScore)
            {
                theme.MaxScore = score;
                // An auto run has no shield, time or combo to record, so a new best leaves Cache
                // empty.
                theme.Cache = new DData();
            }
            // The time term is fixed at 600 tenths, as if the run took 60 seconds. For example,
            // score 100 gives 1000000 + 9399 = 1009399.
            var rankScore = score * 10000 + (9999 - Math.Min(9999, 600));
            if (rankScore > theme.MaxRankScore)
            {
                theme.MaxRankScore = rankScore;
                self.TryInsertRank(role, theme, rankScore);
            }
            // 活动进度
            role.AddThemeProg(107, 1);
            // 返回随机积分给客户端用于显示
            return new DData("score", score);
        }

        #endregion
        #endregion

        #region 年货市集

        /// <summary>
        /// 抽取
        /// </summary>
        public static async ETTask<DData> CMD_MARKET_DRAW(this ThemeComponent self, Role role, DData args)
        {
            // Market draw. It picks a per-draw score from the current token, runs DoDraw, grants
            // the next reward's extra bonuses for each draw, and falls back to a score reward when
            // there are none. It then refills the token if needed and returns all granted bonuses.
            var theme = role.GetTheme<MarketDraw>(args.QueryInt("id"));
            int num = args.QueryInt("num");
            if (num <= 0)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            var err = CheckMarketDraw(self, role, theme, num);
            if (err != null)
            {
                return  ResponseUtil.CommonError(err);
            }
            var items = theme.GetConfig().GetItems();
            int score = 0;
            var nextReward = theme.GetConfig(theme.DrawToken);
            var nextBonus = nextReward.GetBonusInfos();
            // Theme 204 takes its score from the second bonus entry of the current token's config,
            // or 0 if that entry is missing. Other themes index MarketDrawScore by the token's
            // position in the item list.
            if (theme.GetConfig().ThemeId == 204)
            {
                score = nextBonus.Count > 1 ? nextBonus[1].Amount : 0;
            }
            else
            {
                score = CommonConfig.MarketDrawScore[GetIndex(items, theme.DrawToken)];
            }
            var success = await DoDraw(self, role, theme, num, CommonConfig.MarketDrawExtraItems, theme.DrawToken, score);
            if (!success)
            {
                return ResponseUtil.CommonError("Data_Error");
            }
            // Bonus entries from index 1 onward are granted once for each draw, so with num 3 an
            // entry of amount 2 gives 6.
            for (int i = 1, len = nextBonus.Count; i < len; i++)
            {
                role.GiveBonus(nextBonus[i].ClassId, nextBonus[i].Amount * num, theme.GetConfig().Name);
            }
            // With no extra bonus entries, the last configured item is credited as score × num.
            if (nextBonus.Count <= 1)
            {
                role.AddReward(items[items.Length - 1], score * num);
            }
            // 活动进度
            role.AddThemeProg(103, num);
            FillDrawToken(self, role, theme);
            return role.ExportBonus();
        }

        /// <summary>
        /// Linear search for the token in items. An unknown token returns 0, the same as the first
        /// item, so it gets the first item's score.
        /// </summary>
        private static int GetIndex(int[] items, int drawToken)
        {
            for (int i = 0, len = items.Length; i < len; i++)
            {
                if (drawToken == items[i])
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// When the current token's balance is 0 or less, switches to the first of the first four
        /// configured items that CheckCost accepts. If none qualifies, the token stays unchanged.
        /// </summary>
        private static void FillDrawToken(this ThemeComponent self, Role role, MarketDraw theme)
        {
            if (role.GetItemNum(theme.DrawToken) <= 0)
            {
                var items = theme.GetConfig().GetItems();
                for (int i = 0; i < 4; i++)
                {
                    if (role.CheckCost(items[i]))
                    {
                        theme.DrawToken = items[i];
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// 切换代币
        /// </summary>
        public static async ETTask<DData> CMD_MARKET_CHANGETOKEN(this ThemeComponent self, Role role, DData args)
        {
            // Sets the active draw token after CheckMarketChange accepts the item.
            var theme = role.GetTheme<MarketDraw>(args.QueryInt("id"));
            int itemNo = args.QueryInt("item");
            var err = CheckMarketChange(self, role, theme, itemNo);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            theme.DrawToken = itemNo;
            return  await ResponseUtil.SuccessTask();
        }
        /// <summary>
        /// 兑换
        /// </summary>
        public static async ETTask<DData> CMD_MARKET_EXCHANGE(this ThemeComponent self, Role role, DData args)
        {
            // Exchanges entry no num times. It charges the entry's Diamond price × num, grants its
            // first bonus × num, records the count against that entry, then refreshes the draw
            // token in case the current one has run out.
            var theme = role.GetTheme<MarketDraw>(args.QueryInt("id"));
            var no = args.QueryInt("no");
            var num = args.QueryInt("num");
            var err = self.CheckMarketExchange(role, theme, no, num);
            if (err != null)
            {
                return ResponseUtil.CommonError(err);
            }
            var exConfig = theme.GetCategory().GetConfig(no);
            RoleExtension.UseDiamond(role, exConfig.QueryInt("Diamond") * num, theme.GetConfig().Name);
            var bonus = exConfig.GetFirstBonus();
            role.GiveBonus(bonus.ClassId, bonus.Amount * num, theme.GetConfig().Name);
            theme.AddExchangeTimes(no, num);
            FillDrawToken(self, role, theme);
            return await ResponseUtil.SuccessTask();
        }
        #endregion
    }
}
