/*
 * Lets the player choose which items to request in their shop's need blocks. InitData rebuilds
 * PlayerSocialData.needSelect from the currently filled need blocks, then fills giftContent with
 * SELECT-mode NeedItemPanel tiles whose click calls Select. Select toggles an item in needSelect,
 * capped at the number of need blocks. Confirm posts the list as itemIds, then runs the caller's
 * update callback and destroys the panel. needSelect is shared with NeedItemPanel, which reads it
 * to redraw tiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DStore;
    
public class NeedSelectPanel : MonoBehaviour {
    [Header("Gift")]
    public Transform giftContent;
    public Text titleText;

    /// <summary>
    /// Set by InitData and invoked unconditionally in Confirm's callback, so InitData must run
    /// before Confirm.
    /// </summary>
    private UnityAction update;

    private void Start() {
        titleText.text = LanguageManager.GetText("friend_shop_need");
    }

    public void InitData(UnityAction _update) {
        update = _update;

        // needSelect is cleared and rebuilt, so any earlier edits are dropped and the selection
        // starts from the saved need items.
        UserManager.Instance.PlayerSocialData.needSelect.Clear();
        foreach (GameData.ShopBlockData data in UserManager.Instance.PlayerSocialData.need) {
            if (data.type != 0) {
                UserManager.Instance.PlayerSocialData.needSelect.Add(data.type);
            }
        }

        // The panel always opens on the material category.
        InitContent(ConfigManager.GetData("material_head").AsInt);
    }

    private void InitContent(int type) {
        // Old tiles are removed so switching category does not stack lists.
        Utils.DestoryAllChildren(giftContent);

        GameObject prefab = AssetManager.Instance.GetPrefab("NeedItemPanel");
        
        if (type == ConfigManager.GetData("material_head").AsInt) {
            List<FileData.MaterialData> copyData = DataManager.Instance.GetMaterialCanOrder();
            // Ascending score puts items already needed (1000 plus level) before the rest (2000
            // plus level), each group ordered by level. Example: a needed level 5 item scores
            // 1005, a level 1 item not needed scores 2001.
            copyData.Sort(delegate (FileData.MaterialData a, FileData.MaterialData b) {
                int a1 = SortingScore(a);
                int b1 = SortingScore(b);
                return a1 - b1;
            });
            foreach (FileData.MaterialData data in copyData) {
                // Only priced materials at or below the player's revenue level are offered.
                if (data.price > 0 && Check.IsMaterial(data.id) && UserManager.Instance.PlayerBasicData.revenue_level >= data.level) {
                    InsertItem(prefab, data.id);
                }
            }
        }else if (type == ConfigManager.GetData("appearance_head").AsInt) {
            // Every appearance entry is offered, with no filter, in dictionary order.
            Dictionary<int, FileData.AppearanceData> appearance = DataManager.Instance.GetAppearanceData();
            foreach (var item in appearance) {
                InsertItem(prefab, item.Key);
            }
        } else {
            Debug.LogError("資料錯誤");
        }
    }

    private void InsertItem(GameObject obj, int itemId) {
        GameObject newObj = Instantiate(obj, giftContent);
        NeedItemPanel itemPanel = newObj.GetComponent<NeedItemPanel>();
        // The initial highlight comes from HasNeed; after a click the tile redraws from needSelect
        // instead.
        itemPanel.InitData(UserManager.Instance.playerId, itemId, UserManager.Instance.PlayerSocialData.HasNeed(itemId));
        itemPanel.AddListener(() => {
            // Each lambda captures its own itemId, so every tile toggles its own item.
            Select(itemId);
        });
    }

    /// <summary>
    /// Returns true only when the item was added; removal and a refused add both return false.
    /// </summary>
    public bool Select(int itemId) {
        List<int> list = UserManager.Instance.PlayerSocialData.needSelect;
        Debug.Log("Select : " + itemId + " --- " + list.Count + "/" + UserManager.Instance.PlayerSocialData.need.Count);
        if (list.IndexOf(itemId) >= 0) {
            list.Remove(itemId);
            return false;
        } else {
            // Example: with 3 need blocks and 3 items already selected, a fourth selection shows
            // the limit popup and is refused.
            if (list.Count >= UserManager.Instance.PlayerSocialData.need.Count) {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("friend_shop_need_limit"));
                UIManager.Instance.PopUpMessage();
                return false;
            }
            list.Add(itemId);
        }

        return true;
    }

    public void Confirm() {
        SimpleJSON.JSONObject jsonParameters = new SimpleJSON.JSONObject();
        // Builds itemIds as a JSON array in needSelect order.
        jsonParameters["itemIds"] = new SimpleJSON.JSONArray();
        for (int i = 0; i < UserManager.Instance.PlayerSocialData.needSelect.Count; i++) {
            jsonParameters["itemIds"][i] = UserManager.Instance.PlayerSocialData.needSelect[i];
        }

        GeneralPostRequest postRequest = new GeneralPostRequest("game/social/setNeedItems");
        postRequest.data = jsonParameters.ToString();
        postRequest.SetCompleteAction(
            delegate () {
                // The caller's refresh runs before the panel is destroyed.
                update();
                UIManager.Instance.DestroyPanel("NeedSelectPanel");
            }
        );
        DNetworkManager.Instance.PushRequest(postRequest).StartSend();
    }

    private int SortingScore(FileData.MaterialData _data) {
        int score = 2000;
        if (UserManager.Instance.PlayerSocialData.HasNeed(_data.id)) {
            score -= 1000;
        }
        score += _data.level;

        return score;
    }
}
