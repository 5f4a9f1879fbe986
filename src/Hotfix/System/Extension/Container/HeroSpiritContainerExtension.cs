using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    public static class HeroSpiritContainerExtension   
    {
        /// <summary>
        /// Computes and gives back what an entry used so far, as an item id to count map, and
        /// lowers the plan's recorded item usage by the same amounts. Items reach the inventory
        /// only when plan is the player's current plan. For other plans, only the plan's record
        /// changes, because UseItem never took those items from the inventory.
        /// </summary>
        public static Dictionary<int, int> ReturnItems(Player player, HeroSpiritConfig config, int star, int plan)
        {
            var items = new Dictionary<int, int>();
            var needs = config.Needs;
            var isNowPlan = plan == player.HeroSpiritInfo.Plan;
            // Talent entries refund skill points: the sum of the first star costs in the chapter's
            // skill config. For example, Needs [1,2,3] and star 2 give 1+2 = 3, which matches the
            // two costs CMD_HEROSPIRIT_SKILL_AWAKE charged when it read Needs[0] and Needs[1]. If
            // star is larger than the table, the sum stops at its end.
            if (config.IsSkill())//天赋
            {
                var num = 0;
                var skillConfig = HeroSpiritSkillConfigCategory.Instance.Get(config.Chapter);
                if (skillConfig != null)
                {
                    for (var i = 0; i < star; i++)
                    {
                        if (skillConfig.Needs.Length <= i)
                            break;
                        num += skillConfig.Needs[i];
                    }
                }
                if (num > 0)
                {
                    if (isNowPlan)
                        player.GiveBonus(ItemFixedId.SkillPoint, num, "英魂重置");
                    items[ItemFixedId.SkillPoint] = num;
                }
            }
            else
            {
                // Each need gives back star + 1: one for activation plus one for each star, since
                // CMD_HEROSPIRIT_ACTIVE and CMD_HEROSPIRIT_STAR each use one of every need. For
                // example, Needs [A, B] at star 2 give A:3 and B:3. If an id appears twice in
                // Needs, its counts add up, so [A, A] at star 2 give A:6.
                for (var i = 0; i < needs.Length; i++)
                {
                    var need = needs[i];
                    var num = star + 1;
                    if (isNowPlan)
                        player.GiveBonus(need, num, "英魂重置");
                    if (!items.ContainsKey(need))
                        items[need] = 0;
                    items[need] += num;
                }
            }
            if (items.Count > 0)
            {
                foreach (var item in items)
                {
                    // The negative count undoes the usage that UseItem recorded. This keeps the
                    // plan's item record equal to what its entries now hold, which
                    // CMD_HEROSPIRIT_PLAN_SWITCH later uses to settle the difference between
                    // plans.
                    player.HeroSpiritInfo.AddPlanItemUse(plan, item.Key, -item.Value);
                }
            }
            return items;
        }
        /// <summary>
        /// Every item spent on a plan goes through here. Only the current plan takes items from the
        /// inventory, but every plan's usage is recorded, so a plan that is not in use can be built
        /// from the record and paid for when the player switches to it.
        /// </summary>
        static void UseItem(Player player, int itemId, int count, string logFrom, int plan)
        {
            if (plan == player.HeroSpiritInfo.Plan)
                player.CostItem(itemId, count, logFrom);
            player.HeroSpiritInfo.AddPlanItemUse(plan, itemId, count);
        }

        /// <summary>
        /// 章节重置
        /// </summary>
        public static int ResetChapter(this HeroSpiritContainer self, Player player, int plan, int chapter)
        {
            // Returns how many stored entries of the chapter were reset. Entries that are only
            // marked as wished, and never activated, also count. Items go back only for entries
            // that were active.
            var configList = HeroSpiritConfigCategory.Instance.GetConfigsByChapter(chapter);
            if (configList.Count <= 0)
                return 0;
            var num = 0;
            for (var i = 0; i < configList.Count; i++)
            {
                var config = configList[i];
                var ensId = HeroSpiritEns.GetEnsId(plan, config.Id);
                var ens = self.Get(ensId);
                if (ens != null)
                {
                    num++;
                    var star = ens.Star;
                    var active = ens.IsActive;
                    // A wish-marked entry stays stored at star 0 and inactive, so the wish flag
                    // set by CMD_HEROSPIRIT_WISH survives the reset. Other entries are removed
                    // outright. The star and active state are read beforehand because the refund
                    // needs them.
                    if (ens.IsWish)
                    {
                        ens.Star = 0;
                        ens.IsActive = false;
                        ens.AfterEnsRefresh();
                    }
                    else
                        self.Remove(ensId);
                    if (active)
                        ReturnItems(player, config, star, plan);
                }
            }

            return num;
        }

        /// <summary>
        /// 一键升级
        /// </summary>
        public static int QuickUpdate(this HeroSpiritContainer self, Player player, int plan)
        {
            // Upgrades every config that info reports as available for the plan, as far as items
            // and chapter limits allow. Returns the number of configs that got at least one step.
            var tryUpdateNum = 0;
            var info = player.HeroSpiritInfo;
            var chapters = info.GetPlanChapterOrder(plan); 
            var chapterAchieveDict = new Dictionary<int, int>();
            var num = HeroSpiritConfigCategory.Instance.MaxChapter;
            // Builds an achievement budget for each chapter that has a nonzero upper limit in the
            // plan's chapter order. The budget is the limit minus the achievement already in
            // chapter + 1, and it is stored under chapter + 1. The loop runs once for each
            // position up to MaxChapter.
            for (var i = 0; i < num; i++)
            {
                var chapter = chapters[i];
                var upper = info.GetPlanChapterUpper(plan, chapter);
                if (upper != 0)
                    chapterAchieveDict[chapter + 1] = upper - self.Domain.HeroSpiritContainer.GetChapterAchieve(plan, chapter + 1);
            }
            var list = info.GetAvailableConfigs(plan);
            for (var i = 0; i < list.Count; i++)
            {
                var configId = list[i];
                var config = HeroSpiritConfigCategory.Instance.Get(configId);
                // Chapters with no budget get int.MaxValue, so GetMaxUpdateStar is not capped by
                // achievement for them. The reduced value is never written back for those
                // chapters.
                var remainAchieve = chapterAchieveDict.ContainsKey(config.Chapter) ? chapterAchieveDict[config.Chapter] : int.MaxValue;
                var updateStar = config.GetMaxUpdateStar(player, plan, remainAchieve);
                if (updateStar <= 0)
                    continue;
                for (var j = 0; j < config.Needs.Length; j++)
                {
                    // Each step uses one of every need. updateStar steps therefore use updateStar
                    // of each item, recorded against the plan and taken from the inventory only if
                    // the plan is current.
                    UseItem(player, config.Needs[j], updateStar, "英魂", plan);
                }
                var ensId = HeroSpiritEns.GetEnsId(plan, configId);
                var ens = self.Get(ensId);
                if (ens == null)
                    ens = self.New(RadixHelper.UID(ensId));
                // The first step on an inactive entry activates it rather than adding a star. For
                // example, an inactive entry with updateStar 3 ends active at star +2, and the
                // budget drops by Achieve + 2 × StarAchieve. An entry that is already active at
                // updateStar 3 gains 3 stars.
                if (!ens.IsActive)
                {
                    ens.IsActive = true;
                    updateStar -= 1;
                    remainAchieve -= config.Achieve;
                }
                ens.Star += updateStar;
                remainAchieve -= config.StarAchieve * updateStar;
                // Only capped chapters keep the reduced budget. Later configs in the same chapter
                // then share what remains.
                if (chapterAchieveDict.ContainsKey(config.Chapter))
                    chapterAchieveDict[config.Chapter] = remainAchieve;
                ens.AfterEnsRefresh();
                tryUpdateNum++;
            }

            return tryUpdateNum;
        }

        /// <summary>
        /// Buys from the hero spirit shop for each need the player has none of. It returns null
        /// when done, or the first error from BuyItem. It returns "Data_Error" when the player has
        /// no such shop.
        /// </summary>
        static string TryBuyShop(Player player, int[] needs)
        {
            var playerShop = player.Shops.Get(ShopType.HeroSpirit);
            if (playerShop == null)
                return "Data_Error";
            for (var i = 0; i < needs.Length; i++)
            {
                var need = needs[i];
                if (player.GetItemNum(need) <= 0)
                {
                    //尝试消费商店道具
                    foreach (var pair in playerShop.ShopItems)
                    {
                        // Finds the shop slot whose item matches this need. Slot keys are
                        // converted to goods ids with RadixHelper.UID.
                        if ((pair.Value as DData).QueryInt(ShopKey.Item, 0) != need)
                            continue;
                        var id = (int) RadixHelper.UID(pair.Key);
                        var goodsConfig = playerShop.GetGoodsConfig(id);
                        // If the matching slot has no goods config, or it is limited and sold out,
                        // the scan for this need stops without an error. The caller then spends
                        // items as if the purchase had happened.
                        if (goodsConfig == null || goodsConfig.Limit > 0 && playerShop.IsSellout(id))
                            break; 
                        var error = ShopComponentSystem.BuyItem(SingleComponent<ShopComponent>.Instance, player.Role, ShopType.HeroSpirit, id, need);
                        // A successful purchase ends the search for this need. Any error ends the
                        // whole call at once, and needs that come later are not tried.
                        if (string.IsNullOrEmpty(error))
                            break;
                        return error;
                    }
                }
            } 
            return null;
        }
        
        /// <summary>
        /// 激活英魂
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_ACTIVE(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0); //方案
            var configId = args.QueryInt(CommonKey.ConfigId, 0);
            var isQuick = args.QueryBoolean(CommonKey.IsQuick, false); 
            //参数验证
            var info = player.HeroSpiritInfo;
            var isNowPlan = plan == info.Plan;
            // Quick mode is only accepted for the player's current plan.
            if (isQuick && !isNowPlan)
                return ResponseUtil.CommonError("Data_Error");
            var config = HeroSpiritConfigCategory.Instance.Get(configId); 
            if (config == null || config.Disable || config.IsSkill())
                return ResponseUtil.CommonError("Data_Error");
            //基本功不能激活
            var ensId = HeroSpiritEns.GetEnsId(plan, configId);
            var ens = self.Get(ensId); 
            if (ens != null && ens.IsActive)
                return ResponseUtil.CommonError("Data_Error");
            //需求检索
            var error = config.IsSatisfy(player, plan, isQuick);
            // Any failure from IsSatisfy is rejected, except these two codes.
            // "HeroSpirit_Need_Shop" goes on to a shop purchase. "HeroSpirit_Need_Comp" goes
            // straight on to spending, with no extra step here.
            if (!string.IsNullOrEmpty(error) && error != "HeroSpirit_Need_Comp" && error != "HeroSpirit_Need_Shop")
                return ResponseUtil.CommonError("NotEnough_Item"); 
            //消耗道具
            var needs = config.Needs;
            if (error == "HeroSpirit_Need_Shop")
            {
                error = TryBuyShop(player, needs);
                if (!string.IsNullOrEmpty(error))
                    return ResponseUtil.CommonError("NotEnough_Item");
                player.Role.Rewards.Clear();//屏蔽领取奖励信息
            }

            // Activation costs one of each need. ReturnItems counts that one as the "+1" in its
            // refund.
            for (var i = 0; i < needs.Length; i++)
            {
                var need = needs[i];
                UseItem(player, need, 1, "英魂", plan);
            }
             
            //英魂解锁   
            if (ens == null)
                ens = self.New(RadixHelper.UID(ensId));
            ens.IsActive = true;
            ens.AfterEnsRefresh();
            // Combat data, the client refresh message, the best-achievement record and the ranking
            // only change for the current plan. An entry activated in another plan shows up when
            // the player switches to that plan.
            if (isNowPlan)
            {
                player.Role.CultivateData.RefreshHeroSpirit();
                player.AddExtraMessage((int) MessageType.RefreshCultivateData, (int) QueryType.HeroSpirit);
                // MaxAchieve only ever rises. The ranking and the gift-pack push happen only when
                // this plan's total beats the best value so far.
                var planAchieve = self.GetTotalAchieve(plan);
                if (planAchieve > info.MaxAchieve) 
                {
                    info.MaxAchieve = planAchieve;
                    await Api.Rank.TryInsertAsync(RankType.HeroSpirit, self.Domain.Guid, planAchieve);
                    GiftPackComponentSystem.TryPushHeroSpirit(SingleComponent<GiftPackComponent>.Instance, player.Role, planAchieve);
                }
            }

            // The task record counts activations in any plan, not only the current one.
            player.Role.AddTaskRecord((int)TaskType.HeroSpiritActive, 1);
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 升星英魂
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_STAR(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0); //方案
            var configId = args.QueryInt(CommonKey.ConfigId, 0);
            var isQuick = args.QueryBoolean(CommonKey.IsQuick, false);
            //参数验证
            var info = player.HeroSpiritInfo;
            var isNowPlan = plan == info.Plan;
            if (isQuick && !isNowPlan)
                return ResponseUtil.CommonError("Data_Error"); 
            var config = HeroSpiritConfigCategory.Instance.Get(configId);
            if (config == null || config.Disable || config.IsSkill())
                return ResponseUtil.CommonError("Data_Error"); 

            var ensId = HeroSpiritEns.GetEnsId(plan, configId);
            var ens = self.Get(ensId);
            // Raising the star needs an entry that is already active. Activation and starring are
            // separate commands, each using one of every need.
            if (ens == null || !ens.IsActive)
                return ResponseUtil.CommonError("Data_Error");
            //需求检索
            var error = config.IsSatisfy(player, plan, isQuick);
            if (!string.IsNullOrEmpty(error) && error != "HeroSpirit_Need_Comp" && error != "HeroSpirit_Need_Shop")
                return ResponseUtil.CommonError("NotEnough_Item");
            //消耗道具
            var needs = config.Needs;
            if (error == "HeroSpirit_Need_Shop")
            {
                error = TryBuyShop(player, needs);
                if (!string.IsNullOrEmpty(error))
                    return ResponseUtil.CommonError("NotEnough_Item");
                player.Role.Rewards.Clear();//屏蔽领取奖励信息
            }

            for (var i = 0; i < needs.Length; i++)
            {
                var need = needs[i];
                UseItem(player, need, 1, "英魂", plan);
            }

            //升星
            ens.Star++;
            ens.AfterEnsRefresh();
            if (isNowPlan)
            {
                player.Role.CultivateData.RefreshHeroSpirit();
                player.AddExtraMessage((int) MessageType.RefreshCultivateData, (int) QueryType.HeroSpirit);

                var planAchieve = self.GetTotalAchieve(plan);
                if (planAchieve > info.MaxAchieve) 
                {
                    info.MaxAchieve = planAchieve;
                    await Api.Rank.TryInsertAsync(RankType.HeroSpirit, self.Domain.Guid, planAchieve);
                    GiftPackComponentSystem.TryPushHeroSpirit(SingleComponent<GiftPackComponent>.Instance, player.Role, planAchieve);
                }
            }

            return ResponseUtil.Success;
        }

        /// <summary>
        /// 英魂许愿池
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_WISH(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0); //方案
            var configId = args.QueryInt(CommonKey.ConfigId, 0);
            var config = HeroSpiritConfigCategory.Instance.Get(configId);
            if (config == null || config.Disable)
                return ResponseUtil.CommonError("Data_Error");
            var ensId = HeroSpiritEns.GetEnsId(plan, configId);
            var ens = self.Get(ensId);
            // Wishing does not check for talent entries or for activation. It may create an empty,
            // inactive entry just to hold the flag. Such entries survive chapter and full resets.
            if (ens == null)
                ens = self.New(RadixHelper.UID(ensId));
            // Each call toggles the flag, so calling it twice restores the previous state.
            ens.IsWish = !ens.IsWish;
            return ResponseUtil.Success;
        }
        
        /// <summary>
        /// 英魂天赋(觉醒)
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_SKILL_AWAKE(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0); //方案
            var configId = args.QueryInt(CommonKey.ConfigId, 0);
            var config = HeroSpiritConfigCategory.Instance.Get(configId);
            if (config == null || config.Disable)
                return ResponseUtil.CommonError("Data_Error");
            var ensId = HeroSpiritEns.GetEnsId(plan, configId);

            var error = config.IsSatisfySkill(self, plan);
            if (!string.IsNullOrEmpty(error))
                return ResponseUtil.CommonError(error); 

            var info = player.HeroSpiritInfo;
            var isNowPlan = plan == info.Plan; 
            
            var ens = self.Get(ensId);
            // The cost of the next awakening is the chapter's skill-point table at the current
            // star. For example, Needs [1,2,3] at star 1 cost 2. A star beyond the table costs 0.
            var star = ens?.Star ?? 0;
            var skillConfig = HeroSpiritSkillConfigCategory.Instance.Get(config.Chapter);
            var need = skillConfig != null && skillConfig.Needs.Length > star ? skillConfig.Needs[star] : 0;
            // Points are checked against the plan's own remaining skill points, not against the
            // inventory count. Plans that are not current can therefore be awakened from their own
            // budget.
            var remain = info.GetPlanItemRemain(plan, ItemFixedId.SkillPoint);
            if (need > remain)
                return ResponseUtil.CommonError("HeroSpirit_Awake_NoEnoughItem");
            
            UseItem(player, ItemFixedId.SkillPoint, need, "英魂", plan);
             
            if (ens == null)
                ens = self.New(RadixHelper.UID(ensId));
            ens.IsActive = true;
            ens.Star++;
            ens.AfterEnsRefresh();
            if (isNowPlan)
            {
                player.Role.CultivateData.RefreshHeroSpirit();
                player.AddExtraMessage((int) MessageType.RefreshCultivateData, (int) QueryType.HeroSpirit);
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 重置英魂
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_RESET(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0); //方案
            var configId = args.QueryInt(CommonKey.ConfigId, 0);
            var config = HeroSpiritConfigCategory.Instance.Get(configId);
            if (config == null || config.Disable)
                return ResponseUtil.CommonError("Data_Error");
            var ensId = HeroSpiritEns.GetEnsId(plan, configId); 
            var ens = self.Get(ensId);
            if (ens == null || !ens.IsActive)
                return ResponseUtil.CommonError("Data_Error");

            var info = player.HeroSpiritInfo;
            var isNowPlan = plan == info.Plan; 
            
            // The entry is removed even if it is wish-marked. This differs from chapter and full
            // resets. Its star is still read from the removed object to size the refund.
            self.Remove(ensId);
            ReturnItems(player, config, ens.Star, plan);
            if (isNowPlan)
            {
                player.Role.CultivateData.RefreshHeroSpirit();
                player.AddExtraMessage((int) MessageType.RefreshCultivateData, (int) QueryType.HeroSpirit);
            }

            return ResponseUtil.Success;
        }

        /// <summary>
        /// 重置章节
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_RESET_CHAPTER(this HeroSpiritContainer self, Player player,
            DData args)
        {
            var chapter = args.QueryInt(CommonKey.Chapter, 0);
            // Each chapter has its own reset cooldown of 3 × 3600 on the game clock. The check
            // uses the chapter number before the plan is read, so the cooldown is shared by all
            // plans.
            if (DateMgr.Game.Now - player.HeroSpiritInfo.GetChapterResetTime(chapter) < 3 * 3600)
                return ResponseUtil.CommonError("HeroSpirit_ResetCoolDown2");
            var plan = args.QueryInt(CommonKey.Plan, 0); //方案
            // Nothing stored in the chapter for this plan means there is nothing to reset, and the
            // cooldown is not started.
            if (self.ResetChapter(player, plan, chapter) <= 0)
                return ResponseUtil.CommonError("HeroSpirit_Reset_Null");
            var info = player.HeroSpiritInfo;
            var isNowPlan = plan == info.Plan;

            // The chapter's own reset runs first. Then every later chapter whose unlock condition
            // is no longer met by the achievement of earlier chapters is reset too, as worked out
            // by GetChapterResetEffect.
            var chapters = self.GetChapterResetEffect(plan, chapter);// 积分不满足解锁条件的后续章节一并重置
            if (chapters.Count > 0)
            {
                for (var i = 0; i < chapters.Count; i++)
                {
                    self.ResetChapter(player, plan, chapters[i]);
                }
            }
            if (isNowPlan)
            {
                player.Role.CultivateData.RefreshHeroSpirit();
                player.AddExtraMessage((int) MessageType.RefreshCultivateData, (int) QueryType.HeroSpirit);
            }

            // Only the requested chapter gets a new reset time. Chapters reset as a result of it
            // keep their own timers.
            info.SetChapterResetTime(chapter, DateMgr.Game.Now);
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 英魂招募
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_DRAW(this HeroSpiritContainer self, Player player, DData args)
        {
            var key = args.QueryInt(CommonKey.Key, 0); //道具key
            var num = args.QueryInt(CommonKey.Num, 0); //英魂碎片类外子道具数量
            // The item key is mapped to a box type by offset. A key equal to 1320 gives type 1,
            // and lower keys give type 0 or less, which are rejected. Types beyond the length of
            // HeroSpiritBoxItem are rejected too.
            var type = key - 1320 + 1;
            if (num <= 0 || type <= 0 || CommonConfig.HeroSpiritBoxItem.Length < type)
                return ResponseUtil.CommonError("Data_Error");
            if (player.GetItemNum(key) < num)
                return ResponseUtil.CommonError("NotEnough_Item");
            var boxProp = HeroSpiritDrawConfigCategory.Instance.GetBoxProp(key);
            if (boxProp == null || boxProp.Length == 0)
                return ResponseUtil.CommonError("Data_Error");
            // The box items are spent before any draw. A missing item list later on would throw
            // after the cost is paid.
            player.CostItem(key, num, "英魂招募"); //消耗道具
            const int historyKey = 1088;
            var is5Stars = type == 4;
            // The record holds the pity counter for type 4 boxes. 0 means not yet rolled, a
            // positive value means draws left until the forced top quality, and -1 means the pity
            // is used up. Only the first roll of a 0 counter picks a random start,
            // RandomX.I.Next(5) + 1.
            var guaranteeTime = player.GetRecord(historyKey);
            if (is5Stars && guaranteeTime == 0) //随机剩余抽取5星保底次数
                guaranteeTime = RandomX.I.Next(5) + 1;
            var itemIds = new List<int>();
            for (var i = 0; i < num; i++)
            {
                int quality;
                if (is5Stars)
                {
                    // Example: a counter of 2 and num 3. The first draw sets it to 1 and rolls at
                    // random. The second reaches 0, gets quality boxProp.Length and sets -1. The
                    // third rolls at random. -1 is stored, so the pity never fires again.
                    if (guaranteeTime > 0) //5星保底次数不为0减1
                        guaranteeTime--;
                    
                    if (guaranteeTime == 0)//触发5星保底抽取
                    {
                        quality = boxProp.Length;
                        guaranteeTime = -1;//失效5星保底
                    }
                    else
                        quality = RandomX.I.Select(boxProp) + 1;
                }
                else
                    quality = RandomX.I.Select(boxProp) + 1;
                var list = HeroSpiritDrawConfigCategory.Instance.GetItemList(type, quality);
                var index = RandomX.I.Next(list.Count);
                var itemId = list[index];
                itemIds.Add(itemId);
                player.GiveBonus(itemId, 1, "英魂招募", 1);
            }

            // The counter is only saved for type 4 boxes. Other box types leave the record
            // untouched.
            if (is5Stars)
                player.SetRecord(historyKey, guaranteeTime);
            
            // The value reward is the fixed amount for this box type times the number opened. For
            // example, a table entry of 10 and num 3 give 30.
            var coin = CommonConfig.HeroSpiritBoxItem[type - 1] * num; //英魂值
            player.GiveBonus(ItemFixedId.HeroSpiritCoin, coin, "英魂招募", 1);
            player.Role.AddTaskRecord((int) TaskType.HeroSpiritDraw, num);
            return new DData
            {
                {"items", itemIds},
                {"coin", coin}
            };
        }

        /// <summary>
        /// 切换方案
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_PLAN_SWITCH(this HeroSpiritContainer self, Player player,
            DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0);
            var info = player.HeroSpiritInfo;
            // Switching to the plan already in use succeeds at once and does not start the switch
            // cooldown.
            if (plan == info.Plan)
                return ResponseUtil.Success;

            // Switching has its own cooldown, kept in info.ResetTime, with the same 3 × 3600 span
            // as chapter resets.
            if (DateMgr.Game.Now - player.HeroSpiritInfo.ResetTime < 3 * 3600)
                return ResponseUtil.CommonError("HeroSpirit_ResetCoolDown2");

            // Plan records map item ids, stored as strings, to the amount that plan has used. Keys
            // that are not numbers are skipped below.
            var nowItems = info.GetPlanItems(info.Plan);
            var targetItems = info.GetPlanItems(plan);
            var reTake = new Dictionary<int, int>();
            var consume = new Dictionary<int, int>();

            //将当前方案中的道具全部返还
            foreach (var key in nowItems.Keys)
            {
                if (int.TryParse(key, out var itemId))
                {
                    if (!reTake.ContainsKey(itemId))
                        reTake[itemId] = 0;
                    reTake[itemId] += nowItems.QueryInt(key);
                }
            }

            //算出即将切换的方案中，需要消耗的道具
            var costNotEnough = false; //消耗是否不足
            foreach (var key in targetItems.Keys)
            {
                if (int.TryParse(key, out var itemId))
                {
                    if (!consume.ContainsKey(itemId))
                        consume[itemId] = 0;
                    consume[itemId] += targetItems.QueryInt(key);
                    // The new plan is affordable for an item if the amount refunded from the old
                    // plan plus the inventory covers it. One item that falls short is enough to
                    // take the rebuild branch. For example, old A:5, target A:8 and inventory 4
                    // give 9 ≥ 8, so the switch is affordable.
                    if ((reTake.ContainsKey(itemId) ? reTake[itemId] : 0) + player.GetItemNum(itemId) < consume[itemId])
                    {
                        //新方案所需道具，大于原方案可销毁的道具，背包剩余道具之和，这种情况下一律清除各方案记录
                        costNotEnough = true;
                        break;
                    }
                }
            }

            // When the target plan cannot be paid for, its active entries are reset. At this point
            // it is not yet the current plan, so ReturnItems only lowers its record. The old
            // plan's full usage is then refunded, and QuickUpdate later rebuilds the target from
            // what the player owns.
            if (costNotEnough)
            {
                //清除各方案记录
                foreach (var heroConfig in HeroSpiritConfigCategory.Instance.GetAll())
                {
                    var ensId = HeroSpiritEns.GetEnsId(plan, heroConfig.Id);
                    var ens = self.Get(ensId);
                    if (ens != null && ens.IsActive)
                    {
                        var star = ens.Star;
                        var active = ens.IsActive;
                        if (ens.IsWish)
                        {
                            ens.Star = 0;
                            ens.IsActive = false;
                            ens.AfterEnsRefresh();
                        }
                        else
                            self.Remove(ensId);
                        if (active)
                            ReturnItems(player, heroConfig, star, plan);
                    }
                }

                foreach (var pair in reTake)
                {
                    var itemId = pair.Key;
                    var count = pair.Value;
                    if (count == 0)
                        continue;
                    if (count > 0)
                        player.GiveBonus(itemId, count, "英魂方案切换", 1);
                    else
                        player.LogError($"英魂录切换方案[{info.Plan}->{plan}] 使用道具异常 : {itemId}  {count}");
                }
            }
            else
            {
                // In the affordable branch each item is settled once with its net change, refund
                // minus consumption. With A:5 refunded and A:8 consumed, the net is -3, so 3 A are
                // taken. A positive net is given back.
                foreach (var pair in consume)
                {
                    if (!reTake.ContainsKey(pair.Key))
                        reTake[pair.Key] = 0;
                    reTake[pair.Key] -= pair.Value;
                }

                foreach (var pair in reTake)
                {
                    var itemId = pair.Key;
                    var count = pair.Value;
                    if (count == 0)
                        continue;
                    if (count > 0)
                        player.GiveBonus(itemId, count, "英魂方案切换", 1);
                    else
                        player.CostItem(itemId, -count, "英魂方案切换");
                }
            }

            // The plan must become current before QuickUpdate, so that UseItem takes the rebuilt
            // plan's costs from the inventory rather than only recording them.
            info.Plan = plan; //替换方案
            if (costNotEnough)
                QuickUpdate(self, player, plan); //切换完成

            info.ResetTime = DateMgr.Game.Now;
            player.Role.CultivateData.RefreshHeroSpirit();
            player.AddExtraMessage((int) MessageType.RefreshCultivateData, (int) QueryType.HeroSpirit); 
            var planAchieve = self.GetTotalAchieve(plan);
            if (planAchieve > info.MaxAchieve) 
            {
                info.MaxAchieve = planAchieve;
                await Api.Rank.TryInsertAsync(RankType.HeroSpirit, self.Domain.Guid, planAchieve);
                GiftPackComponentSystem.TryPushHeroSpirit(SingleComponent<GiftPackComponent>.Instance, player.Role, planAchieve);
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 英魂方案重命名
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_PLAN_RENAME(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0);

            var name = args.QueryString(CommonKey.Name);
            var info = player.HeroSpiritInfo;

            // A non-null reason means the name was rejected, and the reason is passed to the
            // client as the error code.
            var reason = SingleComponent<PlayerHelper>.Instance.VerifyHeroSpiritPlanName(name,true);
            if (reason != null)
                return ResponseUtil.CommonError(reason);
            // The accepted name is cut to a display width of 10 before it is stored.
            var cutName = CommonUtil.CutStringByWidth(name, 10);
            info.SetPlanName(plan, cutName);
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 英魂属性排序
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_PLAN_ATTR_ORDER(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0);
            var from = args.QueryInt(CommonKey.From, 0);
            var to = args.QueryInt(CommonKey.To, 0);
            if (from == to)
                return ResponseUtil.CommonError("Data_Error");
            var info = player.HeroSpiritInfo;
            var orders = info.GetPlanOrder(plan);
            // Both indices are checked against the list before it changes. Because to < Count,
            // inserting into the shortened list stays in range.
            if (from < 0 || to < 0 || orders.Count <= from || orders.Count <= to)
                return ResponseUtil.CommonError("Data_Error");
            var cache = orders[from];
            // Moves one item without swapping. For example, [a,b,c,d] with from 0 and to 2 becomes
            // [b,c,a,d].
            orders.RemoveAt(from);
            orders.Insert(to, cache);
            info.SetPlanOrder(plan, orders);

            return ResponseUtil.Success;
        }

        /// <summary>
        /// 英魂属性 屏蔽否
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_PLAN_ATTR_DISABLE(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0);
            var index = args.QueryInt(CommonKey.Index, 0);
            var value = args.QueryBoolean(CommonKey.Value);
            // Plan and index go to SetPlanDisable as they are; no range check happens here.
            player.HeroSpiritInfo.SetPlanDisable(plan, index, value);

            return ResponseUtil.Success;
        }

        /// <summary>
        /// 重置当前方案
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_PLAN_RESET(this HeroSpiritContainer self, Player player, DData args)
        {
            // Resets only talent entries of the plan, giving back their skill points. It fails if
            // no talent configs exist.
            var skillConfigs = HeroSpiritConfigCategory.Instance.GetAllSkillList(); //天赋
            if (skillConfigs.Count <= 0)
                return ResponseUtil.CommonError("Data_Error");
            var plan = args.QueryInt(CommonKey.Plan, 0);

            var info = player.HeroSpiritInfo;
            var isNowPlan = plan == info.Plan; 
            
            var active = false;

            for (var i = 0; i < skillConfigs.Count; i++)
            {
                var config = skillConfigs[i];
                var ensId = HeroSpiritEns.GetEnsId(plan, config.Id);
                var ens = self.Get(ensId);
                if (ens == null || !ens.IsActive)
                    continue;
                var star = ens.Star;
                // Talent entries are removed even when wish-marked. The star is read first, as
                // ReturnItems needs it.
                self.Remove(ensId);
                ReturnItems(player, config, star, plan);
                active = true;
            }

            // The refresh is skipped when nothing was reset, even for the current plan.
            if (isNowPlan && active)
            {
                player.Role.CultivateData.RefreshHeroSpirit();
                player.AddExtraMessage((int) MessageType.RefreshCultivateData, (int) QueryType.HeroSpirit);
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 一键强化
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_PLAN_UPDATE(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0);

            var info = player.HeroSpiritInfo;
            var isNowPlan = plan == info.Plan;
            
            var num = self.QuickUpdate(player, plan); //所有已开启的英魂配表，升级至服务器最新等级
            // "HeroSpirit_Refresh_Null" is returned when no config could take even one step.
            if (num <= 0)
                return ResponseUtil.CommonError("HeroSpirit_Refresh_Null");
            if (isNowPlan)
            {
                player.Role.CultivateData.RefreshHeroSpirit();
                player.AddExtraMessage((int) MessageType.RefreshCultivateData, (int) QueryType.HeroSpirit);
                var planAchieve = self.GetTotalAchieve(plan);
                if (planAchieve > info.MaxAchieve)
                {
                    info.MaxAchieve = planAchieve;
                    await Api.Rank.TryInsertAsync(RankType.HeroSpirit, self.Domain.Guid, planAchieve);
                    GiftPackComponentSystem.TryPushHeroSpirit(SingleComponent<GiftPackComponent>.Instance, player.Role, planAchieve);
                }
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 一键重置
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_PLAN_UPDATEALL(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0);
            
            //返还此方案中的所有道具
            var resetNums = 0;
            foreach (var heroConfig in HeroSpiritConfigCategory.Instance.GetAll())
            {
                var ensId = HeroSpiritEns.GetEnsId(plan, heroConfig.Id);
                var ens = self.Get(ensId);
                // Every active entry of the plan is reset the same way as in ResetChapter, keeping
                // wish-marked ones stored at star 0. Inactive entries are left untouched and are
                // not counted.
                if (ens != null && ens.IsActive)
                {
                    var star = ens.Star;
                    var active = ens.IsActive;
                    if (ens.IsWish)
                    {
                        ens.Star = 0;
                        ens.IsActive = false;
                        ens.AfterEnsRefresh();
                    }
                    else
                        self.Remove(ensId);
                    if (active)
                    {
                        ReturnItems(player, heroConfig, star, plan);
                        resetNums++;
                    }
                } 
            }
            
            var info = player.HeroSpiritInfo;
            var isNowPlan = plan == info.Plan;
            // After the refund, the plan is rebuilt from scratch with the items now available. The
            // request only fails if nothing was reset and nothing could be upgraded.
            var tryUpdateNum = self.QuickUpdate(player, plan); //所有英魂配表，升级至服务器最新等级
            if (resetNums <= 0 && tryUpdateNum <= 0)
                return ResponseUtil.CommonError("HeroSpirit_Refresh_Null");
            if (isNowPlan)
            {
                player.Role.CultivateData.RefreshHeroSpirit();
                player.AddExtraMessage((int) MessageType.RefreshCultivateData, (int) QueryType.HeroSpirit);
                var planAchieve = self.GetTotalAchieve(plan);
                if (planAchieve > info.MaxAchieve)
                {
                    info.MaxAchieve = planAchieve;
                    await Api.Rank.TryInsertAsync(RankType.HeroSpirit, self.Domain.Guid, planAchieve);
                    GiftPackComponentSystem.TryPushHeroSpirit(SingleComponent<GiftPackComponent>.Instance, player.Role, planAchieve);
                }
            }
            return ResponseUtil.Success;
        }

        /// <summary>
        /// 章节设置（锁定，阀值，排序 )
        /// </summary>
        public static async ETTask<DData> CMD_HEROSPIRIT_PLAN_CHAPTERCONFIG(this HeroSpiritContainer self, Player player, DData args)
        {
            var plan = args.QueryInt(CommonKey.Plan, 0);
            var orders = args.QueryIntList(CommonKey.Orders);
            var disables = args.QueryBooleanList(CommonKey.Disables);
            var values = args.QueryIntList(CommonKey.Values);
            // All three lists must be present and no longer than MaxChapter. Their contents and
            // their lengths relative to one another are stored without further checks.
            if (orders == null || disables == null || values == null)
                return ResponseUtil.CommonError("Data_Error");
            var maxChapter = HeroSpiritConfigCategory.Instance.MaxChapter;
            if (orders.Count > maxChapter || disables.Count > maxChapter || values.Count > maxChapter)
                return ResponseUtil.CommonError("Data_Error");
            var info = player.HeroSpiritInfo;
            info.SetPlanChapterOrder(plan, orders);
            info.SetPlanChapterDisable(plan, disables);
            info.SetPlanChapterUpper(plan, values);

            return ResponseUtil.Success;
        }

        public static void Awake(this HeroSpiritContainer self)
        {
            self.Bind();
        }

        /// <summary>
        /// Keeps the plan's attribute totals, per-chapter achievement and total achievement in step
        /// as an entry is added (add true) or removed. An entry whose config cannot be found is
        /// logged and skipped.
        /// </summary>
        public static void Bind(HeroSpiritContainer self, HeroSpiritEns entity, bool add)
        {
            var plan = entity.Plan;
            var config = entity.Config();
            if (config == null)
            {
                Log.Error($"存在错误的英魂实体： {plan} - {entity.ClassId}");
                return;
            }

            var chapter = config.Chapter;
            var totalAttr = self.GetTotalAttr(plan);
            var chapterAchieveDict = self.GetChapterAchieveDict(plan);
            // An inactive entry passes star -1 to RefreshAttr.
            var star = entity.IsActive ? entity.Star : -1;
            var isSkill = config.IsSkill();
            if (add)
            { 
                // On add, Achieve is recalculated and stored on the entity. The removal branch
                // subtracts exactly this stored value, so the totals stay balanced.
                entity.Achieve = entity.CalAchieve();
                config.RefreshAttr(totalAttr, star, true);
                // Talent entries add attributes but never count toward chapter or total
                // achievement.
                if (!isSkill)
                {
                    if (!chapterAchieveDict.ContainsKey(chapter))
                        chapterAchieveDict[chapter] = 0;
                    chapterAchieveDict[chapter] += entity.Achieve;
                    self.AddTotalAchieve(plan, entity.Achieve);
                }
            }
            else if (entity.Achieve > 0)
            {
                // Removal only runs when the entity still has achievement stored. Zeroing it
                // afterwards makes a second removal do nothing.
                config.RefreshAttr(totalAttr, entity.CalStar(), false);
                if (!isSkill)
                {
                    if (chapterAchieveDict.ContainsKey(chapter))
                        chapterAchieveDict[chapter] -= entity.Achieve;
                    self.AddTotalAchieve(plan, -entity.Achieve);
                }
                    
                entity.Achieve = 0;
            }
        }

        /// <summary>
        /// 获取对应方案对应配表的英魂信息
        /// </summary>
        public static HeroSpiritEns GetEns(this HeroSpiritContainer self, int plan, int configId)
        {
            var ensId = HeroSpiritEns.GetEnsId(plan, configId); 
            return self.Get(ensId); 
        }
        /// <summary>
        /// 对应方案的章节是否解锁
        /// </summary>
        public static bool IsChapterUnlock(this HeroSpiritContainer self, int plan, int chapter)
        { 
            // A chapter is unlocked when the plan's total achievement reaches its condition.
            // Chapter 1 and lower always pass, since their condition is 0.
            var achieve = self.GetTotalAchieve(plan);
            var cond = GetUnlockCond(chapter);
            return achieve >= cond;
        }

        /// <summary>
        /// 对应方案的章节解锁会重置到的章节
        /// </summary>
        public static List<int> GetChapterResetEffect(this HeroSpiritContainer self, int plan, int chapter)
        { 
            // Lists the chapters after chapter that would lose their unlock once it is emptied.
            // Achievement is summed over the chapters before it, the reset chapter itself is
            // skipped, and each later chapter adds its own achievement only while it still
            // qualifies.
            var list = new List<int>();
            var totalAchieve = 0;
            var num = HeroSpiritConfigCategory.Instance.MaxChapter; 
            for (var i = 1; i <= num; i++)
            {
                if (i < chapter)
                    totalAchieve += self.GetChapterAchieve(plan, i);
                else if (i != chapter)
                {
                    var cond = GetUnlockCond(i);
                    // Once one later chapter fails, every chapter after it is listed too. For
                    // example, resetting chapter 2 with chapter 1 at 50: a condition of 40 for
                    // chapter 3 passes and adds its 30 to make 80. A condition of 100 for chapter
                    // 4 then fails, so chapters 4 and 5 are both listed.
                    if (totalAchieve < cond || list.Count > 0)
                        list.Add(i);
                    else
                        totalAchieve += self.GetChapterAchieve(plan, i);
                }
            }
            return list;
        }
        /// <summary>
        /// 获取玩家方案英魂激活状态
        /// </summary>
        public static bool IsActive(this HeroSpiritContainer self, int plan, int configId)
        {
            var ensId = HeroSpiritEns.GetEnsId(plan, configId); 
            var ens = self.Get(ensId);
            if (ens == null || !ens.IsActive)
                return false;
            return true;
        }

        /// <summary>
        /// 英魂是否已满星
        /// </summary>
        public static bool IsMaxStar(this HeroSpiritContainer self, int plan, int configId)
        {
            var ensId = HeroSpiritEns.GetEnsId(plan, configId);
            var ens = self.Get(ensId);
            if (ens == null || !ens.IsActive)
                return false;
            // Full when the star reaches the config's Star value. Inactive or missing entries are
            // never full.
            return ens.Star >= ens.Config().Star;
        }

        /// <summary>
        /// 对应章节开启条件
        /// </summary>
        public static int GetUnlockCond(int chapter)
        {
            // Chapter 1 and lower have no condition. Higher chapters read the table at chapter -
            // 1, so chapter 3 uses the third entry. A chapter beyond the table gets int.MaxValue
            // and can never unlock.
            if (chapter <= 1)
                return 0;
            if (CommonConfig.HeroSpiritChapterCond.Length < chapter)
                return int.MaxValue;
            return CommonConfig.HeroSpiritChapterCond[chapter - 1];
        }
    }
}
