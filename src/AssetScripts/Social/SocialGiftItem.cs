/*
 * Builds one cell in the social gift grid and turns taps on it into one of several responses.
 * InitData reads the gift entry at its index from the player's social gift list, fills the icon,
 * amount and price, and sets the state by comparing the social level that slot needs with the
 * player's current level. Click branches on that state: a locked slot shows the level message
 * again, and an open slot hands its index back through the callback supplied by the owning panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SocialGiftItem : MonoBehaviour
{
    /// <summary>
    /// Only the names matter here: Click switches on these members, and the numeric values are not
    /// used by anything in this class.
    /// </summary>
    private enum GiftState { NOT_REACH_LEVEL = 57, OPEN = 77, SENT = 97 }

    [Header("Game Object")]
    public GameObject goodObj;

    public Image itemImage;
    public Text priceText;
    public Image resourceImage;
    public Text numText;

    public GameObject statePanel;
    public Text stateText;

    /// <summary>
    /// The index is the position in PlayerSocialData.gift.list and is also the value passed back to
    /// clickAction, so it must match the list order at the time InitData ran.
    /// </summary>
    int index;
    GiftState state;
    int blockLevel;
    string playerId, playerName;
    UnityAction<int> clickAction;

    void InitData()
    {
        // Rebuilds the cell from the values stored by the last public InitData call.
        InitData(index, playerId, playerName, clickAction);
    }
    public void InitData(int _index, string _playerId,string _playerName, UnityAction<int> _clickAction)
    {
        clickAction = _clickAction;
        index = _index;
        playerId = _playerId;
        playerName = _playerName;
        //init by index and data
        var list = UserManager.Instance.PlayerSocialData.gift.list;
        // If the index is past the end of the list, nothing is set and state keeps its default of
        // 0, which matches no case in Click, so a tap does nothing.
        if(index < list.Count)
        {
            var data = list[index];
            var itemId = data.type;
            SetSprite(itemId);
            numText.text = LanguageManager.GetText("amount_format", new string[] { data.num.ToString() });
            // The price list is read as [resource id, unit price]; with fewer than two entries the
            // price icon and text keep whatever they already showed.
            if(data.price.Count >= 2)
            {
                resourceImage.sprite = AssetManager.Instance.GetImage(data.price[0]);
                priceText.text = data.price[1].ToString();
            }
            // The lookup gets the social level needed to unlock index + 1 gift slots. For example,
            // index 2 asks for the level that opens the third slot, and the slot stays locked
            // while that level is above the player's.
            blockLevel = DataManager.Instance.GetSocialLevelByGiftCount(index + 1);
            if(blockLevel > UserManager.Instance.PlayerSocialData.socialLevel)
            {
                state = GiftState.NOT_REACH_LEVEL;
                statePanel.SetActive(true);
                stateText.text = LanguageManager.GetText("need_send_level", new string[] { blockLevel.ToString() });
                goodObj.SetActive(false);
            }
            else
            {
                state = GiftState.OPEN;
                statePanel.SetActive(false);
                goodObj.SetActive(true);
            }
        }
    }

    void SetSprite(int itemId)
    {
        itemImage.sprite = AssetManager.Instance.GetImage(itemId);
        if (DStore.Check.IsAppearance(itemId))
        {
            // The item is scaled down to fit its cell and is never scaled up. For example, a
            // 200x100 texture in a 100x100 cell gives scale max(2, 1, 1) = 2 and a size of 100x50,
            // while a 50x50 texture keeps scale 1 and its own size.
            Vector3 gridSize = GetComponentInParent<GridLayoutGroup>().cellSize;
            Vector3 imageSize = itemImage.sprite.textureRect.size;
            var scale = Mathf.Max(imageSize.x / gridSize.x, imageSize.y / gridSize.y, 1);
            Debug.Log(itemId + " : scale " + scale + "(" + gridSize + " -- " + imageSize + ")");
            itemImage.rectTransform.sizeDelta = imageSize / scale;
        }
    }
    public void Click()
    {
        switch (state)
        {
            case GiftState.NOT_REACH_LEVEL:
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("need_send_level", new string[] { blockLevel.ToString() }));
                UIManager.Instance.PopUpMessage();
                break;
            case GiftState.SENT:
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("already_sent_gift", new string[] {}));
                UIManager.Instance.PopUpMessage();
                break;
            // An open slot does nothing when no callback was given; the panel passes
            // InitConfirmSend here.
            case GiftState.OPEN:
                if (clickAction != null)
                    clickAction.Invoke(index);
                break;
        }
    }
}
