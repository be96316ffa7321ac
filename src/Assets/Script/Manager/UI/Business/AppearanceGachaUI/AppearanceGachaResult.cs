/*
 * Builds a gacha result panel. SetGachaResult clears the content area and spawns one item per
 * obtained appearance, each with a scaled picture, rarity stars and a new-appearance marker. A
 * coroutine then fires each item's reveal animation in turn. ConfirmAction destroys the panel and
 * runs the callback stored by SetGachaResult.
 */
using System.Collections;
using System.Collections.Generic;
using DStore;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AppearanceGachaResult : MonoBehaviour
{
    public Text title;
    public Text confirm;
    public Transform resultContent;
    public UIAction uiAction;
    public Animator animator;

    private UnityAction confirmAction;

    private void Awake()
    {
        this.uiAction.SetAction(delegate
        {
            this.animator.SetTrigger("OnTrigger");
        }, null);
    }

    public void SetGachaResult(List<GameData.GetInfo> result, UnityAction action = null)
    {
        confirmAction = action;
        title.text = LanguageManager.GetText("result");
        confirm.text = LanguageManager.GetText("popupui_buttoninfo_yes");

        List<Animator> resultAnimators = new List<Animator>();
        // Clears items from any earlier call so results do not pile up when the panel is reused.
        Utils.DestoryAllChildren(resultContent);
        for (int i = 0; i < result.Count; ++i)
        {
            GameObject resultPanelTransPrefab = AssetManager.Instance.GetPrefab("AppearanceGachaResultItem");
            Transform resultPanelItemTransform = Instantiate(resultPanelTransPrefab, resultContent, false).transform;
            Image appearnacePicutreImage = resultPanelItemTransform.Find("AppearancePicutre").GetComponent<Image>();
            // Read before SetNativeSize, so the fit below uses the prefab's slot size, not the
            // sprite's.
            Vector2 originalSize = appearnacePicutreImage.rectTransform.sizeDelta;
            Sprite image = AssetManager.Instance.GetImage(result[i].id);
            Vector2 spriteSize = image.rect.size;
            appearnacePicutreImage.sprite = image;
            // Only sprites no larger than 145 on both sides take their native pixel size; larger
            // ones keep the prefab's size.
            if (spriteSize.x <= 145 && spriteSize.y <= 145)
            {
                appearnacePicutreImage.SetNativeSize();
            }
            float scaleRate = 1.5f;
            float spritePixelX = spriteSize.x * scaleRate;
            float spritePixelY = spriteSize.y * scaleRate;
            // Scale is 1.5 unless the sprite at 1.5x overflows the slot. Example: a 200x200 slot
            // with a 100x100 sprite gives min(1, 1.33) = 1, so 1.5. A 300x200 sprite gives
            // min(0.44, 0.67) = 0.44, so about 0.67.
            float imageX = scaleRate * Mathf.Min(1.0f, Mathf.Min(originalSize.x / (spriteSize.x * scaleRate), originalSize.y / (spriteSize.y * scaleRate)));
            appearnacePicutreImage.transform.localScale = new Vector3(imageX, imageX, imageX);
            Transform starParent = resultPanelItemTransform.Find("Rarity");
            int rarity = DataManager.Instance.GetAppearanceDataById(result[i].id).rarity;
            Utils.DestoryAllChildren(starParent);
            for (int j = 0; j < rarity; ++j)
            {
                // Rarity 1 or 2 stars get the low-rarity tint; higher rarities keep the prefab's
                // colour. Rarity 0 spawns no stars.
                if (rarity <= 2)
                {
                    Instantiate(AssetManager.Instance.GetPrefab("Star"), starParent, false).GetComponent<Image>().color = ConfigManager.GetColor("color_aapearance_low_rarity");
                }
                else
                {
                    Instantiate(AssetManager.Instance.GetPrefab("Star"), starParent, false);
                }
            }
            resultAnimators.Add(resultPanelItemTransform.GetComponent<Animator>());
            // Checked against owned data as it stands when this runs, so an id not yet in the
            // dictionary shows the marker.
            if (!UserManager.Instance.GetPlayerAppearanceData().ownAppearanceId.ContainsKey(result[i].id))
            {
                resultPanelItemTransform.Find("NewHint").gameObject.SetActive(true);
            }
            else
            {
                resultPanelItemTransform.Find("NewHint").gameObject.SetActive(false);
            }
        }
        StartCoroutine(ShowResultStep(resultAnimators));
    }

    private IEnumerator ShowResultStep(List<Animator> resultAnimators)
    {
        for (int i = 0; i < resultAnimators.Count; i++)
        {
            resultAnimators[i].SetTrigger("ShowGet");
            // Reveals are staggered 0.4 s apart, so the last of n items starts after 0.4 × (n − 1)
            // seconds.
            yield return new WaitForSeconds(0.4f);
        }
    }

    public void ConfirmAction()
    {
        // Unity destroys the object at the end of the frame, so the callback below still runs.
        Destroy(this.gameObject);
        if (confirmAction != null)
            confirmAction();
    }
}
