/*
 * Sends store and shelf actions to the game server. The caller sets type and the JSON data.
 * InitRequest maps type to a "store/" endpoint. For NEW_SHELF, SELL_SHELF, REMOVE_SHELF,
 * PLACE_SHELF and UPGRADE_SHELF it also adds a fresh revenue calculation from RevenueManager under
 * the "revenue" key, then posts data serialized as text.
 */
using UnityEngine;
using SimpleJSON;

public class PlacementRequest : GameRequest
{
    public enum RequestType
    {
        NONE,
        GET,
        UPDATE_SHELVES,
        NEW_SHELF,
        SELL_SHELF,
        REMOVE_SHELF,
        PLACE_SHELF,
        OPEN_GRID,
        OPEN_FLOOR,
        UPGRADE_SHELF,
        UPDATE_DECORATE,
        BUY_DECORATE
    };

    public RequestType type;

    /// <summary>
    /// Must be set before InitRequest, because InitRequest serializes it and may write into it.
    /// </summary>
    public JSONNode data;

    public PlacementRequest()
    {

    }

    public sealed override UnityEngine.Networking.UnityWebRequest InitRequest()
    {
        string url = IPConsts.IP_GAME_SERVER + "store/";
        
        // Set only by the shelf-changing cases; it decides whether the revenue snapshot is added
        // below.
        bool revenue = false;
        switch (type)
        {
            // NONE returns null rather than a request, so callers must handle a null result for
            // this type.
            case RequestType.NONE:
                Debug.LogError("Need Request Type");
                return null;

            case RequestType.GET:
                url += "get";
                break;

            case RequestType.UPDATE_SHELVES:
                url += "updateShelves";
                break;

            case RequestType.NEW_SHELF:
                revenue = true;
                url += "newShelf";
                break;

            case RequestType.SELL_SHELF:
                revenue = true;
                url += "sellShelf";
                break;

            case RequestType.REMOVE_SHELF:
                revenue = true;
                url += "removeShelf";
                break;

            case RequestType.PLACE_SHELF:
                revenue = true;
                url += "placeShelf";
                break;

            case RequestType.UPGRADE_SHELF:
                revenue = true;
                url += "upgradeShelf";
                break;

            case RequestType.OPEN_GRID:
                url += "openGrid";
                break;

            case RequestType.OPEN_FLOOR:
                url += "openFloor";
                break;

            case RequestType.UPDATE_DECORATE:
                url += "updateDecorate";
                break;

            case RequestType.BUY_DECORATE:
                url += "buyDecorate";
                break;
        }


        // The revenue is calculated at the moment the request is built, and it replaces any
        // "revenue" key already in data.
        if (revenue)
        {
            Revenue.RevenueCalculateData revenueData = RevenueManager.Instance.RevenueCalculate();

            data["revenue"] = revenueData.GetJson();
        }

        return UnityEngine.Networking.UnityWebRequest.Post(url, data.ToString());
    }

}
