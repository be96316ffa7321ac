/*
 * Caches social data on a single persistent Unity object: friends and enemies keyed by player id,
 * followed and thumbed-up ids, paged street lists per type, war rank lists per section, an
 * account-to-id map and channels by topic. Callers push server results in through the Add and
 * Update methods and read them back through getters. For a missing key, the getters return null,
 * an empty string, zero or a new empty list. Awake must run before any member is used, because
 * Init creates every collection. The friend request method checks existing friendship, the friend
 * limit and pending invites before sending anything.
 */
using UnityEngine;
using System.Collections.Generic;
using static GameData;
using SimpleJSON;
using System.Linq;
using UnityEngine.Events;

public class SocialManager : MonoBehaviour {
	protected Dictionary<string,FriendData> _playerFriends;
	protected List<string> _followList;
	protected List<string> _thumbUpList;
	/// <summary>
	/// Street lists keyed by street type; the types compared in AddStreetData come from the config
	/// entries "street_friend" and "street_follow".
	/// </summary>
	protected Dictionary<int,List<PlayerBasicData>> _streetData;
	/// <summary>
	/// Next-index string per street type, written by UpdateStreetIndex; a type never written reads
	/// back as an empty string.
	/// </summary>
	protected Dictionary<int,string> _streetNextIndex;
	protected Dictionary<string,EnemyData> _playerEnemies;
	/// <summary>
	/// War rank lists and their totals share the section key and are replaced together by
	/// UpdateWarRankList.
	/// </summary>
	protected Dictionary<int,List<WarRankListData>> _warRankList;
	protected Dictionary<int,int> _warRankTotal;
	protected Dictionary<string,string> _accountDict;
	public Dictionary<string,ChannelData> channelDict;

	private static SocialManager instance = null;
	public static SocialManager Instance
	{
		get{ return instance;}
	}

	public SocialManager()
	{

	}

	/// <summary>
	/// The first instance becomes the singleton and builds its collections, and any later copy
	/// destroys its own GameObject. DontDestroyOnLoad is reached in both branches, so the kept
	/// instance survives scene loads.
	/// </summary>
	void Awake(){
		if(instance == null) 
		{
			instance = this;
			Init ();
		}
		else if(instance != this)
		{
			Destroy(gameObject);
		}
		DontDestroyOnLoad(gameObject);
	}

	void Init(){
		_playerFriends = new Dictionary<string, FriendData> ();
		_playerEnemies = new Dictionary<string, EnemyData> ();
		_streetData = new Dictionary<int, List<PlayerBasicData>> ();
		_streetNextIndex = new Dictionary<int, string> ();
		_followList = new List<string> ();
		_thumbUpList = new List<string> ();
		_warRankList = new Dictionary<int, List<WarRankListData>> ();
		_warRankTotal = new Dictionary<int, int> ();
		_accountDict = new Dictionary<string, string> ();
		channelDict = new Dictionary<string, ChannelData> ();
	}

	/// <summary>
	/// Resets the session data but leaves _accountDict and channelDict as they are, so account
	/// lookups and channels persist across a reset.
	/// </summary>
	public void InitData(){
		_playerFriends.Clear ();
		_playerEnemies.Clear ();
		_streetData.Clear ();
		_streetNextIndex.Clear ();
		_followList.Clear ();
		_thumbUpList.Clear ();
		_warRankList.Clear ();
		_warRankTotal.Clear ();
	}

	public int FriendsCount{
		get { return _playerFriends.Count;}
	}

	public Dictionary<string,FriendData> PlayerFriends{
		get { return _playerFriends;}
	}

	/// <summary>
	/// Inserts or replaces by playerId, so a second record for the same id overwrites the first.
	/// </summary>
	public void AddFriend(FriendData friend){
		if(!_playerFriends.ContainsKey(friend.playerId)){
			_playerFriends.Add (friend.playerId, friend);
		}else{
			_playerFriends[friend.playerId] = friend;
		}
	}

	/// <summary>
	/// A null or empty id returns null before ContainsKey is reached, so it never throws on a null
	/// key.
	/// </summary>
	public FriendData GetFriend(string _id){
		if(!string.IsNullOrEmpty(_id) && _playerFriends.ContainsKey(_id))
			return _playerFriends [_id];
		return null;
	}

	public bool IsFollow(string id){
		return _followList.IndexOf (id) >= 0;
	}

	/// <summary>
	/// Write-only property: assigning an id adds it once, and repeated assignments of the same id
	/// are ignored.
	/// </summary>
	public string Follow{
		set{ 
			if (_followList.IndexOf (value) < 0)
				_followList.Add (value);
		}
	}

	/// <summary>
	/// Assigning an id that is not followed does nothing.
	/// </summary>
	public string Unfollow{
		set{ 
			if (_followList.IndexOf (value) >= 0)
				_followList.Remove (value);
		}
	}

	public bool IsThumbUp(string id){
		return _thumbUpList.IndexOf (id) >= 0;
	}

	/// <summary>
	/// Same add-once rule as Follow, applied to the thumb-up list.
	/// </summary>
	public string ThumbUp{
		set{ 
			if (_thumbUpList.IndexOf (value) < 0)
				_thumbUpList.Add (value);
		}
	}

	public string ThumbBack{
		set{ 
			if (_thumbUpList.IndexOf (value) >= 0)
				_thumbUpList.Remove (value);
		}
	}

	/// <summary>
	/// This and the following Update methods change a field on an existing friend only; ids not in
	/// the friend map are ignored, and no friend entry is created.
	/// </summary>
	public void UpdateFriendPlacement(PlayerPlacement placement){
		if (_playerFriends.ContainsKey (placement._id)) {
			_playerFriends [placement._id].placement = placement;
		}
	}

	public void UpdateFriendParty(PlayerPartyData party){
		if (_playerFriends.ContainsKey (party._id)) {
			_playerFriends [party._id].party = party;
		}
	}

	public void UpdateFriendCustomer(string playerId, Dictionary<int, int> customer){
		if (_playerFriends.ContainsKey (playerId)) {
			_playerFriends [playerId].customer = customer;
		}
	}

	public void UpdateFriendAppearance(PlayerAppearanceData appearance){
		if (_playerFriends.ContainsKey (appearance._id)) {
			_playerFriends [appearance._id].appearance = appearance;
		}
	}

	public void UpdateFriendVisit(string playerId, int thumbs_up, int visits){
		// Visit counters live on the appearance object, so they are skipped while the friend has
		// no appearance data.
		if (_playerFriends.ContainsKey (playerId) && _playerFriends[playerId].appearance!=null) {
			_playerFriends [playerId].appearance.thumbs_up = thumbs_up;
			_playerFriends [playerId].appearance.visits = visits;
		}
	}

	public void UpdateFriendFriendShop(PlayerFriendShopData friendShop){
		if (_playerFriends.ContainsKey (friendShop._id)) {
			_playerFriends [friendShop._id].friendShop = friendShop;
		}
	}

	public void UpdateFriendLabels(string _id, List<PersonalityTagData> list){
		if(_playerFriends.ContainsKey(_id)){
			_playerFriends[_id].labels = list;
		}
	}

	public void UpdateFriendMyLabels(string _id, List<PersonalityTagData> list){
		if(_playerFriends.ContainsKey(_id)){
			_playerFriends[_id].my_labels = list;
		}
	}

	/// <summary>
	/// With bNew true the stored list for the type is emptied first; otherwise the new entries are
	/// appended after the existing ones.
	/// </summary>
	public void AddStreetData(int type, List<PlayerBasicData> list, bool bNew){
		if (!_streetData.ContainsKey(type)) {
			_streetData.Add (type, new List<PlayerBasicData> ());	
		}
		if (bNew)
			_streetData [type].Clear ();
		_streetData [type].AddRange (list);
		// Distinct builds a new list, so the dictionary entry is reassigned; duplicates are judged
		// by PlayerBasicData's equality.
		_streetData [type] = _streetData [type].Distinct ().ToList ();
		// Drops the local player's own entry so the player does not appear on their own street.
		_streetData [type].Remove (UserManager.Instance.PlayerBasicData);
		if (type == ConfigManager.GetData ("street_friend").AsInt) {
			// Sorts by revenue per hour, highest first: for a=50 and b=80, b-a is 30, so a sorts
			// after b and 80 comes first.
			_streetData[type].Sort(delegate(PlayerBasicData a, PlayerBasicData b) {
				return b.revenue_per_hour-a.revenue_per_hour;
			});
		} else if (type == ConfigManager.GetData ("street_follow").AsInt) {
			// Sorts followed players by date, oldest first; other street types keep their arrival
			// order.
			_streetData[type].Sort(delegate(PlayerBasicData a, PlayerBasicData b) {
				if(a.date>b.date)
					return 1;
				if(a.date<b.date)
					return -1;
				return 0;
			});
		}
	}

	public List<PlayerBasicData> GetStreetData(int type){
		if (_streetData.ContainsKey (type))
			return _streetData [type];
		return null;
	}

	/// <summary>
	/// Checks the local player first, then friends, then every street list, returning the first id
	/// match found.
	/// </summary>
	public PlayerBasicData GetPlayerBasicData(string _playerId){
		if (UserManager.Instance.playerId == _playerId)
			return UserManager.Instance.PlayerBasicData;
		if(_playerFriends.ContainsKey(_playerId)){
			return _playerFriends [_playerId].player;
		}else{
			foreach(KeyValuePair<int,List<PlayerBasicData>> item in _streetData){
				PlayerBasicData data = item.Value.Find(delegate(PlayerBasicData a) {
					return a._id == _playerId;
				});
				if (data != null)
					return data;
			}
		}
		return null;
	}

	public void UpdateStreetIndex(int type, string index){
		if (_streetNextIndex.ContainsKey (type)) {
			_streetNextIndex [type] = index;
		} else {
			_streetNextIndex.Add (type, index);
		}
	}

	public string GetStreetIndex(int type){
		if (_streetNextIndex.ContainsKey (type))
			return _streetNextIndex [type];
		return string.Empty;
	}

	public Dictionary<string,EnemyData> PlayerEnemies{
		get { return _playerEnemies;}
	}

	public void AddEnemy(EnemyData enemy){
		if(!_playerEnemies.ContainsKey(enemy.playerId)){
			_playerEnemies.Add (enemy.playerId, enemy);
		}else{
			_playerEnemies[enemy.playerId] = enemy;
		}
	}

	public EnemyData GetEnemy(string _id){
		if(_playerEnemies.ContainsKey(_id))
			return _playerEnemies [_id];
		return null;
	}

	/// <summary>
	/// Replaces the section's list and total outright, so a section never keeps entries from an
	/// earlier response.
	/// </summary>
	public void UpdateWarRankList(JSONObject node){
		int section = node["section"].AsInt;
		int total = node ["total"].AsInt;
		if (_warRankList.ContainsKey (section)) {
			_warRankList.Remove (section);
		}
		if (_warRankTotal.ContainsKey (section)) {
			_warRankTotal.Remove (section);
		}
		_warRankTotal.Add (section, total);
		JSONObject jsonObject = new JSONObject ();
		// The "list" node is placed under the key "arrayData" in a new object, and that text is
		// what JsonHelper.FromJson parses.
		jsonObject ["arrayData"] = node ["list"];
		List<WarRankListData> list = JsonHelper.FromJson<WarRankListData> (jsonObject.ToString ()).ToList ();
		_warRankList.Add (section, list);
	}

	public int GetWarRankTotal(int section){
		if (_warRankTotal.ContainsKey (section))
			return _warRankTotal [section];
		return 0;
	}

	public List<WarRankListData> GetWarRankList(int section){
		if (_warRankList.ContainsKey (section))
			return _warRankList [section];
		// A fresh empty list is returned, so adding to it never touches the cache.
		return new List<WarRankListData> ();
	}

	public void AddAccount(string account, string _id){
		// Keeps the first id stored for an account; later ids for the same account are ignored.
		if (!_accountDict.ContainsKey (account)) {
			_accountDict [account] = _id;
		}
	}

	public string GetIdByAccount(string account){
		if (_accountDict.ContainsKey (account))
			return _accountDict [account];
		return string.Empty;
	}

	/// <summary>
	/// Replaces any channel with the same topic, so the newest data wins.
	/// </summary>
	public void UpdateChannel(ChannelData data){
		if (channelDict.ContainsKey (data.topic)) {
			channelDict.Remove (data.topic);
		}
		channelDict.Add (data.topic, data);
	}

    /// <summary>
    /// Toggles friendship. If the id is already in the player's friend account list, it asks for
    /// confirmation and sends removeFriend with the remove callback. Otherwise it may send
    /// addFriend with the add callback.
    /// </summary>
    public void AddFriend(string playerId, UnityAction add, UnityAction remove)
    {
         if(UserManager.Instance.PlayerSocialData.friend.account.IndexOf(playerId)>=0){
            PlayerBasicData playerInfo = SocialManager.Instance.GetPlayerBasicData(playerId);
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("remove_friendship_ask", new string[] { playerInfo.NameDetail }));
            UIManager.Instance.PopUpConfirmMessage(delegate
            {
                GeneralGetRequest request = new GeneralGetRequest("game/social/removeFriend/" + playerId);
                request.SetCompleteAction(remove);
                DNetworkManager.Instance.PushRequest(request).StartSend();
            }, null, string.Empty, string.Empty);
            return;
        }

        // Friends plus pending invites count against the limit: with a limit of 50, 45 friends and
        // 5 invites give 50 and block the request with error 91024.
        if(UserManager.Instance.PlayerSocialData.friend.count+UserManager.Instance.PlayerInvites.Count>=ConfigManager.GetData("friend_limit").AsInt){
			UIManager.Instance.PreparePopUpMessageItem (LanguageManager.GetErrorMessage (91024, new string[0])).PopUpMessage ();
			return;
		}

		InviteData invite = UserManager.Instance.GetInviteByReceiveId(playerId);
		// An existing invite to this player shows error 91001 instead of sending a second request.
		if (invite == null) {
			GeneralGetRequest addFriendRequest = new GeneralGetRequest ("game/social/addFriend/" + playerId);
			addFriendRequest.SetCompleteAction (add);
			DNetworkManager.Instance.PushRequest (addFriendRequest).StartSend ();
		}else{
			UIManager.Instance.PreparePopUpMessageItem (LanguageManager.GetErrorMessage (91001, new string[0])).PopUpMessage ();
		}
    } 
}
