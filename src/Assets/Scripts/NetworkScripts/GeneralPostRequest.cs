/*
 * Builds POST requests whose body is a JSON string, sent to IPConsts.IP_LOGIN_SERVER plus a
 * relative path. Static helpers fill in the path and body for specific endpoints. The base
 * GameRequest sets the headers and content type when the request is sent.
 */
using UnityEngine;
using UnityEngine.Networking;

public class GeneralPostRequest : GameRequest
{
    public string path;
    /// <summary>
    /// The POST body, which each helper fills with a serialized SimpleJSON object.
    /// </summary>
    public string data;

    public GeneralPostRequest()
        : base()
    {
    }

    public GeneralPostRequest(string _path)
        : base()
    {
        path = _path;
    }

    public GeneralPostRequest(string _path, string _data)
        : base()
    {
        path = _path;
        data = _data;
    }

    /// <summary>
    /// Reads path and data when the request is sent, so changes made after queuing still take
    /// effect.
    /// </summary>
    public sealed override UnityWebRequest InitRequest()
    {
        string url = IPConsts.IP_LOGIN_SERVER + path;
        return UnityWebRequest.Post(url, data);
    }

    public static GeneralPostRequest RewardVideo(int adType)
	{
        SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
        GeneralPostRequest request = new GeneralPostRequest();
        request.path = "game/player/getRewardedVideo";
        json["adType"] = adType;
        request.data = json.ToString();
        return request;
	}

    /// <summary>
    /// Combines the receipt string passed in with the Product's own receipt, transaction id and
    /// store ids, plus the app identifier.
    /// </summary>
    public static GeneralPostRequest Purchase(string receipt, UnityEngine.Purchasing.Product product)
    {
        GeneralPostRequest request = new GeneralPostRequest();
        request.path = "game/purchase/purchase";
        SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
        json["packageName"] = Application.identifier;
        json["receipt"] = receipt;
        json["productReceipt"] = product.receipt;
        json["transactionID"] = product.transactionID;
        json["productId"] = product.definition.id;
        json["storeSpecificId"] = product.definition.storeSpecificId;
        request.data = json.ToString();
        return request;
    }
    
    /// <summary>
    /// The date comes from the device clock, not from DNetworkManager.Now.
    /// </summary>
    public static GeneralPostRequest GetFansbook()
    {
    	GeneralPostRequest request = new GeneralPostRequest();
        request.path = "game/store/getFansbook";
        SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
        json["date"] = DStore.Date.DateTimeToString(System.DateTime.Now);
        request.data = json.ToString();
        return request;
    }
    
    public static GeneralPostRequest BindAccount(string token,string playerId)
    {
    	GeneralPostRequest request = new GeneralPostRequest();
        request.path = "game/social/bindAccount";
        SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
        json["token"] = token;
        json["playerId"] = playerId;
        request.data = json.ToString();
        return request;
    }
    
    public static GeneralPostRequest InvitedFriend(string playerId)
    {
    	GeneralPostRequest request = new GeneralPostRequest();
        request.path = "game/social/invitedFriend";
        SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
        json["playerId"] = playerId;
        request.data = json.ToString();
        return request;
    }
    
    /// <summary>
    /// Builds the same payload as DNetworkManager.CalculateRevenue, computed when this is called,
    /// but does not queue it; the caller must push and send the request.
    /// </summary>
    public static GeneralPostRequest CalculateRevenue()
    {
    	GeneralPostRequest request = new GeneralPostRequest();
        request.path = "login/calculateRevenue";
        
        SimpleJSON.JSONObject json = new SimpleJSON.JSONObject();
        Revenue.RevenueCalculateData revenueData = RevenueManager.Instance.RevenueCalculate();
        
        json["revenue"] = revenueData.GetJson();
        
        request.data = json.ToString();
        return request;
    }
}
