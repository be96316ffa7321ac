/*
 * Sells some of one kind of piece. InitSellPanel reads the piece's unit price and the owned count,
 * starts the count at 1, fills the labels and plays the open animation. The four count buttons
 * keep the count between 1 and the owned count, and UpdateQuantity shows the count and its total.
 * Confirm sends the sale and, once the request completes, closes the panel, runs the caller's
 * callback and then shows the item popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// The "SellPanel": sells a worker's pieces (WorkerItem in sell mode, WorkerDetail) for coins,
/// the piece's price each, through game/player/sellMaterial/{pieceId}/{num}.
/// The callback refreshes the caller's piece count.
/// </summary>
public class SellPanelScript : MonoBehaviour
{
    public Animator generalUIAnimator;
    public Text titleText;
    public Image pieceImage;
    public Text pieceNameText;
    public Text ownQuantityText;
    public Text quantityText;
    public Text quantityValueText;
    public Text minText;
    public Text maxText;
    public Text totalPriceText;
    public Image coinImage;
    public Text coinValueText;
    public Text confirmText;
    public Text cancelText;

    private int pieceId;
    private int price;
    private int ownQuantity;
    private int sellQuantity;
    private UnityAction sellAction;

    public void InitSellPanel(int _pieceId, UnityAction callback)
    {
        pieceId = _pieceId;
        sellAction = callback;
        price = DataManager.Instance.GetMaterialData(pieceId).price;
        ownQuantity = UserManager.Instance.GetOwnQuantity(pieceId);
        // Every time the panel opens, the count starts at one piece, whatever was picked before.
        sellQuantity = 1;

        titleText.text = LanguageManager.GetText("worker_piece_sell");
        pieceImage.sprite = AssetManager.Instance.GetImage(pieceId);
        pieceNameText.text = LanguageManager.GetName(pieceId);
        ownQuantityText.text = LanguageManager.GetText("own_number", ownQuantity.ToString());
        quantityText.text = LanguageManager.GetText("amount");
        minText.text = LanguageManager.GetText("minimun");
        maxText.text = LanguageManager.GetText("maximum");
        totalPriceText.text = LanguageManager.GetText("total_number");
        // 990001 is the coin id, so the total is shown as coins.
        coinImage.sprite = AssetManager.Instance.GetImage(990001);
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        cancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");
        UpdateQuantity();

        generalUIAnimator.SetTrigger("OnTrigger");
    }

    private void UpdateQuantity()
    {
        quantityValueText.text = sellQuantity.ToString();
        // For example, a price of 50 and a count of 3 show 150.
        coinValueText.text = (price * sellQuantity).ToString();
    }

    public void PressMinusBtn()
    {
        sellQuantity = Mathf.Max(1, sellQuantity - 1);
        UpdateQuantity();
    }

    public void PressPlusBtn()
    {
        // Max(1, …) is applied after Min, so with 7 owned, pressing plus at 7 stays at 7. With 0
        // owned the count stays at 1 instead of going to 0.
        sellQuantity = Mathf.Max(1, Mathf.Min(ownQuantity, sellQuantity + 1));
        UpdateQuantity();
    }

    public void PressMinBtn()
    {
        sellQuantity = 1;
        UpdateQuantity();
    }

    public void PressMaxBtn()
    {
        // With nothing owned, the count still becomes 1.
        sellQuantity = Mathf.Max(1, ownQuantity);
        UpdateQuantity();
    }

    public void Confirm()
    {
        // When the check fails, nothing is sent and the panel stays open.
        if (!UserManager.Instance.CheckResourceEnoughWithError(pieceId, sellQuantity))
        {
            return;
        }

        GeneralGetRequest request = GeneralGetRequest.SellMaterial(pieceId, sellQuantity);
        request.SetCompleteAction(() =>
        {
            // This runs only after the request completes: the panel is destroyed first, then the
            // caller's refresh runs, then the item popup appears.
            UIManager.Instance.DestroyPanel(gameObject.name);
            if (sellAction != null)
                sellAction();
            UIManager.Instance.ShowGetItem(false, null, 0);
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public void Cancel()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
    }
}
