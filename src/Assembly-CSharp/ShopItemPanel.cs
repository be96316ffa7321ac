using UnityEngine;
using UnityEngine.UI;

// One block of a player's friend shop ("ShopItemPanel"; FriendShopPanel lists them): the item on sale with
// its amount and price in social points, "Nothing here" for an open block with nothing on it, or a lock
// for a block not open yet.
public class ShopItemPanel : MonoBehaviour
{
    public Image itemImage;
    public Text numText;
    public Text priceText;
    public Text noneText;
    public GameObject lockObj;

    public void InitData(int block, string playerId)
    {
        GameData.PlayerFriendShopData shop = UserManager.Instance.IsMe(playerId) ? UserManager.Instance.PlayerFriendShopData : SocialManager.Instance.GetFriend(playerId).friendShop;
        GameData.ShopBlockData data = shop == null ? null : shop.GetShop(block);
        bool open = data != null && data.open;
        bool onSale = open && data.type != 0 && data.num > 0;

        lockObj.SetActive(!open);
        noneText.gameObject.SetActive(open && !onSale);
        noneText.text = LanguageManager.GetText("friend_shop_none");
        itemImage.gameObject.SetActive(onSale);
        numText.gameObject.SetActive(onSale);
        priceText.gameObject.SetActive(onSale);
        if (onSale)
        {
            itemImage.sprite = AssetManager.Instance.GetImage(data.type);
            numText.text = LanguageManager.GetText("amount_format", data.num.ToString());
            priceText.text = data.price.ToString();
        }
    }
}
