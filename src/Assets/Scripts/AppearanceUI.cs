/*
 * Controls the main appearance screen. It shows or hides the event, gift box and announcement
 * buttons and their notice badges according to the player's revenue level, opens the other panels,
 * and takes screenshots of the appearance camera. Badge state is refreshed on enable and again
 * each time UIManager.noticeEvent fires while the object is active. A screenshot runs as a
 * coroutine that widens the camera view, renders it into a temporary RenderTexture, reads the
 * screenshot panel's area into a Texture2D and hands that texture to a SharePanel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AppearanceUI : MonoBehaviour
{
    private GameObject mainCanvas;
    public Text arrangeText;
    public Text appearanceGachaText;
    public GameObject appearanceCanvas;
    public GameObject appearanceManager;
    private AppearanceArrange appearanceArrange;
    public GameObject screenshotButton;
    public Camera appearanceCamera;
    public RectTransform screenShotPanel;
    public Animator uiAnimator;

    public GameObject giftBoxBtn;
    public GameObject announcementBtn;
    public GameObject eventBtn;
    [Header("Notice")]
    public GameObject EventNoticeImage;
    public GameObject ArrangeNoticeImage;
    public GameObject AppearanceGachaNoticeImage;
    public GameObject GiftNoticeImage;
    public GameObject AnnouncementNoticeImage;
    private bool bRecord;

    void Awake()
    {
        mainCanvas = GameObject.Find("MainCanvas");
        appearanceArrange = appearanceManager.GetComponent<AppearanceArrange>();
        EventNoticeImage.SetActive(false);
        ArrangeNoticeImage.SetActive(false);
        AppearanceGachaNoticeImage.SetActive(false);
        GiftNoticeImage.SetActive(false);
        AnnouncementNoticeImage.SetActive(false);
    }

    void OnEnable()
    {
        // Refreshes once immediately, since notices raised while disabled were not received.
        AppearanceNotice();
        UIManager.noticeEvent += AppearanceNotice;
    }

    private void OnDisable()
    {
        // Pairs with the subscription in OnEnable, so enabling again does not add a second
        // handler.
        UIManager.noticeEvent -= AppearanceNotice;
    }

    private void AppearanceNotice()
    {
        // Each feature's button appears only at or above its configured open level, and its badge
        // can show only while the button is visible.
        if (UserManager.Instance.PlayerBasicData.revenue_level >= ConfigManager.GetData("event_open_level").AsInt)
        {
            eventBtn.SetActive(true);
            EventNoticeImage.SetActive(InfoManager.Instance.eventNotice.bNew);
        }
        else
        {
            eventBtn.SetActive(false);
            EventNoticeImage.SetActive(false);
        }
        if (UserManager.Instance.PlayerBasicData.revenue_level >= ConfigManager.GetData("gift_box_open_level").AsInt)
        {
            giftBoxBtn.SetActive(true);
            GiftNoticeImage.SetActive(UserManager.Instance.GetGiftCount() > 0 || InfoManager.Instance.bNewGift);
        }
        else
        {
            giftBoxBtn.SetActive(false);
            GiftNoticeImage.SetActive(false);
        }
        if (UserManager.Instance.PlayerBasicData.revenue_level >= ConfigManager.GetData("announce_open_level").AsInt)
        {
            announcementBtn.SetActive(true);
            AnnouncementNoticeImage.SetActive(InfoManager.Instance.announceNotice.bNew);
        }
        else
        {
            announcementBtn.SetActive(false);
            AnnouncementNoticeImage.SetActive(false);
        }

        // The arrange badge is always hidden here.
        ArrangeNoticeImage.SetActive(false);
        AppearanceGachaNoticeImage.SetActive(InfoManager.Instance.gachaAppearanceNotice.bNew);

    }

    // Use this for initialization
    void Start()
    {
        arrangeText.text = LanguageManager.GetText("appearance_decorate");
        appearanceGachaText.text = LanguageManager.GetText("appearance_gacha");
    }

    private IEnumerator RecordFrameWithCamera()
    {
        // Saves both camera rects so they can be restored after the capture, which then waits for
        // the end of the frame.
        Rect originalPixelRect = appearanceCamera.pixelRect;
        Rect originalRect = appearanceCamera.rect;
        Rect rect = screenShotPanel.rect;
        yield return new WaitForEndOfFrame();
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        // 0.5625 equals 720/1280, the reference size used below. For a 1280x720 pixel rect,
        // shiftRatioX is 720/1280 - 0.5625 = 0, ratioX = 720/1280 = 0.5625 and ratioY = 1280/720 ≈
        // 1.78, so ratio ≈ 1.78 and the render texture is about 2276x1280.
        float shiftRatioX = originalPixelRect.height / originalPixelRect.width - 0.5625f;
        float ratioX = 720 / ((1 + shiftRatioX) * originalPixelRect.width);
        float ratioY = 1280 / originalPixelRect.height;
        float ratio = Mathf.Max(ratioX, ratioY);
        // Widens the viewport by shiftRatioX and keeps it centred by moving its left edge out by
        // half of that.
        Rect offsetRect = new Rect(-shiftRatioX / 2, 0, 1 + shiftRatioX, 1);
        appearanceCamera.rect = offsetRect;
        Debug.Log("Local Position : " + screenShotPanel.localPosition + " + (" + rect.xMin + "," + rect.yMin + ")");
        RenderTexture rt = new RenderTexture(Mathf.RoundToInt(originalPixelRect.width * (shiftRatioX + ratio)), Mathf.RoundToInt(originalPixelRect.height * ratio), 1);
        appearanceCamera.targetTexture = rt;
        appearanceCamera.Render();
        RenderTexture.active = rt;
        // Adding half the texture size maps the panel's centre-relative position to pixel
        // coordinates measured from the texture's corner.
        int offsetX = Mathf.RoundToInt(rect.xMin + screenShotPanel.localPosition.x + originalPixelRect.width * (shiftRatioX + ratio) / 2);
        int offsetY = Mathf.RoundToInt(rect.yMin + screenShotPanel.localPosition.y + originalPixelRect.height * ratio / 2);
        Rect readRect = new Rect(offsetX, offsetY, rect.width, rect.height);
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        // ReadPixels copies from RenderTexture.active, which is why rt was made active first.
        screenShot.ReadPixels(readRect, 0, 0);
        screenShot.Apply();
        GameObject sharePanel = UIManager.Instance.ShowPanelOnTop("SharePanel", string.Empty);
        // The texture is passed to the share panel and not destroyed here. Only the RenderTexture
        // is released, and the camera target, active texture and rect are restored.
        sharePanel.GetComponent<SharePanel>().Init(screenShot, 0);
        appearanceCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(rt);
        bRecord = false;
        appearanceCamera.rect = originalRect;
        uiAnimator.SetTrigger("ShutterOff");
    }

    public void Screenshot()
    {
        uiAnimator.SetTrigger("ShutterOn");
        StartCoroutine(RecordFrameWithCamera());
    }

    public void ArrangeMode()
    {
        UIManager.Instance.ShowPanel("ArrangePanel");
        // Switches the arrangement manager into arrange mode and hides this screen, which also
        // unsubscribes it from notices through OnDisable.
        appearanceArrange.SwitchArrangeMode(true);
        gameObject.SetActive(false);
    }

    public void AppearanceGacha()
    {
        UIManager.Instance.ShowPanel("AppearanceGachaPanel");
    }

    public void SettingPanel()
    {
        UIManager.Instance.ShowPanel("SettingPanel");
    }

    public void OpenGiftBox()
    {
        var getGiftTime = UserManager.Instance.GetLatestMailDate();
        // Asks the server for mail newer than the latest known mail date and opens the mailbox
        // only when that request completes.
        GeneralGetRequest getNewMail = new GeneralGetRequest(new string[] { "game/player/getNewMail", "date", DStore.Date.DateTimeToJsString(getGiftTime) });
        getNewMail.SetCompleteAction(() =>
        {
            UIManager.Instance.ShowPanelOnTop("GiftMailBoxPanel", string.Empty);
        });
        DNetworkManager.Instance.PushRequest(getNewMail).StartSend();
    }

    public void OpenAnnounce()
    {
        // Announcements are fetched from the server only when flagged new; otherwise the panel
        // opens directly.
        if (InfoManager.Instance.announceNotice.bNew)
        {
            GeneralGetRequest request = new GeneralGetRequest("game/player/getAnnounce");
            request.SetCompleteAction(() =>
            {
                UIManager.Instance.ShowPanel("AnnouncePanel");
            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        }
        else
        {
            UIManager.Instance.ShowPanel("AnnouncePanel");
        }
    }

    public void OpenNewEvent()
    {
        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("not_open", string.Empty));
        UIManager.Instance.PopUpMessage();
    }

    public void OpenWarRank()
    {
        // Below the war open level the panel is not opened, and the error message for code 90657
        // is shown instead.
        if (UserManager.Instance.PlayerBasicData.revenue_level >= (int)ConfigManager.GetData("war_open_level"))
        {
            GameObject p = UIManager.Instance.ShowPanel("WarRankPanel");
            WarRankPanel warRank = p.GetComponent<WarRankPanel>();
            warRank.InitData();
        }
        else
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90657));
            UIManager.Instance.PopUpMessage();
        }
    }

    public void OpenAchievement()
    {
        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("not_open", string.Empty));
        UIManager.Instance.PopUpMessage();
    }
}
