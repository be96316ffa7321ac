/*
 * Builds a POST to the game server's appearance endpoint. The caller sets type and data, and
 * InitRequest adds the path chosen by type and sends data as the body without changing it.
 */
using UnityEngine;

public class AppearanceRequest : GameRequest
{
    public enum RequestType
    { 
        NONE,
        BUY_APPEARANCE,
        SAVE_ARRANGE,
    };

    public RequestType type;

    public string data;

    public AppearanceRequest()
    {

    }

    public sealed override UnityEngine.Networking.UnityWebRequest InitRequest()
    {
        string url = IPConsts.IP_GAME_SERVER + "appearance/";

        // NONE and unlisted values only log an error, so the request still posts to the bare
        // "appearance/" URL.
        switch (type)
        {
            case RequestType.NONE:
                Debug.LogError("ResourceType is NONE");
                break;

            case RequestType.BUY_APPEARANCE:
                url += "buyAppearance";
                break;

            case RequestType.SAVE_ARRANGE:
                url += "saveArrange";
                break;

            default:
                Debug.LogError("ResourceType is not define");
                break;
        }

        return UnityEngine.Networking.UnityWebRequest.Post(url, data);
    }
}
