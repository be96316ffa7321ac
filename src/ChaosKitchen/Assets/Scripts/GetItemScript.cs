using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// The "GetItemPanel" box UIManager pushes for each thing the player got (an item or resource, a worker,
// an activated skill or buff) and for each unlock that is not a customer.
// The confirm button runs the action UIManager gave, which pops this box and shows the next one.
public class GetItemScript : MonoBehaviour
{
    public Text titleText;
    public Image itemImage;
    public Text itemNameText;
    public Text itemNumText;
    public Text itemInfoText;
    public Text confirmText;

    private UnityAction confirmAction;

    // The sprite that stands for an id: a resource's icon, a worker's small portrait, else the picture in the data tables.
    public static Sprite GetItemImage(int id)
    {
        if (DStore.Check.IsResource(id))
            return AssetManager.Instance.GetImage(LanguageManager.GetResourceImageName(id));
        else if (DStore.Check.IsWorker(id))
            return AssetManager.Instance.GetWorkerProfileSmallImage(id);
        else
            return AssetManager.Instance.GetImage(id);
    }

    public void SetGetItemPanel(int id, long num, UnityAction confirm)
    {
        confirmAction = confirm;

        itemNameText.text = LanguageManager.GetName(id);
        itemInfoText.text = LanguageManager.GetInfo(id);
        itemNumText.text = LanguageManager.GetText("amount_format", num.ToString());

        if (DStore.Check.IsWorker(id))
        {
            titleText.text = LanguageManager.GetText("worker_gacha_once_worker");
            itemImage.sprite = AssetManager.Instance.GetWorkerProfileBigImage(id);
            AudioSourceManager.Instance.PlaySoundWorker();
        }
        else
        {
            titleText.text = LanguageManager.GetText("getitem_title");
            itemImage.sprite = GetItemImage(id);
            if (DStore.Check.IsResource(id))
                AudioSourceManager.Instance.PlaySoundGetCoin();
            else
                AudioSourceManager.Instance.PlaySoundGetItem();
        }

        SetConfirmText();
        Debug.Log("SetGetItemPanel : " + id + " x " + num);
    }

    // A worker's skill that went off; target is the date it lasts until.
    public void SetActiveSkill(int skillType, string target, UnityAction confirm)
    {
        confirmAction = confirm;

        titleText.text = LanguageManager.GetText("getitem_skill_title");
        itemImage.sprite = GetItemImage(skillType);
        itemNameText.text = LanguageManager.GetName(skillType);
        itemInfoText.text = LanguageManager.GetInfo(skillType);

        if (string.IsNullOrEmpty(target))
            itemNumText.text = LanguageManager.GetText("no_due_date");
        else
            itemNumText.text = LanguageManager.GetText("due_date") + DStore.Date.DateTimeToFullDateString(DStore.Date.ParseDateTime(target));

        AudioSourceManager.Instance.PlaySoundGetEvent();
        SetConfirmText();
        Debug.Log("SetActiveSkill : " + skillType + " until " + target);
    }

    public void SetGetBuffPanel(int id, UnityAction confirm)
    {
        confirmAction = confirm;

        titleText.text = LanguageManager.GetText("getitem_buff_title");
        itemImage.sprite = GetItemImage(id);
        itemNameText.text = LanguageManager.GetName(id);
        itemInfoText.text = LanguageManager.GetInfo(id);
        itemNumText.text = string.Empty;

        AudioSourceManager.Instance.PlaySoundGetEvent();
        SetConfirmText();
        Debug.Log("SetGetBuffPanel : " + id);
    }

    public void SetUnlockPanel(int id, UnityAction confirm)
    {
        confirmAction = confirm;

        titleText.text = LanguageManager.GetText("getitem_unlock_title");
        itemImage.sprite = GetItemImage(id);
        itemNameText.text = LanguageManager.GetName(id);
        itemInfoText.text = LanguageManager.GetInfo(id);
        itemNumText.text = string.Empty;

        AudioSourceManager.Instance.PlaySoundUnlock();
        SetConfirmText();
        Debug.Log("SetUnlockPanel : " + id);
    }

    private void SetConfirmText()
    {
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
    }

    public void ClickConfirm()
    {
        if (confirmAction != null)
            confirmAction();
    }
}
