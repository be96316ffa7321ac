/*
 * A summary card for one worker's drama events. It shows the profile picture, a count of completed
 * events out of the total, one fill per completed event and a completion mark when the two counts
 * are equal. Clicking the card opens the detail panel and passes it this workerId before
 * initializing it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DataSchema;

public class WorkerEventColleItem : MonoBehaviour, IPointerClickHandler
{
    public int workerId;

    public Image workerPicture;
    public Text workerName;

    public Text eventProgressText;
    public Text eventProgressValue;
    public Transform eventProgressBar;

    public Text newEventText;

    public GameObject newEventHint;
    public GameObject completeHint;

    public void InitWorkerEventColleItem()
    {
        var worker = DataManager.Instance.GetWorkerDataById(workerId);

        // The sprite name is the worker's picture field with "_ProfilePic" appended.
        var workerPictureName = worker.picture + "_ProfilePic";
        workerPicture.sprite = AssetManager.Instance.GetImage(workerPictureName);

        workerName.text = LanguageManager.GetName(workerId);
        eventProgressText.text = LanguageManager.GetText("worker_event_complete_progress");

        var totalCount = DataManager.Instance.GetDramaCount(workerId);
        var curCount = UserManager.Instance.GetWorkerEventProgress(workerId);

        eventProgressValue.text = curCount.ToString() + '/' + totalCount.ToString();

        DStore.Utils.DestoryAllChildren(eventProgressBar);

        for (int i = 0; i < curCount; i++)
        {
            Instantiate(AssetManager.Instance.GetPrefab("EventProgressFill"), eventProgressBar, false);
        }

        // The complete mark shows only when progress exactly equals the drama count.
        if (curCount == totalCount)
        {
            completeHint.SetActive(true);
        }
        else
        {
            completeHint.SetActive(false);
        }

        // The new-event hint is always hidden here.
        newEventHint.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioSourceManager.Instance.PlaySoundClick();

        GameObject go = UIManager.Instance.ShowPanel("WorkerEventColleDetailPanel", true, false);
        // workerId is set before the detail's init, which reads it.
        go.GetComponent<WorkerEventColleDetail>().workerId = workerId;
        go.GetComponent<WorkerEventColleDetail>().InitWorkerEventColleDetail();
    }
}
