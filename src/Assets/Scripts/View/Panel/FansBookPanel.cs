using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The "FansBookPanel" (StoreMainUI's customer button): what the customers said of the store, newest first, from
// game/store/getFansbook (which marks the fansbook read). Each comment is a "FansbookItem" row ("NameText",
// "CommentText", "EmotionImage", "LikeText", "FinishText", "GoButton"): the customer, the line of the FansbookData
// table that its satisfaction, favour, kind and serial pick, with its face and likes, the thanks once what it asks
// for is met, and the button to what it is about (FansbookFileData.JumpPage: 1 the shelf of the goods it wants,
// 2 and 3 the staff, whose friendliness and speed it speaks of).
public class FansBookPanel : MonoBehaviour
{
    public UIAction uiAction;
    public Text titleText;
    public Transform commentList;

    private void Awake()
    {
        uiAction.SetAction(GetFansbook, UIManager.Instance.Notice);
    }

    private void GetFansbook()
    {
        titleText.text = LanguageManager.GetText("fansbook_title");
        GeneralPostRequest request = GeneralPostRequest.GetFansbook();
        request.SetCompleteAction(ShowComments);
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    private void ShowComments()
    {
        DStore.Utils.DestoryAllChildren(commentList);
        List<GameData.FansbookData> comments = new List<GameData.FansbookData>(UserManager.Instance.PlayerFansbook);
        comments.Sort((a, b) => b.UpdateDate.CompareTo(a.UpdateDate));
        foreach (GameData.FansbookData comment in comments)
        {
            FileData.FansbookFileData file = DataManager.Instance.GetFansbookFileData(comment.customer_id, comment.comment_type);
            if (file == null)
                continue;
            FileData.FansbookCommentSerialData line = file.GetFansbookSatisfyData(comment.satisfy).GetFansbookFavorableData(comment.favorable)
                .GetFansbookCommentKindData(comment.comment_kind).GetFansbookCommentSerialData(comment.serial_id);

            Transform item = Instantiate(AssetManager.Instance.GetPrefab("FansbookItem"), commentList, false).transform;
            item.Find("NameText").GetComponent<Text>().text = LanguageManager.GetName(comment.customer_id);
            item.Find("CommentText").GetComponent<Text>().text = LanguageManager.GetText(line.comment_string);
            item.Find("EmotionImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(line.emotion_picture);
            item.Find("LikeText").GetComponent<Text>().text = line.emotion_num.ToString();
            Text finishText = item.Find("FinishText").GetComponent<Text>();
            finishText.gameObject.SetActive(comment.finish);
            finishText.text = LanguageManager.GetText(comment.FinishText);

            int page = file.JumpPage;
            int type = comment.comment_type;
            Button goButton = item.Find("GoButton").GetComponent<Button>();
            goButton.gameObject.SetActive(page != 0);
            goButton.GetComponentInChildren<Text>().text = LanguageManager.GetText("popupui_buttoninfo_go");
            goButton.onClick.AddListener(() => Jump(page, type));
        }
    }

    private void Jump(int page, int material)
    {
        if (page == 1)
        {
            foreach (FileData.ShelfFileData shelf in DataManager.Instance.GetShelfData().Values)
            {
                if (shelf.GetNeedData().Exists(need => need.shelf_item == material))
                {
                    GotoManager.Instance.GoToSpecificShelf(shelf);
                    return;
                }
            }
        }
        else
        {
            GotoManager.Instance.Goto((int)GotoTypeInfo.WORKER_MGT);
        }
    }
}
