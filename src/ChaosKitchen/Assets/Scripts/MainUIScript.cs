/*
 * Resource text follows UIManager's static change events, each filtered through the freeze list.
 * Button and panel visibility is recomputed in full by UpdateOperateButton from four fields:
 * sceneType, bButtonActive, bOperateVisible and bPanelOpened. Every public setter stores one field
 * and then calls it, so the order of those calls does not matter. A separate coroutine fades a
 * white overlay for the flash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The main HUD on MainCanvas (UIManager.mainUI), kept across scenes: the resource bar (coins, soy sauce,
// social points, kept up to date by UIManager's change events) and the operate buttons that switch between
// the store, the street, the shop, the social street and the lucky roulette.
// The operate buttons show only in the game scenes, while no stacked panel is open and while the scene
// wants them (SetOperateButtonVisible); the current scene's button is not pressable.
// A resource can be frozen so its number stays put (e.g. while a bet is running) until it is recovered.
public class MainUIScript : MonoBehaviour
{
    /// <summary>
    /// These are the resource type ids callers pass to Freeze/RecoverResourceUpdate and the keys
    /// kept in freezeResources.
    /// </summary>
    private const int COIN = 990001;
    private const int SOCIAL_COIN = 990004;
    private const int SOY_SAUCE = 990010;
    private const int PAID_SOY_SAUCE = 990011;

    [Header("Resource")]
    public GameObject mainResourcePanel;
    public Text coinText;
    public Text soysauceText;
    public Text socialCoinText;

    [Header("Operate Button")]
    public GameObject operateButtonPanel;
    public Button storeButton;
    public Button appearanceButton;
    public Button shopButton;
    public Button socialButton;
    public Button rouletteButton;

    [Header("White Flash")]
    public Image whiteFlashImage;
    public float flashSeconds = 0.5f;

    /// <summary>
    /// Keys are stored after ResourceKey mapping. FreezeResourceUpdate checks Contains first, so
    /// each key appears at most once.
    /// </summary>
    private List<int> freezeResources = new List<int>();
    private DSceneManager.SceneType sceneType = DSceneManager.SceneType.UNLOAD;
    private bool bButtonActive = true;
    private bool bOperateVisible = true;
    private bool bPanelOpened = false;
    private Coroutine flashCoroutine;

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled or destroyed HUD
        // receives no updates and is not kept alive by the static events.
        UIManager.mainCoinChangeEvent += CoinChange;
        UIManager.mainSoysauceChangeEvent += SoysauceChange;
        UIManager.mainSocialPointChangeEvent += SocialPointChange;
    }

    void OnDisable()
    {
        UIManager.mainCoinChangeEvent -= CoinChange;
        UIManager.mainSoysauceChangeEvent -= SoysauceChange;
        UIManager.mainSocialPointChangeEvent -= SocialPointChange;
    }

    #region Resource
    private void CoinChange(long number)
    {
        // While frozen, the incoming number is dropped, not stored. The text only catches up when
        // RecoverResourceUpdate() re-fires the events. Recovering a single type waits for the next
        // change event.
        if (!freezeResources.Contains(COIN))
            coinText.text = DStore.Utils.ToShortNumber(number);
    }

    private void SoysauceChange(int number)
    {
        if (!freezeResources.Contains(SOY_SAUCE))
            soysauceText.text = DStore.Utils.ToShortNumber(number);
    }

    private void SocialPointChange(int number)
    {
        if (!freezeResources.Contains(SOCIAL_COIN))
            socialCoinText.text = DStore.Utils.ToShortNumber(number);
    }

    // Free and paid soy sauce show as one number
    private int ResourceKey(int resourceType)
    {
        // For example, 990011 maps to 990010, so freezing paid soy sauce freezes the one soy sauce
        // text that SoysauceChange checks.
        return resourceType == PAID_SOY_SAUCE ? SOY_SAUCE : resourceType;
    }

    public void FreezeResourceUpdate(int resourceType)
    {
        int key = ResourceKey(resourceType);
        if (!freezeResources.Contains(key))
            freezeResources.Add(key);
    }

    public void RecoverResourceUpdate(int resourceType)
    {
        // Removing a key that is not frozen does nothing.
        freezeResources.Remove(ResourceKey(resourceType));
    }

    public void RecoverResourceUpdate()
    {
        freezeResources.Clear();

        // The Main*Change calls re-send the current values. They run only once player data exists,
        // so recovering before login just clears the list.
        if (UserManager.Instance != null && UserManager.Instance.PlayerBasicData != null)
        {
            UIManager.Instance.MainCoinChange();
            UIManager.Instance.MainSoysauceChange();
            UIManager.Instance.MainSocialPointChange();
        }
    }
    #endregion

    #region Operate Button
    private bool IsGameScene()
    {
        // In UNLOAD, LOADING_SCENE and MAIN, both the resource bar and the operate buttons are
        // hidden.
        return sceneType != DSceneManager.SceneType.UNLOAD && sceneType != DSceneManager.SceneType.LOADING_SCENE && sceneType != DSceneManager.SceneType.MAIN;
    }

    private void UpdateOperateButton()
    {
        mainResourcePanel.SetActive(IsGameScene());
        // For example, in SHOP with bOperateVisible true, opening a stacked panel hides the
        // buttons. ShowOperateButtonPanel brings them back unless the scene has also set them
        // invisible.
        operateButtonPanel.SetActive(IsGameScene() && bOperateVisible && !bPanelOpened);

        // MainUIButtonActive(false) disables every button. Otherwise only the button for the scene
        // already shown is disabled.
        storeButton.interactable = bButtonActive && sceneType != DSceneManager.SceneType.STORE;
        appearanceButton.interactable = bButtonActive && sceneType != DSceneManager.SceneType.STORE_APPEARANCE;
        shopButton.interactable = bButtonActive && sceneType != DSceneManager.SceneType.SHOP;
        socialButton.interactable = bButtonActive && sceneType != DSceneManager.SceneType.SOCIAL;
        rouletteButton.interactable = bButtonActive && sceneType != DSceneManager.SceneType.ROULETTE;
    }

    public void UpdateButtonScripte(DSceneManager.SceneType type)
    {
        Debug.Log("MainUI scene : " + type);
        sceneType = type;
        UpdateOperateButton();
    }

    public void MainUIButtonActive(bool active)
    {
        bButtonActive = active;
        UpdateOperateButton();
    }

    public void SetOperateButtonVisible(bool visible)
    {
        bOperateVisible = visible;
        UpdateOperateButton();
    }

    // A stacked panel opened over the scene (UIManager's first push) / the last one closed
    public void HideOperateButtonPanel()
    {
        bPanelOpened = true;
        UpdateOperateButton();
    }

    public void ShowOperateButtonPanel()
    {
        bPanelOpened = false;
        UpdateOperateButton();
    }

    public void ClickStore()
    {
        AudioSourceManager.Instance.PlaySoundClick();
        DSceneManager.Instance.LoadStore();
    }

    public void ClickAppearance()
    {
        AudioSourceManager.Instance.PlaySoundClick();
        DSceneManager.Instance.LoadStoreAppearance();
    }

    public void ClickShop()
    {
        AudioSourceManager.Instance.PlaySoundClick();
        DSceneManager.Instance.LoadShop();
    }

    public void ClickSocial()
    {
        AudioSourceManager.Instance.PlaySoundClick();
        DSceneManager.Instance.LoadSocial();
    }

    public void ClickRoulette()
    {
        AudioSourceManager.Instance.PlaySoundClick();
        DSceneManager.Instance.LoadRoulette();
    }
    #endregion

    #region White Flash
    public void WhiteFlash()
    {
        // Stopping the running flash keeps two coroutines from fighting over the alpha. Each call
        // restarts from full white.
        if (flashCoroutine != null)
            StopCoroutine(flashCoroutine);
        flashCoroutine = StartCoroutine(Flash());
    }

    IEnumerator Flash()
    {
        whiteFlashImage.gameObject.SetActive(true);
        Color color = Color.white;
        float time = 0f;

        while (time < flashSeconds)
        {
            // Unscaled time lets the flash fade while the game is paused.
            time += Time.unscaledDeltaTime;
            color.a = 1f - Mathf.Clamp01(time / flashSeconds);
            whiteFlashImage.color = color;
            yield return null;
        }

        whiteFlashImage.gameObject.SetActive(false);
        // The handle is cleared so the next WhiteFlash does not stop a coroutine that has already
        // finished.
        flashCoroutine = null;
    }
    #endregion
}
