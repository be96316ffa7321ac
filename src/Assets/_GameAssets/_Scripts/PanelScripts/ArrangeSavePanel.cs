/*
 * Wires the numbered arrangement save buttons and the save/load dialog for each slot.
 * InitButtonAction binds each button to a slot number taken from the player's arrange_save list. A
 * click opens ArrangeArchivePanel through ShowArchive, whose save and load buttons call the
 * caller's delegates back with that slot number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ArrangeSavePanel : MonoBehaviour
{
    public List<Button> SaveButton;

    public void InitButtonAction(UnityAction<int> save, UnityAction<int> load)
    {
        var arrangeSaves = UserManager.Instance.PlayerAppearanceData.arrange_save;
        // Starts at 1, so entry 0 of arrange_save never gets a button and button i-1 shows slot i.
        // Example: with 3 entries, buttons 0 and 1 are labelled "1" and "2", and both can save and
        // load.
        for (int i = 1; i < arrangeSaves.Count; i++)
        {
            // Copied on each pass so every lambda keeps its own slot number instead of sharing the
            // single loop variable.
            int index = i;
            SaveButton[i - 1].GetComponent<Button>().onClick.RemoveAllListeners();
            SaveButton[i - 1].onClick.AddListener(() =>
            {
                ShowArchive(() => save.Invoke(index),
                    () => load.Invoke(index));
            });
            SaveButton[i - 1].transform.Find("SaveText").GetComponent<Text>().text = i.ToString();
        }

        // The remaining buttons, through the last one, get an empty label and a null load action,
        // so they can only save. With 3 entries and 5 buttons this covers buttons 2 to 4, which
        // save slots 3 to 5.
        for (int i = arrangeSaves.Count; i <= SaveButton.Count; i++)
        {
            int index = i;
            SaveButton[i - 1].GetComponent<Button>().onClick.RemoveAllListeners();
            SaveButton[i - 1].onClick.AddListener(() =>
            {
                ShowArchive(() => save.Invoke(index), null);
            });
            SaveButton[i - 1].transform.Find("SaveText").GetComponent<Text>().text = string.Empty;
        }
    }

    public void ShowArchive(UnityAction save, UnityAction load)
    {
        var _go = UIManager.Instance.ShowPanelOnTop("ArrangeArchivePanel", string.Empty);

        var saveText = _go.transform.Find("GeneralUIAnimator/SaveArchiveButton/SaveArchiveText").GetComponent<Text>();
        var loadText = _go.transform.Find("GeneralUIAnimator/LoadArchiveButton/LoadArchiveText").GetComponent<Text>();

        var cancelButton = _go.transform.Find("GeneralUIAnimator/CancelArchiveButton").GetComponent<Button>();
        var saveButton = _go.transform.Find("GeneralUIAnimator/SaveArchiveButton").GetComponent<Button>();
        var loadButton = _go.transform.Find("GeneralUIAnimator/LoadArchiveButton").GetComponent<Button>();

        // string
        saveText.text = LanguageManager.GetText("save_appearance");
        loadText.text = LanguageManager.GetText("load_appearance");

        // listener
        cancelButton.onClick.AddListener(() =>
        {
            UIManager.Instance.DestroyPanel("ArrangeArchivePanel");
        });

        saveButton.onClick.AddListener(save);
        loadButton.onClick.AddListener(() =>
        {
            // A slot with no save shows the no_save_appearance message instead of loading.
            if (load != null)
                load.Invoke();
            else
            {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("no_save_appearance"));
                UIManager.Instance.PopUpMessage();
            }
        });
    }

    public void ClickClose()
    {
        UIManager.Instance.DestroyPanel("ArrangeSavePanel");
    }
}
