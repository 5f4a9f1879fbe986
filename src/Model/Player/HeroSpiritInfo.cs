/*
 * Stores the active plan and per-plan hero spirit settings, each plan as a DData under its number
 * as a string key. GetPlan creates a plan's DData on first access, so the plan getters also insert
 * an empty entry. List settings are read back as IEnumerable and cast per element. Missing lists
 * fall back to config defaults or to empty lists. The per-plan item counts record what each plan
 * consumed, which GetPlanItemRemain uses to work out what another plan could spend.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    /// <summary>
    /// 英魂录: 当前方案，各方案的道具消耗、名称、排序、屏蔽与章节设置
    /// </summary>
    public class HeroSpiritInfo
    {
        [BsonIgnore]
        public Player Domain;
        public int Plan;
        public int MaxAchieve;
        public long ResetTime;
        public DData ChapterResetTimes = new DData();
        public Dictionary<string, DData> Plans = new Dictionary<string, DData>();

        private DData GetPlan(int plan)
        {
            if (!Plans.TryGetValue(plan.ToString(), out var data))
                Plans[plan.ToString()] = data = new DData();
            return data;
        }

        /// <summary>
        /// Casting each element lets any stored enumerable come back as List&lt;T&gt;. A missing
        /// key, or a value that is not enumerable, yields null.
        /// </summary>
        private List<T> GetPlanList<T>(int plan, string key) => (GetPlan(plan).Query(key) as IEnumerable)?.Cast<T>().ToList();

        public long GetChapterResetTime(int chapter) => ChapterResetTimes.QueryLong(chapter.ToString());

        public void SetChapterResetTime(int chapter, long time) => ChapterResetTimes[chapter.ToString()] = time;

        public DData GetPlanItems(int plan)
        {
            var items = GetPlan(plan).QueryDData("Items") ?? new DData();
            // The items are written back even when they already existed, so a newly created DData
            // gets stored and edits made through the returned reference persist.
            GetPlan(plan)["Items"] = items;
            return items;
        }

        public void AddPlanItemUse(int plan, int itemId, int count)
        {
            var items = GetPlanItems(plan);
            items[itemId.ToString()] = items.QueryInt(itemId.ToString()) + count;
        }

        /// <summary>
        /// 方案可用道具: 当前方案为背包数量，其他方案还可算上当前方案可返还的道具
        /// </summary>
        public int GetPlanItemRemain(int plan, int itemId)
        {
            var key = itemId.ToString();
            var remain = Domain.Items.QueryInt(key);
            // Example: the bag holds 10, the current plan used 6 and the target plan used 2, so
            // remain is 10 + 6 - 2 = 14.
            if (plan != Plan)
                remain += GetPlanItems(Plan).QueryInt(key) - GetPlanItems(plan).QueryInt(key);
            return remain;
        }

        public void SetPlanName(int plan, string name) => GetPlan(plan)["Name"] = name;

        public List<int> GetPlanOrder(int plan) => GetPlanList<int>(plan, "Orders") ?? HeroSpiritConfigCategory.Instance.AttrTypes.ToList();

        public void SetPlanOrder(int plan, List<int> orders) => GetPlan(plan)["Orders"] = orders;

        public void SetPlanDisable(int plan, int index, bool value)
        {
            var disables = GetPlanList<bool>(plan, "Disables") ?? new List<bool>();
            // Pads with false until index is valid. A negative index leaves the values unchanged,
            // but the list is still stored.
            while (disables.Count <= index)
                disables.Add(false);
            if (index >= 0)
                disables[index] = value;
            GetPlan(plan)["Disables"] = disables;
        }

        /// <summary>
        /// 章节顺序(0起)，未设置的章节按序补齐
        /// </summary>
        public List<int> GetPlanChapterOrder(int plan)
        {
            var orders = GetPlanList<int>(plan, "ChapterOrders") ?? new List<int>();
            // Example: a stored order of [2, 0] with MaxChapter 4 becomes [2, 0, 1, 3].
            for (var i = 0; i < HeroSpiritConfigCategory.Instance.MaxChapter; i++)
            {
                if (!orders.Contains(i))
                    orders.Add(i);
            }
            return orders;
        }

        public void SetPlanChapterOrder(int plan, List<int> orders) => GetPlan(plan)["ChapterOrders"] = orders;

        public void SetPlanChapterDisable(int plan, List<bool> disables) => GetPlan(plan)["ChapterDisables"] = disables;

        public int GetPlanChapterUpper(int plan, int chapter)
        {
            var uppers = GetPlanList<int>(plan, "ChapterUppers");
            // An unset list or an out-of-range chapter reads as 0.
            return uppers != null && chapter >= 0 && chapter < uppers.Count ? uppers[chapter] : 0;
        }

        public void SetPlanChapterUpper(int plan, List<int> uppers) => GetPlan(plan)["ChapterUppers"] = uppers;

        /// <summary>
        /// 一键升级的候选配表: 按章节顺序，跳过屏蔽章节、天赋与停用配表
        /// </summary>
        public List<int> GetAvailableConfigs(int plan)
        {
            var disables = GetPlanList<bool>(plan, "ChapterDisables") ?? new List<bool>();
            var list = new List<int>();
            foreach (var chapter in GetPlanChapterOrder(plan))
            {
                // Chapters beyond the length of the disable list count as enabled.
                if (chapter < disables.Count && disables[chapter])
                    continue;
                // Chapter orders are 0-based, but GetConfigsByChapter is called with chapter + 1.
                list.AddRange(HeroSpiritConfigCategory.Instance.GetConfigsByChapter(chapter + 1).Where(config => !config.Disable).Select(config => config.Id));
            }
            return list;
        }
    }
}
