/*
 * Posts userData to login/login, serialized by JsonUtility when the request is sent, so later
 * changes to userData are included.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LoginRequest : GameRequest
{
    public GameData.UserData userData;

    public LoginRequest()
        : base()
    {

    }

    public sealed override UnityWebRequest InitRequest()
    {
        string json = JsonUtility.ToJson(userData);
        string url = IPConsts.IP_LOGIN_SERVER + "login/login";
        return UnityWebRequest.Post(url, json);
    }
}
