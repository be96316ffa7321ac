/*
 * Keeps the player's state as the server last sent it. Most areas are single objects that a setter
 * replaces wholesale. The piecemeal lists and dictionaries are merged by id through the Add,
 * Update and Remove methods, which overwrite a matching entry or append a new one. Two setters do
 * more than store: PlayerWorkerData fills each owned worker's derived fields through
 * InitialManger, and PlacementData fills each placement's shelf data, so those fields exist as
 * soon as the data is assigned. Lookups fall back to defaults rather than throwing on a missing
 * key: customer level 1, state times 0, unread 0, and null for a missing mail, gift or invite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using static GameData;

/// <summary>
/// The player's data as the server last sent it (GameResponseParser fills it from the tags),
/// kept for UserManager, which adds the game rules on top of it.
/// </summary>
public class UserDataManager : MonoBehaviour {

    // Player data (one object each, replaced when the server sends the whole of it)
    protected GameData.PlayerBasicData _playerBasicData = new GameData.PlayerBasicData();  // 1010 reads the old one before it sets the new
    /// <summary>
    /// Null until a setter assigns it; methods such as UpdateWorkerData, UpdatePlayerMarket and
    /// UpdateGachaPool dereference these without a check, so they must not run before the matching
    /// data has been set.
    /// </summary>
    protected GameData.PlayerWorkerData _playerWorkerData;
    protected GameData.PlayerPartyData _playerPartyData;
    protected GameData.PlayerBag _playerBag;
    protected GameData.PlayerMarket _playerMarket;
    protected GameData.PlayerPurchase _playerPurchase;
    protected PlayerGood _playerGoodData;
    protected Dictionary<int, int> _playerCustomerData;     // customer id -> customer level
    protected GameData.PlayerOfflineData _playerOfflineData;
    protected GameData.PlayerLoginData _playerLoginData;
    protected GameData.PlayerAppearanceData _playerAppearanceData;
    protected PlayerPlacement _playerPlacementData;
    protected Dictionary<int, DiscountData> _playerDiscountData = new Dictionary<int, DiscountData>();     // 1600 only adds to it
    protected PlayerGachaPoolData _playerGachaPool;
    protected LittleGame _littleGameData;
    protected GameData.PlayerQuestData _playerQuestData;
    protected PlayerStatus _playerStatusData;
    protected GameData.PlayerPersonalityData _playerPersonalityData;
    protected GameData.PlayerSocialData _playerSocialData;
    protected GameData.PlayerFriendShopData _playerFriendShopData;
    protected GameData.PlayerWarRankData _playerWarRankData;
    protected List<PersonalityTagData> _playerLabelData;

    // Lists the server adds to piece by piece (made in UserManager.Init, emptied in UserManager.InitData)
    protected Dictionary<string, ChatInfoData> _chatInfo;                           // other player id -> last chat
    protected List<Mail> _playerMails;
    protected List<AnnounceData> _announces;
    protected Dictionary<string, InviteData> _playerInvites;                        // invite id -> invite
    /// <summary>
    /// PlayerGachaRecord, PlayerSocialRecord and AddRecrod index this dictionary directly, so the
    /// GACHA and SOCIAL keys must already hold lists, or they throw KeyNotFoundException.
    /// </summary>
    protected Dictionary<RecordData.RecordType, List<RecordData>> _playerRecord;    // newest first
    protected Dictionary<string, BuyGiftData> _playerBuyGiftData;                   // receiver id -> gifts bought for him
    protected List<int> _unlocks;
    protected List<FansbookData> _playerFansbook;
    protected Dictionary<string, bool> _blockDict;                                  // player id -> blocked
    protected Dictionary<int, int> _stateDict;                                      // action type -> times
    protected SerializableDictionary<int, int> _customerNeed;

    public DateTime fansbookOpenDate;

    #region Properties
    /// <summary>
    /// _playerBasicData starts as a new object rather than null, so this getter does not throw
    /// before login. IsMe, CheckInvite, SetChatRead and GetUnread all compare ids against it.
    /// </summary>
    public string playerId {
        get {
            return _playerBasicData._id;
        }
    }

    public GameData.PlayerBasicData PlayerBasicData {
        get { return _playerBasicData; }
        set { _playerBasicData = value; }
    }

    public GameData.PlayerWorkerData PlayerWorkerData {
        get { return _playerWorkerData; }
        // Requires a non-null value whose ownWorker is non-null. After storing it, WorkerDataInit
        // fills each worker's name, rate, salary, stats for its level and opened skills from the
        // tables. UpdateWorkerData stores its argument without this step.
        set {
            _playerWorkerData = value;
            foreach (OwnWorkerData data in _playerWorkerData.ownWorker.Values) {
                InitialManger.Instance.WorkerDataInit(data);
            }
        }
    }

    public GameData.PlayerPartyData PlayerPartyData {
        get { return _playerPartyData; }
        set { _playerPartyData = value; }
    }

    public GameData.PlayerBag PlayerBag {
        get { return _playerBag; }
        set { _playerBag = value; }
    }

    public GameData.PlayerMarket PlayerMarket {
        get { return _playerMarket; }
        set { _playerMarket = value; }
    }

    public GameData.PlayerPurchase PlayerPurchase {
        get { return _playerPurchase; }
        set { _playerPurchase = value; }
    }

    public PlayerGood PlayerGoodData {
        get { return _playerGoodData; }
        set { _playerGoodData = value; }
    }

    public Dictionary<int, int> PlayerCustomerData {
        get { return _playerCustomerData; }
        set { _playerCustomerData = value; }
    }

    public GameData.PlayerOfflineData PlayerOfflineData {
        get { return _playerOfflineData; }
        set { _playerOfflineData = value; }
    }

    public GameData.PlayerLoginData PlayerLoginData {
        get { return _playerLoginData; }
        set { _playerLoginData = value; }
    }

    public GameData.PlayerAppearanceData PlayerAppearanceData {
        get { return _playerAppearanceData; }
        set { _playerAppearanceData = value; }
    }

    public PlayerPlacement PlacementData {
        get { return _playerPlacementData; }
        // PlayerPlacementDataInit fills shelfData, shelfTypeData, wallSize and offset on every
        // placement, both on the floors and in the stockpile. It returns the same object, which is
        // what gets stored.
        set { _playerPlacementData = InitialManger.Instance.PlayerPlacementDataInit(value); }
    }

    /// <summary>
    /// Read-only, and the dictionary is created with the field, so callers can add to it without a
    /// null check.
    /// </summary>
    public Dictionary<int, DiscountData> PlayerDiscountData {
        get { return _playerDiscountData; }
    }

    public List<FansbookData> PlayerFansbook {
        get { return _playerFansbook; }
    }

    public PlayerGachaPoolData PlayerGachaPool {
        get { return _playerGachaPool; }
        set { _playerGachaPool = value; }
    }

    public IEnumerable<RecordData> PlayerGachaRecord {
        get { return _playerRecord[RecordData.RecordType.GACHA]; }
    }

    public List<RecordData> PlayerSocialRecord {
        get { return _playerRecord[RecordData.RecordType.SOCIAL]; }
    }

    public LittleGame LittleGameData {
        get { return _littleGameData; }
        set { _littleGameData = value; }
    }

    public GameData.PlayerQuestData PlayerQuestData {
        get { return _playerQuestData; }
        set { _playerQuestData = value; }
    }

    public PlayerStatus PlayerStatusData {
        get { return _playerStatusData; }
        set { _playerStatusData = value; }
    }

    public GameData.PlayerPersonalityData PlayerPersonalityData {
        get { return _playerPersonalityData; }
        set { _playerPersonalityData = value; }
    }

    public GameData.PlayerSocialData PlayerSocialData {
        get { return _playerSocialData; }
        set { _playerSocialData = value; }
    }

    public GameData.PlayerFriendShopData PlayerFriendShopData {
        get { return _playerFriendShopData; }
        set { _playerFriendShopData = value; }
    }

    public GameData.PlayerWarRankData PlayerWarRankData {
        get { return _playerWarRankData; }
        set { _playerWarRankData = value; }
    }

    public List<PersonalityTagData> PlayerLabelData {
        get { return _playerLabelData; }
        set { _playerLabelData = value; }
    }

    public List<Mail> PlayerMails {
        get { return _playerMails; }
    }

    public List<AnnounceData> Announces {
        get { return _announces; }
    }

    public Dictionary<string, InviteData> PlayerInvites {
        get { return _playerInvites; }
    }

    public Dictionary<string, ChatInfoData> ChatInfo {
        get { return _chatInfo; }
        set { _chatInfo = value; }
    }

    // An item or a customer the unlock box has shown
    public int Unlock {
        // Write-only: assigning an id appends it once. The Contains check keeps the list free of
        // duplicates, at the cost of a linear scan per assignment.
        set {
            if (!_unlocks.Contains(value)) {
                _unlocks.Add(value);
            }
        }
    }
    #endregion

    public bool IsMe(string id) {
        return id == playerId;
    }

    #region Worker
    public void UpdateWorkerData(OwnWorkerData data) {
        // Keyed by worker_id, so this adds a new worker or replaces the existing entry.
        _playerWorkerData.ownWorker[data.worker_id] = data;
    }
    #endregion

    #region Customer
    public int GetCustomerLevel(int customerId) {
        if (_playerCustomerData.ContainsKey(customerId)) {
            return _playerCustomerData[customerId];
        }
        return 1;   // not unlocked yet: the first level
    }
    #endregion

    #region Appearance
    public void AddOwnAppearanceData(OwnAppearance data) {
        // ownAppearanceId stays as the last full load left it: the gacha result marks what it did not hold as new
        _playerAppearanceData.ownAppearance[data.arrangement_id] = data;
    }
    #endregion

    #region Market
    /// <summary>
    /// Replaces the entry at index in place and never appends, so index must already be a valid
    /// slot of data.
    /// </summary>
    public void UpdatePlayerMarket(MarketData data, int index) {
        _playerMarket.data[index] = data;
    }
    #endregion

    #region Gacha
    public void UpdateGachaPool(PoolContentData data) {
        // Matches on gacha_id: the first match is replaced in place, and an unknown gacha is
        // appended at the end, so the existing order is kept.
        int index = _playerGachaPool.pool.FindIndex(p => p.gacha_id == data.gacha_id);
        if (index >= 0) {
            _playerGachaPool.pool[index] = data;
        } else {
            _playerGachaPool.pool.Add(data);
        }
    }

    public void UpdateGachaInsurance(GachaInsuranceData data) {
        // The same replace-or-append by gacha_id as UpdateGachaPool, applied to the insurance
        // list.
        int index = _playerGachaPool.insurance.FindIndex(p => p.gacha_id == data.gacha_id);
        if (index >= 0) {
            _playerGachaPool.insurance[index] = data;
        } else {
            _playerGachaPool.insurance.Add(data);
        }
    }
    #endregion

    #region Quest
    public void UpdateQuest(string type, QuestData data) {
        Dictionary<int, QuestData> quests = _playerQuestData.GetQuestByType(type);
        // GetQuestByType returns null for a type it does not know; the update is then dropped
        // silently. Otherwise the quest is added or replaced under its id.
        if (quests != null) {
            quests[data.id] = data;
        }
    }

    /// <summary>
    /// An action type never reported counts as 0 times.
    /// </summary>
    public int GetStateTimes(int actionType) {
        if (_stateDict.ContainsKey(actionType)) {
            return _stateDict[actionType];
        }
        return 0;
    }

    public void UpdateState(int actionType, int times) {
        // Overwrites the count with the server's total rather than adding to it.
        _stateDict[actionType] = times;
    }
    #endregion

    #region Mail
    public Mail GetMail(string id) {
        // List.Find returns null when no mail has this id.
        return _playerMails.Find(m => m._id == id);
    }

    public void AddMail(Mail mail) {
        // Replaces a mail with the same _id, or appends it, so a resent mail is not counted twice.
        int index = _playerMails.FindIndex(m => m._id == mail._id);
        if (index >= 0) {
            _playerMails[index] = mail;
        } else {
            _playerMails.Add(mail);
        }
    }

    // node: the id of the removed mail
    public void RemoveMail(JSONNode node) {
        // SimpleJSON converts the node to its string value. RemoveAll drops every mail with that
        // id and does nothing when there is none.
        string id = (string)node;
        _playerMails.RemoveAll(m => m._id == id);
    }

    // Mails whose gifts are still to be received
    public int GetGiftCount() {
        int count = 0;
        foreach (Mail mail in _playerMails) {
            if (!mail.AlreadyGot) {
                count++;
            }
        }
        return count;
    }

    // The newest mail held, so that only newer ones are asked for
    public DateTime GetLatestMailDate() {
        // With no mails this returns DateTime.MinValue, which is earlier than any send date, so
        // nothing held limits the request.
        DateTime latest = DateTime.MinValue;
        foreach (Mail mail in _playerMails) {
            if (mail.SendDate > latest) {
                latest = mail.SendDate;
            }
        }
        return latest;
    }
    #endregion

    #region Announce
    public void AddAnnounce(AnnounceData announce) {
        // Replaces an announcement with the same _id, or appends it.
        int index = _announces.FindIndex(a => a._id == announce._id);
        if (index >= 0) {
            _announces[index] = announce;
        } else {
            _announces.Add(announce);
        }
    }

    public AnnounceData GetAnnounce(string id) {
        return _announces.Find(a => a._id == id);
    }
    #endregion

    #region Invite
    public void AddInvite(InviteData invite) {
        // Keyed by invite id, so a resent invite replaces the old entry.
        _playerInvites[invite._id] = invite;
    }

    // node: the id of the removed invite
    public void RemoveInvite(JSONNode node) {
        // Dictionary.Remove returns false for an unknown id and does not throw, so removing twice
        // is harmless.
        _playerInvites.Remove((string)node);
    }

    // The invite I sent to that player, if it is still waiting
    public InviteData GetInviteByReceiveId(string receiveId) {
        // Compares only receiveId and returns the first match in the dictionary's enumeration
        // order.
        foreach (InviteData invite in _playerInvites.Values) {
            if (invite.receiveId == receiveId) {
                return invite;
            }
        }
        return null;
    }

    // Whether another player has invited me
    public bool CheckInvite() {
        // True as soon as any held invite has a sender other than playerId; invites sent by this
        // player are skipped.
        foreach (InviteData invite in _playerInvites.Values) {
            if (invite.sendId != playerId) {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Social
    public void UpdateBuyGiftData(BuyGiftData data) {
        // Keyed by receiver, so a newer purchase for the same player replaces the older record.
        _playerBuyGiftData[data.to] = data;
    }

    public BuyGiftData GetBuyGiftData(string id) {
        if (_playerBuyGiftData.ContainsKey(id)) {
            return _playerBuyGiftData[id];
        }
        return null;
    }

    public void AddFansbook(FansbookData data) {
        // Replaces an entry with the same _id, or appends it.
        int index = _playerFansbook.FindIndex(f => f._id == data._id);
        if (index >= 0) {
            _playerFansbook[index] = data;
        } else {
            _playerFansbook.Add(data);
        }
    }

    // Adds the records the server sent (replacing those with the same id), newest first
    public void AddRecrod(RecordData.RecordType type, List<RecordData> records) {
        // Throws KeyNotFoundException if no list exists for this type.
        List<RecordData> list = _playerRecord[type];
        foreach (RecordData data in records) {
            int index = list.FindIndex(r => r._id == data._id);
            if (index >= 0) {
                list[index] = data;
            } else {
                list.Add(data);
                // Only newly appended social records can raise the flag, and only when InfoManager
                // reports the id as a new event. Replaced records never raise it.
                if (type == RecordData.RecordType.SOCIAL && InfoManager.Instance.IsNewEvent(data._id)) {
                    InfoManager.Instance.bNewSocialRecord = true;
                }
            }
        }
        // Sorts descending by Date: dates 1, 3, 2 become 3, 2, 1. List.Sort is not stable, so
        // records with equal dates may change places.
        list.Sort((a, b) => b.Date.CompareTo(a.Date));
    }
    #endregion

    #region Chat
    public void Block(string id, bool bBlock) {
        // Unblocking stores false instead of removing the key; IsBlock treats false and absent the
        // same way.
        _blockDict[id] = bBlock;
    }

    public bool IsBlock(string id) {
        return _blockDict.ContainsKey(id) && _blockDict[id];
    }

    // Marks the last message with that player as read by me; its unread count stays as the server sent it
    public void SetChatRead(string id) {
        // Ignored for a chat this client has no info on. The read list is created on first use,
        // and playerId is added at most once.
        if (_chatInfo.ContainsKey(id)) {
            ChatInfoData info = _chatInfo[id];
            if (info.read == null) {
                info.read = new List<string>();
            }
            if (!info.read.Contains(playerId)) {
                info.read.Add(playerId);
            }
        }
    }

    public int GetChatUnread(string id) {
        if (_chatInfo.ContainsKey(id)) {
            return _chatInfo[id].count;
        }
        return 0;
    }

    // Unread messages of the chats with other players that I have not opened since
    public int GetUnread() {
        // Skips channel chats and chats whose read list already holds playerId, then sums the
        // server counts of the rest. For example, chats with counts 3 (unread), 2 (read by me) and
        // 5 (a channel) give 3.
        int count = 0;
        foreach (ChatInfoData info in _chatInfo.Values) {
            if (info.bChannel) {
                continue;
            }
            if (info.read != null && info.read.Contains(playerId)) {
                continue;
            }
            count += info.count;
        }
        return count;
    }
    #endregion
}
