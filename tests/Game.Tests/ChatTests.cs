/*
 * Sets up a second client, OtherPlayer, that talks to the in-process server over HTTP with its own
 * session. The tests then check what reaches the guest's chat UI: the conversation list,
 * one-to-one and channel chat, the marquee, the channel send wait, blocking and voice playback.
 * Each OtherPlayer carries a token that every answer replaces, so its calls must run one after
 * another through the same instance. Every fact calls Enter first, which creates the other player
 * before the guest enters and fills in the guest's id.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Another player at the same server, sending what its own client would through its own session.</summary>
sealed class OtherPlayer
{
    /// <summary>
    /// One HttpClient is shared by every OtherPlayer. The token goes on each request rather than on
    /// the client, so sessions of different instances don't mix.
    /// </summary>
    static readonly HttpClient http = new HttpClient();
    readonly GameServer.Server server;
    /// <summary>
    /// Starts empty and is replaced by the game-token header of every answer; the next request
    /// sends it back.
    /// </summary>
    string token = "";
    public readonly string Id;

    public OtherPlayer(GameServer.Server server)
    {
        this.server = server;
        // The first login, with an empty body, creates a user whose _id is read from the first
        // tag. The second login, with that _id, signs in as that user and picks up its token.
        Id = (string)Send("login/login", new JObject())["tags"][0]["body"]["user"]["_id"];
        Send("login/login", new JObject { ["_id"] = Id });
    }

    public GameServer.Player State { get { return server.FindPlayer(Id); } }

    public JObject Send(string path, JObject body = null)
    {
        // Sends a GET when no body is given, as for the receive poll, and a POST otherwise.
        var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, server.BaseUrl + path);
        request.Headers.Add("game-token", token);
        if (body != null) request.Content = new StringContent(body.ToString());
        var response = http.Send(request);
        // Throws if an answer lacks the game-token header, since GetValues finds nothing to
        // return.
        token = response.Headers.GetValues("game-token").First();
        return JObject.Parse(response.Content.ReadAsStringAsync().Result);
    }

    public void Say(string to, string msg, string type = "msg")
    {
        // A target starting with "channel." goes out as the topic field; anything else is a player
        // id sent in the to field.
        Send("game/chat/chat", new JObject { ["msg"] = msg, ["type"] = type, [to.StartsWith("channel.") ? "topic" : "to"] = to });
    }
}

static class PopUp
{
    /// <summary>Taps a button ("ConfirmButton", "Close") of the newest pop-up box.</summary>
    public static void Tap(string button)
    {
        // Takes the last TouchDestroy that FindObjectsOfType returns as the newest pop-up, and
        // clicks the last button under it with the given name, passing no pointer data. Last
        // throws if no button has that name.
        UnityEngine.Object.FindObjectsOfType<TouchDestroy>().Last().GetComponentsInChildren<Button>().Last(b => b.name == button).OnPointerClick(null);
        PlayerLoop.RunUntilSettled();
    }
}

// Chat: the other players talk through their own sessions; what reaches the guest comes with its
// next answer or MessageManager's receive every 5 s ("wait 6").
public class ChatTests : GameTest
{
    /// <summary>
    /// Set by Enter. Every fact needs it before its first Say.
    /// </summary>
    OtherPlayer other;
    /// <summary>
    /// The guest's player id, read once the store is up.
    /// </summary>
    string me;

    void Enter()
    {
        other = new OtherPlayer(Server);
        EnterStoreAsGuest();
        me = UserManager.Instance.playerId;
    }

    string OpenChatList() { return Run("UIManager.ShowPanel ChatInfoPanel", "ChatInfoPanel.InitData", "show ChatInfoPanel"); }

    [Fact]
    public void ChatListShowsEachConversationWithItsLastMessageAndUnreadCountAndOpensIt()
    {
        Enter();
        other.Say(me, "hi there");
        // The id is sent with type sticker; the list shows it as "Sent you a sticker" instead of
        // the id.
        other.Say(me, "870101", "sticker");
        // Six seconds cover at least one 5 s receive, so both messages have arrived.
        Run("wait 6");
        string list = OpenChatList();
        Assert.Contains("ChatInfoFrame(Clone)/msgText: Sent you a sticker", list);
        // The unread count of 2 is the text plus the sticker.
        Assert.Contains("newObject/newText: 2", list);
        Assert.Contains("nameText: " + other.State.Name, list);
        string chat = Run("ChatInfoFrame.Chat", "show ChatPanel");
        Assert.Contains("titleText: Chat with " + other.State.Name, chat);
        Assert.Contains("contentText: hi there", chat);
        // Opening the conversation marks every message in the guest's server record as read by the
        // guest.
        Assert.All(Server.FindPlayer(me).Chats, m => Assert.Contains(me, m["read"].Select(r => (string)r)));

        var third = new OtherPlayer(Server);   // a second conversation, the list's second row
        third.Say(me, "me too");
        // Going back to the list and waiting lets the next receive bring in the third player's
        // message.
        Run("UIManager.ReturnPanel", "wait 6");
        Assert.Contains("msgText: me too", OpenChatList());
        // Tapping the second row opens the third player's conversation, not the first one's.
        Assert.Contains("contentText: me too", Run("tap ChatInfoFrame[1]", "show ChatPanel"));
    }

    [Fact]
    public void OneToOneChatSendsTextAndStickerAndShowsTheOthersMessages()
    {
        Enter();
        other.Say(me, "hello");
        Run("wait 6", "UIManager.ShowPanel ChatInfoPanel", "ChatInfoPanel.InitData", "ChatInfoFrame.Chat");
        // Types a text, sends it, then sends sticker 870102, so the guest sends two messages.
        Run("ChatPanel.inputField how are you", "ChatPanel.Chat", "ChatPanel.Sticker 870102");
        // The other player's own receive poll returns both things the guest sent.
        var got = other.Send("game/chat/receive").ToString();
        Assert.Contains("how are you", got);
        Assert.Contains("870102", got);
        // Sending the text clears the input field.
        Assert.Equal("", Find<ChatPanel>().inputField.text);
        other.Say(me, "fine thanks");
        Assert.Contains("contentText: fine thanks", Run("wait 6", "show ChatPanel"));
        // The four messages are "hello", the guest's text, the guest's sticker and "fine thanks".
        Assert.Equal(4, other.State.Chats.Count);
    }

    [Fact]
    public void EarlierMessagesLoadADayAtATimeUntilNoneAreLeft()
    {
        Enter();
        // With the clock two days back, "old one" is stamped two days before "recent one". The
        // first load of the new session therefore leaves it out.
        Server.ClockOffset = TimeSpan.FromDays(-2);
        other.Say(me, "old one");
        Server.ClockOffset = TimeSpan.Zero;
        other.Say(me, "recent one");
        Run("wait 6", "pause 3600");   // a new session: the messages kept in this one are gone
        string first = Run("UIManager.ShowPanel ChatInfoPanel", "ChatInfoPanel.InitData", "ChatInfoFrame.Chat", "show ChatPanel");
        Assert.Contains("recent one", first);
        Assert.DoesNotContain("old one", first);
        // The first GetBeforeChat brings in "old one". The second finds nothing earlier and says
        // so.
        Assert.Contains("contentText: old one", Run("ChatPanel.GetBeforeChat", "show ChatPanel"));
        Assert.Contains("No older messages", Run("ChatPanel.GetBeforeChat", "show ChatPanel"));
    }

    [Fact]
    public void ChannelChatReachesTheChannelAndTheListChangesIt()
    {
        Enter();
        // The guest's channel chat opens on channel.1, where the other player then posts.
        Run("StoreMainUI.ClickChannel");
        other.Say("channel.1", "hello channel");
        Assert.Contains("contentText: hello channel", Run("wait 6", "show ChatPanel"));
        Run("ChatPanel.inputField hi all", "ChatPanel.Chat");
        Assert.Contains("hi all", other.Send("game/chat/receive").ToString());
        // Opens the channel dropdown so that its item labels exist to be read.
        Run("ChannelDropdown.OnPointerClick -");
        // Sorting the labels keeps the check independent of creation order. All three channels
        // read as quiet.
        Assert.Equal(new[] { "Channel 1 (quiet)", "Channel 2 (quiet)", "Channel 3 (quiet)" },
            UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.name == "Item Label").Select(t => t.text).OrderBy(t => t));
        // Choosing index 1 switches to the second channel. This clears the messages shown from
        // channel 1 and moves the guest's topic on the server to channel.2.
        string shown = Run("ChatPanel.channelDropdown 1", "show ChatPanel");
        Assert.Contains("titleText: Chat - Channel 2", shown);
        Assert.DoesNotContain("hello channel", shown);
        Assert.Equal("channel.2", Server.FindPlayer(me).Topic);
    }

    [Fact]
    public void TheStoreMarqueeShowsChannelAndBroadcastMessages()
    {
        Enter();
        other.Say("channel.1", "anyone here?");
        Run("wait 6");   // the marquee runs each message for marquee_seconds
        Assert.Equal(other.State.Name + ":anyone here?", UIManager.Instance.channelText.text);
        // Dice is fixed at 0 so the war's outcome is known: the other player wins, as the
        // broadcast text shows.
        Server.Dice = () => 0;
        other.Send("game/littlegame/initWar");
        // Wages the war against the guest's id with a 0 path argument. The win then goes out as a
        // broadcast.
        other.Send("game/littlegame/war/" + me + "/0");
        Run("wait 6");
        Assert.Equal(other.State.Name + " beat " + Server.FindPlayer(me).Name + " in a store war!", UIManager.Instance.broadcastText.text);
    }

    [Fact]
    public void ChannelMessagesWaitBetweenSends()
    {
        Enter();
        Run("StoreMainUI.ClickChannel", "ChatPanel.inputField one", "ChatPanel.Chat");
        // A sticker sent right after the text falls inside the channel send wait. The warning ends
        // with a countdown and "s to send again.".
        Assert.Contains("s to send again.", Run("ChatPanel.Sticker 870101", "show UIManager"));
        // Only one tag reaches the other player: the text got through and the sticker did not.
        Assert.Single(other.Send("game/chat/receive")["tags"]);
    }

    [Fact]
    public void ABlockedPlayersMessagesAreNotShownUntilUnblocked()
    {
        Enter();
        other.Say(me, "hi");
        Run("wait 6", "UIManager.ShowPanel ChatInfoPanel", "ChatInfoPanel.InitData", "ChatInfoFrame.Chat");
        // ClickBlock toggles the block. The first call blocks and relabels the button Unblock; the
        // second call unblocks.
        string blocked = Run("ChatPanel.ClickBlock", "show UIManager");
        Assert.Contains("Blocked.", blocked);
        Assert.Contains("blockText: Unblock", blocked);
        Assert.Contains(other.Id, Server.FindPlayer(me).Blocked);
        other.Say(me, "spam");
        Assert.DoesNotContain("spam", Run("wait 6", "show ChatPanel"));
        // Messages from a blocked player add nothing to the unread count.
        Assert.Equal(0, UserManager.Instance.GetChatUnread(other.Id));
        Assert.Contains("Unblocked.", Run("ChatPanel.ClickBlock", "show UIManager"));
        other.Say(me, "sorry");
        Assert.Contains("contentText: sorry", Run("wait 6", "show ChatPanel"));
    }

    [Fact]
    public void AVoiceMessageIsFetchedDecodedAndPlayed()
    {
        Enter();
        // A voice message whose msg of "2" is shown as the duration 00:02. It carries data and
        // freq fields, and the clip built from it is expected to be 2 s long.
        other.Send("game/chat/chat", new JObject { ["msg"] = "2", ["type"] = "voice", ["to"] = me, ["data"] = "[[0,16384,-16384,8192],[100,200,300,400]]", ["freq"] = 4 });
        Run("wait 6", "UIManager.ShowPanel ChatInfoPanel", "ChatInfoPanel.InitData");
        Assert.Contains("msgText: Sent you a voice message", Run("show ChatInfoPanel"));
        Assert.Contains("voiceRect/timeText: 00:02", Run("ChatInfoFrame.Chat", "show ChatPanel"));
        var voice = Find<ChatBlock>();
        voice.Play();
        // Half a second of frames is still inside the 2 s clip, so it is playing.
        PlayerLoop.RunUntilSettled(0.5f);
        var clip = voice.GetComponent<AudioSource>().clip;
        Assert.True(voice.isPlaying);
        Assert.Equal(2f, clip.length);
        // Three more seconds run past the end of the clip, so playback has stopped.
        Run("wait 3");
        Assert.False(voice.isPlaying);
    }
}
