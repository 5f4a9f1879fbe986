/*
 * Config row types and their categories for shop goods and gift packs; each category is a
 * ConfigCategory parameterized by itself and its row type.
 */
namespace ETModel
{
    public class ShopGoodsConfig : Config
    {
        public int ShopType;
        public int Item;
        public int Price;
        public int Limit;
    }

    public class ShopGoodsConfigCategory : ConfigCategory<ShopGoodsConfigCategory, ShopGoodsConfig>
    {
    }

    /// <summary>
    /// 礼包推送，HeroSpiritAchieve为英魂成就达到时推送
    /// </summary>
    public class GiftPackConfig : Config
    {
        public int HeroSpiritAchieve;
    }

    public class GiftPackConfigCategory : ConfigCategory<GiftPackConfigCategory, GiftPackConfig>
    {
    }
}
