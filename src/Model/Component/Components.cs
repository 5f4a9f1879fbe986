/*
 * Declares two component types that have no members.
 */
namespace ETModel
{
    public class ShopComponent
    {
    }

    public class GiftPackComponent
    {
    }
}
