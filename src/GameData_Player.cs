/*
 * Plain serializable snapshots of another player. FriendData bundles profile, status, social,
 * shop, placement and party records, and EnemyData carries only identity, appearance and war-rank
 * data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class GameData
{
	[Serializable]
	public class FriendData
	{
		public string							playerId;
		public string							updateDate;
		public float							distance;
		public PlayerBasicData					player;
		public PlayerStatus						status;
		public PlayerSocialData					social;
		public PlayerNeedData					need;
		public PlayerLoginData					login;
		public PlayerAppearanceData				appearance;
		public PlayerPersonalityData			personality;
		public PlayerFriendShopData				friendShop;
		public List<PersonalityTagData>			labels;
		public List<PersonalityTagData>			my_labels;
		public PlayerPlacement					placement;
		public PlayerPartyData					party;

		/// <summary>
		/// Unity's serializer does not handle Dictionary fields, so Unity deserialization does not
		/// fill this one.
		/// </summary>
		public Dictionary<int, int>				customer;
	}

	[Serializable]
	public class EnemyData
	{
		public string							playerId;
		public PlayerBasicData					player;
		public PlayerAppearanceData				appearance;
		public PlayerWarRankData				warrank;
	}
}
