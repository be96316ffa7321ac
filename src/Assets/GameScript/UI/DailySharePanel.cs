/*
 * Holds inspector references for the share panel's sections: friend search and invite code, daily
 * share bonus, share trophies, growth partner rewards and invited players. The class has no
 * behaviour of its own and only exposes these fields for other code to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailySharePanel : MonoBehaviour {

    /// <summary>
    /// Header attributes only group fields in the Unity inspector; they do not change runtime
    /// behaviour.
    /// </summary>
    [Header("Search Friend")]
    public Text searchFriendText;
    public Text inviteCodeText;
    public Text inviteCodeValueText;
    public Text copyText;
    public Text placeholderText;
    public Text inputText;
    public Text addFriendText;

    [Header("DailyShareBonus")]
    public Text dailyShareTitleText;
    public Text dailyShareInfoText;
    public Text dailyShareRewardText;
    public Text QRCodeText;
    public Text shareText;
    public Image dailyRewardImage;
    
    [Header("DailyShareTrophy")]
    public Text dailyShareTrophyTitleText;
    public Text dailyShareTrophyInfoText;
    public Text shareTropyText;
    public Text getRewardText;
    /// <summary>
    /// The trophy section keeps its reward texts, received labels, received markers and pictures as
    /// separate arrays whose sizes are set in the inspector.
    /// </summary>
    public Text[] TrophyShareRewardTexts;
	public Text[] receivedTexts;
	public GameObject[] Receiveds;
    public Image[] dailyShareTrophyPics;

    [Header("GrowthPartner")]
    public Text growthPartnerTitleText;
    public Text growthPartnerInfoText;

    /// <summary>
    /// Growth partner rewards come in three matching sets of fields: step 1, step 2 and a paid
    /// tier, each with a condition text, title, pictures, texts, received markers, a button and its
    /// label.
    /// </summary>
    public Text receiveStep1TimesText;
    public Text growthStep1Text;
    public Image[] growthRewardStep1Pics;
    public Text[] growthRewardStep1Texts;
    public GameObject[] growthRewardStep1Receiveds;
    public Button growthRewardStep1Btn;
    public Text growthRewardStep1BtnText;

    public Text receiveStep2TimesText;
    public Text growthStep2Text;
    public Image[] growthRewardStep2Pics;
    public Text[] growthRewardStep2Texts;
    public GameObject[] growthRewardStep2Receiveds;
    public Button growthRewardStep2Btn;
    public Text growthRewardStep2BtnText;

    public Text receivePaidConditionText;
    public Text growthPaidText;
    public Image[] growthRewardPaidPics;
    public Text[] growthRewardPaidTexts;
    public GameObject[] growthRewardPaidReceiveds;
    public Button growthRewardPaidBtn;
    public Text growthRewardPaidBtnText;

    [Header("InvitedPlayers")]
    public Text invitedPlayersTitleText;
    /// <summary>
    /// This is a Transform rather than a Text, so it serves as the parent for the invited players
    /// list.
    /// </summary>
    public Transform invitedPlayersContent;
    public Text remindText;
    public UIAction uiAction;
    public Animator generalUIAnimator;



}
