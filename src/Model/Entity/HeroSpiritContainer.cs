/*
 * Adds per-plan caches of attribute totals and achievement counts to the hero spirit container.
 * None of these caches are persisted, so they start empty after loading. New calls
 * HeroSpiritContainerExtension.Bind with true after inserting, and Remove calls it with false
 * before deleting, so the entity is bound while it is in the dictionary. The Get helpers create a
 * plan's dictionary on first access, and a missing chapter or plan reads as 0.
 */
using System.Collections.Generic;
using ETHotfix;
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    public class HeroSpiritContainer : Container<HeroSpiritEns>
    {
        [BsonIgnore]
        public Dictionary<int, Dictionary<int, long>> TotalAttrs = new Dictionary<int, Dictionary<int, long>>();

        [BsonIgnore]
        public Dictionary<int, Dictionary<int, int>> ChapterAchieves = new Dictionary<int, Dictionary<int, int>>();

        [BsonIgnore]
        public Dictionary<int, int> TotalAchieves = new Dictionary<int, int>();

        public override HeroSpiritEns New(string uid)
        {
            var ens = base.New(uid);
            ens.Parent = this;
            HeroSpiritContainerExtension.Bind(this, ens, true);
            return ens;
        }

        public override void Remove(long id)
        {
            // The lookup comes before base.Remove so the entity can still be unbound. An unknown
            // id skips the unbind, and the removal then does nothing.
            var ens = Get(id);
            if (ens != null)
                HeroSpiritContainerExtension.Bind(this, ens, false);
            base.Remove(id);
        }

        public Dictionary<int, long> GetTotalAttr(int plan)
        {
            if (!TotalAttrs.TryGetValue(plan, out var attr))
                TotalAttrs[plan] = attr = new Dictionary<int, long>();
            return attr;
        }

        public Dictionary<int, int> GetChapterAchieveDict(int plan)
        {
            if (!ChapterAchieves.TryGetValue(plan, out var dict))
                ChapterAchieves[plan] = dict = new Dictionary<int, int>();
            return dict;
        }

        public int GetChapterAchieve(int plan, int chapter) => GetChapterAchieveDict(plan).TryGetValue(chapter, out var achieve) ? achieve : 0;

        public int GetTotalAchieve(int plan) => TotalAchieves.TryGetValue(plan, out var achieve) ? achieve : 0;

        /// <summary>
        /// Example: a stored total of 5 plus achieve 3 stores 8. A plan with no entry starts from
        /// 0.
        /// </summary>
        public void AddTotalAchieve(int plan, int achieve) => TotalAchieves[plan] = GetTotalAchieve(plan) + achieve;
    }
}
