/*
 * Runs the worker panel: the party on the floor chosen in the dropdown, a sorted list of
 * WorkerItem cards for every worker, sell mode and a first-visit tutorial hint. Cards change
 * parties locally, then record the changed floors in changedPartyNumber and set changeMember.
 * UpdatePartyMember later sends one request per changed floor, when the panel closes or the floor
 * changes. The worker list keeps the created cards so that sell mode and party labels can be
 * refreshed on each of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorkerPanelManager : MonoBehaviour
{
    public Text titleText;

    [System.Serializable]
    public struct PartyMember
    {
        public Image workerBackground;
        public Image workerImage;
        public Transform rarityPanel;
    }

    /// <summary>
    /// One entry per party slot, indexed like the party's party_members list, so it needs at least
    /// as many entries as a party has members.
    /// </summary>
    public PartyMember[] partyMemberPanel;
    public GameObject[] pinImage;
    private GameObject[] partyPanel;

    /// <summary>
    /// Floors whose party changed since the last sync, each pushed at most once by WorkerItem and
    /// emptied by UpdatePartyMember.
    /// </summary>
    public Stack<int> changedPartyNumber;

    public bool changeMember;

    private int partyNumbers;

    public Text hintText;
    public Text sellPieceText;
    public Dropdown floorDropdown;
    public Transform workerListContent;  // for generate WorkerItem
    private List<WorkerItem> worker;

    public UIAction uiAction;
    public Animator workerAnimator;
    public Animator generalAnimator;

    private bool sellMode;

    private void Awake()
    {
        partyNumbers = UserManager.Instance.PlayerPartyData.party_numbers;
        changedPartyNumber = new Stack<int>();
        worker = new List<WorkerItem>();

        // The first delegate rebuilds the panel, checks the tutorial, plays the open animation and
        // saves every owned worker to InfoManager. The second refreshes notices and sends any
        // pending party changes.
        GetComponent<UIAction>().SetAction(() =>
                {
                    SetWorkerPanelInfo();
                    CheckFirstOpen();
                    generalAnimator.SetTrigger("OnTrigger");

                    // Save new
                    List<int> allOwnWorker = UserManager.Instance.GetOwnWorkerList();
                    foreach(int id in allOwnWorker)
                    {
                        InfoManager.Instance.SaveNew(id);
                    }
                },
                () =>
                {
                    UIManager.Instance.Notice();

                    UpdatePartyMember();
                });
    }

    public void SetWorkerPanelInfo()
    {
        // Pending party changes are dropped here, so this should only run after they have been
        // sent.
        changedPartyNumber.Clear();
        changeMember = false;
        sellMode = false;

        SetPartyInfo();
        SetWorkerListPanel();

        titleText.text = LanguageManager.GetText("worker_panel_title", (floorDropdown.value + 1).ToString());
        hintText.text = LanguageManager.GetText("war_score") + ": " + UserManager.Instance.GetWarRankScore();
        sellPieceText.text = LanguageManager.GetText("worker_piece_sell");
    }

    /// <summary>
    /// Sets the party info.
    /// </summary>
    public void SetPartyInfo()
    {
        GameData.PartyData partyData = UserManager.Instance.PlayerPartyData.GetPartyByNumber(floorDropdown.value);
        List<int> party = partyData.party_members;

        for (int i = 0; i < party.Count; i++)
        {
            // A member id of -1 marks an empty slot, whose background is hidden.
            if (party[i] == -1)
            {
                partyMemberPanel[i].workerBackground.gameObject.SetActive(false);
            }
            else
            {
                // The worker shows first time
                if (!partyMemberPanel[i].workerBackground.gameObject.activeSelf)
                {
                    Debug.Log("trigger animation");
                    partyMemberPanel[i].workerBackground.gameObject.SetActive(true);
                    workerAnimator.SetTrigger("PartyMemberUp" + (i + 1).ToString());
                }

                GameData.OwnWorkerData workerData = UserManager.Instance.GetPlayerWorkerDataById(party[i]);

                string zodiacBg = DataManager.Instance.GetZodiacDataById(workerData.zodiac).picture;
                string zodiacPath = zodiacBg + "Frame";
                partyMemberPanel[i].workerBackground.sprite = AssetManager.Instance.GetImage(zodiacPath);

                string picture = DataManager.Instance.GetWorkerDataById(workerData.worker_id).picture;
                string path = picture + "_Party";
                partyMemberPanel[i].workerImage.sprite = AssetManager.Instance.GetSubImage(picture, path);

                RallaLin.Utils.DestoryAllChildren(partyMemberPanel[i].rarityPanel);
                for (int j = 0; j < workerData.worker_rate; j++)
                {
                    Instantiate(AssetManager.Instance.GetPrefab("RarityImage"), partyMemberPanel[i].rarityPanel, false);
                }
            }
        }

        foreach (GameObject pin in pinImage)
        {
            pin.SetActive(false);
        }

        // Each of the three pins is tied to one slot (1, 4 and 5), which requires a party with at
        // least six member entries.
        if (party[1] != -1) pinImage[0].SetActive(true);
        if (party[4] != -1) pinImage[1].SetActive(true);
        if (party[5] != -1) pinImage[2].SetActive(true);
    }

    /// <summary>
    /// Initializes the floor list.
    /// </summary>
    private void FloorListInit()
    {
        floorDropdown.ClearOptions();
        List<string> floors = new List<string>();

        // Labels run from 1 to partyNumbers, so dropdown index i shows floor i + 1, matching
        // floorDropdown.value + 1 elsewhere.
        for (int i = 1; i <= partyNumbers; i++)
        {
            floors.Add(LanguageManager.GetText("unit_floor", i.ToString()));
        }

        floorDropdown.AddOptions(floors);
    }

    public void SwitchFloor()
    {
        // Redraws the newly selected party, then sends changes made on other floors before the
        // player edits this one.
        SetPartyInfo();

        UpdatePartyMember();
    }

    /// <summary>
    /// Updates the self party; 
    /// if leave and come back will be will be recorrect the party if modified
    /// </summary>
    public void UpdatePartyMember()
    {
        if (changeMember)
        {
            while (changedPartyNumber.Count > 0)
            {
                // Each popped floor gets its own request. The party is turned into JSON by Unity's
                // JsonUtility and parsed back into a SimpleJSON node so it can be nested in
                // sendData.
                int whichFloor = changedPartyNumber.Pop();
                GameData.PartyData partyData = UserManager.Instance.PlayerPartyData.GetPartyByNumber(whichFloor);
                SimpleJSON.JSONObject sendData = new SimpleJSON.JSONObject();
                sendData["partyNumber"] = whichFloor;
                sendData["partyData"] = SimpleJSON.JSON.Parse(JsonUtility.ToJson(partyData));
                WorkerRequest wr = new WorkerRequest { data = sendData, type = WorkerRequest.RequestType.UPDATE_PARTY_MEMBER };
                wr.SetCompleteAction(() =>
                {
                    // After each party update succeeds, the scene object named "AIManager"
                    // respawns the workers.
                    GameObject.Find("AIManager").GetComponent<AIManager>().WorkerRespawn();
                });
                DNetworkManager.Instance.PushRequest(wr);
            }
            // All requests are queued first and sent together with one StartSend.
            DNetworkManager.Instance.StartSend();

            changeMember = false;
            changedPartyNumber.Clear();
        }
    }

    public void SetWorkerListPanel()
    {
        RallaLin.Utils.DestoryAllChildren(workerListContent); // 重置畫面
        List<int> workerList = UserManager.Instance.GetOwnWorkerList();
        List<int> allWorkerList = DataManager.Instance.GetAllWorkerList();

        int ownWorkerCount = workerList.Count;

        worker.Clear();

        // sort worker
        allWorkerList.Sort((int a, int b) =>
            {
                int aScore = sortingScore(a);
                int bScore = sortingScore(b);

                return bScore - aScore;
            });

        // instantiate
        foreach (int id in allWorkerList)
        {
            GameObject workerItem = Instantiate(AssetManager.Instance.GetPrefab("WorkerItem"), workerListContent, false);
            workerItem.GetComponent<WorkerItem>().SetWorkerInfo(id, this);
            worker.Add(workerItem.GetComponent<WorkerItem>());
            workerItem.name = "WorkerItem_" + id;
        }
    }

    /// <summary>
    /// Builds a sort score from weighted parts: 100000 if the worker can be compounded, 100 ×
    /// (party index + 1) if it is in a party, 10 if owned, plus its rarity. For example, an owned
    /// rate-4 worker in party 2 scores 300 + 10 + 4 = 314. A compoundable rate-3 worker scores
    /// 100003 and is listed first.
    /// </summary>
    private int sortingScore(int id)
    {
        FileData.WorkerData data = DataManager.Instance.GetWorkerDataById(id);
        int own_quantity = UserManager.Instance.GetOwnQuantity(data.pieceId);
        int need_piece = DataManager.Instance.GetWorkerCompoundPiece(data.worker_rate);

        // can compound score
        bool canCompound = (own_quantity >= need_piece) && !UserManager.Instance.HasWorker(id);

        // sort weight
        int score = 0;

        if (canCompound)
        {
            score += 100000;
        }

        if (UserManager.Instance.WorkAtWhatParty(id) >= 0)
        {
            score += 100 * (1 + UserManager.Instance.WorkAtWhatParty(id));
        }

        if (UserManager.Instance.HasWorker(id))
        {
            score += 10;
        }

        score += data.worker_rate;

        return score;
    }

    public void SwitchSellMode()
    {
        // The button label becomes the cancel text while sell mode is on; every card is told the
        // new mode.
        sellMode = !sellMode;

        if (!sellMode)
        {
            sellPieceText.text = LanguageManager.GetText("worker_piece_sell");
        }
        else
        {
            sellPieceText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");
        }

        if (worker.Count > 0)
        {
            foreach (WorkerItem item in worker)
            {
                item.SwithSellMode(sellMode);
            }
        }
    }

    /// <summary>
    /// Redraws only the floor labels and party buttons of every card, without rebuilding the list.
    /// </summary>
    public void RefreshWorkerListWorkAtParty()
    {
        if (worker.Count > 0)
        {
            foreach (WorkerItem item in worker)
            {
                item.SetWorkAtParty();
            }
        }
    }

    /// <summary>
    /// Check first open worker panel
    /// </summary>
    private void CheckFirstOpen()
    {
        // check is first open worker
        if (!SaveManager.HasKey(true, "FirstInWorker"))
        {
            int user_step = UserManager.Instance.PlayerBasicData.tutorial;
            FileData.TutorialData userStepData = DataManager.Instance.GetTutorialDataByStep(user_step);

            // The hint is shown only when the step_back of the player's current tutorial step has
            // no tutorial data. The key is saved only then, so the check runs again on the next
            // opening until that happens.
            if (DataManager.Instance.GetTutorialDataByStep(userStepData.step_back) == null)
            {
                GameObject tutorialGodVoice = UIManager.Instance.ShowPanelOnTop("TutorialGodVoice", "");
                tutorialGodVoice.GetComponent<TutorialGodVoiceScript>().SetTutorialGodVoice(LanguageManager.GetText("tutorial_first_in_worker"));
                SaveManager.Save(true, "FirstInWorker", true);
            }
        }
    }
}
