/*
 * Creates a player and links its parts, and handles item counts, reward entries, records and extra
 * messages. Items and records are stored in DData keyed by id strings.
 */
using System.Linq;
using ETHotfixExtensions;
using ETModel;

namespace ETHotfix
{
    public static partial class PlayerSystem
    {
        public static Player Create(long guid)
        {
            var player = new Player { Guid = guid };
            // One shop is made per distinct ShopType in the goods configs, refreshed at creation
            // and keyed by the type's name.
            foreach (var type in ShopGoodsConfigCategory.Instance.Values.Select(config => config.ShopType).Distinct())
            {
                var shop = new PlayerShop { Type = type };
                shop.RefreshShopGood();
                player.Shops.Shops[type.ToString()] = shop;
            }
            player.Awake();
            return player;
        }

        /// <summary>
        /// 创建或加载后关联各部分数据
        /// </summary>
        public static void Awake(this Player self)
        {
            // Back references are not restored by deserialization, so both Create and the loading
            // path call Awake.
            self.Role.Player = self;
            self.Role.CultivateData.Role = self.Role;
            self.HeroSpiritInfo.Domain = self;
            self.HeroSpiritContainer.Domain = self;
            self.HeroSpiritContainer.Awake();
        }

        public static int GetItemNum(this Player self, int itemId) => self.Items.QueryInt(itemId.ToString());

        /// <summary>
        /// 发放道具，flag为0时计入本次奖励
        /// </summary>
        public static void GiveBonus(this Player self, int itemId, int count, string logFrom, int flag = 0)
        {
            self.Items[itemId.ToString()] = self.GetItemNum(itemId) + count;
            Log.Info($"{self.Guid} +{itemId}x{count} {logFrom}");
            // A nonzero flag grants the item without adding an entry to the reward list.
            if (flag != 0)
                return;
            // A new id per grant gives each grant its own reward entry, even for the same item.
            var uid = IdGenerater.GenerateId();
            self.Role.Rewards[uid.UID()] = RewardInfo.Create(uid, itemId, count).Export();
        }

        /// <summary>
        /// 扣除道具，不足时不扣并返回false
        /// </summary>
        public static bool CostItem(this Player self, int itemId, int count, string logFrom)
        {
            // Holding exactly count is enough and leaves 0; a shortfall changes nothing.
            if (self.GetItemNum(itemId) < count)
            {
                self.LogError($"道具不足 {itemId}x{count} {logFrom}");
                return false;
            }
            self.Items[itemId.ToString()] = self.GetItemNum(itemId) - count;
            Log.Info($"{self.Guid} -{itemId}x{count} {logFrom}");
            return true;
        }

        public static int GetRecord(this Player self, int key) => self.Records.QueryInt(key.ToString());

        public static void SetRecord(this Player self, int key, int value) => self.Records[key.ToString()] = value;

        /// <summary>
        /// Messages are appended; nothing here clears the list.
        /// </summary>
        public static void AddExtraMessage(this Player self, int type, int arg) => self.ExtraMessages.Add(new DData { { "type", type }, { "arg", arg } });

        public static void LogError(this Player self, string msg) => Log.Error($"[{self.Guid}] {msg}");
    }
}
