/*
 * Shows one social binding reward entry as a row of item icons with a claim button. InitData
 * stores the entry id and type, spawns a GiftRewardPanel per reward item under content, then
 * UpdateGetButton derives a three-way state from PlayerSocialData.bind. GetReward acts on that
 * cached state. CAN_GET sends a claim request and re-evaluates the state when it completes; the
 * other states only show a popup. The state is recomputed only in InitData and after a successful
 * claim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class InviteRewardFrame : MonoBehaviour {
    public Transform content;
    public Button getButton;
    public Text getText;

    /// <summary>
    /// type is cached so GetReward can build the claim URL without reloading the entry.
    /// </summary>
    private int id, type;

    private enum ButtonState{ NO_REACH, CAN_GET, GOT }
    /// <summary>
    /// Defaults to NO_REACH, the first enum member, until UpdateGetButton assigns it.
    /// </summary>
    private ButtonState state;

    public void InitData(int _id) {
        id = _id;
        FileData.SocialBindingReward data = DataManager.Instance.GetSocialBindingRewardById(id);
        type = data.type;
        GameObject prefab = AssetManager.Instance.GetPrefab("GiftRewardPanel");

        foreach (var reward in data.arrayData) {
            GameObject obj = GameObject.Instantiate(prefab, content);
            RewardScript script = obj.GetComponent<RewardScript>();
            // Every reward icon is initialized in the OPENED state.
            script.Init(reward.itemId, reward.num, RewardScript.RewardState.OPENED);
        }
        UpdateGetButton();
    }

    void UpdateGetButton() {
        FileData.SocialBindingReward data = DataManager.Instance.GetSocialBindingRewardById(id);
        GameData.SocialBindData socialBind = UserManager.Instance.PlayerSocialData.bind;

        // Null when nothing has been claimed yet for this reward id.
        GameData.RewardListData list = socialBind.GetRewardGet(id);
        
        if (data.type == ConfigManager.GetData("bind_reward_level").AsInt) {
            // 等級
            List<GameData.PlayerBasicData> streetData = SocialManager.Instance.GetStreetData((int)ConfigManager.GetData("street_bind"));

            // Revenue levels of bound players, looked up by id in the street_bind street data;
            // First throws if an id is missing.
            List<int> boundList = new List<int>();
            for (int i = 0; i < socialBind.bound.Count; i++) {
                string playerId = socialBind.bound[i];
                GameData.PlayerBasicData data2 = streetData.First(x => x._id == playerId);
                boundList.Add(data2.revenue_level);
            }
            // Number of bound friends at or above the required level.
            int count = boundList.Count((x) => x >= data.para);
            int total = ConfigManager.GetData("binding_times").AsInt;

            // old is how many times this reward has already been claimed.
            int old = list != null ? list.list.Count : 0;
            // Example with total 5: count 3 and old 1 give CAN_GET, count 3 and old 3 give
            // NO_REACH, count 5 and old 5 give GOT, and count 6 gives NO_REACH.
            if (count <= total && count > old) {
                state = ButtonState.CAN_GET;
            } else if (count == total) {
                // 已取得
                state = ButtonState.GOT;
            } else {
                state = ButtonState.NO_REACH;
            }
        } else if (data.type == ConfigManager.GetData("bind_reward_soysauce").AsInt) {
            // 醬油
            if (socialBind.purchase < data.para) {
                // 未達條件
                state = ButtonState.NO_REACH;
            } else if(list == null) {
                // 可領取
                state = ButtonState.CAN_GET;
            } else {
                // The purchase condition is met and a claim record exists.
                state = ButtonState.GOT;
            }
        }
        // If the type matches neither config value, state keeps its previous value; the button is
        // clickable only for CAN_GET.
        getButton.interactable = state == ButtonState.CAN_GET;
        getText.text = LanguageManager.GetText("get", new string[1] { string.Empty });
    }

    public void GetReward() {
        if (state == ButtonState.CAN_GET) {
            // Example: type 1 and id 3 request "game/social/getBindReward/1/3".
            GeneralGetRequest getRequest = new GeneralGetRequest("game/social/getBindReward/" + type + "/" + id);
            getRequest.SetCompleteAction(
                delegate () {
                    // After a successful claim, the item popup is shown and the button state is
                    // recomputed from the updated bind data.
                    UIManager.Instance.ShowGetItem(false, null);
                    this.UpdateGetButton();
                }
            );
            DNetworkManager.Instance.PushRequest(getRequest).StartSend();
        }else if (state == ButtonState.NO_REACH) {
            // NO_REACH shows a localized error message instead of sending a request.
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(91009));
            UIManager.Instance.PopUpMessage();
        }else if (state == ButtonState.GOT) {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("already_got_reward"));
            UIManager.Instance.PopUpMessage();
        }
    }
}
