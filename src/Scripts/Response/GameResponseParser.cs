/*
 * Turns a server reply into client state. Parse walks the reply's tags array and hands each entry
 * to ParseNode. ParseNode switches on the entry's numeric tag and copies whatever fields its body
 * carries into the singleton managers, mostly UserManager, or raises popups. Each entry runs
 * inside its own try/catch, so a bad entry is logged and the remaining entries still apply. Only a
 * changed settle date in tag 1010 reports a revenue change, and Parse then recomputes revenue once
 * after all entries. Keyed JSON maps are first reshaped by ServerDataTranform and its KeyAnalysis
 * helpers into arrays of entries that JsonUtility can read.
 */
using SimpleJSON;
using UnityEngine;
using static GameData;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds no fields of its own. Every piece of state it changes lives in the managers, so one
/// instance can parse any number of replies in turn. ServerDataTranform is static and can be called
/// without an instance.
/// </summary>
public class GameResponseParser
{
    /// <summary>
    /// Returns the node it was given once the work completes. It returns null after an error
    /// outside the per-entry handling, for example N being null or the revenue or customer-needs
    /// calls throwing; in that case it logs the error and starts a new login through
    /// AccountManager. A reply without a tags array skips entry parsing, revenue and customer
    /// needs, but still triggers the UIManager notice.
    /// </summary>
    public JSONNode Parse(JSONNode N)
    {
        try
        {
            if (N["tags"].IsArray)
            {
                // Gathers the result across every entry. Revenue is therefore recalculated at most
                // once per reply, and only after all state in the reply is in place, no matter how
                // many entries report a change.
                bool isRevenueChange = false;
                for (int i = 0; i < N["tags"].AsArray.Count; i++)
                {
                    // The inner try/catch stops one malformed entry from aborting the rest. The
                    // failing entry's remaining fields are skipped, its index and raw JSON are
                    // logged, and the loop moves on. Fields that entry applied before the
                    // exception stay applied.
                    try
                    {
                        if (ParseNode(N["tags"][i]))
                        {
                            isRevenueChange = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("ParseNode Error : " + e.ToString());
                        Debug.Log(i + " Data : " + N["tags"][i].ToString());
                    }
                }

                if (isRevenueChange)
                {
                    // Reached only when some entry reported a change. An exception here, such as a
                    // missing RevenueManager, goes to the outer catch and triggers the re-login.
                    RevenueManager.Instance.Revenue();
                }

                // UserManager and UIManager are tested for null before use, so a reply that
                // arrives before they exist does not fail on these calls.
                if (UserManager.Instance != null)
                {
                    UserManager.Instance.UpdateCustomerNeeds();
                }
            }

            if (UIManager.Instance != null)
            {
                // Runs whether or not the reply carried tags.
                UIManager.Instance.Notice();
            }
            return N;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            // Any error that reaches this point drops the reply and starts the login flow again.
            // Parse returns null in that case.
            AccountManager.Instance.LoginWithFirebase();
            return null;
        }

    }

    /// <summary>
    /// Applies one entry, which must carry an integer tag and a body. Each case checks the optional
    /// keys it knows for != null; under SimpleJSON that check is also false for absent keys. Keys
    /// are applied in the order written, so within one entry a full all snapshot lands before the
    /// partial updates that follow it. Returns true only from tag 1010 when the settle date
    /// changed; every other path returns false.
    /// </summary>
    public bool ParseNode(JSONNode jsonNode)
    {
        // Tag 1001 sends an array body, so that case reads jsonNode["body"] directly instead of
        // using this object view.
        var body = jsonNode["body"].AsObject;
        bool isRevenueChange = false;

        switch (jsonNode["tag"].AsInt)
        {
            // User
            case 1000:
                // The whole user object goes through JsonUtility into the account record. The
                // account string is read again only for the log line, which also shows its length.
                if (body["user"] != null)
                {
                    UserData playerData = JsonUtility.FromJson<UserData>(body["user"].ToString());
                    AccountManager.Instance.UpdateAccount(playerData);
                    string account = (string)body["user"]["account"];
                    Debug.Log("Account : " + account + "(" + account.Length + ")");
                }

                if (body["version"] != null)
                {
                    // version arrives as a string and is parsed as uint. A non-numeric or negative
                    // value throws, and Parse's catch then drops the rest of this entry, so
                    // assetPath, customToken and the later keys are not applied.
                    AssetManager.ResourceVersion = uint.Parse((string)body["version"]);
                }

                if (body["assetPath"] != null)
                {
                    AssetManager.assetPath = (string)body["assetPath"];
                }

                if (body["customToken"] != null)
                {
                    AccountManager.Instance.SetCustomToken((String)body["customToken"]);
                }

                if (body["changeAccount"] != null)
                {
                    // changeAccount always sets the user id. It sets the account name only when a
                    // nested account key is also present.
                    string id = (String)body["changeAccount"]["_id"];
                    AccountManager.Instance.SetUserId(id);
                    if (body["changeAccount"]["account"] != null)
                    {
                        string account = (String)body["changeAccount"]["account"];
                        AccountManager.Instance.SetUserAccount(account);
                    }
                }

                if (body["binding"] != null)
                {
                    // The binding flag picks the value. true stores the JSON text of the sibling
                    // name key; false clears the binding name to an empty string.
                    AccountManager.Instance.bindingName = body["binding"].AsBool ? body["name"].ToString() : string.Empty;
                }

                if (body["phoneNumber"] != null)
                {
                    AccountManager.Instance.phoneNumber = (string)body["phoneNumber"];
                }
                break;

            // Config
            case 1001:
                // The array body is handed whole to ConfigManager, which builds the configuration
                // from it.
                ConfigManager.InitDataWithServer(jsonNode["body"].AsArray);
                break;

            // Announce
            case 1002:
                // Each announcement is deserialized on its own and added one by one. Nothing in
                // this case clears announcements added earlier.
                if (body["list"] != null)
                {
                    var list = body["list"].AsArray;
                    for (int i = 0; i < list.Count; i++)
                    {

                        var node = list[i];
                        AnnounceData announce = JsonUtility.FromJson<AnnounceData>(node.ToString());
                        UserManager.Instance.AddAnnounce(announce);
                    }
                }
                break;

            // Get info
            case 1005:
                // items is a flat list of id and amount pairs. The bound Count - 1 with step 2
                // ignores a trailing element that has no partner. For example, [5, 3, 7, 1] gives
                // (5, 3) and (7, 1), while [5, 3, 7] gives only (5, 3). Each pair is built by
                // GetInfo.GetItem and assigned to GetInfo in turn.
                if (body["items"] != null)
                {
                    for (int i = 0; i < body["items"].AsArray.Count - 1; i += 2)
                    {
                        int itemId = (int)body["items"].AsArray[i];
                        int itemAmount = (int)body["items"].AsArray[i + 1];
                        InfoManager.Instance.GetInfo = GetInfo.GetItem(itemId, itemAmount);
                    }
                }

                if (body["buff"] != null)
                {
                    // buff uses the same pairing but loops to the full Count. A last id without a
                    // duration is still used and gets time -1. For example, [4, 60, 9] gives (4,
                    // 60) and (9, -1).
                    for (int i = 0; i < body["buff"].AsArray.Count; i += 2)
                    {
                        int buffId = (int)body["buff"].AsArray[i];
                        int time = -1;
                        if (body["buff"].AsArray.Count > i + 1)
                        {
                            time = (int)body["buff"].AsArray[i + 1];
                        }
                        InfoManager.Instance.GetInfo = GetInfo.GetBuff(buffId, time);
                    }
                }

                if (body["worker_event"] != null)
                {
                    int eventid = body["worker_event"].AsInt;
                    // worker_event is a bare event id, wrapped as a worker-event GetEvent.
                    InfoManager.Instance.GetEvent = new GetEvent(eventid, GetInfo.GetInfoType.WORKER_EVENT);
                }

                if (body["business_event"] != null)
                {
                    // Only the first two entries of the reward array are read. They are passed
                    // with the event id as the business event's reward values.
                    int eventid = body["business_event"]["eventId"].AsInt;
                    JSONArray rewards = body["business_event"]["reward"].AsArray;

                        InfoManager.Instance.GetEvent = new GetEvent(eventid, rewards[0].AsInt, rewards[1].AsInt, GetInfo.GetInfoType.BUSINESS_EVENT);
                }

                if (body["skill"] != null)
                {
                    // skill is a two-element array: an id, then a date string that is passed on
                    // unparsed.
                    int id = (int)body["skill"].AsArray[0];
                    string date = (string)body["skill"].AsArray[1];
                    InfoManager.Instance.GetInfo = GetInfo.GetSkill(id, date);
                }

                if (body["worker"] != null)
                {
                    // worker holds an id and a broken number, with an optional third element for
                    // level. The level defaults to 0 when the array has only two entries.
                    int id = (int)body["worker"].AsArray[0];
                    int brokenNumber = (int)body["worker"].AsArray[1];
                    int level = 0;
                    if (body["worker"].Count > 2)
                    {
                        level = (int)body["worker"].AsArray[2];
                    }
                    InfoManager.Instance.GetInfo = GetInfo.GetWorkerGacha(id, brokenNumber, level);
                }

                if (body["appearances"] != null)
                {
                    // appearances follows the same pair rule as items: an odd trailing element is
                    // ignored.
                    for (int i = 0; i < body["appearances"].AsArray.Count - 1; i += 2)
                    {
                        int id = (int)body["appearances"].AsArray[i];
                        int number = (int)body["appearances"].AsArray[i + 1];
                        InfoManager.Instance.GetInfo = GetInfo.GetAppearance(id, number);
                    }
                }

                if (body["experience"] != null)
                {
                    int exp = (int)body["experience"];
                    // The experience value goes straight to a popup and is not stored here.
                    UIManager.Instance.PopUpExperienceChange(exp);

                }
                
                if(body["customer_bonus"] != null)
                {
                    // The bonus is stored as an integer on InfoManager for later display.
                    InfoManager.Instance.customerBonusInfo = (int)body["customer_bonus"];
                }
                break;

            // Notice
            case 1007:
                if (body["notice"] != null)
                {
                    Debug.Log("TAG_INFO : " + body["notice"].ToString());
                    // textTag chooses the branch. war_be_attacked only stores the event id on
                    // InfoManager and shows nothing. Any other tag is looked up in LanguageManager
                    // and shown at once, and bCheck chooses the check popup over the plain one.
                    string textTag = (String)body["notice"]["textTag"];
                    bool bCheck = (bool)body["notice"]["bCheck"];
                    if (textTag == "war_be_attacked")
                    {
                        int eventId = (int)body["notice"]["eventId"];
                        InfoManager.Instance.BeAttackedInfo = eventId;
                    }
                    else
                    {
                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText(textTag));
                        if (bCheck)
                        {
                            UIManager.Instance.PopUpCheckMessage();
                        }
                        else {
                            UIManager.Instance.PopUpMessage();
                        }
                    }
                }

                if (body["newGift"] != null)
                {
                    // newGift and friend only raise flags on InfoManager. Their values are not
                    // read, only their presence.
                    InfoManager.Instance.bNewGift = true;
                }

                if (body["friend"] != null)
                {
                    InfoManager.Instance.bUpdateSocial = true;
                }

                if (body["punish"] != null)
                {
                    // Besides setting the punish flag, this queues a GET request to
                    // game/player/updatePunish and starts sending it at once.
                    InfoManager.Instance.bPunish = true;
                    GameRequest request = new GeneralGetRequest("game/player/updatePunish");
                    DNetworkManager.Instance.PushRequest(request).StartSend();
                }

                if (body["punish_fail"] != null)
                {
                    // A failed punishment shows the localized war_punish_fail message as a plain
                    // popup.
                    UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("war_punish_fail"));
                    UIManager.Instance.PopUpMessage();
                }
                break;

            // Player
            case 1010:
                if (body["player"] != null)
                {
                    // The previous record, its settle date and its pre_coin are captured before
                    // the new record replaces it. The level-up check, the coin refresh and the
                    // settle-date test below all compare old values against new ones.
                    PlayerBasicData tmpUserData = UserManager.Instance.PlayerBasicData;
                    DateTime tmpDataTime = UserManager.Instance.PlayerBasicData.SettleDate;
                    long tmpCoin = UserManager.Instance.PlayerBasicData.pre_coin;

                    PlayerBasicData playerData = JsonUtility.FromJson<PlayerBasicData>(body["player"].ToString());

                    // Level-up is considered only when a stored record exists and its _id matches
                    // the incoming one. Loading a different player's record never shows the popup.
                    bool bSameUser = tmpUserData != null && tmpUserData._id == playerData._id;
                    if (bSameUser)
                    {
                        // Needs a stored level above 0 and a strictly higher new level. Going from
                        // 3 to 4 shows the popup, while a first load from 0 or an unchanged 4 does
                        // not. The popup gets the old and new levels as text.
                        if (UserManager.Instance.PlayerBasicData.revenue_level > 0 &&
                        playerData.revenue_level > UserManager.Instance.PlayerBasicData.revenue_level)
                        {
                            //level up
                            FirebaseManager.Instance.LevelUp();
                            UIManager.Instance.PreparePopUpTitleItem(LanguageManager.GetText("revenue_level_up"));
                            UIManager.Instance.PreparePopUpLvUpItem(LanguageManager.GetText("revenueui_info_revenuelv"), 
                                UserManager.Instance.PlayerBasicData.revenue_level.ToString(),
                                playerData.revenue_level.ToString());

                            // Collects the orderable materials whose level equals the new revenue
                            // level. If any exist, they are shown as discoveries in a check popup;
                            // otherwise the plain message prepared above is shown. The level-up
                            // sound plays in both cases.
                            List<FileData.MaterialData> list = DataManager.Instance.GetMaterialCanOrder();

                            List<int> materialIdList = new List<int>();
                            materialIdList.Clear();
                            for (int i = 0; i < list.Count; i++)
                            {
                                if (list[i].level == playerData.revenue_level)
                                {
                                    materialIdList.Add(list[i].id);
                                }
                            }
                            if (materialIdList.Count > 0)
                            {
                                UIManager.Instance.PreparePopUpDiscoveryItem(materialIdList);
                                UIManager.Instance.PopUpCheckMessage();
                            }
                            else
                            {
                                UIManager.Instance.PopUpMessage();
                            }
                            AudioSourceManager.Instance.PlaySoundLevelUp();
                        }
                    }

                    // The new record replaces the old one only after every comparison with the old
                    // level is done.
                    UserManager.Instance.PlayerBasicData = playerData;

                    // The coin display is refreshed only when pre_coin changed. Soy sauce, social
                    // points and the store are refreshed on every player update.
                    if (tmpCoin != UserManager.Instance.PlayerBasicData.pre_coin)
                    {
                        UIManager.Instance.MainCoinChange();
                    }
                    UIManager.Instance.MainSoysauceChange();
                    UIManager.Instance.MainSocialPointChange();
                    UIManager.Instance.StoreChange();

                    // A different settle date means the server settled earnings. Local earnings
                    // and revenue_coin on the new record restart at 0, and the returned flag makes
                    // Parse call Revenue once after all entries.
                    if (tmpDataTime.CompareTo(UserManager.Instance.PlayerBasicData.SettleDate) != 0)
                    {
                        isRevenueChange = true;
                        RevenueManager.Instance.earningBefore = 0.0f;
                        UserManager.Instance.PlayerBasicData.revenue_coin = 0;
                    }
                }

                if (body["uploadPicture"] != null)
                {
                    // Only a successful upload shows a message; a false value is silent.
                    bool success = body["uploadPicture"].AsBool;
                    if (success)
                    {
                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("profile_edit_success"));
                        UIManager.Instance.PopUpMessage();
                    }
                }
                break;

            // Player Login & Offline Data
            case 1015:
                if (body["all"] != null)
                {
                    // The login record is replaced as a whole with the deserialized all object.
                    PlayerLoginData playerLoginData = JsonUtility.FromJson<PlayerLoginData>(body["all"].ToString());
                    UserManager.Instance.PlayerLoginData = playerLoginData;
                }

                if (body["get"] != null)
                {
                    int getType = (int)body["get"]["get"][0];
                    int getAmount = (int)body["get"]["get"][1];
                    int bonusAmount = (int)body["get"]["login_bonus"];

                }

                if (body["offline"] != null)
                {
                    // Offline data is replaced as a whole when present.
                    UserManager.Instance.PlayerOfflineData = JsonUtility.FromJson<PlayerOfflineData>(body["offline"].ToString());
                }
                break;

            // Player Bag
            case 1020:
                if (body["all"] != null)
                {
                    // The keyed own_material and own_inventory maps become arrays of entries
                    // carrying their key as material_id. JsonUtility does not read dictionaries,
                    // so the map shape has to change before PlayerBag can be deserialized.
                    string playerJsonString = ServerDataTranform(body["all"].ToString(), "own_material.material_id", "own_inventory.material_id");
                    PlayerBag PlayerData = JsonUtility.FromJson<PlayerBag>(playerJsonString);
                    UserManager.Instance.PlayerBag = PlayerData;
                }

                if (body["updateMaterial"] != null)
                {
                    // quantity is an absolute count, not a delta. An existing entry is
                    // overwritten, an unknown type is added as a new OwnMaterial, and the bag's
                    // own_amount is replaced too. The loaded PlayerBag is edited in place, so a
                    // bag must already exist.
                    JSONNode materail = body["updateMaterial"];
                    int type = materail["type"].AsInt;
                    int count = materail["num"]["quantity"].AsInt;
                    int ownAmount = materail["own_amount"].AsInt;
                    PlayerBag playerBag = UserManager.Instance.PlayerBag;
                    playerBag.own_amount = ownAmount;
                    int orgQuantity = 0;
                    if (playerBag.ownMaterial.ContainsKey(type))
                    {
                        orgQuantity = playerBag.ownMaterial[type].quantity;
                        playerBag.ownMaterial[type].quantity = count;
                    }
                    else
                    {
                        playerBag.ownMaterial.Add(type, new OwnMaterial(type, count));
                    }
                    Debug.Log("updateMaterial " + type + " : " + playerBag.ownMaterial[type].quantity);
                }

                if (body["updateInventory"] != null)
                {
                    // Finished products follow the same overwrite-or-add rule in ownInventory,
                    // which also stores OwnMaterial entries. own_amount is left as it is here.
                    JSONNode product = body["updateInventory"];
                    int type = product["type"].AsInt;
                    int count = product["num"]["quantity"].AsInt;
                    PlayerBag PlayerBag = UserManager.Instance.PlayerBag;
                    if (PlayerBag.ownInventory.ContainsKey(type))
                    {
                        PlayerBag.ownInventory[type].quantity = count;
                    }
                    else
                    {
                        PlayerBag.ownInventory.Add(type, new OwnMaterial(type, count));
                    }
                    Debug.Log("updateInventory " + type + " : " + PlayerBag.ownInventory[type].quantity);
                }

                if (body["capacity_id"] != null)
                {
                    int id = body["capacity_id"].AsInt;
                    // Sets the bag's capacity level id on the loaded bag.
                    UserManager.Instance.PlayerBag.CapacityId = id;
                }
                break;

            // Market
            case 1025:
                if (body["all"] != null)
                {
                    // A full market snapshot replaces PlayerMarket. The keys after it edit that
                    // object.
                    UserManager.Instance.PlayerMarket = JsonUtility.FromJson<PlayerMarket>(body["all"].ToString());
                }

                if (body["update"] != null)
                {
                    // Only the market slot at the given index is replaced, through UserManager.
                    MarketData market = JsonUtility.FromJson<MarketData>(body["update"]["data"].ToString());
                    int index = body["update"]["index"].AsInt;
                    UserManager.Instance.UpdatePlayerMarket(market, index);
                }

                if (body["coinShop"] != null)
                {
                    // Both shop blocks hold a use count, a paid count and a next update time
                    // parsed with DStore.Date.ParseDateTime. They edit the market already loaded
                    // rather than replacing it.
                    UserManager.Instance.PlayerMarket.coinShopTimes = body["coinShop"]["times"].AsInt;
                    UserManager.Instance.PlayerMarket.coinShopCostTimes = body["coinShop"]["cost_times"].AsInt;
                    UserManager.Instance.PlayerMarket.CoinShopUpdate = DStore.Date.ParseDateTime((string)body["coinShop"]["update"]);
                }

                if (body["socialCoinShop"] != null)
                {
                    UserManager.Instance.PlayerMarket.socialCoinShopTimes = body["socialCoinShop"]["times"].AsInt;
                    UserManager.Instance.PlayerMarket.socialCoinShopCostTimes = body["socialCoinShop"]["cost_times"].AsInt;
                    UserManager.Instance.PlayerMarket.SocialCoinShopUpdate = DStore.Date.ParseDateTime((string)body["socialCoinShop"]["update"]);
                }
                break;

            // Purchase
            case 1026:
                if (body["all"] != null)
                {
                    // soysauceDouble and giftBox arrive keyed by purchase id and become arrays
                    // carrying purchase_id. The soy sauce event is raised after the new purchase
                    // data is stored.
                    UserManager.Instance.PlayerPurchase = JsonUtility.FromJson<PlayerPurchase>(ServerDataTranform(body["all"].ToString(), "soysauceDouble.purchase_id", "giftBox.purchase_id"));
                    
                    ShopManager.UpdateBuySoySauceEvent();
                }

                if(body["update"] != null)
                {
                    // Matches entries on purchase_id and copies times only where it differs. An
                    // update for a purchase_id not in the list changes nothing. The event fires
                    // once, and only if at least one entry changed.
                    PlayerDoubleData updateObject = JsonUtility.FromJson<PlayerDoubleData>(body["update"].ToString());
                    List<PlayerDoubleData> pdd = UserManager.Instance.PlayerPurchase.soysauceDouble;
                    bool isUpdate = false;
                    for (int i = 0; i < pdd.Count; i++)
                    {
                        if(pdd[i].purchase_id == updateObject.purchase_id && pdd[i].times != updateObject.times)
                        {
                            pdd[i].times = updateObject.times;
                            isUpdate = true;
                        }
                    }
                    if (isUpdate)
                    {
                        ShopManager.UpdateBuySoySauceEvent();
                    }
                }

                if(body["updateGiftBox"] != null)
                {
                    // The gift box data arrives without its id. The sibling id is written into
                    // purchase_id before UpdateGiftBox receives it.
                    GiftBoxData giftBox = JsonUtility.FromJson<GiftBoxData>(body["updateGiftBox"]["data"].ToString());
                    int purchaseid = body["updateGiftBox"]["id"].AsInt;
                        giftBox.purchase_id = purchaseid;
                    UserManager.Instance.PlayerPurchase.UpdateGiftBox(giftBox);
                }

                if (body["complete"] != null)
                {
                    int orderId = body["complete"].AsInt;
                    // Any complete key confirms the pending purchase held by PurchaseManager.
                    PurchaseManager.Instance.ConfirmPendingPurchase();
                }
                break;

            // Mail
            case 1030:
                if (body["list"] != null)
                {
                    // Each mail in list is deserialized and added. A single update goes through
                    // the same AddMail call.
                    var list = body["list"].AsArray;
                    for (int i = 0; i < list.Count; i++)
                    {
                        var node = list[i];
                        Mail newMail = JsonUtility.FromJson<Mail>(node.ToString());
                        UserManager.Instance.AddMail(newMail);
                    }
                }

                if (body["update"] != null)
                {
                    var node = body["update"];
                    Mail newMail = JsonUtility.FromJson<Mail>(node.ToString());
                    UserManager.Instance.AddMail(newMail);
                }

                if (body["remove"] != null)
                {
                    var node = body["remove"];
                    // The raw JSON node, not a parsed id, is what RemoveMail receives. removes
                    // repeats this for each array element.
                    UserManager.Instance.RemoveMail(node);
                }

                if (body["removes"] != null)
                {
                    var node = body["removes"].AsArray;
                    for(int i=0; i<node.Count; i++)
                    {
                        UserManager.Instance.RemoveMail(node[i]);
                    }
                }
                break;

            // Goods
            case 1060:
                if (body["all"] != null)
                {
                    // The material map inside the goods data becomes an array with material_id
                    // before deserializing. update is reshaped the same way and then merged by
                    // UpdateGoods.
                    string goodsJsonString = ServerDataTranform(body["all"].ToString(), "material.material_id");
                    UserManager.Instance.PlayerGoodData = JsonUtility.FromJson<PlayerGood>(goodsJsonString);
                }

                if (body["update"] != null)
                {
                    string goodsJsonString = ServerDataTranform(body["update"].ToString(), "material.material_id");
                    UserManager.Instance.UpdateGoods(JsonUtility.FromJson<PlayerGood>(goodsJsonString));
                }

                if (body["remove"] != null)
                {
                    var deleteData = body["remove"].AsArray;
                    for (int i = 0; i < deleteData.Count; i++)
                    {
                        // remove lists goods ids as integers, each removed in turn.
                        UserManager.Instance.RemoveGood(deleteData[i].AsInt);
                    }
                }
                break;

            // Customer
            case 1070:
                // A full snapshot builds a fresh dictionary from all.customer, which then replaces
                // PlayerCustomerData. An update edits the current dictionary in place, so one must
                // already be loaded. Keys are customer ids sent as strings; a key that is not an
                // integer makes int.Parse throw, and the rest of the entry is dropped.
                if (body["all"] != null || body["update"] != null)
                {
                    Dictionary<int, int> customer;
                    JSONNode data;
                    if (body["all"] != null)
                    {
                        customer = new Dictionary<int, int>();
                        data = body["all"]["customer"];
                    }
                    else {
                        customer = UserManager.Instance.PlayerCustomerData;
                        data = body["update"];
                    }
                    
                    ArrayList keys = data.AsObject.GetKeys();
                    for (int i = 0; i < keys.Count; i++)
                    {
                        string key = keys[i].ToString();
                        if (customer.ContainsKey(int.Parse(key)))
                        {
                            customer[int.Parse(key)] = (int)data[key];
                        }
                        else {
                            // UnlockInfo is set only for ids missing from the dictionary being
                            // filled, and only once PlayerCustomerData exists. The very first load
                            // therefore unlocks nothing, while an update that adds id 12 sets
                            // UnlockInfo to 12.
                            customer.Add(int.Parse(key), (int)data[key]);
                            if (UserManager.Instance.PlayerCustomerData != null) { 
                            InfoManager.Instance.UnlockInfo = int.Parse(key);
                            }
                        }
                    }
                    UserManager.Instance.PlayerCustomerData = customer;
                }
                break;

            // Placement
            case 1100:
                if (body["all"] != null)
                {
                    // The paths run in order on one tree. The first turns the floor map into an
                    // array whose entries carry floor_number. The second then walks that array
                    // into each floor's placement map and turns it into an array with
                    // placement_id. stockpile becomes an array with placement_id.
                    string placementData = ServerDataTranform(body["all"].ToString(), "floor.floor_number", 
                        "floor.floor_number.placement.placement_id", "stockpile.placement_id");
                    UserManager.Instance.PlacementData = JsonUtility.FromJson<PlayerPlacement>(placementData);
                }

                if (body["update"] != null)
                {
                    // update holds one floor key, which holds one placement key; only the first
                    // key at each level is read. For {"floor":{"2":{"placement":{"15":{...}}}}}
                    // the floor is 2, the placement is 15, and the inner object becomes the
                    // Placement with placement_id 15. The JSONObject casts throw if either level
                    // is not an object.
                    JSONNode update = body["update"]["floor"];
                    JSONObject updateObject = (JSONObject)update;
                    string floor = updateObject.GetKeys()[0].ToString();
                    update = update[floor]["placement"];
                    updateObject = (JSONObject)update;
                    string placement = updateObject.GetKeys()[0].ToString();
                    update = update[placement];
                    Placement data = JsonUtility.FromJson<Placement>(update.ToString());
                    data.placement_id = int.Parse(placement);
                    UserManager.Instance.UpdatePlacement(int.Parse(floor), int.Parse(placement), data);
                }

                // last_number is applied only when it is a JSON number.
                if (body["last_number"] != null && body["last_number"].IsNumber)
                {
                    UserManager.Instance.PlacementData.last_number = body["last_number"].AsInt;
                }

                if (body["remove"] != null)
                {
                    // Removal needs both the floor number and the placement id; UserManager finds
                    // the placement from them.
                    int floor = body["remove"]["floor"].AsInt;
                    int placementId = body["remove"]["placement_id"].AsInt;
                    UserManager.Instance.RemovePlacement(floor, placementId);
                }

                if (body["stock"] != null)
                {
                    if (body["stock"]["add"] != null)
                    {
                        // The first key of add is the stock placement id. It is added only when
                        // the stockpile has no placement with that id yet, so a repeated add does
                        // not duplicate it.
                        JSONNode update = body["stock"]["add"];
                        JSONObject updateObject = (JSONObject)update;
                        string stock = updateObject.GetKeys()[0].ToString();
                        if (UserManager.Instance.PlacementData.GetStockpilePlacementByPlacementId(int.Parse(stock)) == null)
                        {
                            update = update[stock];
                            Placement data = JsonUtility.FromJson<Placement>(update.ToString());
                            data.placement_id = int.Parse(stock);
                            UserManager.Instance.PlacementData.stockpile.Add(data);
                            Debug.Log("Stock Add : " + stock);
                        }
                    }
                    if (body["stock"]["remove"] != null)
                    {
                        // The removal id is logged and removed through UserManager. The stockpile
                        // size is logged after both steps.
                        int remove = body["stock"]["remove"].AsInt;
                        Debug.Log("Stock Remove : " + remove);
                        UserManager.Instance.RemovePlacementFromStockpile(remove);
                    }
                    Debug.Log("Stockpile Count : " + UserManager.Instance.PlacementData.stockpile.Count);
                }

                if (body["open_grid"] != null)
                {
                    // open_grid is shaped like a placement snapshot. After its floor map becomes
                    // an array, only the first floor is read, and only its open_grid is copied
                    // onto the loaded floor with the same number.
                    string openGrid = ServerDataTranform(body["open_grid"].ToString(), "floor.floor_number");
                    Debug.Log("open_grid : " + openGrid);
                    PlayerPlacement tmpPlayerPlacement = JsonUtility.FromJson<PlayerPlacement>(openGrid);
                    UserManager.Instance.PlacementData.GetPlacementByFloor(tmpPlayerPlacement.floor[0].floor_number).open_grid = tmpPlayerPlacement.floor[0].open_grid;
                }

                if (body["new_floor_image"] != null)
                {
                    // New floor and wall image ids are appended to the owned lists on the loaded
                    // placement data.
                    int image = body["new_floor_image"].AsInt;
                    UserManager.Instance.PlacementData.own_floor.Add(image);
                }

                if (body["new_wall_image"] != null)
                {
                    int image = body["new_wall_image"].AsInt;
                    UserManager.Instance.PlacementData.own_wall.Add(image);
                }

                if (body["floor_image"] != null)
                {
                    // floor_image and wall_image set the chosen image on the loaded floor with the
                    // given number.
                    int floor = body["floor_image"]["floor"].AsInt;
                    int image = body["floor_image"]["image"].AsInt;
                    UserManager.Instance.PlacementData.GetPlacementByFloor(floor).floor_image = image;
                }

                if (body["wall_image"] != null)
                {
                    int floor = body["wall_image"]["floor"].AsInt;
                    int image = body["wall_image"]["image"].AsInt;
                    UserManager.Instance.PlacementData.GetPlacementByFloor(floor).wall_image = image;
                }
                break;

            // Status
            case 1160:
                if(body["all"] != null)
                {
                    // status maps a numeric key to a list of buffs, so it is built by hand. Each
                    // key is parsed as an int, and each array element becomes a Buff through
                    // JsonUtility. The new PlayerStatus replaces the old one before the static
                    // buff event is raised.
                    JSONNode status = body["all"];
                    PlayerStatus playerStatus = new PlayerStatus();
                    playerStatus.status = new Dictionary<int, List<Buff>>();
                    playerStatus.amount = status["amount"].AsInt;
                    foreach(var node in status["status"].AsObject.GetKeys())
                    {
                        int key = int.Parse(node.ToString());
                        List<Buff> statusList = new List<Buff>();
                        foreach (var value in status["status"][node.ToString()].AsArray)
                        {
                            statusList.Add(JsonUtility.FromJson<Buff>(value.ToString()));
                        }
                        playerStatus.status.Add(key, statusList);
                    }
                    UserManager.Instance.PlayerStatusData = playerStatus;
                    StoreMainUI.UpdateBuffEvent();
                }
                break;

            // Worker
            case 1200:
                if (body["worker"] != null)
                {
                    string workerString = body["worker"].ToString();
                    // As with placements, the second path relies on the first. own_worker first
                    // becomes an array with worker_id, and each worker's drama map then becomes an
                    // array with drama_id.
                    string workerJsonString = ServerDataTranform(workerString, "own_worker.worker_id", "own_worker.worker_id.drama.drama_id");
                    UserManager.Instance.PlayerWorkerData = JsonUtility.FromJson<PlayerWorkerData>(workerJsonString);
                    Debug.Log("Worker : " + workerJsonString);
                }

                if (body["update"] != null)
                {
                    // The update data arrives without its id, so the sibling id is written into
                    // worker_id. The worker then passes through InitialManger before UserManager
                    // stores it.
                    string updateString = body["update"]["data"].ToString();
                    int workerId = body["update"]["id"].AsInt;
                    string updateJsonString = ServerDataTranform(updateString, "drama.drama_id");
                    OwnWorkerData data = JsonUtility.FromJson<OwnWorkerData>(updateJsonString);
                    data.worker_id = workerId;
                    Debug.Log("Update : " + JsonUtility.ToJson(data));
                    InitialManger.Instance.WorkerDataInit(data);
                    UserManager.Instance.UpdateWorkerData(data);
                }
                break;

            // Player Party Data
            case 1250:
                if (body["party"] != null)
                {
                    string PlayerPartyJsonString = body["party"].ToString();
                    // The party data is replaced as a whole.
                    UserManager.Instance.PlayerPartyData = JsonUtility.FromJson<PlayerPartyData>(PlayerPartyJsonString);
                }
                break;

            // Little game
            case 1300:
                if (body["all"] != null)
                {
                    string jsonString = body["all"].ToString();
                    // all replaces the whole LittleGameData. The keys after it edit fields of that
                    // object. Within one entry they apply on top of a snapshot sent with them;
                    // otherwise they need one already loaded.
                    UserManager.Instance.LittleGameData = JsonUtility.FromJson<LittleGame>(jsonString);
                }

                if (body["roulette"] != null)
                {
                    string jsonString = body["roulette"].ToString();
                    UserManager.Instance.LittleGameData.roulette = JsonUtility.FromJson<Roulette>(jsonString);
                }

                if (body["eventBox"] != null)
                {
                    // eventBox, material_box and war_info each assign a fresh list to the little
                    // game data first and then fill it through the local alias. Earlier contents
                    // are discarded.
                    List<int> itemList = UserManager.Instance.LittleGameData.buffBox = new List<int>();
                    for (int i = 0; i < body["eventBox"].AsArray.Count; i++)
                    {
                        int item = (int)body["eventBox"][i];
                        itemList.Add(item);
                    }
                }

                if (body["drama"] != null)
                {
                    string jsonString = body["drama"].ToString();
                    UserManager.Instance.LittleGameData.drama = JsonUtility.FromJson<DramaStepData>(jsonString);
                }

                if (body["drama_book"] != null)
                {
                    List<string> list = new List<string>();
                    JSONArray ja = body["drama_book"].AsArray;
                    for (int i = 0; i < ja.Count; i++)
                    {
                        // Value takes the plain string content of each element.
                        string part = ja[i].Value;
                        list.Add(part);
                    }
                    UserManager.Instance.LittleGameData.drama_book = list;
                }

                if (body["memgame"] != null)
                {
                    // Both lists are rebuilt with room for nine cards. Each receives its own
                    // MemoryCardData for every card, with identical values, and pos defaults to -1
                    // when absent. contentList keeps the server order; only rewardList is
                    // reordered below.
                    List<MemoryCardData> rewardList = UserManager.Instance.LittleGameData.memgame.reward = new List<MemoryCardData>(9);
                    List<MemoryCardData> contentList = UserManager.Instance.LittleGameData.memgame.content = new List<MemoryCardData>(9);
                    for (int i = 0; i < body["memgame"].AsArray.Count; i++)
                    {
                        JSONNode memgameNode = body["memgame"][i];
                        int type = memgameNode["type"].AsInt;
                        int num = memgameNode["num"].AsInt;
                        bool open = memgameNode["open"].AsBool;
                        int pos = -1;
                        if(memgameNode["pos"] != null)
                        {
                            pos = memgameNode["pos"].AsInt;
                        }
                        rewardList.Add(new MemoryCardData(type, num, pos, open));
                        contentList.Add(new MemoryCardData(type, num, pos, open));

                    }

                        // Reorders rewardList by each card's pos. While the card at index count
                        // has a pos of 0 or more that differs from count, Swap is called on count
                        // and that pos. count advances only when the card there has no pos or
                        // already sits at its pos. The loop ends when count reaches the end, or
                        // after Count * 4 passes (36 for nine cards), which bounds it if pos
                        // values repeat.
                        for (int i = 0, count = 0; count < rewardList.Count && i < rewardList.Count * 4; i++)
                    {
                        if(rewardList[count].pos >= 0 && count != rewardList[count].pos)
                        {
                            DStore.Utils.Swap(rewardList, count, rewardList[count].pos);
                        }else
                        {
                            count++;
                        }
                    }
                }

                if(body["memgameTimes"] != null)
                {
                    // memgameTimes edits the memory game already present on the little game data.
                    UserManager.Instance.LittleGameData.memgame.times = body["memgameTimes"].AsInt;
                }

                if(body["material_box"] != null)
                {
                    List<int> materials = UserManager.Instance.LittleGameData.material_box = new List<int>();
                    for (int i = 0; i < body["material_box"].AsArray.Count; i++)
                    {
                        int material = body["material_box"][i].AsInt;
                        materials.Add(material);
                    }
                }

                if (body["slot"] != null)
                {
                    SlotData slotData = new SlotData();
                    // The slot result is rebuilt from its four fields: a reward, two numbers and
                    // the operation string between them.
                    slotData.reward = body["slot"]["reward"].AsInt;
                    slotData.number1 = body["slot"]["number1"].AsInt;
                    slotData.operation = (string)body["slot"]["operation"];
                    slotData.number2 = body["slot"]["number2"].AsInt;
                    UserManager.Instance.LittleGameData.slot = slotData;
                }

                if (body["war_info"] != null)
                {
                    List<Opponent> opponentList = UserManager.Instance.LittleGameData.opponents = new List<Opponent>();
                    JSONArray ja = body["war_info"].AsArray;
                    for (int i = 0; i < ja.Count; i++)
                    {
                        Opponent op = JsonUtility.FromJson<Opponent>(ja[i].ToString());
                        opponentList.Add(op);
                    }
                }

                if (body["war_result"] != null)
                {
                    // Only the win flag of war_result is kept.
                    UserManager.Instance.LittleGameData.warWin = body["war_result"]["win"].AsBool;
                }

                if (body["warrank"] != null)
                {
                    // The war rank is deserialized whole; the following line only logs it.
                    UserManager.Instance.PlayerWarRankData = JsonUtility.FromJson<PlayerWarRankData>(body["warrank"].ToString());
                    Debug.Log("Warrank : " + (string)body["warrank"]);
                }

                if(body["bingo"] != null)
                {
                    // number is an object keyed by cell index. Each key stays a string index with
                    // its num and get flag, and the list is rebuilt from scratch.
                    if (body["bingo"]["number"] != null)
                    {
                        JSONNode bingoNumber = body["bingo"]["number"];
                        List<BingoData> bingoList = UserManager.Instance.LittleGameData.bingo.arrayData = new List<BingoData>();
                        ArrayList arr = bingoNumber.AsObject.GetKeys();
                        for (int i = 0; i < arr.Count; i++)
                        {
                            BingoData bingoData = new BingoData();
                            bingoData.index = arr[i].ToString();
                            bingoData.num = bingoNumber[bingoData.index]["num"].AsInt;
                            bingoData.get = bingoNumber[bingoData.index]["get"].AsBool;
                            bingoList.Add(bingoData);
                        }
                    }

                    if (body["bingo"]["update"] != null)
                    {
                        // The bingo update time is parsed and stored on the bingo data.
                        DateTime dates = UserManager.Instance.LittleGameData.bingo.bingo_update = DStore.Date.ParseDateTime((string)body["bingo"]["update"]);
                    }

                    // reward must be an array, and element 10 is special. It holds a nested reward
                    // list and one get flag, and that flag is applied to every item in
                    // collectRewardList. Every other element is one item in rewardList. With 12
                    // elements, 11 go to rewardList and element 10's entries go to
                    // collectRewardList.
                    if (body["bingo"]["reward"] != null && body["bingo"]["reward"].IsArray)
                    {
                        JSONNode bingoReward = body["bingo"]["reward"];
                        List<Item> rewardList = UserManager.Instance.LittleGameData.bingo.bingo_reward = new List<Item>();
                        List<Item> collectRewardList = UserManager.Instance.LittleGameData.bingo.bingo_collect_reward = new List<Item>();
                        for(int i = 0; i < bingoReward.AsArray.Count; i++)
                        {
                            if(i == 10)
                            {
                                bool get = bingoReward[i]["get"].AsBool;
                                for (int j = 0; j < bingoReward[i]["reward"].AsArray.Count; j++)
                                {
                                    int type = bingoReward[i]["reward"][j]["type"].AsInt;
                                    int amount = bingoReward[i]["reward"][j]["num"].AsInt;
                                    collectRewardList.Add(new Item(type, amount, get));
                                }
                            }else
                            {
                                int type = bingoReward[i]["type"].AsInt;
                                int amount = bingoReward[i]["num"].AsInt;
                                bool get = bingoReward[i]["get"].AsBool;
                                rewardList.Add(new Item(type, amount, get));
                            }
                        }
                    }
                }
                break;

            // Ranking
            case 1310:
                if (body["rank"] != null)
                {
                    JSONObject json = body["rank"].AsObject;
                    // The rank object is forwarded unchanged to SocialManager.
                    SocialManager.Instance.UpdateWarRankList(json);
                }
                break;

            // Player Social Data
            case 1400:
                if (body["all"] != null)
                {
                    string jsonString = body["all"].ToString();
                    // bind.reward_get and need arrive keyed by id. They become arrays carrying
                    // reward_id and id before deserializing.
                    PlayerSocialData playerSocialData = JsonUtility.FromJson<PlayerSocialData>(ServerDataTranform(jsonString, "bind.reward_get.reward_id", "need.id"));
                    UserManager.Instance.PlayerSocialData = playerSocialData;
                }

                if (body["need"] != null)
                {
                    // Transforms the whole body rather than body.need, so need sits at the top
                    // level where PlayerSocialData expects it. From that temporary object, only
                    // need is copied onto the stored social data.
                    PlayerSocialData tmpPlayerSocialData = JsonUtility.FromJson<PlayerSocialData>(ServerDataTranform(body.ToString(), "need.id"));
                    UserManager.Instance.PlayerSocialData.need = tmpPlayerSocialData.need;
                }

                if (body["list"] != null)
                {
                    // PlayerList is replaced by the _id of each entry, in server order.
                    List<string> list = new List<string>();
                    List<string> idList = new List<string>();
                    JSONArray ja = body["list"].AsArray;
                    for (int i = 0; i < ja.Count; i++)
                    {
                        list.Add((string)ja[i]["_id"]);
                        if(ja[i]["name"] != null)
                        {
                            idList.Add((string)ja[i]["name"]);
                        }else
                        {
                            idList.Add((string)ja[i]["_id"]);
                        }
                    }
                    UserManager.Instance.PlayerList = list;
                }

                if(body["add"] != null)
                {
                    // add creates PlayerList when none exists yet, then appends the id.
                    if(UserManager.Instance.PlayerList == null)
                    {
                        UserManager.Instance.PlayerList = new List<string>();
                    }
                    UserManager.Instance.PlayerList.Add((string)body["add"]);
                }

                if (body["bindToken"] != null)
                {
                    UserManager.Instance.PlayerSocialData.bind.token = (string)body["bindToken"];
                }

                // follow_today is deduplicated while keeping first-occurrence order, so
                // ["a","b","a"] becomes ["a","b"]. The result replaces the stored list.
                if (body["follow_today"] != null) {
                    JSONArray followList = body["follow_today"].AsArray;
                    List<string> dateFollow = new List<string>();
                    for (int i = 0; i < followList.Count; i++)
                    {
                        if(dateFollow.IndexOf((string)followList[i]) < 0)
                        {
                            dateFollow.Add((string)followList[i]);
                        }
                    }
                    UserManager.Instance.PlayerSocialData.follow.today = dateFollow;
                }

                if (body["friend"] != null)
                {
                    // friend, gift and bind each replace their part of the stored social data.
                    // bind first reshapes reward_get into an array with reward_id.
                    UserManager.Instance.PlayerSocialData.friend = JsonUtility.FromJson<SocialFriendData>(body["friend"].ToString());
                }

                if (body["gift"] != null)
                {
                    UserManager.Instance.PlayerSocialData.gift = JsonUtility.FromJson<SocialGiftData>(body["gift"].ToString());
                }

                if (body["bind"] != null)
                {
                    UserManager.Instance.PlayerSocialData.bind = JsonUtility.FromJson<SocialBindData>(ServerDataTranform(body["bind"].ToString(), "reward_get.reward_id"));
                }

                if (body["players"] != null)
                {
                    // players is a page of player records of one type. Each record becomes a
                    // PlayerBasicData, and for type 301 every listed id is also reported to
                    // SocialManager as followed. The optional dis, date and follow_today arrays
                    // then add to those records by id before they are handed on.
                    int type = body["players"]["type"].AsInt;
                    JSONArray players = body["players"]["list"].AsArray;
                    List<PlayerBasicData> pd = new List<PlayerBasicData>();
                    for (int i = 0; i < players.Count; i++)
                    {
                        var node = players[i];
                        PlayerBasicData playerData = JsonUtility.FromJson<PlayerBasicData>(node.ToString());
                        pd.Add(playerData);
                        if (type == 301)
                        {
                            SocialManager.Instance.Follow = playerData._id;
                        }
                    }

                    if (body["players"]["dis"] != null)
                    {
                        // Each distance entry is matched to a record by _id, and each date entry
                        // by its to field. The result of Find is used directly, so the id must
                        // belong to this page.
                        JSONArray dis = body["players"]["dis"].AsArray;
                        for (int i = 0; i < dis.Count; i++)
                        {
                            var node = dis[i];
                            float d = node["dis"].AsFloat;
                            var id = node["_id"];
                            pd.Find(p => p._id == id).distance = d;
                        }
                    }

                    if (body["players"]["date"] != null)
                    {
                        JSONArray dates = body["players"]["date"].AsArray;
                        for (int i = 0; i < dates.Count; i++)
                        {
                            var node = dates[i];
                            var date = node["date"];
                            var id = node["to"];
                            pd.Find(p => p._id == id).date = DStore.Date.ParseDateTime((string)date);
                        }
                    }

                    if (body["players"]["follow_today"] != null)
                    {
                        JSONArray dates = body["players"]["follow_today"].AsArray;
                        List<string> dateFollow = new List<string>();
                        for (int i = 0; i < dates.Count; i++)
                        {
                            if (dateFollow.IndexOf((string)dates[i]) < 0)
                            {
                                dateFollow.Add((string)dates[i]);
                            }
                        }
                        UserManager.Instance.PlayerSocialData.follow.today = dateFollow;
                    }

                    // Types 101 and 601 ask SocialManager to refresh the street list; other types
                    // are passed with refresh false.
                    bool refresh = type == 101 || type == 601;
                    SocialManager.Instance.AddStreetData(type, pd, refresh);
                }

                if (body["unfollow"] != null)
                {
                    // unfollow, follow, thumbup and thumbback each carry one player id and assign
                    // it to the SocialManager property of the same meaning.
                    string id = (string)body["unfollow"];
                    SocialManager.Instance.Unfollow = id;
                }

                if (body["follow"] != null)
                {
                    string id = (string)body["follow"];
                    SocialManager.Instance.Follow = id;
                }

                if (body["thumbup"] != null)
                {
                    string id = (string)body["thumbup"];
                    SocialManager.Instance.ThumbUp = id;
                }

                if (body["thumbback"] != null)
                {
                    string id = (string)body["thumbback"];
                    SocialManager.Instance.ThumbBack = id;
                }

                if (body["send"] != null)
                {
                    // add appends an id only if send does not already contain it. all replaces the
                    // whole list. update reads a partial PlayerSocialData and copies just its send
                    // time, social experience and social level.
                    if(body["send"]["add"] != null)
                    {
                        string newSend = (string)body["send"]["add"];
                        if(UserManager.Instance.PlayerSocialData.send.IndexOf(newSend) < 0)
                        {
                            UserManager.Instance.PlayerSocialData.send.Add(newSend);
                        }
                    }
                    if (body["send"]["all"] != null)
                    {
                        JSONArray sendArray = body["send"]["all"].AsArray;
                        List<string> sendStringList = new List<string>();
                        for (int i = 0; i < sendArray.Count; i++)
                        {
                            sendStringList.Add((string)sendArray[i]);
                        }
                        UserManager.Instance.PlayerSocialData.send = sendStringList;
                    }
                    if (body["send"]["update"] != null)
                    {
                        PlayerSocialData sendData = JsonUtility.FromJson<PlayerSocialData>(body["send"]["update"].ToString());
                        UserManager.Instance.PlayerSocialData.SendUpdate = sendData.SendUpdate;
                        UserManager.Instance.PlayerSocialData.socialExp = sendData.socialExp;
                        UserManager.Instance.PlayerSocialData.socialLevel = sendData.socialLevel;
                    }
                }

                if (body["gpsData"] != null)
                {
                    // GPS data replaces the stored value on the social data.
                    GpsData data = JsonUtility.FromJson<GpsData>(body["gpsData"].ToString());
                    UserManager.Instance.PlayerSocialData.gps_data = data;
                }
                break;

            // Player Friend Shop Data
            case 1405:
                if (body["all"] != null)
                {
                    // The friend shop map becomes an array carrying id before deserializing. Tag
                    // 1420 reshapes friendShop the same way for a friend.
                    string jsonString = ServerDataTranform(body["all"].ToString(), "shop.id");
                    PlayerFriendShopData PlayerFriendShopData = JsonUtility.FromJson<PlayerFriendShopData>(jsonString);
                    UserManager.Instance.PlayerFriendShopData = PlayerFriendShopData;
                }
                break;

            // Invite
            case 1410:
                if (body["list"] != null)
                {
                    // Each invite is deserialized and added. remove passes the raw JSON node to
                    // RemoveInvite.
                    var list = body["list"].AsArray;
                    for (int i = 0; i < list.Count; i++)
                    {

                        var node = list[i];
                        InviteData inviteData = JsonUtility.FromJson<InviteData>(node.ToString());
                        UserManager.Instance.AddInvite(inviteData);
                    }
                }

                if (body["remove"] != null)
                {
                    var node = body["remove"];
                    UserManager.Instance.RemoveInvite(node);
                }

                if (body["add"] != null)
                {
                    // add and invite are both booleans. add shows a success message only when
                    // true, while invite always shows a box, accept or reject depending on its
                    // value.
                    if (body["add"].AsBool)
                    {
                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("invite_success"));
                        UIManager.Instance.PopUpMessage();
                    }
                }

                if (body["invite"] != null)
                {
                    if (body["invite"].AsBool)
                    {
                        UIManager.Instance.PushCommonBoxWithConsts("info", "accept_invite");
                    }
                    else {
                        UIManager.Instance.PushCommonBoxWithConsts("info", "reject_invite");
                    }
                }
                break;

            // BuyGiftData
            case 1415:
                if (body["buyGift"] != null)
                {
                    // The purchase-gift record is deserialized and merged through UserManager.
                    var buyGiftObj = JsonUtility.FromJson<BuyGiftData>(body["buyGift"].ToString());
                    UserManager.Instance.UpdateBuyGiftData(buyGiftObj);
                }
                break;

            // Friend
            case 1420:
                if (body["friend"] != null)
                {
                    // The friend's appearance arrange_save map and social need map become arrays
                    // carrying arrange_number and id.
                    string jsonString = ServerDataTranform(body["friend"].ToString(),"appearance.arrange_save.arrange_number", "social.need.id");
                    FriendData friend = JsonUtility.FromJson<FriendData>(jsonString);
                    Debug.Log("friend : " + JsonUtility.ToJson(friend));

                    SocialManager.Instance.AddFriend(friend);
                }

                if (body["placement"] != null)
                {
                    // Friend placements use only the four-part path, which turns each floor's
                    // placement map into an array with placement_id. The result passes through
                    // InitialManger, and the object it returns is the one sent to SocialManager.
                    string jsonString = ServerDataTranform(body["placement"].ToString(), "floor.floor_number.placement.placement_id");
                    PlayerPlacement placement = JsonUtility.FromJson<PlayerPlacement>(jsonString);
                    placement = InitialManger.Instance.PlayerPlacementDataInit(placement);
                    SocialManager.Instance.UpdateFriendPlacement(placement);
                }

                if (body["party"] != null)
                {
                    PlayerPartyData party = JsonUtility.FromJson<PlayerPartyData>(body["party"].ToString());
                    SocialManager.Instance.UpdateFriendParty(party);
                }

                if (body["customer"] != null)
                {
                    // The friend's customer map is rebuilt into a new dictionary keyed by integer
                    // customer id. It is sent with the friend's _id from the same block.
                    JSONNode customer = body["customer"];
                    string id = (string)body["customer"]["_id"];
                    var data = customer["customer"].AsObject;
                    Dictionary<int, int> customerDict = new Dictionary<int, int>();
                    var keys = data.AsObject.GetKeys();
                    for (int i = 0; i < keys.Count; i++)
                    {
                        string key = keys[i].ToString();
                        if (customerDict.ContainsKey(int.Parse(key)))
                        {
                            customerDict[int.Parse(key)] = (int)data[key];
                        }
                        else
                        {
                            customerDict.Add(int.Parse(key), (int)data[key]);
                        }
                    }
                    SocialManager.Instance.UpdateFriendCustomer(id, customerDict);
                }

                if (body["appearance"] != null)
                {
                    string jsonString = ServerDataTranform(body["appearance"].ToString(), "arrange_save.arrange_number");
                    Debug.Log(jsonString);
                    PlayerAppearanceData appearance = JsonUtility.FromJson<PlayerAppearanceData>(jsonString);
                    SocialManager.Instance.UpdateFriendAppearance(appearance);
                }

                if (body["visits"] != null)
                {
                    string id = (string)body["visits"]["_id"];
                    int thumbsUp = body["visits"]["thumbs_up"].AsInt;
                    int visits = body["visits"]["visits"].AsInt;
                    SocialManager.Instance.UpdateFriendVisit(id, thumbsUp, visits);
                }

                if (body["friendShop"] != null)
                {
                    string jsonString = ServerDataTranform(body["friendShop"].ToString(), "shop.id");
                    PlayerFriendShopData PlayerFriendShopData = JsonUtility.FromJson<PlayerFriendShopData>(jsonString);
                    SocialManager.Instance.UpdateFriendFriendShop(PlayerFriendShopData);
                }

                if (body["labels"] != null)
                {
                    // All labels are filed under the to id of the first label. An empty array
                    // sends nothing. select_labels follows the same rule through
                    // UpdateFriendMyLabels.
                    JSONArray ja = body["labels"].AsArray;
                    List<PersonalityTagData> ptd = new List<PersonalityTagData>();
                    for (int i = 0; i < ja.Count; i++)
                    {
                        ptd.Add(JsonUtility.FromJson<PersonalityTagData>(ja[i].ToString()));
                    }

                    if (ptd.Count > 0)
                    {
                        SocialManager.Instance.UpdateFriendLabels(ptd[0].to, ptd);
                    }
                }

                if (body["select_labels"] != null)
                {
                    JSONArray ja = body["select_labels"].AsArray;
                    List<PersonalityTagData> ptd = new List<PersonalityTagData>();
                    for (int i = 0; i < ja.Count; i++)
                    {
                        ptd.Add(JsonUtility.FromJson<PersonalityTagData>(ja[i].ToString()));
                    }

                    if (ptd.Count > 0)
                    {
                        SocialManager.Instance.UpdateFriendMyLabels(ptd[0].to, ptd);
                    }
                }

                if(body["account"] != null)
                {
                    // account and the top-level _id are converted to strings for the emptiness
                    // check. The pair is added only when both are non-empty.
                    JSONNode account = body["account"];
                    JSONNode id = body["_id"];
                    if(!string.IsNullOrEmpty(account) && !string.IsNullOrEmpty(id))
                    {
                        SocialManager.Instance.AddAccount(account, id);
                    }
                }
                break;

            // Enemy
            case 1430:
                if (body["enemy"] != null)
                {
                    // An enemy's appearance map is reshaped like a friend's before SocialManager
                    // receives it.
                    string jsonString = ServerDataTranform(body["enemy"].ToString(), "appearance.arrange_save.arrange_number");
                    EnemyData enemy = JsonUtility.FromJson<EnemyData>(jsonString);
                    SocialManager.Instance.AddEnemy(enemy);
                }
                break;

            // Fansbook
            case 1440:
                if (body["list"] != null)
                {
                    var list = body["list"].AsArray;
                    // The IsArray test in the loop condition stops the loop at once when list is
                    // not an array.
                    for (int i = 0; body["list"].IsArray && i < list.Count; i++)
                    {
                        var node = list[i];
                        FansbookData fansbook = JsonUtility.FromJson<FansbookData>(node.ToString());
                        UserManager.Instance.AddFansbook(fansbook);
                    }
                }

                if (body["update"] != null)
                {
                    var node = body["update"];
                    FansbookData fansbook = JsonUtility.FromJson<FansbookData>(node.ToString());
                    UserManager.Instance.AddFansbook(fansbook);
                }

                if(body["openDate"] != null)
                {
                    var node = body["openDate"];
                    // openDate is parsed into the fansbook open time on UserManager.
                    UserManager.Instance.fansbookOpenDate = DStore.Date.ParseDateTime((string)node);
                }
                break;

            // Personality
            case 1450:
                if (body["all"] != null)
                {
                    string jsonString = body["all"].ToString();
                    // all replaces the personality data. city then edits that object, so it needs
                    // data already loaded.
                    UserManager.Instance.PlayerPersonalityData = JsonUtility.FromJson<PlayerPersonalityData>(jsonString);
                }

                if (body["labels"] != null)
                {
                    JSONArray ja = body["labels"].AsArray;
                    List<PersonalityTagData> ti = new List<PersonalityTagData>();
                    for (int i = 0; i < ja.Count; i++)
                    {
                        ti.Add(JsonUtility.FromJson<PersonalityTagData>(ja[i].ToString()));
                    }
                    UserManager.Instance.PlayerLabelData = ti;
                }

                if (body["city"] != null)
                {
                    UserManager.Instance.PlayerPersonalityData.city = (string)body["city"];
                }
                break;

            // Appearance
            case 1500:
                if (body["appearance"] != null)
                {
                    // arrange_save and own_appearance arrive keyed and become arrays carrying
                    // arrange_number and arrangement_id.
                    string appearanceString = ServerDataTranform(body["appearance"].ToString(), "arrange_save.arrange_number", "own_appearance.arrangement_id");
                    UserManager.Instance.PlayerAppearanceData = JsonUtility.FromJson<PlayerAppearanceData>(appearanceString);
                }

                if (body["update"] != null)
                {
                    // update edits only the thumbs-up and visit counts of the loaded appearance.
                    UserManager.Instance.PlayerAppearanceData.thumbs_up = body["update"]["thumbs_up"].AsInt;
                    UserManager.Instance.PlayerAppearanceData.visits = body["update"]["visits"].AsInt;
                }

                if (body["new"] != null)
                {
                    for (int i = 0; i < body["new"].AsArray.Count; i++)
                    {
                        var node = body["new"][i];
                        // Each new appearance arrives as an index and data pair. The index becomes
                        // arrangement_id before it is added.
                        int index = node["index"].AsInt;
                        OwnAppearance data = JsonUtility.FromJson<OwnAppearance>(node["data"].ToString());
                        data.arrangement_id = index;
                        UserManager.Instance.AddOwnAppearanceData(data);
                    }
                }
                break;

            // Discount Data
            case 1600:
                if (body["all"] != null)
                {
                    JSONNode bodyDiscounts = body["all"];
                    // Entries are read by position from all. Each discount is stored under its id,
                    // and a discount with an existing id replaces the old one.
                    for (int i = 0; i < bodyDiscounts.Count; i++)
                    {
                        var node = bodyDiscounts[i];
                        DiscountData discountData = JsonUtility.FromJson<DiscountData>(node.ToString());
                        if (!UserManager.Instance.PlayerDiscountData.ContainsKey(discountData.id))
                        {
                            UserManager.Instance.PlayerDiscountData.Add(discountData.id, discountData);
                        }
                        else
                        {
                            UserManager.Instance.PlayerDiscountData[discountData.id] = discountData;
                        }
                        DateTime now = DNetworkManager.Now;
                        bool inPeriod = DStore.Date.CheckInPeriod(now, discountData);
                    }
                }
                break;

            case 1610:
                if (body["all"] != null)
                {
                    // pool and insurance arrive keyed by gacha id and become arrays carrying
                    // gacha_id.
                    string gachaPoolString = ServerDataTranform(body["all"].ToString(), "pool.gacha_id", "insurance.gacha_id");
                    Debug.Log("Gacha Pool : " + gachaPoolString);
                    UserManager.Instance.PlayerGachaPool = JsonUtility.FromJson<PlayerGachaPoolData>(gachaPoolString);
                }

                if (body["update"] != null)
                {
                    // update and insurance each carry an index beside their data. The index is
                    // written into gacha_id before the matching UserManager update.
                    PoolContentData data = JsonUtility.FromJson<PoolContentData>(body["update"]["data"].ToString());
                    int index = body["update"]["index"].AsInt;
                    data.gacha_id = index;
                    UserManager.Instance.UpdateGachaPool(data);
                }

                if (body["insurance"] != null)
                {
                    GachaInsuranceData data = JsonUtility.FromJson<GachaInsuranceData>(body["insurance"]["data"].ToString());
                    int index = body["insurance"]["index"].AsInt;
                    data.gacha_id = index;
                    UserManager.Instance.UpdateGachaInsurance(data);
                }

                if(body["novice_times"] != null)
                {
                    // novice_times and novice edit the gacha pool already loaded.
                    UserManager.Instance.PlayerGachaPool.novice_times = (int)body["novice_times"];
                }

                if(body["novice"] != null)
                {
                    UserManager.Instance.PlayerGachaPool.novice = (bool)body["novice"];
                }
                break;

            // Record Data
            case 1700:
                if (body["social"] != null)
                {
                    // Social and gacha records are each collected in server order and passed as
                    // one batch with their record type.
                    JSONArray ja = body["social"].AsArray;
                    List<RecordData> record = new List<RecordData>();
                    for (int i = 0; i < ja.Count; i++)
                    {
                        var node = ja[i];
                        RecordData recordData = JsonUtility.FromJson<RecordData>(node.ToString());
                        record.Add(recordData);
                    }
                    UserManager.Instance.AddRecrod(RecordData.RecordType.SOCIAL, record);
                }

                if (body["gacha"] != null)
                {
                    JSONArray ja = body["gacha"].AsArray;
                    List<RecordData> record = new List<RecordData>();
                    for (int i = 0; i < ja.Count; i++)
                    {
                        var node = ja[i];
                        RecordData recordData = JsonUtility.FromJson<RecordData>(node.ToString());
                        record.Add(recordData);
                    }
                    UserManager.Instance.AddRecrod(RecordData.RecordType.GACHA, record);
                }
                break;

            case 1710:
                if (body["all"] != null)
                {
                    if (body["all"]["action"] != null)
                    {
                        // Keys of action are action types written as strings. A numeric key
                        // updates the state count; any other key is logged as a warning and
                        // skipped. {"5": 3} calls UpdateState(5, 3).
                        JSONObject all = body["all"]["action"].AsObject;
                        ArrayList actionkeys = all.GetKeys();
                        for (int i = 0; i < actionkeys.Count; i++)
                        {
                            string key = actionkeys[i].ToString();
                            int keyInt = 0;
                            if (int.TryParse(key, out keyInt))
                            {
                                int value = all[key].AsInt;
                                UserManager.Instance.UpdateState(keyInt, value);
                            }
                            else
                            {
                                Debug.LogWarning("Action Key : " + key);
                            }
                        }
                    }
                }

                if(body["update"] != null)
                {
                    // update is an array of actionType and times objects, and it follows the same
                    // numeric-key rule as all.
                    JSONArray upd = body["update"].AsArray;
                    for(int i=0; i<upd.Count; i++)
                    {
                        var node = upd[i];
                        string key = (string)node["actionType"];
                        int keyInt = 0;
                        int value = (int)node["times"];
                        if (int.TryParse(key, out keyInt))
                        {
                            UserManager.Instance.UpdateState(keyInt, value);
                        }
                        else
                        {
                            Debug.LogWarning("Action Key : " + key);
                        }
                    }
                }
                break;

            case 1720:
                if(body["all"] != null)
                {
                    // The novice, level, drama and activity maps become arrays carrying id; next
                    // becomes an array carrying quest_id.
                    string questString = ServerDataTranform(body["all"].ToString(), "novice.id", "level.id", "drama.id", "activity.id", "next.quest_id");
                    Debug.Log("Quest : " + questString);
                    UserManager.Instance.PlayerQuestData = JsonUtility.FromJson<PlayerQuestData>(questString);

                }

                if(body["update"] != null)
                {
                    // The quest data arrives without its id. The sibling id is written in, and the
                    // type string tells UpdateQuest which group to update.
                    QuestData questdata = JsonUtility.FromJson<QuestData>(body["update"]["data"].ToString());
                    string type = (string)body["update"]["type"];
                    int id = (int)body["update"]["id"];
                    questdata.id = id;
                    UserManager.Instance.UpdateQuest(type, questdata);
                }

                if(body["dailyUpdate"] != null)
                {
                    UserManager.Instance.PlayerQuestData.DailyUpdate = DStore.Date.ParseDateTime((string)body["dailyUpdate"]);
                }

                if(body["materialUpdate"] != null)
                {
                    UserManager.Instance.PlayerQuestData.MaterialUpdate = DStore.Date.ParseDateTime((string)body["materialUpdate"]);
                }

                if(body["daily"] != null)
                {
                    // daily and material are full replacements. The dictionary is cleared, and
                    // each quest gets its array position as id, so three daily quests get ids 0, 1
                    // and 2.
                    UserManager.Instance.PlayerQuestData.dailyDict.Clear();
                    var dailyArr = body["daily"].AsArray;
                    for(int i=0; i<dailyArr.Count; i++)
                    {
                        var node = dailyArr[i];
                        QuestData questdata = JsonUtility.FromJson<QuestData>(node.ToString());
                        questdata.id = i;
                        UserManager.Instance.UpdateQuest("daily", questdata);
                    }
                }

                if (body["material"] != null)
                {
                    UserManager.Instance.PlayerQuestData.materialDict.Clear();
                    var materialArr = body["material"].AsArray;
                    for (int i = 0; i < materialArr.Count; i++)
                    {
                        var node = materialArr[i];
                        QuestData questdata = JsonUtility.FromJson<QuestData>(node.ToString());
                        questdata.id = i;
                        UserManager.Instance.UpdateQuest("material", questdata);
                    }
                }
                break;
            
            // Chat
            case 2000:
                if(body["update"] != null)
                {
                    var node = body["update"];
                    ChatData data = JsonUtility.FromJson<ChatData>(node.ToString());
                    // A single message is handed to MessageManager with the flag set to true.
                    MessageManager.Instance.NewMessage(data, true);
                }

                if(body["broadcast"] != null)
                {
                    var node = body["broadcast"];
                    // A broadcast is read as BroadcastData but goes through the same NewMessage
                    // call as an ordinary message.
                    ChatData data = JsonUtility.FromJson<BroadcastData>(node.ToString());
                    MessageManager.Instance.NewMessage(data, true);
                }

                if(body["updateList"] != null)
                {
                    var node = body["updateList"].AsArray;
                    List<ChatData> data = new List<ChatData>();
                    for(int i=0; i<node.Count; i++)
                    {
                        ChatData chatData = JsonUtility.FromJson<ChatData>(node[i].ToString());
                        data.Add(chatData);
                    }
                    //先做排序 然後添加進去
                    data.Sort((a, b) => b.UpdateDate.CompareTo(a.UpdateDate));
                    // The comparison puts b before a, so the batch reaches MessageManager with the
                    // newest UpdateDate first.
                    MessageManager.Instance.NewMessages(data, true);
                }

                if(body["voice"] != null)
                {
                    var node = body["voice"];
                    string source = (string)node["_id"];
                    string inputString = (string)node["data"];
                    // The voice data is a string holding nested arrays. The replacements turn
                    // [[1,2],[3,4]] into 1,2;3,4, which splits into the entries 1,2 and 3,4. freq
                    // is passed as the sampling frequency and msg as the length.
                    inputString = inputString.Replace("],[", ";").Replace("[[", string.Empty).Replace("]]", string.Empty);
                    List<string> dataList = new List<string>(inputString.Split(';'));
                    int samplingFreq = node["freq"].AsInt;
                    float length = node["msg"].AsFloat;
                    VoiceData data = new VoiceData(source, dataList, samplingFreq, length);
                    MessageManager.Instance.Voice(data);
                }

                if(body["chatInfo"] != null)
                {
                    Debug.Log("chatInfo : " + body["chatInfo"].ToString());
                    JSONArray ja = body["chatInfo"].AsArray;
                    // chatInfo replaces the whole dictionary, keyed by _id. A repeated _id makes
                    // Add throw, and the rest of this entry is then dropped.
                    Dictionary<string, ChatInfoData> chatInfoDict = new Dictionary<string, ChatInfoData>();
                    for (int i = 0; i < ja.Count; i++)
                    {
                        ChatInfoData chatInfo = JsonUtility.FromJson<ChatInfoData>(ja[i].ToString());
                        chatInfoDict.Add(chatInfo._id, chatInfo);
                    }
                    UserManager.Instance.ChatInfo = chatInfoDict;
                }

                if(body["over"] != null)
                {
                    var node = body["over"];
                    string from = (string)node["from"];
                    string to = (string)node["to"];
                    // over passes the sender and receiver ids of a finished exchange to
                    // MessageManager.
                    MessageManager.Instance.GetOver(from , to);
                }

                if(body["block"] != null)
                {
                    var node = body["block"];
                    string fromId = (string)node["from"];
                    // s is the block state passed with the sender id.
                    bool action = node["s"].AsBool;
                    UserManager.Instance.Block(fromId, action);
                }

                if(body["channel"] != null)
                {
                    JSONArray ja = body["channel"].AsArray;
                    for(int i=0; i<ja.Count; i++)
                    {
                        ChannelData cd = JsonUtility.FromJson<ChannelData>(ja[i].ToString());
                        // Each channel is deserialized and applied separately through
                        // SocialManager.
                        SocialManager.Instance.UpdateChannel(cd);
                    }
                }
                break;

            default:
                // An unknown tag is only logged, and the method returns false.
                Debug.LogWarning("Unknown Response Tag : " + jsonNode["tag"].AsInt);
                break;
        }
        return isRevenueChange;
    }

    /// <summary>
    /// Reshapes keyed maps inside a JSON string into arrays. Each key is a dotted path such as
    /// own_material.material_id: the map at the first part becomes an array, and each entry gets
    /// its old map key written under the last part. Paths are applied in order to the same tree, so
    /// a later path can walk into arrays built by an earlier one. A failing path is logged and
    /// skipped, and the reshaped tree is returned as JSON text.
    /// </summary>
    public static String ServerDataTranform(String jsonString, params String[] keys)
    {
        JSONNode originalData = JSON.Parse(jsonString);
        foreach (String key in keys)
        {
            try
            {
                String[] keyArray = key.Split('.');
                List<String> keyList = new List<String>();
                foreach (String k in keyArray)
                {
                    keyList.Add(k);
                }
                // layerCount starts at the path length, and KeyAnalysis lowers it by one at each
                // step down. The whole split path is passed along too, because the recursion
                // checks child names against every part of it. A null result leaves originalData
                // pointing at the same root.
                originalData = KeyAnalysis(originalData, keyList, keyList.Count, keyList[0]) ?? originalData;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        return originalData.ToString();
    }

    /// <summary>
    /// Names the SimpleJSON type of a node for the empty-key warning. It tests array, boolean,
    /// null, number, object and string in that order, and returns Error when none fits.
    /// </summary>
    private static String GetType(JSONNode node)
    {
        if (node.IsArray)
            return "Array";
        if (node.IsBoolean)
            return "Boolean";
        if (node.IsNull)
            return "Null";
        if (node.IsNumber)
            return "Number";
        if (node.IsObject)
            return "Object";
        if (node.IsString)
            return "String";
        return "Error";
    }

    /// <summary>
    /// Index-based twin of the string overload, used when the path steps into an element of an
    /// array. It follows a named child, converts a map, or applies KeyToValue by the same
    /// layerCount rules. In the map-to-array case it also writes each child's key back under key1
    /// before collecting it. With fewer than two parts left it logs an error and returns null.
    /// </summary>
    private static JSONNode KeyAnalysis(JSONNode originalData, List<String> keyList, int layerCount, int middleKey)
    {
        int key1 = middleKey;
        JSONNode originalData1 = originalData;
        // A nested array with more than two parts left is walked element by element. The returned
        // node is assigned back after each element.
        if (originalData1[key1].IsArray && layerCount > 2)
        {
            Debug.Log(originalData1[key1][0]);
            for (int i = 0; i < originalData1[key1].AsArray.Count; i++)
            {
                JSONNode jsonChild = KeyAnalysis(originalData1[key1], keyList, layerCount - 1, i);
                originalData1[key1] = jsonChild;
            }
            return originalData1;
        }
        else
        {
            ArrayList jsonKeys = originalData1[key1].AsObject.GetKeys();
            foreach (object k in jsonKeys)
            {
                if (keyList.Contains(k.ToString()))
                {
                    JSONNode jsonChild = KeyAnalysis(originalData1[key1], keyList, layerCount - 1, k.ToString());
                    originalData1[key1] = jsonChild;
                    return originalData1;
                }
            }
            if (layerCount > 2)
            {
                JSONArray jsonArray = new JSONArray();
                foreach (object k in jsonKeys)
                {
                    JSONNode jsonChild = KeyAnalysis(originalData1[key1], keyList, layerCount - 1, k.ToString());
                    jsonChild[k.ToString()][key1] = k.ToString();
                    jsonArray.Add(jsonChild[k.ToString()]);
                }
                originalData1.Remove(key1);
                originalData1[key1] = jsonArray;
                return originalData1;
            }
            else if (layerCount == 2)
            {
                String key = keyList[keyList.Count - 1];
                JSONArray jsonArray = KeyToValue(originalData1[key1], jsonKeys, key);
                originalData1.Remove(key1);
                originalData1[key1] = jsonArray;
                return originalData1;
            }
        }
        Debug.LogError("ServerDataTranform Error in KeyAnalysis!! passing layerCount: " + layerCount);
        return null;
    }

    /// <summary>
    /// Works on the child of originalData named middleKey. It edits that child in place and returns
    /// originalData, or returns null when the step cannot be taken. layerCount counts the path
    /// parts still to handle, including this one. For own_material.material_id it starts at 2, so a
    /// map like {"3":{...},"7":{...}} under own_material becomes an array of those two entries with
    /// material_id 3 and 7.
    /// </summary>
    private static JSONNode KeyAnalysis(JSONNode originalData, List<String> keyList, int layerCount, String middleKey)
    {
        String key1 = middleKey;
        JSONNode originalData1 = originalData;
        // An array child with more than two parts left is handled element by element through the
        // int overload. With two or fewer parts left, an array fails the object test below and
        // ends in the warning.
        if (originalData1[key1].IsArray && layerCount > 2)
        {
            for (int i = 0; i < originalData1[key1].AsArray.Count; i++)
            {
                JSONNode jsonChild = KeyAnalysis(originalData1[key1], keyList, layerCount - 1, i);
                originalData1[key1] = jsonChild;
            }
            return originalData1;
        }
        else if (originalData1[key1] != null && originalData1[key1].IsObject)
        {
            // If any child's name appears anywhere in the path, the walk follows the first such
            // child down one level. The remaining children are not examined, so key order decides
            // which child is followed.
            ArrayList jsonKeys = originalData1[key1].AsObject.GetKeys();
            foreach (object k in jsonKeys)
            {
                if (keyList.Contains(k.ToString()))
                {
                    JSONNode jsonChild = KeyAnalysis(originalData1[key1], keyList, layerCount - 1, k.ToString());
                    originalData1[key1] = jsonChild;
                    return originalData1;
                }
            }
            // With no named child and more than two parts left, the object is treated as a map
            // keyed by ids. Each child is processed one level deeper, and results that are null or
            // lack that key are dropped. The map is then replaced by an array of the surviving
            // children, and this path does not write the key into each child.
            if (layerCount > 2)
            {
                JSONArray jsonArray = new JSONArray();
                foreach (object k in jsonKeys)
                {
                    JSONNode jsonChild = KeyAnalysis(originalData1[key1], keyList, layerCount - 1, k.ToString());
                    if (jsonChild != null && jsonChild[k.ToString()] != null)
                    {
                        jsonArray.Add(jsonChild[k.ToString()]);
                    }
                }
                originalData1.Remove(key1);
                originalData1[key1] = jsonArray;
                return originalData1;
            }
            else if (layerCount == 2)
            {
                // With exactly two parts left, KeyToValue turns the map's keys into values under
                // the last path part. The map is then replaced by that array.
                String key = keyList[keyList.Count - 1];
                JSONArray jsonArray = KeyToValue(originalData1[key1], jsonKeys, key);
                originalData1.Remove(key1);
                originalData1[key1] = jsonArray;
                return originalData1;
            }
            // One part or fewer left means the path ran out on an object; this is logged and null
            // is returned.
            Debug.LogError("ServerDataTranform Error in KeyAnalysis!! passing layerCount: " + layerCount);
            return null;
        }

        // Reached when the named child is missing or is a plain value, or is an array with two or
        // fewer parts left. The warning records the key, its type, the remaining count and the
        // whole node.
        Debug.LogWarning("Empty key : " + key1 + " , type : " + GetType(originalData1[key1]) + " , layerCount : " + layerCount + ", jsonData : " + originalData1.ToString());
        return null;
    }

    /// <summary>
    /// Lists the map's children in jsonKeys order and writes each child's own key into it under
    /// key, as a string. For example, {"3":{"q":5}} with key material_id gives
    /// [{"q":5,"material_id":"3"}].
    /// </summary>
    private static JSONArray KeyToValue(JSONNode originalData, ArrayList jsonKeys, String key)
    {
        JSONArray jsonArray = new JSONArray();
        int i = 0;
        foreach (object k in jsonKeys)
        {
            jsonArray.Add(originalData[k.ToString()]);
            // i is the position of the child just added, so its key is written into that entry of
            // the new array.
            jsonArray[i][key] = k.ToString();
            i++;
        }
        return jsonArray;
    }
}
