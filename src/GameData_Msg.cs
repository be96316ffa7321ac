/*
 * Holds chat, channel and voice records. After Unity fills a ChatData, OnAfterDeserialize parses
 * its date and maps the raw type string to ChatType by comparing it with configured values. Topic,
 * GetString and the channel and broadcast checks then derive display data from topic, from and the
 * current player id. ChatInfoData and BroadcastData wrap an existing ChatData through the copy
 * constructor, and BroadcastData overrides GetString to build its text from a language key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SimpleJSON;

public static partial class GameData
{
	[Serializable]
	public class ChatData : ISerializationCallbackReceiver {
		public string _id;
		public string to;
		public string from;
		public string fromName;
		public string topic;
		public string display;
		public bool block;

		[SerializeField]
		private string type;
		[NonSerialized]
		public ChatType Type;
		public string msg;
		[SerializeField]
		private string date;
		[NonSerialized]
		public DateTime UpdateDate;

		public List<string> read;

		/// <summary>
		/// Copies the parsed Type and UpdateDate rather than the raw strings, and shares the read
		/// list with the source instead of copying it.
		/// </summary>
		public ChatData(ChatData d) {
			_id = d._id;
			to = d.to;
			from = d.from;
			fromName = d.fromName;
			topic = d.topic;
			display = d.display;
			Type = d.Type;
			msg = d.msg;
			UpdateDate = d.UpdateDate;
			read = d.read;
		}

		/// <summary>
		/// Channel messages group by topic. Direct messages group by the other party: the recipient
		/// when the current player sent the message, the sender otherwise.
		/// </summary>
		public string Topic {
			get {
				if (!string.IsNullOrEmpty(topic)) {
					return topic;
				} else if (IsMeSent()) {
					return to;
				} else {
					return from;
				}
			}
		}

		public bool bChannel {
			get {
				return !string.IsNullOrEmpty(topic);
			}
		}

		public bool bBroadcast {
			get {
				return bChannel && topic == ConfigManager.GetData ("broadcast_topic");
			}
		}

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			UpdateDate = string.IsNullOrEmpty(date) ? DateTime.MinValue : DStore.Date.ParseDateTime(date);

			if (type == ConfigManager.GetData("chat_type_voice")) {
				Type = ChatType.VOICE;
			} else if (type == ConfigManager.GetData("chat_type_msg")) {
				Type = ChatType.CHAT;
			} else if (type == ConfigManager.GetData("chat_type_sticker")) {
				Type = ChatType.STICKER;
			} else {
				// When no configured value matches, Type keeps its default value, CHAT.
				Debug.LogError("Chat Type Error : " + type);
			}
		}

		/// <summary>
		/// Shallow copy: lists such as read stay shared with the original.
		/// </summary>
		public ChatData Clone() {
			return this.MemberwiseClone() as ChatData;
		}

		public bool IsMeSent() {
			return from == UserManager.Instance.playerId;
		}

		/// <summary>
		/// Broadcasts show the bare message. Otherwise the sender label is fromName if it is set,
		/// then the full name of the cached player from SocialManager, then the raw sender id.
		/// </summary>
		public virtual string GetString() {
			Debug.Log ("ChatData GetString");
			if (topic == ConfigManager.GetData ("broadcast_topic")) {
				return msg;
			} else if (!string.IsNullOrEmpty (fromName)) {
				return fromName + ":" + msg;
			} else {
				PlayerBasicData user = SocialManager.Instance.GetPlayerBasicData (from);
				if (user != null) {
					return user.NameDetail + ":" + msg;
				} else {
					return from + ":" + msg;
				}
			}
		}
	}

	[Serializable]
	public class ChatInfoData : ChatData {
		public int count;

		public ChatInfoData(ChatData c) : base(c) {
		}
	}

	[Serializable]
	public class BroadcastData : ChatData {
		public string languageConst;
		public List<string> para;
		public List<string> paraType;

		public BroadcastData(ChatData c) : base(c) {
		}

		public override string GetString() {
			Debug.Log ("BroadcastData GetString");
			// Falls back to msg when no language key came with the broadcast; otherwise the key,
			// para and paraType are passed to CombineStringWithPara.
			if (string.IsNullOrEmpty (languageConst)) {
				return msg;
			}
			return DStore.Utils.CombineStringWithPara(languageConst, para, paraType);
		}
	}

	[Serializable]
	public class ChannelData {
		public string topic;
		public string language;
		public int number;
	}

	[Serializable]
	public class SaveChatData {
		public string channel;
		public string prevKey;
	}

	[Serializable]
	public class SaveChatPageData : SaveChatData {
		public string key;
		public List<ChatData> list;
	}

	[Serializable]
	public class VoiceData {
		public string _id;
		public List<string> data;
		public int frequence;
		public float timePass;

		public VoiceData(string id, List<string> _data, int _freq, float _tP) {
			_id = id;
			data = _data;
			frequence = _freq;
			timePass = _tP;
		}
	}
}
