/*
 * A collection grid cell for one customer. The panel sets customerId, then InitCustomerColleItem
 * draws the picture and name for the given lock state and keeps that state. A click opens the
 * detail panel with the same id and state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomerColleItem : MonoBehaviour, IPointerClickHandler
{
    public int customerId;

    private CustomerColleType _type;

    public Image customerFrame;
    public Image customerPicture;
    public Text nameText;

    private Color lockReachLvColor = new Color(223f / 255, 209f / 255, 208f / 255);
    private Color lockNotReachLvColor = new Color(197f / 255, 166f / 255, 162f / 255);

    /// <summary>
    /// The three states the collection panel places in this order: unlocked, locked but level
    /// reached, and locked with level not reached.
    /// </summary>
    public enum CustomerColleType
    {
        UNLOCK = 0,
        LOCK_REACH_LV = 1,
        LOCK_NOT_REACH_LV = 2
    }

    public void InitCustomerColleItem(CustomerColleType type)
    {
        _type = type;
        string prefabName = DataManager.Instance.GetCustomerDataById(customerId).prefab;
        customerPicture.sprite = AssetManager.Instance.GetImage(prefabName);

        switch (type)
        {
            case CustomerColleType.UNLOCK:
                nameText.text = LanguageManager.GetName(customerId);
                break;
            case CustomerColleType.LOCK_REACH_LV:
                nameText.text = LanguageManager.GetName(customerId);
                nameText.color = Color.red;
                customerPicture.material = AssetManager.Instance.GetMaterial("GrayScaleEffect");
                break;
            case CustomerColleType.LOCK_NOT_REACH_LV:
                // The needed level is the revenue_level of the customer's level 1 data, the same
                // value the detail panel shows.
                int conditionLv = DataManager.Instance.GetCustomerDataById(customerId).GetLevelDataByLv(1).revenue_level;
                nameText.text =  LanguageManager.GetText("needlv", conditionLv.ToString());
                nameText.color = Color.red;
                customerPicture.color = Color.black;
                break;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioSourceManager.Instance.PlaySoundClick();
        GameObject colleDetailPanel = UIManager.Instance.ShowPanel("CustomerColleDetailPanel");
        // customerId is set first because InitCustomerColleDetial reads it.
        colleDetailPanel.GetComponent<CustomerColleDetailPanel>().customerId = customerId;
        colleDetailPanel.GetComponent<CustomerColleDetailPanel>().InitCustomerColleDetial(_type);
    }
}
