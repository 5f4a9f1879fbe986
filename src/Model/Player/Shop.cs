/*
 * Per-player shops keyed by shop type, each holding goods entries keyed by goods uid with the item
 * and a purchase count. RefreshShopGood rebuilds the entries from config for the matching ShopType
 * and resets every count to 0.
 */
using System.Collections.Generic;

namespace ETModel
{
    public static class ShopKey
    {
        public const string Item = "Item";
        public const string Count = "Count";
    }

    /// <summary>
    /// 玩家商店: 商品uid -> {Item 道具, Count 已购}
    /// </summary>
    public class PlayerShop
    {
        public int Type;
        public DData ShopItems = new DData();

        public ShopGoodsConfig GetGoodsConfig(int id) => ShopGoodsConfigCategory.Instance.Get(id);

        public bool IsSellout(int id)
        {
            var config = GetGoodsConfig(id);
            // Sold out only when config has a positive Limit and the count has reached it. A
            // missing entry makes the comparison against null, which is false.
            return config != null && config.Limit > 0 && (ShopItems.Query(RadixHelper.UID(id)) as DData)?.QueryInt(ShopKey.Count) >= config.Limit;
        }

        public void RefreshShopGood()
        {
            ShopItems.Clear();
            foreach (var config in ShopGoodsConfigCategory.Instance.Values)
            {
                if (config.ShopType == Type)
                    ShopItems[RadixHelper.UID(config.Id)] = new DData { { ShopKey.Item, config.Item }, { ShopKey.Count, 0 } };
            }
        }
    }

    public class ShopContainer
    {
        public Dictionary<string, PlayerShop> Shops = new Dictionary<string, PlayerShop>();

        /// <summary>
        /// Returns null for a shop type that has no entry.
        /// </summary>
        public PlayerShop Get(int type) => Shops.TryGetValue(type.ToString(), out var shop) ? shop : null;
    }
}
