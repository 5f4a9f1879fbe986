/*
 * Hero spirit entity whose Id packs a plan and a config id, which Plan and ClassId unpack.
 * Example: plan 2 with config 345 gives 200345, read back as plan 2 and class 345.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    /// <summary>
    /// 英魂实体，id = 方案 * 100000 + 配表id
    /// </summary>
    public class HeroSpiritEns : Ens
    {
        public int Star;
        public bool IsActive;
        public bool IsWish;

        /// <summary>
        /// 上次绑定时计入的成就
        /// </summary>
        [BsonIgnore]
        public int Achieve;

        [BsonIgnore]
        public HeroSpiritContainer Parent;

        public int Plan => (int)(Id / 100000);

        public int ClassId => (int)(Id % 100000);

        /// <summary>
        /// The 100000L literal makes the multiplication run in long.
        /// </summary>
        public static long GetEnsId(int plan, int configId) => plan * 100000L + configId;

        public HeroSpiritConfig Config() => HeroSpiritConfigCategory.Instance.Get(ClassId);
    }
}
