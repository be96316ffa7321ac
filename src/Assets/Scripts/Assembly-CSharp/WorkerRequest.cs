/*
 * Sends worker actions to the game server. The caller sets type and the JSON data. InitRequest
 * first writes a fresh revenue calculation into data under "revenue", then picks the "worker/"
 * endpoint from type and posts the serialized data.
 */
using UnityEngine;
using SimpleJSON;

public class WorkerRequest : GameRequest
{
    public enum RequestType
    {
        NONE,
        UPDATE_PARTY_MEMBER,        
        UPDATE_MANAGER,
        LEVEL_UP_WORKER,
        PROMOTION_WORKER,
        GACHA,
        COMPOUND,
    };

    public RequestType type;

    /// <summary>
    /// Must be non-null before InitRequest, which writes the revenue key into it.
    /// </summary>
    public JSONNode data;

    public WorkerRequest()
    {

    }

    public sealed override UnityEngine.Networking.UnityWebRequest InitRequest()
    {
        string url = IPConsts.IP_GAME_SERVER + "worker/";

        // Unlike the store requests, every type here gets the revenue snapshot, including NONE. It
        // replaces any existing "revenue" key.
        Revenue.RevenueCalculateData revenueData = RevenueManager.Instance.RevenueCalculate();

        data["revenue"] = revenueData.GetJson();

        switch (type)
        {
            // NONE and unlisted values log an error but still post, with the revenue included, to
            // the bare "worker/" URL.
            case RequestType.NONE:
                Debug.LogError("ResourceType is NONE");
                break;

            case RequestType.UPDATE_PARTY_MEMBER:
                url += "updatePartyMembers";
                break;

            // UPDATE_MANAGER maps to the "updatePartyManager" path.
            case RequestType.UPDATE_MANAGER:
                url += "updatePartyManager";
                break;             

            case RequestType.LEVEL_UP_WORKER:
                url += "levelUpWorker";
                break;

            case RequestType.PROMOTION_WORKER:
                url += "promotionWorker";
                break;

            case RequestType.GACHA:
                url += "gachaWorker";
                break;

            case RequestType.COMPOUND:
                url += "compound";
                break;

            default:
                Debug.LogError("ResourceType is not define");
                break;
        }

        return UnityEngine.Networking.UnityWebRequest.Post(url, data.ToString());
    }
}
