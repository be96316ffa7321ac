/*
 * Builds POST requests for the login server from static factories. Each factory fills the private
 * data field (a JSON body) and the path field. InitRequest joins path to the login server address
 * and posts data. It also keeps the created web request in www, so RawResult can read the reply
 * from that request later.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class FacebookRequest : GameRequest
{
    public enum RequestType
    {
        NONE,
        BIND_FACEBOOK,
        UNBIND_FACEBOOK,
        GET_FRIENDS,
        GET_INVITABLE_FRIENDS,
    };

    string data;
    string path;
    UnityEngine.Networking.UnityWebRequest www;

    // The answer as it came (the friends lists answer a Graph API list beside the tags)
    public string RawResult { get { return www.downloadHandler.text; } }

    public FacebookRequest()
    {

    }

    /// <summary>
    /// The whole userData object is serialized with JsonUtility and sent as the body.
    /// </summary>
    public static FacebookRequest RegisterWithFacebook(GameData.UserData userData)
    {
        FacebookRequest request = new FacebookRequest
        {
            data = JsonUtility.ToJson(userData),
            path = "login/registerWithFacebook"
        };
        return request;
    }

    public static FacebookRequest InviteFriends(string token, string requestId, List<string> recieveIds)
    {
        FacebookRequest request = new FacebookRequest();

        JSONNode json = JSON.Parse("{}");

        json["token"] = token;
        json["requestId"] = requestId;
        json["recieveIds"] = new JSONArray();
        // Each id is written at its list position, so the JSON array keeps the list's order; for
        // example, ["a","b"] gives "recieveIds":["a","b"].
        for (int i = 0; i < recieveIds.Count; i++)
        {
            string id = recieveIds[i];

            json["recieveIds"][i] = id;
        }

        request.data = json.ToString();
        request.path = "game/social/inviteFriends";
        return request;
    }

    /// <summary>
    /// This uses the same path as BIND_FACEBOOK in Facebook(). Only the "state" flag, false here
    /// and true there, tells the two requests apart.
    /// </summary>
    public static FacebookRequest UnbindFacebook()
    {
        FacebookRequest request = new FacebookRequest();

        JSONNode json = JSON.Parse("{}");
        json["state"] = false;

        request.data = json.ToString();
        request.path = "login/bindFacebook";

        return request;
    }

    public static FacebookRequest Facebook(RequestType type, string fbid, string token)
    {
        FacebookRequest request = new FacebookRequest();

        JSONNode json = JSON.Parse("{}");
        json["fbid"] = fbid;
        json["token"] = token;
        json["state"] = true;

        request.data = json.ToString();

        // NONE, UNBIND_FACEBOOK and unlisted values log an error and leave path null. InitRequest
        // then posts to the bare login server address.
        switch (type)
        {
            case RequestType.BIND_FACEBOOK:
                request.path = "login/bindFacebook";
                break;

            case RequestType.GET_FRIENDS:
                request.path = "login/getFriends";
                break;

            case RequestType.GET_INVITABLE_FRIENDS:
                request.path = "login/getInvitableFriends";
                break;

            default:
                Debug.LogError("Need RequestType");
                break;
        }
        return request;
    }

    public sealed override UnityEngine.Networking.UnityWebRequest InitRequest()
    {
        string url = IPConsts.IP_LOGIN_SERVER + path;
        // The request is stored so that RawResult can reach its download handler.
        www = UnityEngine.Networking.UnityWebRequest.Post(url, data);
        return www;
    }
}
