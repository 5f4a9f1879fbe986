/*
 * Core role data. The Player back-reference and the per-request Rewards are not persisted. Profile
 * reads through Player, so it throws until Player is set.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    /// <summary>
    /// 玩家的游戏角色
    /// </summary>
    public partial class Role
    {
        [BsonIgnore]
        public Player Player;
        public string Name = "";
        public DData TaskRecords = new DData();
        public DData GiftPacks = new DData();
        public CultivateData CultivateData = new CultivateData();

        public PlayerProfile Profile => Player.Profile;

        /// <summary>
        /// 本次请求获得的奖励
        /// </summary>
        [BsonIgnore]
        public DData Rewards = new DData();
    }
}
