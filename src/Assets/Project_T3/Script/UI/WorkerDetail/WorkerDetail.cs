/*
 * Fills a worker detail panel and sends the player's upgrade requests for that worker.
 * SetWorkerInformation is the entry point and reads worker_id: it sets localized labels and the
 * profile header from static worker data, then either shows a grayscale level-1 preview for an
 * unowned worker or the owned worker's stats, pay-raise costs and promotion state. Level-up and
 * promotion build a WorkerRequest and hand it to DNetworkManager; each completion callback
 * re-reads the owned worker record and redraws this panel, the linked WorkerItem and other UI. A
 * static pieceChange event, subscribed only while the panel is enabled, lets a piece sale redraw
 * the promotion section.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RallaLin;
using SimpleJSON;

/// <summary>
/// MonoBehaviour whose Awake dereferences uiAction and generalAnimator, so both must be assigned in
/// the scene before the object first activates.
/// </summary>
public class WorkerDetail : MonoBehaviour {
   /// <summary>
   /// List entry for the same worker; after a level-up its workerId is reassigned and SetWorkerInfo
   /// is called so the list matches the new stats.
   /// </summary>
   public WorkerItem workerItem;
   /// <summary>
   /// Key for every data lookup in this class; it must be set before SetWorkerInformation or any
   /// button handler runs, because each one looks it up afresh.
   /// </summary>
   public int worker_id;
   /// <summary>
   /// Its SetPartyInfo is called after every successful level-up, but not after a promotion.
   /// </summary>
   public WorkerPanelManager workerPanelManager;
   /// <summary>
   /// Receives two callbacks in Awake: one fires the animator trigger, the other scrolls the detail
   /// view back to the top.
   /// </summary>
   public UIAction uiAction;
   public Animator generalAnimator;

   /// <summary>
   /// Scrolled vertically by the coroutines below; in Unity's ScrollRect,
   /// verticalNormalizedPosition 1 is the top and 0 is the bottom.
   /// </summary>
   public ScrollRect workerDetailView;
   [Header("ProfileTop")]
   //Profile
   public Image workerBackground;
   public Image workerPicture;
   public Text workerZodiacText;
   public Image zodiacImage;

   /// <summary>
   /// Parent for the rarity stars; SetBasicInfo clears it and adds one RarityImage prefab per point
   /// of worker_rate.
   /// </summary>
   public Transform rarityPanel;
   //BasicData
   [Header("BasicData")]
   public Text workerNameText;
   public Text levelText;
   public Text salaryText;
   public Text salaryValueText;
   public Text levelValueText;
   public Image levelBackground;

   //Ability
   [Header("Ability")]
   public GameObject abilityObj;
   public Text speedText;
   public Text speedValueText;
   public Slider speedSlider;
   public Text intelligenceText;
   public Text intelligenceValueText;
   public Slider intelligenceSlider;
   public Text friendlyText;
   public Text friendlyValueText;
   public Slider friendlySlider;

   //PayRaiseButton
   [Header("PayRaiseButton")]
   public GameObject payRaiseObj;
   public GameObject payRaiseButton;
   public GameObject payRaiseNotice;
   public Text payRaiseText;
   public Text payRaiseValueText;
   /// <summary>
   /// Shows either the revenue level needed for the next raise or a one-level preview, depending on
   /// whether the player's revenue_level still caps the worker.
   /// </summary>
   public Text levelUpPreviewOnce;

   //PayRaiseMaxButton
   [Header("PayRaiseMaxButton")]
   public GameObject payRaiseMaxButton;
   public GameObject payRaiseMaxNotice;
   public Text payRaiseMaxText;
   public Text payRaiseMaxValueText;
   /// <summary>
   /// Shows the number of levels the max raise would buy, or the required revenue level when the
   /// fallback case in SetLevelRelateInfo applies.
   /// </summary>
   public Text levelUpPreviewMax;

   //Sale
   [Header("Sale")]
   public GameObject saleObj;
   public Text saleTitle;
   public Text saleDescription;
   /// <summary>
   /// Fixed slots, each needing a child named SaleGoodPic with an Image; slots beyond the worker's
   /// sale list are hidden.
   /// </summary>
   public GameObject[] saleGoods;

   //Promotion
   [Header("Promotion")]
   public GameObject promotionObj;
   public GameObject promotionNotice;
   public Text promotionTitle;
   /// <summary>
   /// One icon per promotion step; icons at or beyond the worker's promotion limit are hidden, so
   /// the array length sets how many steps can ever be shown.
   /// </summary>
   public Image[] promotionIcon;
   public Text promotionDescription;
   public GameObject promotionNeed;
   /// <summary>
   /// Requirement slots; each needs children at PromotionNeedGoodPic and QuantityBg/QuantityText,
   /// because SetPromotionRelate finds them by those paths.
   /// </summary>
   public GameObject[] promorionNeedGoods;
   public GameObject promotionButton;
   public Text promotionBtnText;

   //Piece
   public GameObject piece;
   public Image piecePicture;
   public Text pieceText;
   public GameObject sellPieceBtn;
   public Text sellPieceBtnText;
   
   //Skill
   [Header("Skill")]
   public Text skillTitle;
   /// <summary>
   /// One Text per skill, each with a child named SkillCondition holding a Text; entries beyond the
   /// worker's skill count are hidden.
   /// </summary>
   public Text[] SkillDescription;

   //BackToTop
   [Header("backToTop")]
   public Text backToTopText;

   /// <summary>
   /// Maps the zodiac-type picture names Earth, Air, Water and Fire to text colors; any other
   /// picture name makes the lookup in SetBasicInfo throw KeyNotFoundException.
   /// </summary>
   private Dictionary<string, UnityEngine.Color> colorDict;

   /// <summary>
   /// Static, so it is shared by every WorkerDetail instance; each enabled instance adds its own
   /// SetPromotionRelate, and one raise redraws all of them.
   /// </summary>
   public static UIManager.ChangeEvent pieceChange;
   /// <summary>
   /// The null check is needed because the delegate is null whenever no instance is enabled, and
   /// invoking it then would throw.
   /// </summary>
   public static void PieceChange()
   {
       if (WorkerDetail.pieceChange != null)
       {
           WorkerDetail.pieceChange();
       }
   }

   /// <summary>
   /// Builds the color map before any SetBasicInfo call can read it; ConfigManager must already be
   /// able to answer GetColor at this point.
   /// </summary>
   private void Awake()
   {
        this.colorDict = new Dictionary<string, UnityEngine.Color>();
        this.colorDict.Add("Earth", ConfigManager.GetColor("color_earth"));
        this.colorDict.Add("Air", ConfigManager.GetColor("color_air"));
        this.colorDict.Add("Water", ConfigManager.GetColor("color_water"));
        this.colorDict.Add("Fire", ConfigManager.GetColor("color_fire"));

        // The first callback fires the general animator trigger and the second snaps the scroll
        // view straight to the top, without the smoothing used by BackToTop.
        this.uiAction.SetAction(
            () =>
            {
                this.generalAnimator.SetTrigger("OnTrigger");
            },
            () =>
            {
                this.workerDetailView.verticalNormalizedPosition = 1;
            }
        );
   }

   /// <summary>
   /// Subscribing on enable and unsubscribing on disable keeps a hidden panel from redrawing, and
   /// keeps a destroyed one from staying in the static delegate.
   /// </summary>
   void OnEnable()
   {
       pieceChange += this.SetPromotionRelate;
   }
   
   void OnDisable()
   {
       pieceChange -= this.SetPromotionRelate;
   }
   
   /// <summary>
   /// Label text and the profile header come from static data and are filled in the same way for
   /// owned and unowned workers; only the lower sections differ between the two branches.
   /// </summary>
   public void SetWorkerInformation()
   {
       this.SetLangaugeText();
       this.SetBasicInfo();
       
       // The ownership test picks the data source: static file data for the preview, the player's
       // own record for everything else.
       if (!UserManager.Instance.HasWorker(this.worker_id)) // not have
       {
           this.SetWorkerPreview();
       }
       else // have
       {
           this.abilityObj.SetActive(true);
           this.saleObj.SetActive(true);
           this.payRaiseObj.SetActive(true);
           this.promotionObj.SetActive(true);

           // Clears the grayscale material a previous preview may have left on the picture, since
           // the same panel is reused from one worker to the next.
           this.workerPicture.material = null;
           // Must run before SetLevelRelateInfo: it sets the sliders' maxValue, and Unity's Slider
           // clamps value to its range when set, so values written under an older, smaller maximum
           // would be cut down.
           this.SetPromotionRelate();
           this.SetLevelRelateInfo();

           bool newWorker = InfoManager.Instance.IsNew(this.worker_id);
           InfoManager.Instance.SaveNew(this.worker_id);
       }
   }

    public void SetLangaugeText()
    {
        this.levelText.text = LanguageManager.GetText("worker_level");
        this.salaryText.text = LanguageManager.GetText("worker_salary");
        this.speedText.text = LanguageManager.GetText("unit_attribute_speed");
        this.friendlyText.text = LanguageManager.GetText("unit_attribute_friendly");
        this.intelligenceText.text = LanguageManager.GetText("unit_attribute_intelligence");
        this.payRaiseText.text = LanguageManager.GetText("pay_raise");
        this.payRaiseMaxText.text = LanguageManager.GetText("pay_raise_max");
        this.saleTitle.text = LanguageManager.GetText("worker_sale");
        this.saleDescription.text = LanguageManager.GetText("worker_sale_description");
        this.promotionTitle.text = LanguageManager.GetText("worker_promotion_level");
        this.promotionDescription.text = LanguageManager.GetText("worker_promotion_description");
        this.promotionBtnText.text = LanguageManager.GetText("worker_promotion");
        this.sellPieceBtnText.text = LanguageManager.GetText("worker_piece_sell");
        this.skillTitle.text = LanguageManager.GetText("worker_skill");
        this.backToTopText.text = LanguageManager.GetText("back_to_top");
    }

   /// <summary>
   /// Preview for an unowned worker: it shows level-1 salary and initial stats, hides sale,
   /// pay-raise and promotion, and draws every skill as locked.
   /// </summary>
   private void SetWorkerPreview()
   {
       this.abilityObj.SetActive(true);
       this.saleObj.SetActive(false);
       this.payRaiseObj.SetActive(false);
       this.promotionObj.SetActive(false);

       // The GrayScaleEffect material tints the portrait gray to mark the worker as not owned; the
       // owned branch removes it again.
       this.workerPicture.material = AssetManager.Instance.GetMaterial("GrayScaleEffect");
       this.levelValueText.text = string.Empty;
       this.salaryValueText.text = string.Empty;

       FileData.WorkerData workerData = DataManager.Instance.GetWorkerDataById(worker_id);
       // Uses only the base maxima, which equals the SetPromotionRelate formula at promotion 0;
       // the config values are stored as strings and parsed here.
       this.speedSlider.maxValue = float.Parse((string)ConfigManager.GetData("attribute_sp_max_base"));
       this.intelligenceSlider.maxValue = float.Parse((string)ConfigManager.GetData("attribute_int_max_base"));
       this.friendlySlider.maxValue = float.Parse((string)ConfigManager.GetData("attribute_fri_max_base"));

       this.levelValueText.text = "1";
       // Level 1 is passed so the preview salary matches what a newly owned worker would show.
       this.salaryValueText.text = DataManager.Instance.GetWorkerLevelSalary(workerData.worker_salary, 1).ToString();
       this.speedValueText.text = workerData.initial_spd.ToString();
       this.speedSlider.value = workerData.initial_spd;
       this.intelligenceValueText.text = workerData.initial_int.ToString();
       this.intelligenceSlider.value = workerData.initial_int;
       this.friendlyValueText.text = workerData.initial_fri.ToString();
       this.friendlySlider.value = workerData.initial_fri;

       // Skills are listed in arrayData order; each shows the promotion level it needs, because an
       // unowned worker has none unlocked.
       for(int i = 0; i < this.SkillDescription.Length; i++)
       {
           if (i < workerData.arrayData.Count)
           {
               this.SkillDescription[i].gameObject.SetActive(true);
               this.SkillDescription[i].text = LanguageManager.GetInfo(workerData.arrayData[i].worker_skill);
               this.SkillDescription[i].color = ConfigManager.GetColor("color_skill_close");
               this.SkillDescription[i].transform.Find("SkillCondition").gameObject.SetActive(true);
               this.SkillDescription[i].transform.Find("SkillCondition").GetComponent<Text>().text = LanguageManager.GetText("worker_skill_condition", new string[] { workerData.arrayData[i].promotion_level.ToString() });
           }
           else
           {
               this.SkillDescription[i].gameObject.SetActive(false);
           }
       }
   }
   
   /// <summary>
   /// Fills the portrait, zodiac icon and color, name and rarity stars from static data, for both
   /// owned and unowned workers.
   /// </summary>
   private void SetBasicInfo()
   {
       FileData.WorkerData workerData = DataManager.Instance.GetWorkerDataById(this.worker_id);

       string pictureName = DataManager.Instance.GetWorkerDataById(this.worker_id).picture;
       // The profile sprite is looked up as a sub-image named picture plus "_Profile" inside the
       // sheet named by picture.
       string spriteName = pictureName + "_Profile";
       this.workerPicture.sprite = AssetManager.Instance.GetSubImage(pictureName, spriteName);
       
       string zodiacPictureName = DataManager.Instance.GetZodiacDataById(workerData.zodiac).picture;
       string zodiacSpriteName = zodiacPictureName + "Icon";
       this.zodiacImage.sprite = AssetManager.Instance.GetImage(zodiacSpriteName);

       this.workerNameText.text = LanguageManager.GetName(worker_id);
       this.workerZodiacText.text = LanguageManager.GetName(workerData.zodiac);
       
       // zodiac_type is resolved through the same zodiac table, and its picture name selects an
       // entry in colorDict.
       string zodiacType = DataManager.Instance.GetZodiacDataById(workerData.zodiac_type).picture;
       this.workerZodiacText.color = this.colorDict[zodiacType];

       // Old stars are removed first so they don't pile up when the panel is reused; a worker_rate
       // of 0 leaves the panel empty.
       RallaLin.Utils.DestoryAllChildren(this.rarityPanel);
       GameObject _rarityImage = AssetManager.Instance.GetPrefab("RarityImage");
       for (int i = 0; i < workerData.worker_rate; i++)
       {
           GameObject.Instantiate(_rarityImage, this.rarityPanel, false);
       }
   }
   
   /// <summary>
   /// Shows the owned worker's level, salary and stats, then the single-raise and max-raise costs,
   /// each colored by whether the player's coins cover it.
   /// </summary>
   private void SetLevelRelateInfo()
   {
       GameData.OwnWorkerData workerData = UserManager.Instance.GetPlayerWorkerDataById(this.worker_id);

       this.levelValueText.text = workerData.worker_level.ToString();
       this.salaryValueText.text = DataManager.Instance.GetWorkerLevelSalary(workerData.worker_salary, workerData.worker_level).ToString();
       this.speedValueText.text = workerData.worker_sp.ToString();
       this.speedSlider.value = workerData.worker_sp;
       this.intelligenceValueText.text = workerData.worker_int.ToString();
       this.intelligenceSlider.value = workerData.worker_int;
       this.friendlyValueText.text = workerData.worker_fri.ToString();
       this.friendlySlider.value = workerData.worker_fri;

       // The player's revenue_level caps worker level. With revenue_level 5, a level-5 worker
       // shows the text for level 6 needed and hides the notice; a level-4 worker shows a +1
       // preview with the notice.
       if (workerData.worker_level >= UserManager.Instance.PlayerBasicData.revenue_level)
       {
           this.levelUpPreviewOnce.text = LanguageManager.GetText("needlv", new string[] { (UserManager.Instance.PlayerBasicData.revenue_level + 1).ToString() });
           this.payRaiseNotice.SetActive(false);
       }
       else
       {
           this.levelUpPreviewOnce.text = LanguageManager.GetText("worker_levelup_preview", new string[] { "1" });
           this.payRaiseNotice.SetActive(true);
       }

       // The cost of one raise is the salary at the next level, e.g. worker_level 4 asks
       // GetWorkerLevelSalary for level 5.
       int _payRaiseValue = DataManager.Instance.GetWorkerLevelSalary(workerData.worker_salary, workerData.worker_level + 1);
       this.payRaiseValueText.text = Utils.ToShortNumber(_payRaiseValue);
       // Coin-colored when affordable and not-enough-colored otherwise; this is only a display
       // hint, since WorkerLevelUp checks resources again.
       if (UserManager.Instance.GetPlayerCoin() >= _payRaiseValue)
       {
           this.payRaiseValueText.color = ConfigManager.GetColor("color_coin_text");
       }
       else
       {
           this.payRaiseValueText.color = ConfigManager.GetColor("color_not_enough");
       }

       // DataManager gives how many levels the player can buy in one go and their total cost.
       int _maxLevelUp = DataManager.Instance.GetWorkerPayMaxLevelUp(workerData.worker_salary, workerData.worker_level);
       long _payRaiseMaxValue = DataManager.Instance.GetWorkerPayMaxSalary(workerData.worker_salary, workerData.worker_level);
       // When zero levels are affordable and the worker is below the level limit, the max button
       // falls back to showing one level and the single-raise cost, with its notice hidden, rather
       // than showing a cost of 0.
       if(_maxLevelUp == 0 && workerData.worker_level != ConfigManager.GetData("worker_level_limit").AsInt)
       {
           _maxLevelUp = 1;
           _payRaiseMaxValue = _payRaiseValue;
           this.levelUpPreviewMax.text = LanguageManager.GetText("needlv", new string[] { (UserManager.Instance.PlayerBasicData.revenue_level + 1).ToString() });
           this.payRaiseMaxValueText.text = Utils.ToShortNumber(_payRaiseMaxValue);
           this.payRaiseMaxNotice.SetActive(false);
       }
       else
       {
           this.levelUpPreviewMax.text = LanguageManager.GetText("worker_levelup_preview", new string[] { _maxLevelUp.ToString() });
           this.payRaiseMaxValueText.text = Utils.ToShortNumber(_payRaiseMaxValue);
           this.payRaiseMaxNotice.SetActive(true);
       }

       // Colored against the shown max cost, which after the fallback above is the single-raise
       // cost.
       if (UserManager.Instance.GetPlayerCoin() >= _payRaiseMaxValue)
       {
           this.payRaiseMaxValueText.color = ConfigManager.GetColor("color_coin_text");
       }
       else
       {
           this.payRaiseMaxValueText.color = ConfigManager.GetColor("color_not_enough");
       }

       FileData.WorkerData workerFileData = DataManager.Instance.GetWorkerDataById(workerData.worker_id);
       int i = 0;
       // A config feature flag decides whether the sale section shows, overriding the
       // SetActive(true) in SetWorkerInformation.
       this.saleObj.SetActive(ConfigManager.GetData("feature_worker_good_at_sale").AsBool);
       // Fills as many slots as the worker has sale entries and hides the rest; extra entries past
       // the slot count are not shown.
       for(i = 0; i < this.saleGoods.Length; i++)
       {
           if(i < workerFileData.sale.Count)
           {
               this.saleGoods[i].gameObject.SetActive(true);
               this.saleGoods[i].transform.Find("SaleGoodPic").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(workerFileData.sale[i]);
           }
           else
           {
               this.saleGoods[i].gameObject.SetActive(false);
           }
       }
   }

   /// <summary>
   /// Redraws slider ranges, promotion icons, next-promotion requirements or the piece section, and
   /// skill lock states; it also runs as the pieceChange handler.
   /// </summary>
   private void SetPromotionRelate()
   {
       GameData.OwnWorkerData workerData = UserManager.Instance.GetPlayerWorkerDataById(this.worker_id);
       FileData.WorkerData workerFileData = DataManager.Instance.GetWorkerDataById(workerData.worker_id);

       // max = base + promotion * growth
       this.speedSlider.maxValue = float.Parse((string)ConfigManager.GetData("attribute_sp_max_base")) + workerData.promotion * float.Parse((string)ConfigManager.GetData("attribute_sp_max_growth"));
       // Example: with base 100, growth 20 and promotion 2, the maximum is 100 + 2 × 20 = 140.
       this.intelligenceSlider.maxValue = float.Parse((string)ConfigManager.GetData("attribute_int_max_base")) + workerData.promotion * float.Parse((string)ConfigManager.GetData("attribute_int_max_growth"));
       this.friendlySlider.maxValue = float.Parse((string)ConfigManager.GetData("attribute_fri_max_base")) + workerData.promotion * float.Parse((string)ConfigManager.GetData("attribute_fri_max_growth"));

       int i = 0;
       // Three icon states. With promotion 2, a limit of 4 and 5 icons: icons 0 and 1 are colored
       // as earned, 2 and 3 as not yet earned, and icon 4 is hidden.
       for (i = 0; i < this.promotionIcon.Length; i++)
       {
           if (i < workerData.promotion)
           {
               this.promotionIcon[i].gameObject.SetActive(true);
               this.promotionIcon[i].color = ConfigManager.GetColor("color_get_promotion");
           }
           else if (i >= workerFileData.GetPromotionLimit())
           {
               this.promotionIcon[i].gameObject.SetActive(false);
           }
           else
           {
               this.promotionIcon[i].gameObject.SetActive(true);
               this.promotionIcon[i].color = ConfigManager.GetColor("color_not_promotion");
           }
       }

       // Requirements for the next promotion from the current one; a null list makes the else
       // branch swap in the piece display and sell button.
       List<FileData.PromotionNeedData> promotionList = workerFileData.GetPromotionDataByPromotion(workerData.promotion);
       Debug.Log(workerData.worker_id + " :  promotion (" + workerData.promotion + "/" + workerFileData.arrayData.Count +") -> " + promotionList);
       if (promotionList != null)
       {
           this.promotionNeed.SetActive(true);
           this.promotionButton.SetActive(true);

           this.piece.SetActive(false);
           this.sellPieceBtn.SetActive(false);

           // Each shown slot displays owned/needed, e.g. 3/5, colored as not enough when the owned
           // count is below the need; slots past the list are hidden.
           for (i = 0; i < this.promorionNeedGoods.Length; i++)
           {
               if (i < promotionList.Count)
               {
                   this.promorionNeedGoods[i].SetActive(true);
                   int itemID = promotionList[i].promotion_item;
                   int itemCount = promotionList[i].promotion_item_count;
                   int ownQuantity = UserManager.Instance.GetOwnQuantity(itemID);
                   this.promorionNeedGoods[i].transform.Find("PromotionNeedGoodPic").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(itemID);
                   this.promorionNeedGoods[i].transform.Find("QuantityBg/QuantityText").GetComponent<Text>().text = ownQuantity.ToString() + "/" + itemCount.ToString();
                   // Equal counts use the default color, so meeting the requirement exactly counts
                   // as enough.
                   if (ownQuantity < itemCount)
                   {
                       this.promorionNeedGoods[i].transform.Find("QuantityBg/QuantityText").GetComponent<Text>().color = ConfigManager.GetColor("color_promotion_need_not_enough");
                   }
                   else
                   {
                       this.promorionNeedGoods[i].transform.Find("QuantityBg/QuantityText").GetComponent<Text>().color = ConfigManager.GetColor("color_default_text");
                   }
               }
               else
               {
                   this.promorionNeedGoods[i].SetActive(false);
               }
           }
       }
       else
       {
           // Without promotion data, the requirement list and promotion button are hidden and the
           // worker's piece count and sell button are shown instead.
           this.promotionNeed.SetActive(false);
           this.promotionButton.SetActive(false);

           this.piece.SetActive(true);
           this.sellPieceBtn.SetActive(true);
           this.piecePicture.sprite = AssetManager.Instance.GetWorkerPieceImage(this.worker_id);

           int pieceQuantity = UserManager.Instance.GetOwnQuantity(workerFileData.pieceId);
           Debug.Log("pieceQuantity : " + pieceQuantity + " , pieceId : " + workerFileData.pieceId);
           this.pieceText.text = LanguageManager.GetText("worker_piece_have", new string[] { pieceQuantity.ToString() });

       // Selling is disabled at zero pieces so the sell panel cannot be opened with nothing to
       // sell.
       if (pieceQuantity == 0)
           {
               this.sellPieceBtn.GetComponent<Button>().interactable = false;
           } else {
               this.sellPieceBtn.GetComponent<Button>().interactable = true;
           }
       }
       // The notice follows UserManager's own promotion check, not the per-item counts shown
       // above.
       this.promotionNotice.SetActive(UserManager.Instance.CheckWorkerPromotion(this.worker_id));

       // A skill unlocks once promotion reaches its promotion_level: at promotion 2, skills
       // needing 0 to 2 show as open with no condition, and one needing 3 shows the condition
       // text.
       for (i = 0; i < this.SkillDescription.Length; i++)
       {
           if (i < workerFileData.arrayData.Count)
           {
               this.SkillDescription[i].gameObject.SetActive(true);
               this.SkillDescription[i].text = LanguageManager.GetInfo(workerFileData.arrayData[i].worker_skill);
               if(workerFileData.arrayData[i].promotion_level <= workerData.promotion)
               {
                   this.SkillDescription[i].color = ConfigManager.GetColor("color_skill_open");
                   this.SkillDescription[i].transform.Find("SkillCondition").gameObject.SetActive(false);
               }
               else
               {
                   this.SkillDescription[i].color = ConfigManager.GetColor("color_skill_close");
                   this.SkillDescription[i].transform.Find("SkillCondition").gameObject.SetActive(true);
                   this.SkillDescription[i].transform.Find("SkillCondition").GetComponent<Text>().text = LanguageManager.GetText("worker_skill_condition", new string[] { workerFileData.arrayData[i].promotion_level.ToString() });
               }
           }
           else
           {
               this.SkillDescription[i].gameObject.SetActive(false);
           }
       }
   }

   /// <summary>
   /// Starts a smooth scroll to the top; calling it again while one runs starts a second coroutine
   /// rather than restarting the first.
   /// </summary>
   public void BackToTop()
   {
       StartCoroutine(BackToTopSmooth());
   }

   IEnumerator BackToTopSmooth()
   {
       // The lerp moves a fixed share of the remaining distance each frame (about 17% at 60 fps)
       // and never reaches 1 exactly, so the loop stops at 0.99.
       while(this.workerDetailView.verticalNormalizedPosition < 0.99f)
       {
           this.workerDetailView.verticalNormalizedPosition = Mathf.Lerp(this.workerDetailView.verticalNormalizedPosition, 1, Time.deltaTime * 10);
           yield return null;
       }
   }

   public void GoToBottom()
   {
       StartCoroutine(GoToBottomSmooth());
   }

   /// <summary>
   /// Mirror of BackToTopSmooth, easing toward 0 and stopping once below 0.01.
   /// </summary>
   IEnumerator GoToBottomSmooth()
   {
       while (this.workerDetailView.verticalNormalizedPosition > 0.01f)
       {
           this.workerDetailView.verticalNormalizedPosition = Mathf.Lerp(this.workerDetailView.verticalNormalizedPosition, 0, Time.deltaTime * 10);
           yield return null;
       }
   }

   /// <summary>
   /// Buys one level. The revenue-level cap is checked first, then the level limit, then whether
   /// the player has the resources; any failure ends the method without a request.
   /// </summary>
   public void WorkerLevelUp()
   {
       GameData.OwnWorkerData workerData = UserManager.Instance.GetPlayerWorkerDataById(this.worker_id);

       if(workerData.worker_level + 1 > UserManager.Instance.PlayerBasicData.revenue_level)
       {
           UIManager.Instance.PushCommonBox(LanguageManager.GetErrorMessage(90300));
           return;
       }

       if(workerData.worker_level == ConfigManager.GetData("worker_level_limit").AsInt)
       {
           UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("worker_reach_maxlv"));
           UIManager.Instance.PopUpMessage();
           return;
       }

       // Old values are saved as strings because workerData is reassigned in the callback, and the
       // popup needs both before and after values.
       string lvBefore = workerData.worker_level.ToString();
       string spdBefore = workerData.worker_sp.ToString();
       string intBefore = workerData.worker_int.ToString();
       string friBefore = workerData.worker_fri.ToString();

       List<int> requireResource = new List<int>();
       JSONNode returnData = JSON.Parse("{}");
       returnData["workerId"] = workerData.worker_id;
       returnData["levelUp"] = 1;
       // The cost is the salary at the next level, the same value SetLevelRelateInfo shows on the
       // single-raise button.
       returnData["paySalary"] = DataManager.Instance.GetWorkerLevelSalary(workerData.worker_salary, workerData.worker_level + 1);
       // The list pairs a resource id with an amount; the amount comes back out of the JSON node
       // as an int.
       requireResource.Add(990001);
       requireResource.Add(returnData["paySalary"]);
       if (UserManager.Instance.CheckResourceEnoughWithError(requireResource))
       {
           WorkerRequest workerRequest = new WorkerRequest { data = returnData, type = WorkerRequest.RequestType.LEVEL_UP_WORKER };
           // Revenue is captured before the request so the popup can show the gain once
           // CalculateRevenue finishes.
           int revenueOrigin = UserManager.Instance.PlayerBasicData.revenue_per_hour;
           workerRequest.SetCompleteAction(() =>
           {
               // Server update
               AudioSourceManager.Instance.PlaySoundWorkerLevelUp();
               // Reloaded from ownWorker so the redraw and popup use the record after the request,
               // not the stale reference read at the start.
               workerData = UserManager.Instance.PlayerWorkerData.ownWorker[workerData.worker_id];
               this.SetLevelRelateInfo();
               this.workerItem.workerId = workerData.worker_id;
               this.workerItem.SetWorkerInfo();
               this.workerPanelManager.SetPartyInfo();
               QuestPanel.UpdateQuest();
               // The popup is only assembled after revenue is recalculated, so the gain shown uses
               // the new revenue_per_hour.
               DNetworkManager.Instance.CalculateRevenue(()=>
               {
                    GameData.PlayerBasicData playerBasicData = UserManager.Instance.PlayerBasicData;
                    // At or above the shelf revenue limit the popup shows the two limit messages
                    // instead of a gain amount.
                    if(playerBasicData.revenue_per_hour >= UserManager.Instance.GetShelfRevenueLimit())
                    {
                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("revenue_reach_limit"));
                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("revenue_reach_limit_info"));
                    }
                    else
                    {
                        string _revenue = Utils.ToShortNumber(playerBasicData.revenue_per_hour - revenueOrigin);
                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("revenue_real_up", new string[] { _revenue }));
                    }

                    UIManager.Instance.PreparePopUpLvUpItem(LanguageManager.GetText("worker_level"), lvBefore, workerData.worker_level.ToString());
                    UIManager.Instance.PreparePopUpLvUpItem(LanguageManager.GetText("unit_attribute_speed"), spdBefore, workerData.worker_sp.ToString());
                    UIManager.Instance.PreparePopUpLvUpItem(LanguageManager.GetText("unit_attribute_intelligence"), intBefore, workerData.worker_int.ToString());
                    UIManager.Instance.PreparePopUpLvUpItem(LanguageManager.GetText("unit_attribute_friendly"), friBefore, workerData.worker_fri.ToString());
                    UIManager.Instance.PopUpMessage();
               });
           });

           // The request is queued and sending starts right away; nothing in the panel changes
           // until the completion callback runs.
           DNetworkManager.Instance.PushRequest(workerRequest).StartSend();
       }
   }

   /// <summary>
   /// Runs the same cap and limit checks as WorkerLevelUp, then treats a max cost of 0 as not
   /// enough resources, and otherwise asks for confirmation showing the total cost.
   /// </summary>
   public void WorkerLevelUpAllCheck()
   {
        GameData.OwnWorkerData workerData = UserManager.Instance.GetPlayerWorkerDataById(this.worker_id);
        long _maxSalary = DataManager.Instance.GetWorkerPayMaxSalary(workerData.worker_salary, workerData.worker_level);

        //Already unlockable / reached level limit
        if(workerData.worker_level + 1 > UserManager.Instance.PlayerBasicData.revenue_level)
        {
            UIManager.Instance.PushCommonBox(LanguageManager.GetErrorMessage(90300));
            return;
        }

        //No need to update
        if(workerData.worker_level == ConfigManager.GetData("worker_level_limit").AsInt)
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("worker_reach_maxlv"));
            UIManager.Instance.PopUpMessage();
            return;
        }

        //Not enough money
        if(_maxSalary == 0 && workerData.worker_level != ConfigManager.GetData("worker_level_limit").AsInt)
        {
            UIManager.Instance.PushResourceNotEnoughBox(990001);
            return;
        }

        string _salary = Utils.ToShortNumber(_maxSalary);
        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("worker_level_up_warning", new string[] { _salary}));
        // The actual purchase happens only when the player confirms, through WorkerLevelUpAll.
        UIManager.Instance.PopUpConfirmMessage(() =>
        {
            this.WorkerLevelUpAll();
        });
   }

   /// <summary>
   /// Recomputes the level count and cost when the player confirms, so they reflect coins and level
   /// at that moment rather than when the dialog opened.
   /// </summary>
   private void WorkerLevelUpAll()
   {
        GameData.OwnWorkerData workerData = UserManager.Instance.GetPlayerWorkerDataById(this.worker_id);

        string lvBefore = workerData.worker_level.ToString();
        string spdBefore = workerData.worker_sp.ToString();
        string intBefore = workerData.worker_int.ToString();
        string friBefore = workerData.worker_fri.ToString();

        List<int> requireResource = new List<int>();
        JSONNode returnData = JSON.Parse("{}");
        returnData["workerId"] = workerData.worker_id;
        returnData["levelUp"] = DataManager.Instance.GetWorkerPayMaxLevelUp(workerData.worker_salary, workerData.worker_level);
        // The total cost is a long and is stored in the JSON as a float.
        returnData["paySalary"] = (float)DataManager.Instance.GetWorkerPayMaxSalary(workerData.worker_salary, workerData.worker_level);
        // Returns silently with no request when nothing is affordable at confirm time.
        if (returnData["levelUp"].AsInt == 0)
            return;

        requireResource.Add(990001);
        // The cost is read back from the JSON node as an int when added to the resource list.
        requireResource.Add(returnData["paySalary"]);
        if (UserManager.Instance.CheckResourceEnoughWithError(requireResource))
        {
            WorkerRequest workerRequest = new WorkerRequest { data = returnData, type = WorkerRequest.RequestType.LEVEL_UP_WORKER };
            int revenueOrigin = UserManager.Instance.PlayerBasicData.revenue_per_hour;
            // Same refresh and popup sequence as the single level-up, with the saved values
            // showing the jump across all purchased levels.
            workerRequest.SetCompleteAction(() =>
            {
                AudioSourceManager.Instance.PlaySoundWorkerLevelUp();
                workerData = UserManager.Instance.PlayerWorkerData.ownWorker[workerData.worker_id];
                this.SetLevelRelateInfo();
                this.workerItem.workerId = workerData.worker_id;
                this.workerItem.SetWorkerInfo();
                this.workerPanelManager.SetPartyInfo();
                QuestPanel.UpdateQuest();
                DNetworkManager.Instance.CalculateRevenue(() =>
                {
                    GameData.PlayerBasicData playerBasicData = UserManager.Instance.PlayerBasicData;
                    if(playerBasicData.revenue_per_hour >= UserManager.Instance.GetShelfRevenueLimit())
                    {
                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("revenue_reach_limit"));
                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("revenue_reach_limit_info"));
                    }
                    else
                    {
                        string _revenue = Utils.ToShortNumber(playerBasicData.revenue_per_hour - revenueOrigin);
                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("revenue_real_up", new string[] { _revenue }));
                    }

                    UIManager.Instance.PreparePopUpLvUpItem(LanguageManager.GetText("worker_level"), lvBefore, workerData.worker_level.ToString());
                    UIManager.Instance.PreparePopUpLvUpItem(LanguageManager.GetText("unit_attribute_speed"), spdBefore, workerData.worker_sp.ToString());
                    UIManager.Instance.PreparePopUpLvUpItem(LanguageManager.GetText("unit_attribute_intelligence"), intBefore, workerData.worker_int.ToString());
                    UIManager.Instance.PreparePopUpLvUpItem(LanguageManager.GetText("unit_attribute_friendly"), friBefore, workerData.worker_fri.ToString());
                    UIManager.Instance.PopUpMessage();
                });
            });

            DNetworkManager.Instance.PushRequest(workerRequest).StartSend();
        }
    }

    /// <summary>
    /// Sends a one-step promotion with no local resource check; the completion redraws promotion
    /// state and the list item and recalculates revenue without waiting for it.
    /// </summary>
    public void WorkerPromotionUp()
    {
        GameData.OwnWorkerData workerData = UserManager.Instance.GetPlayerWorkerDataById(this.worker_id);

        JSONObject returnData = new JSONObject();
        returnData["workerId"] = workerData.worker_id;
        returnData["promotionUp"] = 1;

        WorkerRequest workerRequest = new WorkerRequest { data = returnData, type = WorkerRequest.RequestType.PROMOTION_WORKER };
        workerRequest.SetCompleteAction(() =>
        {
            // Server update
            AudioSourceManager.Instance.PlaySoundWorkerPromotion();
            // Reloaded from ownWorker before redrawing; the reassigned workerData is not used
            // after this.
            workerData = UserManager.Instance.PlayerWorkerData.ownWorker[workerData.worker_id];
            this.SetPromotionRelate(); 
            this.workerItem.SetWorkerInfo();
            DNetworkManager.Instance.CalculateRevenue();
            QuestPanel.UpdateQuest();
        });

        // Queue and send are two separate calls here, where the level-up paths chain StartSend on
        // PushRequest's result.
        DNetworkManager.Instance.PushRequest(workerRequest);
        DNetworkManager.Instance.StartSend();
    }

    /// <summary>
    /// Opens the sell panel for this worker's piece; its callback raises the static PieceChange, so
    /// every enabled WorkerDetail redraws its promotion section, not only this one.
    /// </summary>
    public void SellPiece()
    {
        GameObject _sellPanel = UIManager.Instance.ShowPanelOnTop("SellPanel");
        int _pieceID = DataManager.Instance.GetWorkerDataById(this.worker_id).pieceId;
        _sellPanel.GetComponent<SellPanelScript>().InitSellPanel(_pieceID, ()=>
        {
            WorkerDetail.PieceChange();
        });
    }

    /// <summary>
    /// Queues a title and a top-left aligned message, then shows them together in one check popup.
    /// </summary>
    public void ShowAbilityHint()
    {
        UIManager.Instance.PreparePopUpTitleItem(LanguageManager.GetText("ability_hint_title"));
        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("ability_hint_info"), TextAnchor.UpperLeft);
        UIManager.Instance.PopUpCheckMessage();
    }
}
