/*
 * Drives one tile of an appearance shop grid. The tile shows the item's picture, cost-type icon,
 * price, owned count and lock cover, and it passes clicks to the owning AppearanceShopUI. Start
 * fills the fixed sprites once. SetVaryInformation has to run whenever ownership or the player's
 * revenue level changes, because it is the only place that recomputes the restrict flag that
 * OnPointerClick checks before opening the buy panel.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AppearanceEvent : MonoBehaviour,IPointerClickHandler
{
    public AppearanceShopUI appearanceShopUI;

    public FileData.AppearanceData appearanceData;
    public Image appearanceImage;
    public GameObject discountImage;
    public Text discountText;
    public GameObject newItemImage;
    public Text priceValueText;
    public GameObject storeHouseImage;
    public Text appearanceCountText;

    public GameObject cover;

    public Text conditionText;

    public Image resourceImage;

    public float scale;

    /// <summary>
    /// Set by SetVaryInformation, and clicks are ignored while it is true. It starts false, so the
    /// tile stays clickable until SetVaryInformation first runs.
    /// </summary>
    private bool restrict = false;

    // Use this for initialization
    void Start()
    {
        SetFixInfomation();
    }

    public void SetFixInfomation()
    {
        resourceImage.sprite = AssetManager.Instance.GetImage(LanguageManager.GetResourceImageName(appearanceData.cost_type));
        appearanceImage.sprite = AssetManager.Instance.GetImage(appearanceData.picture);
    }

    public void SetVaryInformation()
    {
        discountImage.SetActive(false);
        discountText.gameObject.SetActive(false);

        int count = UserManager.Instance.GetOwnAppearanceCount(appearanceData.appearance_id);
        if (count > 0)
        {
            storeHouseImage.SetActive(true);
            appearanceCountText.text = count.ToString();
        }
        else
        {
            storeHouseImage.SetActive(false);
        }

        // The revenue level check comes first, so a locked tile shows the required level even if
        // the item is already owned. Items with appearance_type below 852000 are covered once at
        // least one is owned. Other items stay buyable at any owned count.
        if (UserManager.Instance.PlayerBasicData.revenue_level < appearanceData.condition)
        {
            cover.SetActive(true);
            conditionText.gameObject.SetActive(true);
            conditionText.text = "需要營收等級" + appearanceData.condition;
            restrict = true;
        }
        else if(appearanceData.appearance_type < 852000 && count > 0)
        {
            cover.SetActive(true);
            conditionText.gameObject.SetActive(true);
            conditionText.text = "已擁有";
            restrict = true;
        }
        else
        {
            cover.SetActive(false);
            conditionText.gameObject.SetActive(false);
            restrict = false;
        }

        priceValueText.text = appearanceData.price.ToString();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!restrict)
        {
            // Opens the buy panel for this tile's data; a covered tile never reaches this call.
            this.appearanceShopUI.SetBuyPanel(this.appearanceData);
        }
    }

    public float GetSize()
    {
        Vector2 gridCellSize = GetComponentInParent<GridLayoutGroup>().cellSize;
        Vector2 spriteSize = appearanceImage.sprite.textureRect.size;
        // Returns the sprite side that fills more of the grid cell. For example, a 300x100 sprite
        // in a 200x200 cell gives ratios of 1.5 against 0.5, so the result is 300.
        return (spriteSize.x / gridCellSize.x > spriteSize.y / gridCellSize.y) ? spriteSize.x : spriteSize.y;
    }

    public void SetScale(float maxSize, float minSize)
    {
        // Without a sprite there is no textureRect to measure, so the method logs the picture name
        // and leaves the scale unchanged.
        if(appearanceImage.sprite == null)
        {
            Debug.LogError("Sprite Empty : " + appearanceData.picture);
            return;
        }
        Vector2 gridCellSize = GetComponentInParent<GridLayoutGroup>().cellSize;
        Vector2 spriteSize = appearanceImage.sprite.textureRect.size * 1.5f;
        // The sprite is enlarged by 1.5, and the larger of its width and height ratios to the cell
        // is capped at 1. For example, 100x80 in a 200x200 cell becomes 150x120, with ratios 0.75
        // and 0.6, so the scale is 0.75.
        float scale = Mathf.Min(1.0f, Mathf.Max(spriteSize.x / gridCellSize.x, spriteSize.y/ gridCellSize.y));
        appearanceImage.transform.localScale = new Vector3(scale, scale, scale);
    }
}
