/*
 * Fills the worker event collection panel each time its UIAction runs. It clears the content, adds
 * an obtained item for every owned worker that has drama, then a not-obtained item for every other
 * worker with drama. It ends by showing the owned workers' summed event progress against the total
 * drama count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorkerEventColleScript : MonoBehaviour {
	public Text eventCollectionText;
	public Slider eventColleProgress;
	public Text collectionProgressValue;
    public Transform collectionContent;

	public UIAction uiAction;
	public Animator generalUIAnimator;
    // Use this for initialization
    void Awake() 
	{
		// init ui action when first init panel
		uiAction.SetAction(() => {
			// set panel animator
			this.generalUIAnimator.SetTrigger("OnTrigger");

			// init collection panel
			this.InitWorkerEventCollePanel();
		});
	}

	#region UI command

	public void InitWorkerEventCollePanel() {
		// destory all card from template
		DStore.Utils.DestoryAllChildren(collectionContent);

		// init worker
		List<int> ownWorkerList = UserManager.Instance.GetOwnWorkerList();
		// Starts as every worker; owned workers with drama are removed in the first loop, so the
		// second loop lists only unowned ones. Owned workers without drama stay in the list but
		// fail the drama check there too.
		List<int> notWorkerList = DataManager.Instance.GetAllWorkerList();
        int progress = 0;
		GameObject collectionItem ;
        for (int i = 0; i < ownWorkerList.Count; i++) {
            if (DataManager.Instance.CheckWorkerHasDrama(ownWorkerList[i])) {
                collectionItem= GameObject.Instantiate(AssetManager.Instance.GetPrefab("WorkerEventCollectionItem"), this.collectionContent, false);
                // workerId must be set before InitWorkerEventColleItem, which builds the item from
                // it.
                collectionItem.GetComponent<WorkerEventColleItem>().workerId = ownWorkerList[i];
                collectionItem.GetComponent<WorkerEventColleItem>().InitWorkerEventColleItem();
                notWorkerList.Remove(ownWorkerList[i]);
                // Only owned workers count toward progress: owned progress of 3 and 2 with 10
                // dramas gives a slider at 5 of 10 and the text "5/10".
                progress += UserManager.Instance.GetWorkerEventProgress(ownWorkerList[i]);
            }
		}
		for (int i = 0; i < notWorkerList.Count; i++) {
            if (DataManager.Instance.CheckWorkerHasDrama(notWorkerList[i])) {
                collectionItem = GameObject.Instantiate(AssetManager.Instance.GetPrefab("WorkerEventCollectionItemNotObtained"), this.collectionContent, false);
                collectionItem.transform.Find("WorkerName").GetComponent<Text>().text = LanguageManager.GetName(notWorkerList[i]);
                collectionItem.transform.Find("NoHaveText").GetComponent<Text>().text = LanguageManager.GetText("not_obtained");
            }
		}
		this.eventCollectionText.text = LanguageManager.GetText("worker_event_collection");
        int dramaCount = DataManager.Instance.GetDramaCount();
        // The maximum is set before the value so the slider does not clamp the new progress to an
        // older, smaller maximum.
        this.eventColleProgress.maxValue = dramaCount;
        this.eventColleProgress.value = progress;
        this.collectionProgressValue.text = progress.ToString() + "/" + dramaCount.ToString();
    }
	#endregion
}
