/*
 * Shows one worker card in the worker list and carries out its actions. SetWorkerInfo draws the
 * card in one of two modes. A worker not yet owned is shown in grayscale with its piece progress,
 * or with a compound button once it has enough pieces. An owned worker shows its level and a
 * button that adds it to a party or removes it. Party changes update WorkerPanelManager's
 * changedPartyNumber stack and changeMember flag, and the manager later sends them to the server.
 * The manager also switches sell mode on every card, which sends clicks to the sell panel instead
 * of the detail panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WorkerItem : MonoBehaviour, IPointerClickHandler
{
    public int workerId;
    public WorkerPanelManager workerPanelManager;

    /// <summary>
    /// Pieces needed to compound this worker. SetWorkerInfo stores it for workers the player does
    /// not own, so it must run before WorkerCompound reads it.
    /// </summary>
    private int need_piece;

    private GameObject workerDetailPanel;
    public Image workerImage;
    public GameObject floorBg;
    public Text floorText;
    public GameObject level;
    public Text levelText;
    public Image zodiacImage;
    public Button operateButton;
    public Text operateText;
    public Transform rarityPanel;
    public GameObject pieceLayout;
    public Image pieceImage;
    public Text pieceText;
    public GameObject newHint;
    public GameObject notice;

    /// <summary>
    /// Cleared whenever SetWorkerInfo runs and set through SwithSellMode; OnPointerClick checks it
    /// to choose between selling pieces and opening details.
    /// </summary>
    private bool sellMode;

    public void SetWorkerInfo()
    {
        SetWorkerInfo(workerId, workerPanelManager);
    }

    public void SetWorkerInfo(int id, WorkerPanelManager manager)
    {
        sellMode = false;

        workerId = id;
        workerPanelManager = manager;

        FileData.WorkerData data = DataManager.Instance.GetWorkerDataById(workerId);

        string picturePath = data.picture + "_ProfilePic";
        workerImage.sprite = AssetManager.Instance.GetImage(picturePath);

        RallaLin.Utils.DestoryAllChildren(rarityPanel);
        for (int i = 0; i < data.worker_rate; i++)
        {
            Instantiate(AssetManager.Instance.GetPrefab("RarityImage"), rarityPanel, false);
        }

        // set zodiac image
        string zodiacPath = DataManager.Instance.GetZodiacDataById(data.zodiac).picture + "Icon";
        zodiacImage.sprite = AssetManager.Instance.GetImage(zodiacPath);

        // SetWorkerInfo runs again after compounding and after sell mode ends, so the old
        // listeners are removed first to keep one click from running two handlers.
        operateButton.onClick.RemoveAllListeners();

        if (!UserManager.Instance.HasWorker(workerId))
        {
            int own_quantity = UserManager.Instance.GetOwnQuantity(data.part);
            need_piece = DataManager.Instance.GetWorkerCompoundPiece(data.worker_rate);
            Material grayScale = AssetManager.Instance.GetMaterial("GrayScaleEffect");

            // not own worker, can compound
            workerImage.material = grayScale;

            floorBg.SetActive(false);
            floorText.gameObject.SetActive(false);
            level.SetActive(false);

            // For example, owning 12 pieces when 10 are needed shows the compound button. Owning 3
            // shows "3/10" and hides the button.
            if (own_quantity >= need_piece)
            {
                pieceLayout.SetActive(false);
                pieceImage.sprite = AssetManager.Instance.GetWorkerPieceImage(workerId);
                operateButton.gameObject.SetActive(true);
                operateButton.GetComponent<Image>().color = ConfigManager.GetColor("color_coin_text");
                operateText.text = LanguageManager.GetText("compound");
                operateText.color = Color.white;
                operateButton.onClick.AddListener(WorkerCompound);
            }
            else
            {
                pieceLayout.SetActive(true);
                pieceImage.sprite = AssetManager.Instance.GetWorkerPieceImage(workerId);
                pieceText.text = own_quantity + "/" + need_piece;
                operateButton.gameObject.SetActive(false);
            }
        }
        else
        {
            GameData.OwnWorkerData ownWorkerData = UserManager.Instance.GetPlayerWorkerDataById(workerId);
            // Sets the floor label and the colour and text of the operate button for whether the
            // worker is in a party; the listener added below handles both adding and removing.
            SetWorkAtParty();
            levelText.text = ownWorkerData.worker_level.ToString();
            level.SetActive(true);

            workerImage.material = null;

            pieceLayout.SetActive(false);
            pieceImage.sprite = AssetManager.Instance.GetWorkerPieceImage(workerId);
            operateButton.gameObject.SetActive(true);

            operateButton.onClick.AddListener(WorkerAddInParty);
        }

        UpdateHint();
    }

    public void UpdateHint()
    {
        // if user has worker
        if (UserManager.Instance.PlayerWorkerData.ownWorker.ContainsKey(workerId))
        {
            newHint.SetActive(InfoManager.Instance.IsNew(workerId));
            notice.SetActive(UserManager.Instance.CheckWorkerPromotion(workerId) || UserManager.Instance.CheckWorkerCanLevelUp(workerId));
        }
        else
        {
            newHint.SetActive(false);
            notice.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioSourceManager.Instance.PlaySoundClick();

        if (sellMode)
        {
            SellPiece();
        }
        else
        {
            // Open worker page
            workerDetailPanel = UIManager.Instance.ShowPanel("WorkerDetailPanel");
            // The detail script's fields are filled before SetWorkerInformation is called, which
            // lets the detail panel reach back to this card and to the manager.
            WorkerDetail detailScript = workerDetailPanel.GetComponent<WorkerDetail>();
            detailScript.worker_id = workerId;
            detailScript.workerItem = this;
            detailScript.workerPanelManager = workerPanelManager;
            detailScript.SetWorkerInformation();

            // remove hint
            if (UserManager.Instance.HasWorker(workerId))
            {
                UpdateHint();
            }
        }
    }

    /// <summary>
    /// Sends the compound request only after CheckResourceEnoughWithError accepts the [item id,
    /// amount] pair in costs. When the request completes, the card is redrawn as owned and revenue
    /// and quests are recalculated.
    /// </summary>
    public void WorkerCompound()
    {
        // Network send
        FileData.WorkerData data = DataManager.Instance.GetWorkerDataById(workerId);
        SimpleJSON.JSONObject sendData = new SimpleJSON.JSONObject();
        List<int> costs = new List<int>();
        costs.Add(data.part);
        costs.Add(need_piece);

        if (UserManager.Instance.CheckResourceEnoughWithError(costs))
        {
            sendData["itemId"] = data.part;
            sendData["num"] = need_piece;
            sendData["worker_id"] = workerId;
            WorkerRequest wr = new WorkerRequest { type = WorkerRequest.RequestType.COMPOUND, data = sendData };
            wr.SetCompleteAction(() =>
            {
                UIManager.Instance.ShowGetItem(false, null, 0);
                // The new worker is saved to InfoManager before notices and this card are
                // refreshed.
                InfoManager.Instance.SaveNew(workerId);
                UIManager.Instance.Notice();
                SetWorkerInfo();

                DNetworkManager.Instance.CalculateRevenue();
                QuestPanel.UpdateQuest();
            });
            // The request is queued and sending starts at once, unlike party updates, which the
            // manager batches.
            DNetworkManager.Instance.PushRequest(wr).StartSend();

        }
    }

    public void WorkerAddInParty()
    {
        // The dropdown value is the floor index counted from 0; WorkAtWhatParty returns -1 when
        // the worker is in no party.
        int floor = workerPanelManager.floorDropdown.value;
        int whichFloor = UserManager.Instance.WorkAtWhatParty(workerId);

        // Adding is refused with a message when the selected floor's party is full. This check and
        // the one below are separate ifs, but at most one of them is true.
        if (whichFloor == -1 && UserManager.Instance.IsPartyFull(floor))
        {
            UIManager.Instance.PopUpMessage(LanguageManager.GetText("party_is_full"));
        }

        if (whichFloor == -1 && !UserManager.Instance.IsPartyFull(floor))
        {
            // add in party
            UserManager.Instance.AddWorkerToParty(floor, workerId);
            workerPanelManager.SetPartyInfo();
            workerPanelManager.changeMember = true;
            if (!workerPanelManager.changedPartyNumber.Contains(floor))
            {
                workerPanelManager.changedPartyNumber.Push(floor);
            }
        }
        else if (whichFloor != -1)
        {
            // remove from party
            UserManager.Instance.RemoveWorkerFromParty(whichFloor, workerId);
            workerPanelManager.SetPartyInfo();

            workerPanelManager.changeMember = true;
            // The Contains check keeps each floor on the stack at most once. Adding and then
            // removing a worker on floor 0 leaves one 0 on the stack, so UpdatePartyMember sends
            // one request for it.
            if (!workerPanelManager.changedPartyNumber.Contains(whichFloor))
            {
                workerPanelManager.changedPartyNumber.Push(whichFloor);
            }
        }

        SetWorkAtParty();
    }

    public void SetWorkAtParty()
    {
        if (UserManager.Instance.WorkAtWhatParty(workerId) != -1)
        {
            floorBg.SetActive(true);
            floorText.gameObject.SetActive(true);
            // Party indexes start at 0, so a worker in party 2 shows the floor label with "3".
            floorText.text = LanguageManager.GetText("unit_floor", (UserManager.Instance.WorkAtWhatParty(workerId) + 1).ToString());

            operateButton.GetComponent<Image>().color = ConfigManager.GetColor("color_social_pink");
            operateText.text = LanguageManager.GetText("worker_getout_party");
            operateText.color = Color.white;
        }
        else
        {
            floorBg.SetActive(false);
            floorText.gameObject.SetActive(false);

            operateButton.GetComponent<Image>().color = Color.white;
            operateText.text = LanguageManager.GetText("worker_addin_party");
            operateText.color = ConfigManager.GetColor("color_default_text");
        }
    }

    /// <summary>
    /// Sell mode hides the operate button and shows how many of the worker's pieces are owned.
    /// Leaving sell mode redraws the whole card through SetWorkerInfo, which also clears sellMode
    /// again.
    /// </summary>
    public void SwithSellMode(bool isSell)
    {
        sellMode = isSell;

        FileData.WorkerData data = DataManager.Instance.GetWorkerDataById(workerId);
        if (sellMode)
        {
            operateButton.gameObject.SetActive(false);
            pieceLayout.SetActive(true);
            pieceText.text = UserManager.Instance.GetOwnQuantity(data.pieceId).ToString();
        }
        else
        {
            SetWorkerInfo();
        }
    }

    public void SellPiece()
    {
        GameObject sellPanel = UIManager.Instance.ShowPanelOnTop("SellPanel", "");
        int workerPieceId = DataManager.Instance.GetWorkerDataById(workerId).pieceId;
        // The callback updates the piece count on this card after the sell panel finishes.
        sellPanel.GetComponent<SellPanelScript>().InitSellPanel(workerPieceId, () =>
        {
            pieceText.text = UserManager.Instance.GetOwnQuantity(workerPieceId).ToString();
        });
    }
}
