/*
 * Defines hero spirit config rows and tables. Once loaded, the main table derives its highest
 * chapter and the sorted attribute ids, and splits rows by Type into per-chapter entries or
 * talents. Two further tables hold talent awakening costs and recruit boxes.
 */
using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    public class HeroSpiritConfig : Config
    {
        public int Chapter;
        public int Type;
        public int[] Needs;
        public int Star;
        public int Achieve;
        public int StarAchieve;
        public bool Disable;

        /// <summary>
        /// 属性: [属性id, 基础值, 每星成长, ...]
        /// </summary>
        public int[] Attrs;

        /// <summary>
        /// 天赋
        /// </summary>
        public bool IsSkill() => Type == 1;
    }

    public class HeroSpiritConfigCategory : ConfigCategory<HeroSpiritConfigCategory, HeroSpiritConfig>
    {
        public int MaxChapter { get; private set; }

        public List<int> AttrTypes { get; private set; }

        protected override void AfterLoad()
        {
            // An empty table makes Max throw inside the Instance load, so the table needs at least
            // one row.
            MaxChapter = dict.Values.Max(config => config.Chapter);
            // Takes every third entry of Attrs starting at index 0: Attrs {5,10,2,3,8,1} gives ids
            // 5 and 3.
            AttrTypes = dict.Values.SelectMany(config => config.Attrs.Where((value, index) => index % 3 == 0)).Distinct().OrderBy(id => id).ToList();
        }

        public List<HeroSpiritConfig> GetConfigsByChapter(int chapter) => dict.Values.Where(config => config.Chapter == chapter && !config.IsSkill()).ToList();

        public List<HeroSpiritConfig> GetAllSkillList() => dict.Values.Where(config => config.IsSkill()).ToList();
    }

    /// <summary>
    /// 天赋觉醒消耗，id为章节
    /// </summary>
    public class HeroSpiritSkillConfig : Config
    {
        public int[] Needs;
    }

    public class HeroSpiritSkillConfigCategory : ConfigCategory<HeroSpiritSkillConfigCategory, HeroSpiritSkillConfig>
    {
    }

    /// <summary>
    /// 英魂招募宝箱，id为宝箱道具
    /// </summary>
    public class HeroSpiritDrawConfig : Config
    {
        public int[] Props;
        public int[][] Items;
    }

    public class HeroSpiritDrawConfigCategory : ConfigCategory<HeroSpiritDrawConfigCategory, HeroSpiritDrawConfig>
    {
        /// <summary>
        /// Gives null when the box id has no row.
        /// </summary>
        public int[] GetBoxProp(int boxItemId) => Get(boxItemId)?.Props;

        /// <summary>
        /// Reads the row whose id is type plus 1319 and returns a copy of its Items entry for the
        /// quality, which counts from 1: quality 1 reads Items[0].
        /// </summary>
        public List<int> GetItemList(int type, int quality) => Get(1319 + type).Items[quality - 1].ToList();
    }
}
