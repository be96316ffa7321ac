/*
 * Builds GET requests to IPConsts.IP_LOGIN_SERVER from a relative path, optionally with a query
 * string made from alternating key and value arguments. Static helpers assemble the paths for
 * specific game endpoints.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class GeneralGetRequest : GameRequest
{
    public string path;

    /// <summary>
    /// A single string argument binds to this overload, not the params one, and is used as the path
    /// unchanged.
    /// </summary>
    public GeneralGetRequest(string _path)
    {
        path = _path;
    }

    /// <summary>
    /// para[0] is the path and the rest are key/value pairs joined into a query, so ("p", "a", "1",
    /// "b", "2") gives p?a=1&amp;b=2. A trailing key without a value is dropped, and keys and
    /// values are concatenated without escaping.
    /// </summary>
    public GeneralGetRequest(params string[] para)
    {
        if (para.Length < 1)
        {
            Debug.LogError("GeneralGetRequest 參數錯誤");
        }

        string url = para[0];

        for (int i = 1; i + 1 < para.Length; i += 2)
        {

            string key = para[i];
            string value = para[i + 1];
            url += (i == 1 ? "?" : "&") + key + "=" + value;
        }

        path = url;
    }
    
    /// <summary>
    /// Same path-and-pairs rule as the params overload, for a list built at run time.
    /// </summary>
    public GeneralGetRequest(List<string> para)
    {
        if (para.Count < 1)
        {
            Debug.LogError("GeneralGetRequest 參數錯誤");
        }

        string url = para[0];

        for (int i = 1; i + 1 < para.Count; i += 2)
        {

            string key = para[i];
            string value = para[i + 1];
            url += (i == 1 ? "?" : "&") + key + "=" + value;
        }

        path = url;
    }

    /// <summary>
    /// type is sent by its enum name through the "g" format, e.g. COIN; every argument becomes a
    /// query pair in the order shown.
    /// </summary>
    public static GeneralGetRequest BuyShop(FileData.BuyShopFileData.ShopType type, int times, int cost_times, int cost_type, int cost, int reward_type, int get)
    {
        string url = "game/purchase/buyShop";
        GeneralGetRequest request = new GeneralGetRequest( url,
                                                          "type", type.ToString("g"),
                                                          "times" , times.ToString(),
                                                          "cost_times", cost_times.ToString(),
                                                          "cost_type", cost_type.ToString(),
                                                          "cost", cost.ToString() ,
                                                          "reward_type", reward_type.ToString(),
                                                          "get", get.ToString());
        return request;
    }

    /// <summary>
    /// Type and count go into the path, not the query, e.g. game/player/sellMaterial/3/10.
    /// </summary>
    public static GeneralGetRequest SellMaterial(int type, int num)
    {
        string url = "game/player/sellMaterial/" + type + "/" + num;
        GeneralGetRequest request = new GeneralGetRequest(url);
        return request;
    }

    public static GeneralGetRequest UUID()
    {
        string url = "login/uuid";
        GeneralGetRequest request = new GeneralGetRequest(url);
        return request;
    }

    /// <summary>
    /// b chooses follow or unfollow, and id is appended to the path without escaping; ThumbUp below
    /// works the same way.
    /// </summary>
    public static GeneralGetRequest Follow(bool b, string id)
    {
        string url = b ? "game/social/follow/" + id : "game/social/unfollow/" + id;
        GeneralGetRequest request = new GeneralGetRequest(url);
        return request;
    }

    public static GeneralGetRequest ThumbUp(bool b, string id)
    {
        string url = b ? "game/social/thumbup/" + id : "game/social/thumbback/" + id;
        GeneralGetRequest request = new GeneralGetRequest(url);
        return request;
    }

    /// <summary>
    /// Prefixes the server address to path when the request is sent.
    /// </summary>
    public sealed override UnityWebRequest InitRequest()
    {
        string url = IPConsts.IP_LOGIN_SERVER + path;
        return UnityWebRequest.Get(url);
    }
}
