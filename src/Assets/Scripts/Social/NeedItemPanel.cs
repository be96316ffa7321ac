/*
 * Shows one "need" item tile in one of two modes. FRIEND_SHOP shows a player's shop block in one
 * of three looks: locked with the level needed to open it, open but empty, or holding an item
 * image. SELECT shows a candidate item inside NeedSelectPanel, with getPanel marking whether it is
 * selected. The parameterless InitData re-runs the matching overload from the stored fields;
 * ClickSelect uses it to redraw after its callback changes the selection. Click dispatches on
 * type, and the callback comes from AddListener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DStore;
    
public class NeedItemPanel : MonoBehaviour {
    [Header("Game Object")]
    public Button btn;
    public Image openImage;
    public Text openText;
    public Text noneText;
    public Image putImage;
    /// <summary>
    /// Selection marker in SELECT mode; it is always hidden in FRIEND_SHOP mode.
    /// </summary>
    public GameObject getPanel;


    /// <summary>
    /// block and playerId are used by FRIEND_SHOP mode and by the parameterless InitData to rebuild
    /// it.
    /// </summary>
    private int block;
    private string playerId;

    /// <summary>
    /// False for locked blocks; ClickFriendShop ignores clicks on the player's own locked blocks.
    /// </summary>
    private bool open;
    /// <summary>
    /// 0 means no item, and SetSprite then leaves the image untouched.
    /// </summary>
    private int itemId;

    private bool bSelect;

    public enum PanelType {FRIEND_SHOP, SELECT}
    private UnityAction action;
    public PanelType type;

    public void InitData() {
        switch (type) {
            case PanelType.FRIEND_SHOP:
                InitData(block, playerId);
                break;
            case PanelType.SELECT:
                // Selection is re-read from needSelect, so the tile reflects changes made by
                // NeedSelectPanel.Select.
                bSelect = UserManager.Instance.PlayerSocialData.needSelect.IndexOf(itemId) >= 0;
                InitData(playerId, itemId, bSelect);
                break;
        }
    }

    public void InitData(string _playerId, int _itemId, bool _bSelect) {
        type = PanelType.SELECT;
        itemId = _itemId;
        bSelect = _bSelect;

        btn.interactable = true;
        openImage.gameObject.SetActive(false);
        noneText.gameObject.SetActive(false);
        // In SELECT mode the item image is always shown, and the lock and empty texts are hidden.
        putImage.gameObject.SetActive(true);

        getPanel.SetActive(bSelect);
        SetSprite();
    }

    public void InitData(int _block, string _playerId) {
        type = PanelType.FRIEND_SHOP;
        playerId = _playerId;
        block = _block;

        btn.interactable = true;

        GameData.ShopBlockData needData;
        // The player's own shop reads local social data; any other id is looked up as a friend in
        // SocialManager.
        if (_playerId == UserManager.Instance.PlayerBasicData._id) {
            // 取得自身資料
            needData = UserManager.Instance.PlayerSocialData.GetNeed(block);
        } else {
            needData = SocialManager.Instance.GetFriend(playerId).social.GetNeed(block);
        }

        noneText.text = LanguageManager.GetText("friend_shop_none");
        // No data for this block means it is not opened yet; the tile shows the level from the
        // block's open cost.
        if (needData == null) {
            // 新增需求

            FileData.OpenCostData openCostData = DataManager.Instance.GetNeedCost(block);

            openText.text = LanguageManager.GetText("need_send_level", new string[1] { openCostData.level.ToString() });

            openImage.gameObject.SetActive(true);
            noneText.gameObject.SetActive(false);
            putImage.gameObject.SetActive(false);
            getPanel.SetActive(false);
            open = false;
        } else {
            // 填入需求
            if (needData.type == 0) {
                // Type 0 is an open block with no requested item, shown as the "none" text.
                openImage.gameObject.SetActive(false);
                noneText.gameObject.SetActive(true);
                putImage.gameObject.SetActive(false);
                getPanel.SetActive(false);
            } else {
                openImage.gameObject.SetActive(false);
                noneText.gameObject.SetActive(false);
                putImage.gameObject.SetActive(true);
                getPanel.SetActive(false);
            }

            // Stored so SetSprite and later redraws know the item; SetSprite does nothing when it
            // is 0.
            itemId = needData.type;
            open = needData.open;
            
            SetSprite();
        }
    }

    private void SetSprite() {
        if (itemId == 0) return;

        putImage.sprite = AssetManager.Instance.GetImage(itemId);
        // Appearance sprites are shrunk to fit the grid cell; other items keep the prefab's image
        // size.
        if (Check.IsAppearance(itemId)) {
            // Needs a GridLayoutGroup on a parent, or this lookup yields null.
            Vector3 gridCellSize = GetComponentInParent<GridLayoutGroup>().cellSize;

            Vector3 spriteSize = putImage.sprite.textureRect.size;

            // Example: a 200x100 sprite in a 100x100 cell gives scale 2 and size 100x50. A 50x50
            // sprite gives scale 1, so sprites are never enlarged.
            float scale = Mathf.Max(spriteSize.x / gridCellSize.x, spriteSize.y / gridCellSize.y, 1);
            Debug.Log(itemId + " : scale " + scale + "(" + gridCellSize + " -- " + spriteSize + ")");


            putImage.rectTransform.sizeDelta = spriteSize/scale;


        }
    }

    /// <summary>
    /// Stores a single callback; a second call replaces the first.
    /// </summary>
    public void AddListener(UnityAction _action) {
        action = _action;
    }

    public void Click() {
        switch (type) {
            case PanelType.FRIEND_SHOP:
                ClickFriendShop();
                break;
            case PanelType.SELECT:
                ClickSelect();
                break;
            default:
                break;
        }
    }

    private void ClickFriendShop() {
        // Clicks on the player's own unopened blocks do nothing.
        if (!open && playerId == UserManager.Instance.PlayerBasicData._id) {
            return;
        }

        // Only tiles in the player's own shop open the selection panel; this tile's callback is
        // handed on for after Confirm.
        if (playerId == UserManager.Instance.playerId) {
            GameObject canvas = UIManager.Instance.ShowPanelOnTop("NeedSelectPanel");
            NeedSelectPanel select = canvas.GetComponent<NeedSelectPanel>();
            select.InitData(action);
        }
    }

    private void ClickSelect() {
        // The callback runs first, so the InitData call below redraws from the updated needSelect.
        if(action != null) action();
        InitData();
    }
}
