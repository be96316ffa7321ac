/*
 * Lists one worker's drama chapters with the player's progress on each. InitWorkerEventColleDetail
 * needs workerId set first. It draws a fill per completed event, then walks every chapter of the
 * worker's related dramas in order. Each chapter becomes a handle, finished, in-progress or locked
 * row, with numbering that runs on across dramas. A handle row's button sends initDrama and opens
 * the event panel when that request completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DataSchema;

public class WorkerEventColleDetail : MonoBehaviour
{
    /// <summary>
    /// Row states: NEED_HANDLE shows a button, OPENED shows incomplete text, and FINISH fills the
    /// cleared number.
    /// </summary>
    enum WorkerEventState
    {
        NOT_OPEN = 0,
        NEED_HANDLE = 1,
        OPENED = 2,
        FINISH = 3,
    }

    public UIAction uiAction;
    public Animator generalUIAnimator;

    /// <summary>
    /// Must be assigned before InitWorkerEventColleDetail; WorkerEventColleItem does so on click.
    /// </summary>
    public int workerId;

    public Image workerPicture;
    public Text workerName;

    public Text eventProgressText;
    public Text eventProgressValue;
    public Transform eventProgressBar;

    public Transform eventListContent;

    private void Awake()
    {
        uiAction.SetAction(() =>
        {
            generalUIAnimator.SetTrigger("SlideOn");
        }, null);
    }

    public void InitWorkerEventColleDetail()
    {
        workerName.text = LanguageManager.GetName(workerId);
        eventProgressText.text = LanguageManager.GetText("worker_event_complete_progress");

        var totalCount = DataManager.Instance.GetDramaCount(workerId);
        var curCount = UserManager.Instance.GetWorkerEventProgress(workerId);

        eventProgressValue.text = curCount.ToString() + '/' + totalCount.ToString();
        DStore.Utils.DestoryAllChildren(eventProgressBar);

        // One fill prefab per completed event, so the bar's length is the progress count.
        for (int i = 0; i < curCount; i++)
        {
            Instantiate(AssetManager.Instance.GetPrefab("EventProgressFill"), eventProgressBar, false);
        }

        DStore.Utils.DestoryAllChildren(eventListContent);

        var relateDrama = DataManager.Instance.GetWorkerRelateDramaId(workerId);

        // The player's drama list is matched to relateDrama by position, so entry i is taken as
        // the progress of the i-th related drama.
        var playerDrama = UserManager.Instance.GetPlayerWorkerDataById(workerId).drama;

        // The row number starts at 1 and is not reset between dramas, so two dramas of 3 chapters
        // give rows 1 to 6.
        var chapterCount = 1;

        Debug.Log("drama book : " + UserManager.Instance.LittleGameData.drama_book.Count + ", worker count : " + playerDrama.Count);
        foreach (var book_id in UserManager.Instance.LittleGameData.drama_book)
        {
            Debug.Log("\t |_ id : " + book_id);
        }

        for (int i = 0; i < relateDrama.Count; i++)
        {
            var drama = DataManager.Instance.GetDramaDataById(relateDrama[i]);

            foreach (var chapter in drama.arrayData)
            {
                Debug.Log("drama : " + drama.id + ", chapter : " + chapter.chapter);
                // drama_book holds chapter ids as strings, so the chapter number is converted
                // before the lookup; a chapter found there wins over every other state.
                if (UserManager.Instance.LittleGameData.drama_book.IndexOf(chapter.chapter.ToString()) >= 0)
                {
                    // can be handled
                    InitDetailItem(drama.id, chapterCount, chapter, WorkerEventState.NEED_HANDLE);
                } 
                else if (playerDrama.Count > i &&
                    chapter.chapter < playerDrama[i].chapter)
                {
                    // opened and finished
                    InitDetailItem(drama.id, chapterCount, chapter, WorkerEventState.FINISH);
                }
                else if (playerDrama.Count > i &&
                    chapter.chapter == playerDrama[i].chapter &&
                    !playerDrama[i].bNext)
                {
                    // opened but not finished
                    InitDetailItem(drama.id, chapterCount, chapter, WorkerEventState.OPENED);
                }
                else
                {
                    // not open
                    var tr = Instantiate(AssetManager.Instance.GetPrefab("WorkerEventColleDetailNoneItem"), eventListContent, false).transform;
                    // A locked row shows only its number.
                    tr.Find("Index").GetComponent<Text>().text = chapterCount.ToString();
                }
                chapterCount++;
            }
        }
    }

    private void InitDetailItem(int dramaId, int index, FileData.ChapterData chapter, WorkerEventState state)
    {
        // The finish_reward list is read in pairs, and the picture comes from the first element of
        // each pair: 2 entries show picture 1, 4 add picture 2, and 6 add picture 3.
        var tr = Instantiate(AssetManager.Instance.GetPrefab("WorkerEventColleDetailItem"), eventListContent, false).transform;
        tr.Find("Index").GetComponent<Text>().text = index.ToString();
        tr.Find("EventName").GetComponent<Text>().text = LanguageManager.GetText(chapter.chapter_name_string);

        if (chapter.finish_reward.Count >= (0 + 1) * 2)
        {
            tr.Find("RewardPicture1").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(chapter.finish_reward[0]);
        }
        if (chapter.finish_reward.Count >= (1 + 1) * 2)
        {
            tr.Find("RewardPicture2").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(chapter.finish_reward[2]);
        }
        if (chapter.finish_reward.Count >= (2 + 1) * 2)
        {
            tr.Find("RewardPicture3").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(chapter.finish_reward[4]);
        }

        switch (state)
        {
            // do not show that
            case WorkerEventState.NOT_OPEN:
                break;

            case WorkerEventState.NEED_HANDLE:
                // The new-event flag is read before UpdateNewEvent is called on the same chapter
                // id.
                bool hasNewHint = InfoManager.Instance.IsNewEvent(chapter.chapter.ToString());
                tr.Find("NewEventHint").gameObject.SetActive(hasNewHint);
                InfoManager.Instance.UpdateNewEvent(chapter.chapter.ToString());

                tr.Find("InCompleteText").gameObject.SetActive(false);
                tr.Find("Cleared").gameObject.SetActive(false);

                int chapterId = chapter.chapter;
                Button button = tr.Find("HandleButton").GetComponent<Button>();
                button.gameObject.SetActive(true);
                // The closure captures this row's drama id and chapter id, so each button starts
                // its own chapter.
                button.onClick.AddListener(() => { HandleEvent(dramaId, chapterId); });
                break;

            case WorkerEventState.OPENED:
                tr.Find("NewEventHint").gameObject.SetActive(false);
                tr.Find("HandleButton").gameObject.SetActive(false);
                tr.Find("InCompleteText").gameObject.SetActive(true);
                tr.Find("Cleared").gameObject.SetActive(false);
                break;

            case WorkerEventState.FINISH:
                tr.Find("NewEventHint").gameObject.SetActive(false);
                tr.Find("HandleButton").gameObject.SetActive(false);
                tr.Find("InCompleteText").gameObject.SetActive(false);
                // Shows the row's running number under Cleared; this case does not change the
                // Cleared object's own active state.
                tr.Find("Cleared/ClearedText").GetComponent<Text>().text = index.ToString();
                break;
        }

    }

    /// <summary>
    /// Asks the server to start the given drama chapter, and only after that request completes
    /// opens the worker event panel.
    /// </summary>
    public void HandleEvent(int dramaId, int chapter)
    {
        var request = new GeneralGetRequest(string.Format("game/littlegame/initDrama/{0}/{1}", dramaId ,chapter));
        request.SetCompleteAction(() =>
        {
            UIManager.Instance.ShowPanel("WorkerEventPanel", true, false);
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
}
