/*
 * Shows the player's announcements as a tab strip beside one detail view and can scroll a content
 * area to a chosen announcement. When the panel opens, InitAnnouncePanel clears the old tabs and
 * builds one toggle tab for each announcement whose end date is still ahead. The first such
 * announcement is selected and drawn into the fixed detail widgets. Tab toggles then call
 * SwitchAnnounce, which redraws the detail view from UserManager. RollToAnnounce finds its scroll
 * offset from two members, contentList (display order) and dict (row rects per id), and animates
 * the scroll through the shared rollCoroutine handle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnnouncePanel : MonoBehaviour
{
    public GameObject announceView;
    public GameObject tabView;  

    public Transform tabContent;
    public ToggleGroup tabGroup;

    public Transform content;
    public ScrollRect contentRect;

    public UIAction uiAction;
    public Animator generalAnimator;

    public Image bannerImage;
    public Text titleText, dateText, contentText;
    public Text noAnnounceText;

    /// <summary>
    /// Maps an announcement id to the rects of its rows (banner, title, time, body) in the scroll
    /// content; RollToAnnounce adds up their heights.
    /// </summary>
    public Dictionary<string, List<RectTransform>> dict;   // for scroll
    /// <summary>
    /// Ids of the announcements still in effect, in display order; RollToAnnounce walks this list
    /// to find everything shown above a target.
    /// </summary>
    public List<string> contentList;
    // for scroll

    private void Awake()
    {
        // Both delegates go to uiAction: the first clears the new-announcement flag, rebuilds the
        // panel, refreshes notice badges and plays the open animation; the second records the
        // current server time as the last viewing time.
        uiAction.SetAction(() =>
        {
            InfoManager.Instance.announceNotice.bNew = false;
            InitAnnouncePanel();
            UIManager.Instance.Notice();
            generalAnimator.SetTrigger("OnTrigger");
        },
        () =>
        {
            InfoManager.Instance.announceNotice.ViewDate = DNetworkManager.Now;
        }
        );
    }

    public void InitAnnouncePanel()
    {
        noAnnounceText.text = LanguageManager.GetText("no_announcement");

        // Scrolls the content back to the top (zero offset). The handle is kept so that a later
        // RollToAnnounce can stop this animation.
        rollCoroutine = StartCoroutine(RollToPosition(Vector2.zero));

        RallaLin.Utils.DestoryAllChildren(tabContent);

        dict = new Dictionary<string, List<RectTransform>>();
        contentList = new List<string>();

        List<GameData.AnnounceData> announcesData = UserManager.Instance.Announces;

        // Stays true until the first announcement still in effect has been handled, so only that
        // one gets a selected tab and fills the detail view.
        bool bFirst = true;
        if (announcesData.Count > 0)
        {
            // The views are shown whenever the list has any entries, even if every entry turns out
            // to be expired below.
            announceView.SetActive(true);
            tabView.SetActive(true);

            noAnnounceText.gameObject.SetActive(false);

            foreach (GameData.AnnounceData data in announcesData)
            {
                // Expired announcements get no tab and no contentList entry, so they can neither
                // be selected nor scrolled to.
                if(data.endDate > DNetworkManager.Now)
                {
                    contentList.Add(data._id);

                    InitTab(data, bFirst);
                    if (bFirst)
                    {
                        InitAnnounce(data);
                        bFirst = false;
                    }
                }
            }
        }
        else
        {
            announceView.SetActive(false);
            tabView.SetActive(false);

            noAnnounceText.gameObject.SetActive(true);
        }
    }

    private void InitAnnounce(GameData.AnnounceData data)
    {
        if (!string.IsNullOrEmpty(data.image_id))
        {
            bannerImage.gameObject.SetActive(true);

            AssetManager.Instance.GetPicture(data.image_id, bannerImage, delegate ()
            {
                // Runs once the picture has loaded, so the banner is resized to the sprite's own
                // pixel size rather than the size the prefab had.
                bannerImage.GetComponent<RectTransform>().sizeDelta = bannerImage.sprite.textureRect.size;
            });
        }
        else
        {
            bannerImage.gameObject.SetActive(false);
        }

        titleText.text = LanguageManager.GetName(data.type) + data.title;
        dateText.text = RallaLin.Date.DateTimeToFullDateString(data.startDate);
        contentText.text = data.content;
        RectTransform rect = contentText.GetComponent<RectTransform>();
        // Makes the body text exactly as tall as its wrapped text so that it is not clipped inside
        // the scroll area.
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, contentText.preferredHeight);
    }

    /// <summary>
    /// Builds one announcement as separate rows under content: an optional banner, then title, time
    /// and body. It records their rects in dict under the id, and dict.Add throws if the same id is
    /// added twice.
    /// </summary>
    private void NewAnnounce(GameData.AnnounceData data)
    {
        // 重置畫面
        RallaLin.Utils.DestoryAllChildren(content);

        List<RectTransform> rects = new List<RectTransform>();

        // Init image
        if (!string.IsNullOrEmpty(data.image_id))
        {
            GameObject letterImagePrefab = AssetManager.Instance.GetPrefab("AnnounceBannerImage");
            GameObject letterImage = Instantiate(letterImagePrefab, content);

            Image image = letterImage.GetComponent<Image>();

            AssetManager.Instance.GetPicture(data.image_id, image, delegate ()
            {
                image.GetComponent<RectTransform>().sizeDelta = image.sprite.textureRect.size;
            });

            rects.Add(image.rectTransform);
        }

        // Init title
        GameObject letterTitlePrefab = AssetManager.Instance.GetPrefab("AnnounceTitleText");
        GameObject letterTitle = Instantiate(letterTitlePrefab, content);

        Text letterTitleText = letterTitle.GetComponent<Text>();
        letterTitleText.text = LanguageManager.GetName(data.type) + data.title;

        rects.Add(letterTitleText.rectTransform);

        // Init time
        GameObject letterTimePrefab = AssetManager.Instance.GetPrefab("AnnounceTime");
        GameObject letterTime = Instantiate(letterTimePrefab, content);

        Text letterTimeText = letterTime.GetComponent<Text>();
        letterTimeText.text = RallaLin.Date.DateTimeToFullDateString(data.startDate);

        rects.Add(letterTimeText.rectTransform);

        // Init letter
        GameObject letterContentPrefab = AssetManager.Instance.GetPrefab("AnnounceText");
        GameObject letterContent = Instantiate(letterContentPrefab, content);

        Text letterContentText = letterContent.GetComponent<Text>();
        letterContentText.text = data.content;

        RectTransform letterContentRect = letterContent.GetComponent<RectTransform>();
        letterContentRect.sizeDelta = new Vector2(letterContentRect.sizeDelta.x, letterContentText.preferredHeight);

        rects.Add(letterContentRect);

        dict.Add(data._id, rects);
    }

    private void InitTab(GameData.AnnounceData data, bool bFirst)
    {
        GameObject tabPrefab = AssetManager.Instance.GetPrefab("AnnounceTabToggle");
        GameObject tab = Instantiate(tabPrefab, tabContent);

        Text tabTypeText = tab.transform.Find("AttributeImage").Find("AttributeText").GetComponent<Text>();
        tabTypeText.text = LanguageManager.GetName(data.type);

        Text tabTagText = tab.transform.Find("AnnounceTabText").GetComponent<Text>();
        tabTagText.text = data.second_title;

        string id = data._id;
        // The toggle fires both when it turns on and when it turns off; SwitchAnnounce ignores the
        // off calls. The listener is added before isOn is set below, so setting isOn can fire it
        // if the value changes.
        tab.GetComponent<Toggle>().onValueChanged.AddListener((bool q) =>
            {
                SwitchAnnounce(id, tab.GetComponent<Toggle>());
            });
        // The group is assigned before isOn is set, so turning this tab on switches the other tabs
        // in the group off.
        tab.GetComponent<Toggle>().group = tabGroup;
        if (bFirst)
        {
            tab.GetComponent<Toggle>().isOn = true;
        }
        else
        {
            tab.GetComponent<Toggle>().isOn = false;
        }
    }

    /// <summary>
    /// When a group toggle moves from tab A to tab B, A reports false and B reports true. Only B
    /// plays the click sound and reloads the detail view.
    /// </summary>
    public void SwitchAnnounce(string _id, Toggle toggle)
    {
        if (toggle.isOn)
        {
            AudioSourceManager.Instance.PlaySoundClick();
            InitAnnounce(UserManager.Instance.GetAnnounce(_id));
        }
    }

    Coroutine rollCoroutine;

    /// <summary>
    /// Adds up the row heights of every announcement listed before _id. For example, earlier rows
    /// of 100, 40, 30 and 200 give y = 370. The result is clamped to the scrollable range, content
    /// height minus viewport height: with a content height of 800 and a viewport of 600, 370
    /// becomes 200.
    /// </summary>
    public void RollToAnnounce(string _id)
    {
        // Find target std position
        float y = 0.0f;
        foreach (string key in contentList)
        {
            if (key == _id)
                break;

            // Relies on dict holding an entry for each id that comes before _id in contentList.
            List<RectTransform> rects = dict[key];
            foreach (RectTransform rect in rects)
            {
                y += rect.sizeDelta.y;
            }
        }

        // set position boundary
        Vector3 targetPos = contentRect.content.localPosition;
        float maxHeight = contentRect.content.rect.height - contentRect.viewport.rect.height;
        targetPos.y = (y > maxHeight) ? maxHeight : y;
        Debug.Log("Y : " + y + "/" + maxHeight);

        // start roll
        if (rollCoroutine != null)
            StopCoroutine(rollCoroutine);
        rollCoroutine = StartCoroutine(RollToPosition(targetPos));
    }

    /// <summary>
    /// Rolls to position.
    /// </summary>
    /// <returns>The to position.</returns>
    /// <param name="pos">Position.</param>
    private IEnumerator RollToPosition(Vector2 pos)
    {
        RectTransform _screensContainer = contentRect.content;

        const float ROLL_TIME = 0.5f; // Time in seconds to roll. Can be changed to modify rolling speed
        // Loops for about half a second of frame time. Each frame it moves the content part of the
        // remaining way toward pos, using t as the blend factor.
        for (float t = 0f; t < ROLL_TIME; t += Time.deltaTime)
        {
            _screensContainer.localPosition = Vector3.Lerp(_screensContainer.localPosition, pos, t);
            yield return null;
        }
    }
}
