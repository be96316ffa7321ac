using UnityEngine;
using UnityEngine.UI;

// One item in the bag ("BagPanel"): its picture and how many the player owns. UpdateBagItem refreshes every
// item on show, e.g. after a select-gift box from the bag has been opened.
public class BagItem : MonoBehaviour
{
    public static UIManager.ChangeEvent bagChange;

    public Image itemImage;
    public Text numberText;

    private int itemId;

    public static void UpdateBagItem()
    {
        Debug.Log("UpdateBagItem");
        if (bagChange != null)
            bagChange();
    }

    void OnEnable()
    {
        bagChange += UpdateNumber;
    }

    void OnDisable()
    {
        bagChange -= UpdateNumber;
    }

    public void InitBagItem(int id)
    {
        itemId = id;
        itemImage.sprite = AssetManager.Instance.GetImage(itemId);
        UpdateNumber();
    }

    void UpdateNumber()
    {
        int own = UserManager.Instance.GetOwnQuantity(itemId);
        numberText.text = own.ToString();
        gameObject.SetActive(own > 0);
    }
}
