// The game server stand-in: a player's shop, slot, mailbox and picture.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Player
    {
        // Shop (tag 1025): the slots as the client reads them (MarketData), their refreshes, the day's orders
        public List<JObject> Market = new List<JObject>(), PieceShop = new List<JObject>(), Video = new List<JObject>();
        public DateTime MarketUpdate, PieceUpdate, VideoUpdate, OrderUpdate;
        public int MarketRefreshes, PieceRefreshes, VideoTimes, OrderTimes, OrderLimit, OrderCost, OrderIncreaseCost;
        public Dictionary<string, JObject> BuyShops = new Dictionary<string, JObject>();   // coinShop, socialCoinShop: {times, cost_times, update}

        // Mails (tag 1030) as the client reads them (GameData.Mail)
        public List<JObject> Mails = new List<JObject>();

        public byte[] Picture;             // the profile picture uploaded (JPEG)
    }
}
