/*
 * Shows the signed-in Facebook user's invitable friends as rows and sends app requests to the ones
 * the user ticked. On enable it requests the friend list, clears the content container and spawns
 * one FriendScript row per entry. Invite collects the IDs of ticked rows, and its callback reports
 * the sent request to the game server.
 */
using UnityEngine;
using Facebook.Unity;
using SimpleJSON;
using System.Collections.Generic;

public class FacebookInvite : MonoBehaviour {

	public GameObject friendResource; // FriendScript
	public GameObject content; // content

	// Opened: the signed-in Facebook user's friends who do not play yet, one row each
	private void OnEnable()
	{
		// With no signed-in user the token is null, and empty strings are sent in place of the
		// user ID and token string.
		AccessToken token = AccessToken.CurrentAccessToken;
		FacebookRequest request = FacebookRequest.Facebook(FacebookRequest.RequestType.GET_INVITABLE_FRIENDS, token == null ? "" : token.UserId, token == null ? "" : token.TokenString);
		request.SetCompleteAction(() =>
		{
			// Old rows are removed only once the response arrives, so reopening the panel rebuilds
			// the list instead of appending to it.
			DStore.Utils.DestoryAllChildren(content.transform);
			InitData(request.RawResult);
		});
		DNetworkManager.Instance.PushRequest(request).StartSend();
	}

	public void InitData(string rawResult)
	{
		JSONNode data = JSON.Parse (rawResult);

		// Each element of the "data" array becomes one row, read from its id, name and
		// picture.data.url fields.
		JSONArray arr = data ["data"].AsArray;

		for (int i = 0; i < arr.Count; ++i)
		{
			JSONNode card = arr [i];
			// Rows are parented under content, which Invite later walks child by child.
			GameObject go = Instantiate (friendResource, content.transform);
			FriendScript script = go.GetComponent<FriendScript> ();
            
			script.InitData ((string)card ["id"], (string)card ["name"], (string)card ["picture"]["data"]["url"]);
		}
	}

	public void Leave()
	{
        UIManager.Instance.TogglePanel("InvitePanel", false);
	}

    public void Invite()
    {
        Debug.Log("Invite : " + content.transform.childCount);
        List<string> tos = new List<string>();
        for(int i = 0; i < content.transform.childCount; ++i)
        {
            FriendScript script = content.transform.GetChild(i).gameObject.GetComponent<FriendScript>();
            // IsInvite holds the toggle state captured by the row's own Invite method, not the
            // live toggle.
            if (script.IsInvite)
            {
                tos.Add(script.FBID);
            }
        }

        // With no ticked rows, no app request is made.
        if (tos.Count > 0)
        {
            FB.AppRequest("Test?", tos, null, null, null, "{\"challenge_score\":}", "Friend Smash Challenge!", appRequestCallback);
        }
    }

    private void appRequestCallback(IAppRequestResult result)
    {
        // A null result or a null recipient list sends nothing to the server.
        if (result != null && result.To != null)
        {
            List<string> tos = new List<string>();
            foreach (string to in result.To)
            {
                tos.Add(to);
            }

            //送出好友邀請要打API紀錄
            //打邀請傳入邀請人id、邀請對象fbId、requestid
			FacebookRequest fbRequest = FacebookRequest.InviteFriends(Facebook.Unity.AccessToken.CurrentAccessToken.TokenString, result.RequestID, tos);
            // The success message appears only after the server call completes.
            fbRequest.SetCompleteAction(() =>
            {
                UIManager.Instance.PopUpMessage("送出成功");
            });
            DNetworkManager.Instance.PushRequest(fbRequest);
            DNetworkManager.Instance.StartSend();
        }
    }
}
