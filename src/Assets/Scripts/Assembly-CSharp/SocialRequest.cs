/*
 * Sends social queries to the game server. The two factories set type and build a JSON body for
 * street and friend lookups. For UPDATE_GPS_DATA and SEARCH_NEARBY_PLAYER, the caller sets type
 * and data directly. InitRequest maps type to a "social/" endpoint and posts data as the body.
 */
using UnityEngine;

using SimpleJSON;

public class SocialRequest : GameRequest
{
    public enum RequestType
    {
        NONE,
        UPDATE_GPS_DATA,
        SEARCH_NEARBY_PLAYER,
        GET_STREET_DATA,
        GET_FRIEND_DATA,
    };

    public RequestType type;

    public string data;

    public SocialRequest()
    {

    }

    /// <summary>
    /// The index key is left out when index is null or empty; for example, GetStreetData(2) gives
    /// {"type":2} and GetStreetData(2,"5") gives {"type":2,"index":"5"}.
    /// </summary>
    public static SocialRequest GetStreetData(int streetType, string index = "")
    {
        SocialRequest request = new SocialRequest();
        request.type = RequestType.GET_STREET_DATA;

        JSONObject jSONObject = new JSONObject();
        jSONObject.Add("type", streetType);
        if (!string.IsNullOrEmpty(index))
            jSONObject.Add("index", index);

        request.data = jSONObject.ToString();

        return request;
    }

    public static SocialRequest GetFriendData(string id, string type)
    {
        SocialRequest request = new SocialRequest();
        request.type = RequestType.GET_FRIEND_DATA;

        JSONObject jSONObject = new JSONObject();
        jSONObject.Add("playerId", id);
        jSONObject.Add("type", type);

        // updateDate is added only for a friend SocialManager already has. For "store" the friend
        // must also have a placement with a non-empty _id; "street" needs nothing more. If the
        // friend is unknown, updateDate is never sent.
        GameData.FriendData friend = SocialManager.Instance.GetFriend(id);
        if (friend != null)
        {
            if ((type == "store" && friend.placement != null && !string.IsNullOrEmpty(friend.placement._id)) || type == "street")
            {
                Debug.Log("updateDate : " + friend.updateDate);

                jSONObject.Add("updateDate", friend.updateDate);
            }
        }

        Debug.Log("d : " + jSONObject.ToString());

        request.data = jSONObject.ToString();


        return request;
    }

    public sealed override UnityEngine.Networking.UnityWebRequest InitRequest()
    {
        string url = IPConsts.IP_GAME_SERVER + "social/";
        
        // NONE and unlisted values only log an error, so the request still posts to the bare
        // "social/" URL.
        switch (type)
        {
            case RequestType.NONE:
                Debug.LogError("RequestType is NONE");
                break;

            case RequestType.UPDATE_GPS_DATA:
                url += "updateGpsData";
                break;

            case RequestType.SEARCH_NEARBY_PLAYER:
                url += "searchNearByPlayer";
                break;

            case RequestType.GET_STREET_DATA:
                url += "getStreetData";
                break;

            case RequestType.GET_FRIEND_DATA:
                url += "getFriendData";
                break;

            default:
                Debug.LogError("ResourceType is not define");
                break;
        }

        return UnityEngine.Networking.UnityWebRequest.Post(url, data);
    }
}
