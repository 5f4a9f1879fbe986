/*
 * Shop purchase and gift pack pushes. BuyItem checks that the goods entry matches, checks the
 * sellout state, charges diamonds, grants one item and counts the purchase. Gift packs are pushed
 * once hero spirit achievement reaches their threshold.
 */
using ETModel;

namespace ETHotfix
{
    public static class ShopComponentSystem
    {
        /// <summary>
        /// 购买一件商品: 扣钻石，发道具，计购买次数
        /// </summary>
        public static string BuyItem(ShopComponent self, Role role, int shopType, int goodsId, int itemId)
        {
            var shop = role.Player.Shops.Get(shopType);
            var config = shop?.GetGoodsConfig(goodsId);
            // Every mismatch returns Data_Error, including goods missing from the player's shop
            // list under their UID key.
            if (config == null || config.ShopType != shopType || config.Item != itemId || !(shop.ShopItems.Query(RadixHelper.UID(goodsId)) is DData goods))
                return "Data_Error";
            if (shop.IsSellout(goodsId))
                return "Shop_Sellout";
            // Diamonds are charged before the item is granted. If diamonds are short, nothing
            // changes.
            if (!role.UseDiamond(config.Price, "商店购买"))
                return "NotEnough_Item";
            role.GiveBonus(config.Item, 1, "商店购买");
            goods[ShopKey.Count] = goods.QueryInt(ShopKey.Count) + 1;
            return null;
        }
    }

    public static class GiftPackComponentSystem
    {
        /// <summary>
        /// 英魂成就达到礼包条件时推送礼包
        /// </summary>
        public static void TryPushHeroSpirit(GiftPackComponent self, Role role, int achieve)
        {
            foreach (var config in GiftPackConfigCategory.Instance.Values)
            {
                // Packs with a threshold of 0 are never pushed. A pack already present keeps its
                // first push time, so each pack is pushed at most once.
                if (config.HeroSpiritAchieve > 0 && achieve >= config.HeroSpiritAchieve && !role.GiftPacks.ContainsKey(config.Id.ToString()))
                    role.GiftPacks[config.Id.ToString()] = DateMgr.Game.Now;
            }
        }
    }
}
