/*
 * Builds a small UI snapshot of another player's saved arrangement. InitData records the player
 * data and clears old children, then SetupAppearance instantiates one image per saved arrangement
 * under pivot and scales content. A bShow flag makes both calls do nothing once the picture has
 * been shown, so InitData must run before SetupAppearance, and a shown picture is not rebuilt.
 * ClickVisit lets the user confirm a visit to that player's store once EnableVisit has turned on
 * clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static GameData;

public class AppearancePicture : MonoBehaviour
{
    private PlayerAppearanceData appearanceData;
    private int zOrderCount;
    public Transform content, pivot;
    public Image picture;
    public Animator animator;
    public string playerId;
    public GameObject streetRoad;
    public Image clickImage;

    public enum PictureType
    {
        WAR,
        SOCIAL,
    }
    private PictureType pictureType;

    public PlayerAppearanceData Data
    {
        get
        {
            return appearanceData;
        }
    }
    private bool bShow;
    void Awake()
    {
        bShow = false;
        // The animator stays in its loading state until SetupAppearance fires Show.
        animator.SetTrigger("Loading");
    }
    // Use this for initialization
    void Start()
    {
    }

    public void InitSize()
    {
        // count is the last index, so the ratio divides the last scale entry by itself, and the
        // content scale comes out as 0.5 whenever that entry is non-zero.
        int count = ArrangeUI.scaleList.Length - 1;
        float scale = 0.5f * ArrangeUI.scaleList[ArrangeUI.scaleList.Length - 1] / ArrangeUI.scaleList[count];
        content.localScale = new Vector3(scale, scale, scale);
    }

    public void InitData(PlayerAppearanceData _data, PictureType _type)
    {
        if (bShow)
            return;

        playerId = _data._id;
        pictureType = _type;
        zOrderCount = 0;

        DStore.Utils.DestoryAllChildren(pivot);

        appearanceData = _data;
        picture.gameObject.SetActive(false);
    }

    public void EnableVisit(bool bEnable)
    {
        clickImage.raycastTarget = bEnable;
    }

    public void ClickVisit()
    {
        var friend = SocialManager.Instance.GetFriend(playerId);
        string name = friend.player.Name;
        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("visit_friend", name));
        // On confirm, fetches the friend's store data and loads the friend store scene only once
        // that request completes, setting SocialScript.bCache first.
        UIManager.Instance.PopUpConfirmMessage(() =>
        {
            SocialRequest request = SocialRequest.GetFriendData(playerId, "store");
            request.SetCompleteAction(() =>
            {
                SocialScript.bCache = true;

                DSceneManager.Instance.LoadFriendStore(playerId);
            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        }, null, string.Empty, string.Empty);
    }

    public void SetupAppearance()
    {
        if (bShow)
            return;
        bShow = true;
        animator.SetTrigger("Show");
        Debug.Log("SetupAppearance : " + Data._id);
        // Only the first saved arrangement set is drawn, so arrange_save must hold at least one
        // entry. Social pictures ignore its saved scale and use the last entry of
        // ArrangeUI.scaleList instead.
        var arrangeSave = appearanceData.arrange_save[0];
        int scaleIndex = appearanceData.arrange_save[0].scale;
        if (pictureType == PictureType.SOCIAL)
            scaleIndex = ArrangeUI.scaleList.Length - 1;
        var arrangements = arrangeSave.arrangements;
        List<KeyValuePair<int, OwnAppearance>> ownAppearances = new List<KeyValuePair<int, OwnAppearance>>();
        int i = 0;
        foreach (Arrangement arrangement in arrangements)
        {
            var appearanceData = DataManager.Instance.GetAppearanceDataById(arrangement.appearance_id);
            ownAppearances.Add(new KeyValuePair<int, OwnAppearance>(i, new OwnAppearance(arrangement.arrangement_id, arrangement.appearance_id, i)));
            i++;
        }
        foreach (var ownAppearance in ownAppearances)
        {
            int ID = ownAppearance.Key;
            var og = ownAppearance.Value;
            var arrangement = arrangements[ID];
            var data = DataManager.Instance.GetAppearanceDataById(arrangement.appearance_id);
            if (data != null)
            {
                // Saved positions are multiplied by 100 into UI local units with a 10-unit upward
                // offset; entries whose appearance id has no data are skipped.
                GameObject app = NewAppearance(og, new Vector3(arrangement.position_x * 100, arrangement.position_y * 100 + 10, 0), arrangement);
            }
        }

        float preRatio = ArrangeUI.scaleList[0] / ArrangeUI.scaleList[ArrangeUI.scaleList.Length - 1];
        // The two ratios cancel to scaleList[0] / scaleList[scaleIndex]; for a list such as {0.5,
        // 1, 2} and index 2, the content is scaled to 0.25.
        float contentScale = preRatio * ArrangeUI.scaleList[ArrangeUI.scaleList.Length - 1] / ArrangeUI.scaleList[scaleIndex];
        Debug.Log("content scale : " + contentScale + " , index : " + scaleIndex + " , ratio : " + preRatio);
        content.localScale = new Vector3(contentScale, contentScale, contentScale);
    }

    private GameObject NewAppearance(OwnAppearance ownAppearance, Vector3 initPos, Arrangement arrangementData)
    {
        // Each new image gets a z one step further below zero (0, -1, -2, ...) in creation order.
        initPos.z = -GetAppearanceZOrder();
        GameObject appearancePrefab = AssetManager.Instance.GetPrefab("PictureAppearanceImage", string.Empty);
        GameObject app = Instantiate(appearancePrefab, pivot);
        Sprite sprite = AssetManager.Instance.GetImage(ownAppearance.picture);
        app.GetComponent<Image>().sprite = sprite;
        var rectTransform = app.GetComponent<RectTransform>();
        rectTransform.localPosition = initPos;
        rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        // Anchored at the bottom centre of pivot, so positions are measured from that point.
        rectTransform.anchorMin = new Vector2(0.5f, 0);
        rectTransform.anchorMax = new Vector2(0.5f, 0);
        app.name = ownAppearance.appearance_id.ToString();
        var jsScale = ConfigManager.GetData("appearance_scale_list");
        var jsonArray = jsScale.AsArray;
        float scale = 1f;
        if (arrangementData.scale >= 0 && arrangementData.scale < jsonArray.Count)
        {
            scale = (float)jsonArray[arrangementData.scale];
        }
        // A flipped arrangement mirrors the image with a negative x scale; the scale index falls
        // back to 1 when it is outside the configured list.
        app.transform.localScale = new Vector3(arrangementData.bFlip ? -scale : scale, scale, scale);
        return app;
    }

    private int GetAppearanceZOrder()
    {
        return zOrderCount++;
    }
}
