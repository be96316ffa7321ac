using UnityEngine;
using UnityEngine.UI;

// One reward cell ("GiftRewardPanel"): an opened reward shows the item's picture and amount,
// a closed one only the gift box.
public class RewardScript : MonoBehaviour
{
    public enum RewardState
    {
        CLOSED,
        OPENED
    }

    public Image itemImage;
    public Text numText;

    public void Init(int itemId, int num, RewardState state)
    {
        bool opened = state == RewardState.OPENED;
        itemImage.sprite = opened ? GetItemScript.GetItemImage(itemId) : AssetManager.Instance.GetImage("Gift");
        numText.text = LanguageManager.GetText("amount_format", num.ToString());
        numText.gameObject.SetActive(opened);
    }
}
