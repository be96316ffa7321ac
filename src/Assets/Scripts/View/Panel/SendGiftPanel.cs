using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The "SendGiftPanel" (InteractionPanel.SendGift from the player's own menu; GotoManager's free send): the player's
// friends, the FRIEND street the caller has fetched, one "SendGiftItem" row each ("NameText", "LevelText"; the row is
// a button). Choosing one gets that friend's data (game/social/getFriendData) and opens the gift panel for that friend.
public class SendGiftPanel : MonoBehaviour
{
    public UIAction uiAction;
    public Text titleText;
    public Transform friendList;

    private void Awake()
    {
        uiAction.SetAction(ShowFriends, null);
    }

    private void ShowFriends()
    {
        titleText.text = LanguageManager.GetText("interact_send_gift");
        DStore.Utils.DestoryAllChildren(friendList);
        List<GameData.PlayerBasicData> friends = SocialManager.Instance.GetStreetData((int)SocialScript.StreetType.FRIEND) ?? new List<GameData.PlayerBasicData>();
        foreach (GameData.PlayerBasicData friend in friends)
        {
            Transform item = Instantiate(AssetManager.Instance.GetPrefab("SendGiftItem"), friendList, false).transform;
            item.Find("NameText").GetComponent<Text>().text = friend.Name;
            item.Find("LevelText").GetComponent<Text>().text = LanguageManager.GetText("send_level", friend.revenue_level.ToString());
            string id = friend._id;
            item.GetComponent<Button>().onClick.AddListener(() => ChooseFriend(id));
        }
    }

    public void ChooseFriend(string id)
    {
        SocialRequest request = SocialRequest.GetFriendData(id, "street");
        request.SetCompleteAction(() =>
        {
            GameObject panel = UIManager.Instance.ShowPanel("SocialGiftPanel", true, false);
            panel.GetComponent<SocialGiftPanel>().InitData(id);
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
}
