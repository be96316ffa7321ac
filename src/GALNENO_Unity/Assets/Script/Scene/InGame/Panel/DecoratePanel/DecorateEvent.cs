/*
 * One entry in the decorate list, for a floor or a wall design. Init stores the data and the
 * owning panel and draws the buttons. SetState shows the buy button when the design is not owned
 * and the decorate button when it is owned; that button is disabled and labelled as used when the
 * design is in use. Buying asks for confirmation. Once the request completes, it marks the item
 * owned and applies it through the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class DecorateEvent : MonoBehaviour
{
    public int id;
    public Image decorateImage;
    public GameObject buyButton;
    public Image costImage;
    public Text costText;
    public GameObject decorateButton;
    public Text decorateText;

    private DecorateStateType decorateStateType;
    private DecoratePanel.DecorateType decorateType;
    private bool bOwn;
    private bool bUsed;
    private DecoratePanel decoratePanel;
    private FileData.DecorateData _data;

    public enum DecorateStateType
    {
        BUY, DECORATE, USED
    }

    public void Init(FileData.DecorateData data, DecoratePanel.DecorateType type, bool _bOwn, bool _bUsed, DecoratePanel panel)
    {
        _data = data;
        id = data.id;
        bOwn = _bOwn;
        bUsed = _bUsed;
        decorateType = type;
        decorateImage.sprite = AssetManager.Instance.GetImage(data.picture);
        costImage.sprite = AssetManager.Instance.GetImage(data.cost_type);
        costText.text = data.cost.ToString();
        decoratePanel = panel;
        SetState();
    }

    private void SetState()
    {
        SetState(bOwn, bUsed);
    }

    /// <summary>
    /// Ownership picks which button shows; the used flag only changes the decorate button's
    /// interactability and label.
    /// </summary>
    public void SetState(bool _bOwn, bool _bUsed)
    {
        bOwn = _bOwn;
        bUsed = _bUsed;

        if (!_bOwn)
        {
            buyButton.SetActive(true);
            decorateButton.SetActive(false);
        }
        else
        {
            buyButton.SetActive(false);
            decorateButton.SetActive(true);
        }
        if (_bUsed)
        {
            decorateButton.GetComponent<Button>().interactable = false;
            decorateText.text = LanguageManager.GetText("used");
        }    
        else
        {
            decorateButton.GetComponent<Button>().interactable = true;
            decorateText.text = LanguageManager.GetText("decorate");
        }
    }

    /// <summary>
    /// Applies the decoration through the panel and moves the panel's selection to this entry's
    /// anchored position.
    /// </summary>
    public void Decorate()
    {
        AudioSourceManager.Instance.PlaySoundClick();
        decoratePanel.Decorate(id);
        decoratePanel.SelectDecorateItem(GetComponent<RectTransform>().anchoredPosition);
        bUsed = true;
    }

    /// <summary>
    /// Same as Decorate, but calls the panel's PreviewDecorate and leaves bUsed unchanged.
    /// </summary>
    public void PreviewDecorate()
    {
        AudioSourceManager.Instance.PlaySoundClick();
        decoratePanel.PreviewDecorate(id);
        decoratePanel.SelectDecorateItem(GetComponent<RectTransform>().anchoredPosition);
    }

    public void BuyDecorate()
    {
        // Message for the confirm box, filled with the cost, the name of the cost currency and an
        // empty string.
        string formatBuyInfo = LanguageManager.GetText("common_buy", _data.cost.ToString(), LanguageManager.GetName(_data.cost_type), string.Empty);

        UnityEngine.Events.UnityAction OndAgreeEvent = () =>
        {
            JSONObject requestData = new JSONObject();
            // The id goes under floor_image or wall_image according to the type; any other type
            // sends an empty object.
            switch (decorateType)
            {
                case DecoratePanel.DecorateType.FLOOR:
                    requestData["floor_image"] = id;
                    break;
                case DecoratePanel.DecorateType.WALL:
                    requestData["wall_image"] = id;
                    break;
            }

            PlacementRequest request = new PlacementRequest() { type = PlacementRequest.RequestType.BUY_DECORATE, data = requestData };

            DNetworkManager.Instance.PushRequest(request);
            DNetworkManager.Instance.StartSend();

            request.SetCompleteAction(() =>
            {
                // Runs when the request completes: the item becomes owned, SetState swaps buy for
                // decorate, and Decorate applies it at once.
                bOwn = true;

                SetState();
                Decorate();

            });
        };

        // Nothing is sent until the player agrees in the common box.
        UIManager.Instance.PushCommonBox(formatBuyInfo, OndAgreeEvent, string.Empty);
    }
}
