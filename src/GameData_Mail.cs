/*
 * Holds the mail, invite and gift-purchase records that arrive as serialized data, turning each
 * date string into a DateTime once Unity finishes deserializing the object. Mail also works out
 * what the player actually receives. GetItems reads the id/count pairs in item_array and, for two
 * mail types, scales the money count by the current BuffManager status effect. GetParameters fills
 * the text parameters that the gift table lists for the mail's type. AlreadyGot depends on the
 * sentinel dates set in OnAfterDeserialize, so that method must have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class GameData
{
	[Serializable]
	public class Mail : ISerializationCallbackReceiver
	{
		public enum ParaType {
			NAME = 0,
			INFO,
		}

		public string _id;

		public string sendId;
		public string receiveId;
		/// <summary>
		/// Only OnAfterDeserialize reads these strings; the rest of the class works from the
		/// DateTime fields below, which Unity does not serialize.
		/// </summary>
		[SerializeField]
		private string sendDate;
		[SerializeField]
		private string receiveDate;
		[SerializeField]
		private string expiredDate;

		[NonSerialized]
		public DateTime SendDate;
		[NonSerialized]
		public DateTime ReceiveDate;
		[NonSerialized]
		public DateTime ExpiredDate;

		public string title;
		public string description;
		/// <summary>
		/// A flat list of pairs: an item id at each even index, followed by its count, so [A, 5, B,
		/// 2] means five of A and two of B.
		/// </summary>
		[SerializeField]
		private List<int> item_array;
		public List<string> para;
		public List<bool> paraName;

		public int type;

		public bool mask;
		public bool removed;

		/// <summary>
		/// Returns id/count pairs in the same flat layout as item_array. For the two mail types
		/// handled below it builds a new list in which only the count after the tested id changes.
		/// A trailing id with no count is dropped, because the loop needs i + 1 in range.
		/// </summary>
		public List<int> GetItems() {
			if (type == 823021) { // Friend Shop
				// 求實際收入 = 扣除稅
				List<int> list = new List<int>();
				for (int i = 0; i + 1 < item_array.Count; i+=2) {
					int item = item_array [i];
					list.Add (item);
					if (item == 990004) { // money
						float tax = ConfigManager.GetData("friend_shop_tax").AsFloat;
						BuffManager.StatusEffectDict dict = BuffManager.Instance.GetStatusEffect(0, 681600, DNetworkManager.Now);
						// The configured tax goes through the status effect and is floored, then
						// the count is cut by that many percent with integer division: a tax of 10
						// on a count of 55 gives 55 * 90 / 100 = 49.
						int actualTax = Mathf.FloorToInt(dict.Calculate(tax));
						list.Add (item_array [i + 1] * (100 - actualTax) / 100);
					} else {
						list.Add (item_array [i + 1]);
					}
				}
				return list;
			} else if (type == 822001) {
				// 求實際收入 = 扣除buff
				List<int> list = new List<int>();
				for (int i = 0; i + 1 < item_array.Count; i+=2) {
					int item = item_array [i];
					int num = item_array [i + 1];
					list.Add (item);
					if (item == 990004) { // money
						BuffManager.StatusEffectDict dict = BuffManager.Instance.GetStatusEffect(0, 681550, DNetworkManager.Now);
						// Here the status effect is applied to the count itself rather than to a
						// tax rate.
						num = Mathf.FloorToInt(dict.Calculate(num));
						list.Add (num);
					} else {
						list.Add (item_array [i + 1]);
					}
				}
				return list;
			} else {
				// Other types get the stored list itself, not a copy, so a caller that edits the
				// result edits the mail.
				return item_array;
			}
		}

		/// <summary>
		/// Produces exactly one string per key in the gift table's name_para or info_para list, in
		/// the same order, so positions line up with the placeholders. A key that cannot be
		/// resolved yields "Err" instead of being skipped.
		/// </summary>
		public List<string> GetParameters(ParaType paraType) {
			FileData.GiftTypeFileData fileData = DataManager.Instance.GetGiftDataByType(type);
			List<string> paraList = new List<string>();
			List<string> keyList = new List<string>();
			switch (paraType) {
				case ParaType.NAME:
					keyList.AddRange(fileData.name_para);
					break;
				case ParaType.INFO:
					keyList.AddRange(fileData.info_para);
					break;
			}

			foreach (string key in keyList) {
				Debug.Log ("name_para : " + key);
				// A key such as para2 takes para[2]. When paraName[2] is true, that entry must
				// parse as an int id and is shown through LanguageManager.GetName; otherwise the
				// raw text is used.
				if (key.StartsWith ("para")) {
					int index = -1;
					if (int.TryParse (key.Substring (4), out index) && para.Count > index) {
						string item = para [index];
						if (index < paraName.Count && paraName [index]) {
							int id = 0;
							if (int.TryParse (item, out id)) {
								paraList.Add (LanguageManager.GetName (id));
							} else {
								paraList.Add ("Err");
							}
						} else {
							paraList.Add (item);
						}
					} else {
						paraList.Add ("Err");
					}
				} else if (key == "name") {
					paraList.Add (sendId);
				} else if (key == "itemId" && item_array.Count > 1) {
					paraList.Add (LanguageManager.GetName (item_array [0]));
				} else if (key == "num" && item_array.Count > 1) {
					paraList.Add (item_array [1].ToString());
				} else {
					paraList.Add ("Err");
				}
			}

			return paraList;
		}

		/// <summary>
		/// True once the mail has a receive date or its expiry has passed. An empty receive date
		/// maps to DateTime.MaxValue, and an empty expiry also maps to DateTime.MaxValue, so it
		/// never passes.
		/// </summary>
		public bool AlreadyGot {
			get {
				return ReceiveDate != DateTime.MaxValue || ExpiredDate < DNetworkManager.Now;
			}
		}

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			SendDate = string.IsNullOrEmpty(sendDate) ? DateTime.MinValue : DStore.Date.ParseDateTime(sendDate);
			ReceiveDate = string.IsNullOrEmpty(receiveDate) ? DateTime.MaxValue : DStore.Date.ParseDateTime(receiveDate);
			ExpiredDate = string.IsNullOrEmpty(expiredDate) ? DateTime.MaxValue : DStore.Date.ParseDateTime(expiredDate);
		}
	}

	[Serializable]
	public class InviteData : ISerializationCallbackReceiver {
		public string _id;
		public string sendId;
		public string sendName;
		public string receiveId;
		public int state;
		[SerializeField]
		private string createAt;
		[NonSerialized]
		public DateTime CreateDate;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			CreateDate = string.IsNullOrEmpty(createAt) ? DateTime.MinValue : DStore.Date.ParseDateTime(createAt);
		}
	}

	[Serializable]
	public class BuyGiftData : ISerializationCallbackReceiver {
		public string from;
		public string to;
		public int times;
		[SerializeField]
		private string date;
		[NonSerialized]
		public DateTime UpdateDate;

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			UpdateDate = string.IsNullOrEmpty(date) ? DateTime.MinValue : DStore.Date.ParseDateTime(date);
		}
	}
}
