/*
 * Shows the detail view of one customer from the collection and fills it according to that
 * customer's lock state. The caller must set customerId before calling InitCustomerColleDetial, as
 * the collection item does when clicked. Awake hands two callbacks to uiAction: one writes the
 * localized headings and starts the animator, the other resets the scroll view to the top. Each
 * init call rebuilds the condition and favorite lists. It reuses the unlockConditionItem template
 * for the first condition and clones it for the rest. BackToTop and MoveToBottom scroll the
 * information view smoothly by coroutine.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CustomerColleDetailPanel : MonoBehaviour
{
    public int customerId;

    public UIAction uiAction;
    public Animator animator;

    public Image customerPicture;

    public ScrollRect infomationView;
    public Transform unlockConditionContent;
    public Transform favoritesContent;

    public Text customerName;
    public Text introductionText;
    public Text introduction;
    public Text wealthText;
    public Text wealth;
    public Text unlockConditionTitle;
    public Text favoritesTitle;
    public Text condictionLv;

    public GameObject unlockConditionItem;

    private bool goBottom;

    void Awake()
    {
        // The first callback sets the section headings and fires the OnTrigger animation. The
        // second sets the scroll position to 1, which in a ScrollRect is the top, so the next
        // opening starts at the top.
        uiAction.SetAction(() =>
        {
            SetLanguageText();
            animator.SetTrigger("OnTrigger");
        }, () =>
        {
            Debug.Log("close action");
            infomationView.verticalNormalizedPosition = 1;
        });
    }

    public void OnEnable()
    {
        Debug.Log("OnEnable infomationView.verticalNormalizedPosition: " + infomationView.verticalNormalizedPosition);
    }

    public void Start()
    {
        Debug.Log("Start infomationView.verticalNormalizedPosition: " + infomationView.verticalNormalizedPosition);
    }

    public void SetLanguageText()
    {
        introductionText.text = LanguageManager.GetText("introduction");
        wealthText.text = LanguageManager.GetText("wealth");
        unlockConditionTitle.text = LanguageManager.GetText("appear_condition");
        favoritesTitle.text = LanguageManager.GetText("favorite");
    }

    /// <summary>
    /// Reads customerId, so the field must already hold the customer to show. The picture, required
    /// level and introduction are set for all three states; the switch then sets the name, tint,
    /// wealth and the two lists.
    /// </summary>
    public void InitCustomerColleDetial(CustomerColleItem.CustomerColleType type)
    {
        // The customer's prefab name doubles as the key for its sprite.
        string prefabName = DataManager.Instance.GetCustomerDataById(customerId).prefab;
        customerPicture.sprite = AssetManager.Instance.GetImage(prefabName);

        // 客人介紹
        int conditionLv = DataManager.Instance.GetCustomerDataById(customerId).GetLevelDataByLv(1).revenue_level;
        // conditionLv is the revenue_level of the customer's level 1 data; the LOCK_NOT_REACH_LV
        // branch reuses it as the level the player still needs.
        condictionLv.text = LanguageManager.GetText("revenueui_info_revenuelv") + " " + conditionLv.ToString();
        introduction.text = LanguageManager.GetInfo(customerId);

        // Favorites are rebuilt from the prefab on every call, so every old favorite is removed.
        DStore.Utils.DestoryAllChildren(favoritesContent);
        // Old condition entries are clones of unlockConditionItem. The template itself is kept
        // because each call writes the first condition into it and clones it for the rest.
        foreach (Transform child in unlockConditionContent)
        {
            if (child.gameObject != unlockConditionItem)
                Destroy(child.gameObject);
        }
        switch (type)
        {
            case CustomerColleItem.CustomerColleType.UNLOCK:
                customerName.text = LanguageManager.GetName(customerId);
                // The panel is reused, so an earlier locked view may have left red text, a
                // grayscale material or a black tint; these lines restore the normal look.
                customerName.color = ConfigManager.GetColor("color_default_text");

                customerPicture.color = Color.white;
                customerPicture.material = null;

                // Rich
                int customerLevel = UserManager.Instance.PlayerCustomerData[customerId];
                // Unlocked customers show the level data for the player's current level of this
                // customer, taken from PlayerCustomerData.
                var customerLevelData = DataManager.Instance.GetCustomerDataById(customerId).GetLevelDataByLv(customerLevel);
                // The wealth figure is looked up by the player's own revenue level, not by the
                // customer's level.
                int customerRich = DataManager.Instance.GetCustomerRichData(customerId, UserManager.Instance.PlayerBasicData.revenue_level).rich;
                wealth.text = LanguageManager.GetText("unit_hour", customerRich.ToString());

                // Reactivated because the LOCK_NOT_REACH_LV branch hides it. The first appear_item
                // entry is read directly, so the list must hold at least one item.
                unlockConditionItem.SetActive(true);
                unlockConditionItem.name = "UnlockConditionItem_" + customerLevelData.appear_item[0];
                unlockConditionItem.transform.Find("ConditionBg/CondictionImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(customerLevelData.appear_item[0]);
                unlockConditionItem.transform.Find("ConditionName").GetComponent<Text>().text = LanguageManager.GetName(customerLevelData.appear_item[0]);
                unlockConditionItem.transform.Find("GetButton/GetText").GetComponent<Text>().text = LanguageManager.GetText("to_get");
                // The template survives between calls. Without clearing, each earlier init would
                // leave another listener, and one click would open the popup several times.
                unlockConditionItem.transform.Find("GetButton").GetComponent<Button>().onClick.RemoveAllListeners();
                // Each Get button queues the roulette and shop market destinations and then shows
                // the popup.
                unlockConditionItem.transform.Find("GetButton").GetComponent<Button>().onClick.AddListener(() =>
                {
                    UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.ROULETTE);
                    UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.SHOP_MARKET);
                    UIManager.Instance.PopUpCheckMessage();
                });
                // Clones are made after the template is filled, then overwritten with their own
                // item. Listeners added at run time by AddListener are not serialized, so each
                // clone starts without the template's listener and gets its own.
                if (customerLevelData.appear_item.Count > 1)
                {
                    for (int i = 1; i < customerLevelData.appear_item.Count; i++)
                    {
                        GameObject _unlockItem = Instantiate(unlockConditionItem, unlockConditionContent, false);
                        _unlockItem.name = "UnlockConditionItem_" + customerLevelData.appear_item[i];
                        _unlockItem.transform.Find("ConditionBg/CondictionImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(customerLevelData.appear_item[i]);
                        _unlockItem.transform.Find("ConditionName").GetComponent<Text>().text = LanguageManager.GetName(customerLevelData.appear_item[i]);
                        _unlockItem.transform.Find("GetButton/GetText").GetComponent<Text>().text = LanguageManager.GetText("to_get");
                        _unlockItem.transform.Find("GetButton").GetComponent<Button>().onClick.AddListener(() =>
                        {
                            UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.ROULETTE);
                            UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.SHOP_MARKET);
                            UIManager.Instance.PopUpCheckMessage();
                        });
                    }
                }

                favoritesTitle.gameObject.SetActive(true);
                favoritesContent.gameObject.SetActive(true);

                for (int j = 0; j < customerLevelData.favorite.Count; j++)
                {
                    // One FavoriteGoodItem per favorite id, each with the same Get button
                    // behaviour as the conditions.
                    GameObject favoriteItem = Instantiate(AssetManager.Instance.GetPrefab("FavoriteGoodItem"), favoritesContent, false);
                    favoriteItem.transform.Find("FavoriteBg/GoodImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(customerLevelData.favorite[j]);
                    favoriteItem.transform.Find("GoodName").GetComponent<Text>().text = LanguageManager.GetName(customerLevelData.favorite[j]);
                    favoriteItem.transform.Find("GetButton/GetText").GetComponent<Text>().text = LanguageManager.GetText("to_get");
                    favoriteItem.transform.Find("GetButton").GetComponent<Button>().onClick.AddListener(() =>
                    {
                        UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.ROULETTE);
                        UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.SHOP_MARKET);
                        UIManager.Instance.PopUpCheckMessage();
                    });
                }
                break;
            // A locked customer whose level the player already reaches. It shows level 1 data,
            // keeps the real name but in red, and draws the picture through the grayscale
            // material.
            case CustomerColleItem.CustomerColleType.LOCK_REACH_LV:
                var customerLevelDataReach = DataManager.Instance.GetCustomerDataById(customerId).GetLevelDataByLv(1);

                customerName.text = LanguageManager.GetName(customerId);
                customerName.color = Color.red;

                customerPicture.material = AssetManager.Instance.GetMaterial("GrayScaleEffect");
                // White leaves the grayscale material's output untinted.
                customerPicture.color = Color.white;

                // Rich

                int customerRichReach = DataManager.Instance.GetCustomerRichData(customerId, UserManager.Instance.PlayerBasicData.revenue_level).rich;
                // Wealth again uses the player's revenue level.
                wealth.text = LanguageManager.GetText("unit_hour", customerRichReach.ToString());

                unlockConditionItem.SetActive(true);
                unlockConditionItem.name = "UnlockConditionItem_" + customerLevelDataReach.appear_item[0];
                unlockConditionItem.transform.Find("ConditionBg/CondictionImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(customerLevelDataReach.appear_item[0]);
                unlockConditionItem.transform.Find("ConditionName").GetComponent<Text>().text = LanguageManager.GetName(customerLevelDataReach.appear_item[0]);
                unlockConditionItem.transform.Find("GetButton/GetText").GetComponent<Text>().text = LanguageManager.GetText("to_get");
                unlockConditionItem.transform.Find("GetButton").GetComponent<Button>().onClick.RemoveAllListeners();
                unlockConditionItem.transform.Find("GetButton").GetComponent<Button>().onClick.AddListener(() =>
                {
                    UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.ROULETTE);
                    UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.SHOP_MARKET);
                    UIManager.Instance.PopUpCheckMessage();
                });
                if (customerLevelDataReach.appear_item.Count > 1)
                {
                    for (int i = 1; i < customerLevelDataReach.appear_item.Count; i++)
                    {
                        GameObject _unlockItem = Instantiate(unlockConditionItem, unlockConditionContent, false);
                        _unlockItem.name = "UnlockConditionItem_" + customerLevelDataReach.appear_item[i];
                        _unlockItem.transform.Find("ConditionBg/CondictionImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(customerLevelDataReach.appear_item[i]);
                        _unlockItem.transform.Find("ConditionName").GetComponent<Text>().text = LanguageManager.GetName(customerLevelDataReach.appear_item[i]);
                        _unlockItem.transform.Find("GetButton/GetText").GetComponent<Text>().text = LanguageManager.GetText("to_get");
                        _unlockItem.transform.Find("GetButton").GetComponent<Button>().onClick.AddListener(() =>
                        {
                            UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.ROULETTE);
                            UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.SHOP_MARKET);
                            UIManager.Instance.PopUpCheckMessage();
                        });
                    }
                }

                // Favorites stay hidden until the customer is unlocked.
                favoritesContent.gameObject.SetActive(false);

                break;
            // Not yet reachable: the name is replaced by the needlv text with conditionLv, the
            // picture becomes a black silhouette with no material, and both lists are hidden.
            // Wealth is looked up at conditionLv instead of the player's level. For a conditionLv
            // of 5, the name reads the needlv text with 5 and the wealth shows rich for revenue
            // level 5.
            case CustomerColleItem.CustomerColleType.LOCK_NOT_REACH_LV:
                customerName.text = LanguageManager.GetText("needlv", conditionLv.ToString());
                customerName.color = Color.red;

                customerPicture.color = Color.black;
                customerPicture.material = null;

                // Rich
                int customerRichNotReach = DataManager.Instance.GetCustomerRichData(customerId, conditionLv).rich;
                wealth.text = LanguageManager.GetText("unit_hour", customerRichNotReach.ToString());
                // Condition
                unlockConditionItem.SetActive(false);

                // 偏愛的藍圖
                favoritesTitle.gameObject.SetActive(false);
                favoritesContent.gameObject.SetActive(false);
                break;
        }
    }

    public void BackToTop()
    {
        StartCoroutine(BackToTopSmooth());
    }

    /// <summary>
    /// Each frame moves the position deltaTime * 10 of the remaining way to 1. At 60 frames per
    /// second that is about 0.17, so from 0 the steps go roughly 0.17, 0.31, 0.42. Lerp only
    /// approaches 1, so the loop stops once the position passes 0.99 and leaves it there.
    /// </summary>
    IEnumerator BackToTopSmooth()
    {
        while (infomationView.verticalNormalizedPosition < 0.99f)
        {
            infomationView.verticalNormalizedPosition = Mathf.Lerp(infomationView.verticalNormalizedPosition, 1f, Time.deltaTime * 10f);
            yield return null;
        }
    }

    public void MoveToBottom()
    {
        StartCoroutine(MoveToBottomSmooth());
    }

    /// <summary>
    /// Waits 0.1 seconds before moving, then eases toward 0, the bottom, in the same way and stops
    /// below 0.01.
    /// </summary>
    public IEnumerator MoveToBottomSmooth()
    {
        yield return new WaitForSeconds(0.1f);
        while (infomationView.verticalNormalizedPosition > 0.01f)
        {
            infomationView.verticalNormalizedPosition = Mathf.Lerp(infomationView.verticalNormalizedPosition, 0f, Time.deltaTime * 10f);
            yield return null;
        }
    }

    public void OnPageChange(Vector2 pos)
    {
    }

    void Update()
    {

    }
}
