/*
 * Turns each cultivation system's progress into attributes. Every Refresh method adds up a level
 * total from role or player data. RefreshLevels then turns that total into one attribute through
 * CultivateAttrs and passes it to Refresh. FixPlayerAttrs reruns all of them to rebuild the full
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    public static partial class CultivateDataSystem
    {
        /// <summary>
        /// 按该系统的等级合计计算属性(CommonConfig.CultivateAttrs)
        /// </summary>
        private static void RefreshLevels(this CultivateData self, string system, long levels)
        {
            // config[0] is the attribute id and config[1] is the value per level; a system missing
            // from the table makes the indexer throw KeyNotFoundException.
            var config = CommonConfig.CultivateAttrs[system];
            // For example, config [101, 5] with 12 levels refreshes attribute 101 to 60; the
            // product is computed as long.
            self.Refresh(system, new Dictionary<int, long> { { config[0], config[1] * levels } });
        }

        /// <summary>
        /// Every value must convert to Int64; an empty DData sums to 0.
        /// </summary>
        private static long Sum(DData data) => data.Values.Sum(value => Convert.ToInt64(value));

        public static void RefreshShapeFetter(this CultivateData self) => self.RefreshLevels("ShapeFetter", Sum(self.Role.Profile.ShapeFetterLevels));

        /// <summary>
        /// Counts owned shapes, so each shape is worth one level.
        /// </summary>
        public static void RefreshShapesAttr(this CultivateData self) => self.RefreshLevels("Shapes", self.Role.ShapeContainer.Items.Count);

        public static void RefreshEngineAttr(this CultivateData self)
        {
            var profile = self.Role.Profile;
            // The engine level, crystal levels and power chip levels are pooled into one total.
            self.RefreshLevels("Engine", profile.EngineLevel + Sum(profile.EngineCrystals) + Sum(self.Role.Player.PowerChip));
        }

        public static void RefreshZodiacAttr(this CultivateData self) => self.RefreshLevels("Zodiac", Sum(self.Role.Player.Zodiac));

        public static void RefreshPictureAttr(this CultivateData self) =>
            self.RefreshLevels("Picture", UnitConfigCategory.Instance.GetAllHero().Sum(hero => self.Role.Player.GetRecord(RecordType.HeroPictureAll, hero)));

        public static void RefreshOriginAltarAttr(this CultivateData self) => self.RefreshLevels("OriginAltar", self.Role.OriginAltarInfo.Count);

        public static void RefreshCollectSteleAttr(this CultivateData self) => self.RefreshLevels("CollectStele", Sum(self.Role.Player.CollectionStele));

        public static void RefreshFishRodAttr(this CultivateData self) => self.RefreshLevels("FishRod", self.Role.Player.FishingInfo.RodLevel);

        public static void RefreshFishsAttr(this CultivateData self) => self.RefreshLevels("Fishs", Sum(self.Role.Player.Fishs));

        /// <summary>
        /// Collection group levels plus one level per collected item.
        /// </summary>
        public static void RefreshCollectAttr(this CultivateData self) => self.RefreshLevels("Collect", Sum(self.Role.Profile.CollectionGroupLevels) + self.Role.Player.Collections.Count);

        /// <summary>
        /// Collect value plus the summed attribute bonus entries.
        /// </summary>
        public static void RefreshCollectValueAttr(this CultivateData self) => self.RefreshLevels("CollectValue", self.Role.Profile.CollectValue + Sum(self.Role.Profile.CollectAttrBonus));

        public static void RefreshVIPAttr(this CultivateData self) => self.RefreshLevels("VIP", self.Role.VipLevel);

        /// <summary>
        /// 重算全部养成属性
        /// </summary>
        public static void FixPlayerAttrs(this Player self)
        {
            var data = self.Role.CultivateData;
            data.RefreshShapeFetter();
            data.RefreshShapesAttr();
            data.RefreshEngineAttr();
            data.RefreshZodiacAttr();
            data.RefreshPictureAttr();
            data.RefreshOriginAltarAttr();
            data.RefreshCollectSteleAttr();
            data.RefreshFishRodAttr();
            data.RefreshFishsAttr();
            data.RefreshHeroSpirit();
            data.RefreshCollectAttr();
            data.RefreshCollectValueAttr();
            data.RefreshVIPAttr();
        }
    }
}
