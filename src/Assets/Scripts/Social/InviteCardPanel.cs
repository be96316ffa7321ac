/*
 * Shows an invite or binding card. InitUI picks the mode, reads the reward list and the reward cap
 * from config, and takes the current count from the player's social data. It then spawns reward
 * entries and asks FirebaseManager for a share link. SetUri is passed as the callback for that
 * request; it stores the link and draws it as a QR code, and Share uses the stored link.
 */
using DStore;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InviteCardPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned only in SetUri, which InitUI passes to FirebaseManager as the callback.
    /// </summary>
    private Uri uri;

    public enum InviteType
    {
        INVITE,
        BINDING
    }

    /// <summary>
    /// Set only by InitUI. SetLanguage and Share switch on it through Type.
    /// </summary>
    private InviteType _type;
    public InviteType Type { get { return _type; } }

    public Text titleText;
    public Image qrcodeImage;
    public Transform rewardContent;
    public Text rewardTimesTitleText;
    public Text rewardTimesText;
    public Text buttonLimitText;
    public Text buttonText;

    /// <summary>
    /// Only the title depends on the mode; the times label, limit label and share button text are
    /// the same for both modes.
    /// </summary>
    public void SetLanguage()
    {
        switch (Type)
        {
            case InviteType.INVITE:
                titleText.text = LanguageManager.GetText("invite_title");
                break;
            case InviteType.BINDING:
                titleText.text = LanguageManager.GetText("binding_title");
                break;
        }
        rewardTimesTitleText.text = LanguageManager.GetText("card_reward_times");
        buttonLimitText.text = LanguageManager.GetText("card_reward_limit");
        buttonText.text = LanguageManager.GetText("share_card");
    }

    public void InitUI(InviteType type)
    {
        Utils.DestoryAllChildren(rewardContent);
        GameObject rewardPrefab = AssetManager.Instance.GetPrefab("GiftRewardPanel");
        GameData.PlayerSocialData socialData = UserManager.Instance.PlayerSocialData;

        _type = type;
        int totalTimes = 0;
        int nowTimes = 0;

        List<int> itemList = new List<int>();

        switch (Type)
        {
            case InviteType.INVITE:
                JSONArray inviteGift = ConfigManager.GetData("invite_gift").AsArray;
                for (int i = 0; i < inviteGift.Count; i++)
                    itemList.Add(inviteGift[i].AsInt);
                totalTimes = ConfigManager.GetData("invite_times").AsInt;
                nowTimes = socialData.invited_count;
                FirebaseManager.Instance.GetInviteFriendUri(SetUri);
                break;
            case InviteType.BINDING:
                JSONArray bindingGift = ConfigManager.GetData("binding_gift").AsArray;
                for (int i = 0; i < bindingGift.Count; i++)
                    itemList.Add(bindingGift[i].AsInt);
                totalTimes = ConfigManager.GetData("binding_times").AsInt;
                nowTimes = socialData.bind.count;
                FirebaseManager.Instance.GetBindingSharingUri(SetUri);
                break;
        }

        // Config values are read in pairs, and each pair becomes one reward entry whose two values
        // go to RewardScript.Init. For example, a list of five values gives entries (0,1) and
        // (2,3). The fifth value is skipped because 4 + 1 < 5 fails.
        for (int i = 0; i + 1 < itemList.Count; i += 2)
        {
            GameObject go = Instantiate(rewardPrefab, rewardContent);
            RewardScript script = go.GetComponent<RewardScript>();
            script.Init(itemList[i], itemList[i + 1], RewardScript.RewardState.OPENED);
        }
        // Shows progress against the cap, for example 3 of 10 as "3/10".
        rewardTimesText.text = nowTimes + "/" + totalTimes;
        // Called after _type is set so the title matches the chosen mode.
        SetLanguage();
    }

    public void SetUri(Uri _uri)
    {
        uri = _uri;
        // The QR code is generated from OriginalString, the link text as it was first given.
        AssetManager.Instance.GetQRCodePicture(uri.OriginalString, qrcodeImage, null);
    }

    public void Share()
    {
        switch(Type)
        {
            case InviteType.INVITE:
                UIManager.Instance.ShareTo("邀請遊玩", "快來玩【我的商店都是奇怪的客人】" + uri);
                break;
            case InviteType.BINDING:
                break;
        }
    }
}
