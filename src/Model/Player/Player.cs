/*
 * Account-level player data: persisted items, records, role, profile, shops and hero spirit state.
 * ExtraMessages is excluded from storage and starts empty for each loaded instance.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    /// <summary>
    /// 玩家账号数据
    /// </summary>
    public partial class Player
    {
        public long Guid;
        public DData Items = new DData();
        public DData Records = new DData();
        public Role Role = new Role();
        public PlayerProfile Profile = new PlayerProfile();
        public ShopContainer Shops = new ShopContainer();
        public HeroSpiritInfo HeroSpiritInfo = new HeroSpiritInfo();
        public HeroSpiritContainer HeroSpiritContainer = new HeroSpiritContainer();

        [BsonIgnore]
        public List<DData> ExtraMessages = new List<DData>();
    }
}
