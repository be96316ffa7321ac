/*
 * Holds two nested fixtures. Game boots the full game with the in-process server; each fact enters
 * the store as a guest, then drives GotoManager's shortcuts or hand-built tutorial, daily-reward
 * and old store objects. Engine runs on a bare engine with no scenes. It covers effects and sounds
 * under a zero time scale, the method, URL and body that request classes build without sending,
 * and taps on the tutorial mask. Hand-built components get their fields wired before they are
 * used, since no prefab supplies them. New<T> is shared by both fixtures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using S = DSceneManager.SceneType;
using static GotoTypeInfo;

// The shortcuts (GotoManager, the go-to popup), the tutorial and daily cells, StateManager,
// the older store scripts and the requests no job sends yet.
public class RestTests
{
    /// <summary>
    /// Each call makes a new GameObject named after the component type, so several calls give
    /// several objects with the same name.
    /// </summary>
    static T New<T>() where T : Component { return new GameObject(typeof(T).Name).AddComponent<T>(); }

    public class Game : GameTest
    {
        /// <summary>
        /// Runs the go-to, then settles the loop so that any scene load finishes before the next
        /// assertion.
        /// </summary>
        static void Go(GotoTypeInfo type) { GotoManager.Instance.Goto((int)type); PlayerLoop.RunUntilSettled(); }

        /// <summary>
        /// True only when an object with that name is found and it is active together with all its
        /// parents.
        /// </summary>
        static bool Shown(string panel) { var go = GameObject.Find(panel); return go != null && go.activeInHierarchy; }

        static S Scene { get { return DSceneManager.Instance.CurrentScene; } }

        [Fact]
        public void GotoOpensTheStorePanelsAndEditMode()
        {
            EnterStoreAsGuest();
            // Each pair is a go-to type and the store panel it must bring up.
            foreach (var (type, panel) in new[] { (SHELF_MGT, "ShelfPanel"), (WORKER_MGT, "WorkerPanel"), (BUY_BUF, "BuyBuffPanel"), (SHELF_UPGRADE, "ShelfListPanel") })
            {
                Go(type);
                Assert.True(Shown(panel), panel);
            }
            // PRODUCT_PLACEMENT opens no panel checked here; it switches EditStoreManager into
            // grid mode instead.
            Go(PRODUCT_PLACEMENT);
            Assert.True(Find<EditStoreManager>().bGridMode);
        }

        [Fact]
        public void GotoFromAnotherSceneLoadsTheStoreFirstAndShowsTheShelfDetail()
        {
            EnterStoreAsGuest();
            // Starting from the shop means GoToSpecificShelf has to load the store before it shows
            // the shelf detail.
            Go(SHOP);
            Assert.Equal(S.SHOP, Scene);
            var shelf = DataManager.Instance.GetShelfDataById(401001);
            GotoManager.Instance.GoToSpecificShelf(shelf);
            PlayerLoop.RunUntilSettled();
            Assert.Equal(S.STORE, Scene);
            string shown = Run("show ShelfDetail");
            Assert.Contains("shelfNameText: " + LanguageManager.GetName(401001), shown);
            // The size line is built as width, " x ", height from the shelf data, for example "2 x
            // 3".
            Assert.Contains("shelfSizeText: " + shelf.shelf_width + " x " + shelf.shelf_height, shown);
        }

        [Fact]
        public void GotoLoadsTheRouletteTheAppearanceGachaAndTheShop()
        {
            EnterStoreAsGuest();
            Go(ROULETTE);
            Assert.Equal(S.ROULETTE, Scene);
            Go(RARE);
            Assert.Equal(S.STORE_APPEARANCE, Scene);
            Assert.True(Shown("AppearanceGachaPanel"));
            Go(SHOP);
            Assert.Equal(S.SHOP, Scene);
        }

        [Fact]
        public void GotoReachesTheSocialScreens()
        {
            EnterStoreAsGuest();
            // Raising revenue_level to social_open_level lets the social go-tos through.
            UserManager.Instance.PlayerBasicData.revenue_level = ConfigManager.GetData("social_open_level").AsInt;
            foreach (var (type, panel) in new[] { (FREE_SEND, "SendGiftPanel"), (PROFILE, "ProfilePanel"), (FREIND_STORE, "FriendShopPanel") })
            {
                // Going to SHELF_MGT first puts the game back in the store scene, so each social
                // go-to starts from the store.
                Go(SHELF_MGT);
                Go(type);
                Assert.Equal(S.SOCIAL, Scene);
                Assert.True(Shown(panel), panel);
            }
            Go(SHELF_MGT);
            Go(STREET_FATE);
            Assert.Equal(S.SOCIAL, Scene);
            // STREET_FATE is checked through the street type cached on SocialScript, not through a
            // panel.
            Assert.Equal(SocialScript.StreetType.FATE, SocialScript.cacheType);
        }

        [Fact]
        public void TheCollectionsGetButtonOffersTheRouletteAndTheMarketAndGoesThere()
        {
            EnterStoreAsGuest();
            // Opens the detail panel for the first customer the player has, in its unlock view.
            var detail = UIManager.Instance.ShowPanel("CustomerColleDetailPanel").GetComponent<CustomerColleDetailPanel>();
            detail.customerId = UserManager.Instance.PlayerCustomerData.Keys.First();
            detail.InitCustomerColleDetial(CustomerColleItem.CustomerColleType.UNLOCK);
            // The unlock condition's GetButton pops up the go-to items: the roulette first, then
            // the market.
            detail.unlockConditionItem.transform.Find("GetButton").GetComponent<Button>().onClick.Invoke();
            PlayerLoop.RunUntilSettled();
            var items = UnityEngine.Object.FindObjectsOfType<PopUpGoToItem>();
            Assert.Equal(new[] { LanguageManager.GetText("goto_roulette"), LanguageManager.GetText("goto_shop_market") }, items.Select(i => i.goToText.text));
            // The second item, the market, loads the shop scene.
            items[1].ClickGoTo();
            PlayerLoop.RunUntilSettled();
            Assert.Equal(S.SHOP, Scene);
            // The same pop-up can be prepared straight on UIManager and shown with
            // PopUpCheckMessage; the command then clicks its item.
            UIManager.Instance.PreparePopUpGoToItem(PopUpGoToItem.GoToType.ROULETTE);
            UIManager.Instance.PopUpCheckMessage();
            PlayerLoop.RunUntilSettled();
            Run("PopUpGoToItem.ClickGoTo");
            Assert.Equal(S.ROULETTE, Scene);
        }

        [Fact]
        public void TheTutorialTalkTypesItsLineOutAndTheContinueButtonHandsOn()
        {
            EnterStoreAsGuest();
            var talk = new GameObject("Talk").AddComponent<TutorialTalkScript>();
            // Every field the talk script touches is wired by hand. continueButton has to carry a
            // Button, because its onClick is invoked later.
            talk.charaterImage = New<Image>(); talk.dialogueText = New<Text>(); talk.nameLeftText = New<Text>(); talk.nameRightText = New<Text>();
            talk.nameLeft = new GameObject(); talk.nameRight = new GameObject(); talk.talkEndButton = new GameObject();
            talk.continueButton = New<Button>().gameObject;
            bool done = false;
            var player = DataManager.Instance.GetTutorialDataByStep(1);
            talk.StartCoroutine(talk.PlayTutorialTalk(player, () => done = true));
            // One frame in, only the first two characters are shown, so the line types out over
            // frames.
            PlayerLoop.Frame();
            string line = LanguageManager.GetText(player.talk_info_string);
            Assert.Equal(line.Substring(0, 2), talk.dialogueText.text);
            Assert.Equal(UserManager.Instance.PlayerBasicData.Name, talk.nameLeftText.text);
            // PressTalkEnd skips the typing. The next frame shows the whole line and hides the
            // talk-end button.
            talk.PressTalkEnd();
            PlayerLoop.Frame();
            Assert.Equal(line, talk.dialogueText.text);
            Assert.False(talk.talkEndButton.activeSelf);
            // The continue button runs the finish callback and clears the dialogue text.
            talk.continueButton.GetComponent<Button>().onClick.Invoke();
            Assert.True(done);
            Assert.Equal("", talk.dialogueText.text);
            var worker = DataManager.Instance.GetTutorialDataByStep(4);
            talk.StartCoroutine(talk.PlayTutorialTalk(worker, () => { }));
            // This is checked without running a frame, so the speaker side and name for step 4
            // must be set before the coroutine's first yield.
            Assert.True(talk.nameRight.activeSelf && !talk.nameLeft.activeSelf);
            Assert.Equal(LanguageManager.GetName(worker.character), talk.nameRightText.text);
        }

        [Fact]
        public void ADailyRewardCellShowsItsDayRewardAndMarks()
        {
            EnterStoreAsGuest();
            var cell = new GameObject("Cell").AddComponent<DailyRewardItem>();
            cell.gameObject.AddComponent<Animator>();
            cell.todayMark = new GameObject(); cell.rewardGot = new GameObject();
            cell.rewardBg = New<Image>(); cell.rewardPic = New<Image>(); cell.dayText = New<Text>(); cell.numText = New<Text>();
            // Index 2 is shown as day 3, and 500 as the count. With the fourth argument false and
            // the fifth true, the cell shows the today mark and not the got mark; the second call
            // below flips both.
            cell.InitDailyRewardItem(2, 990001, 500, false, true, true);
            Assert.Equal(LanguageManager.GetText("daily_fortune_day_number", "3"), cell.dayText.text);
            Assert.Equal("500", cell.numText.text);
            Assert.True(cell.todayMark.activeSelf);
            Assert.False(cell.rewardGot.activeSelf);
            cell.InitDailyRewardItem(0, 990001, 500, true, false);
            Assert.True(cell.rewardGot.activeSelf);
            Assert.False(cell.todayMark.activeSelf);
            // A claimed cell's background is tinted away from white.
            Assert.NotEqual(Color.white, cell.rewardBg.color);
        }

        [Fact]
        public void StateManagerCountsQuestProgressAgainstTheBenchmarks()
        {
            EnterStoreAsGuest();
            var user = UserManager.Instance;
            // A level-1 benchmark counts as met for 700401 even with num 99, while level 2 does
            // not.
            Assert.True(StateManager.CheckCompleteBenchmark(new GameData.QuestBenchmarkData { level = 1, num = 99 }, 700401));
            Assert.False(StateManager.CheckCompleteBenchmark(new GameData.QuestBenchmarkData { level = 2 }, 700401));
            // baseNum is subtracted from the state count. State 6 with baseNum 2 gives 4, which is
            // short of num 5; state 7 gives 5, which meets it.
            var times = new GameData.QuestBenchmarkData { target = 700701, num = 5, baseNum = 2 };
            user.UpdateState(700701, 6);
            Assert.Equal(4, StateManager.GetNowAmount(times, 700701));
            Assert.False(StateManager.CheckCompleteBenchmark(times, 700701));
            user.UpdateState(700701, 7);
            Assert.True(StateManager.CheckCompleteBenchmark(times, 700701));
            string daily = ConfigManager.GetData("type_quest_daily");
            // Puts a daily quest with id 9 and that benchmark into the player's quests. It counts
            // as complete while its benchmark is met and its state is false.
            var quest = new GameData.QuestData { id = 9, quest_id = 710006, benchmark = new List<GameData.QuestBenchmarkData> { times } };
            user.PlayerQuestData.GetQuestByType(daily)[9] = quest;
            Assert.True(StateManager.CheckQuestComplete(9, 710006, daily));
            quest.state = true;
            // Once the quest's state is true it no longer counts as complete. Id 8 is not among
            // the daily quests, so it is false as well.
            Assert.False(StateManager.CheckQuestComplete(9, 710006, daily));
            Assert.False(StateManager.CheckQuestComplete(8, 710006, daily));
        }

        [Fact]
        public void TheOlderStoreScriptsRunInTheStore()
        {
            EnterStoreAsGuest();
            // Spawning is stopped and the collected exceptions cleared, so the later check sees
            // only what these old scripts throw.
            Find<AIManager>().characterSpawnOff();
            PlayerLoop.RunUntilSettled();
            PlayerLoop.Exceptions.Clear();
            // These named and tagged objects are made before the spawners' first frame runs.
            new GameObject("Customers"); new GameObject("Employees"); new GameObject("Exit") { tag = "exit" };
            var spawn = new GameObject("WareStore") { tag = "wareStore" }.AddComponent<WorkerSpawn>();
            spawn.employee = new[] { "Worker01", "Worker02", "Worker03", "Worker04" }.Select(n => AssetManager.Instance.GetPrefab(n)).ToArray();
            New<CustomerSpawn>().customer = new[] { AssetManager.Instance.GetPrefab("Customer01") };
            PlayerLoop.Frame();
            // The customer the spawner made is looked up by name and becomes the follower's
            // leader.
            var leader = GameObject.Find("CustomerAlone");
            var follower = UnityEngine.Object.Instantiate(AssetManager.Instance.GetPrefab("Worker05"));
            follower.AddComponent<FollowerAI>().leader = leader;
            follower.AddComponent<AnimatorControllerNav>();
            var camera = New<Camera>();
            camera.transform.position = new Vector3(1, 2, 3);
            var follow = New<Camera>().gameObject.AddComponent<FollowMainCamera>();
            follow.mainCamera = camera;
            New<CanvasScaler>().gameObject.AddComponent<CanvasMatch>();
            // Every exception from the run is required to come from MainCustomerAI.Update; any
            // other throw fails the test.
            PlayerLoop.Run(60);
            // the customers the old spawner makes are today's MainCustomerAI, which AIManager sets up (parameterInit)
            Assert.All(PlayerLoop.Exceptions, e => Assert.StartsWith("   at MainCustomerAI.Update()", e.StackTrace));
            Assert.NotNull(GameObject.Find("checkoutMember"));
            Assert.NotNull(GameObject.Find("cleaner"));
            // the restocker and the cargo checker went round the shelves, back to the ware store, and left
            Assert.True(spawn.replenishmentMemberRespawn && spawn.cargoCheckerRespawn && GameObject.Find("cargoChecker") == null);
            // FollowMainCamera copies its main camera's position onto its own object.
            Assert.Equal(camera.transform.position, follow.transform.position);
            UnityEngine.Object.Destroy(leader);
            PlayerLoop.Run(1);
            // Destroying the leader makes the follower go too within a frame; the == null check
            // relies on Unity's equality for destroyed objects.
            Assert.True(follower == null);
        }
    }

    public class Engine : EngineTest
    {
        [Fact]
        public void EffectsKeepPlayingWhileTheGameIsPausedAndSoundsPlayAtTheSoundVolume()
        {
            var ps = New<ParticleSystem>();
            ps.gameObject.AddComponent<EffectAutoDestroy>();
            // With time stopped, EffectAutoDestroy's effect still plays, and it is no longer alive
            // after the longer run.
            Time.timeScale = 0;
            PlayerLoop.Run(1);
            Assert.True(ps.isPlaying);
            PlayerLoop.Run(10);
            Assert.False(ps.IsAlive());
            DigitalRuby.SoundManagerNamespace.SoundManager.SoundVolume = 0.4f;
            var source = UnityEngine.Object.Instantiate(PrefabLibrary.Get("SFX_Click"));
            var play = source.GetComponent<AudioSource>();
            // Adding SourceAudioPlayOnAwake starts the source at once, at SoundManager's
            // SoundVolume.
            source.AddComponent<SourceAudioPlayOnAwake>();
            Assert.True(play.isPlaying);
            Assert.Equal(0.4f, play.volume);
            // SoundVolume is static, so it is set back to 1 for later tests.
            DigitalRuby.SoundManagerNamespace.SoundManager.SoundVolume = 1;
        }

        /// <summary>
        /// Builds the request's web request without sending it. Returns the method, the URL and the
        /// body URL-decoded and parsed as JSON, or a null body when there is no upload handler.
        /// </summary>
        static (string, string, JSONNode) Built(GameRequest request)
        {
            var web = request.InitRequest();
            return (web.method, web.url, web.uploadHandler == null ? null : JSON.Parse(WebUtility.UrlDecode(Encoding.UTF8.GetString(web.uploadHandler.data))));
        }

        [Fact]
        public void TheUnsentRequestsBuildTheirUrlAndBody()
        {
            string login = IPConsts.IP_LOGIN_SERVER, game = IPConsts.IP_GAME_SERVER;
            // TestRequest is a GET on the game server with no body.
            Assert.Equal(("GET", game + "test", (JSONNode)null), Built(new TestRequest()));
            var (method, url, body) = Built(new EventRequest(new GameData.EventData(1, 20, 3)));
            // EventData(1, 20, 3) ends up as the type, ratio and number fields of a POST to
            // api/posts.
            Assert.Equal(("POST", game + "api/posts", 1, 20, 3), (method, url, body["type"].AsInt, body["ratio"].AsInt, body["number"].AsInt));
            Assert.Equal(("GET", login + "login/uuid", (JSONNode)null), Built(GeneralGetRequest.UUID()));
            (method, url, body) = Built(FacebookRequest.UnbindFacebook());
            // Unbinding posts state false to bindFacebook on the login server.
            Assert.Equal(("POST", login + "login/bindFacebook", false), (method, url, body["state"].AsBool));
            foreach (var (type, path) in new[] { (FacebookRequest.RequestType.GET_FRIENDS, "login/getFriends"), (FacebookRequest.RequestType.GET_INVITABLE_FRIENDS, "login/getInvitableFriends") })
            {
                (method, url, body) = Built(FacebookRequest.Facebook(type, "fb7", "tk"));
                // Both friend lists post fbid, token and state true, each to its own login path.
                Assert.Equal((login + path, "fb7", "tk", true), (url, body["fbid"].Value, body["token"].Value, body["state"].AsBool));
            }
            (method, url, body) = Built(GeneralPostRequest.RewardVideo(2));
            Assert.Equal((login + "game/player/getRewardedVideo", 2), (url, body["adType"].AsInt));
            (method, url, body) = Built(GeneralPostRequest.GetFansbook());
            // GetFansbook stamps the body with today's date; only the date part is compared.
            Assert.Equal((login + "game/store/getFansbook", DateTime.Now.Date), (url, DStore.Date.ParseDateTime(body["date"].Value).Date));
            (method, url, body) = Built(GeneralPostRequest.BindAccount("tk", "p1"));
            // BindAccount posts its two arguments as token and playerId.
            Assert.Equal((login + "game/social/bindAccount", "tk", "p1"), (url, body["token"].Value, body["playerId"].Value));
            (method, url, body) = Built(GeneralPostRequest.InvitedFriend("p2"));
            Assert.Equal((login + "game/social/invitedFriend", "p2"), (url, body["playerId"].Value));
        }

        [Fact]
        public void ATapInTheTutorialMasksHoleRunsItsActionAndOnlyThere()
        {
            var camera = New<Camera>();
            camera.orthographic = true;
            // Orthographic size 50 makes the camera show 100 world units from bottom to top,
            // centred on the origin.
            camera.orthographicSize = 50;
            camera.transform.position = new Vector3(0, 0, -10);
            var mask = new GameObject("TutorialMask", typeof(RectTransform)) { layer = 11 };
            mask.AddComponent<Image>();
            mask.AddComponent<PolygonCollider2D>();
            var script = mask.AddComponent<TutorialMaskScript>();
            script._camera = camera;
            script.pointer = new GameObject("Pointer").transform;
            script.aryRect = new Rect[1];
            script.colorBackground = Color.black;
            int taps = 0;
            // Cuts one hole and registers an action that counts taps on it.
            script.CreateNewTutorialMask(new Rect(30, 0, 20, 20), () => taps++);
            var texture = mask.GetComponent<Image>().sprite.texture;
            var pixels = texture.GetPixels();
            // Row 50, column 80 of the mask texture falls in the hole and is clear, while column
            // 50 on that row keeps the black background.
            Assert.Equal(Color.clear, pixels[50 * texture.width + 80]);
            Assert.Equal(Color.black, pixels[50 * texture.width + 50]);
            Assert.True(script.pointer.gameObject.activeSelf);
            // Taps once at world x 0 and once at x 30. A count of one shows that only the tap in
            // the hole ran the action.
            foreach (var x in new[] { 0f, 30f })
            {
                Input.mousePosition = camera.WorldToScreenPoint(new Vector3(x, 0, 0));
                // The button-down flag is held for exactly one frame, which is read as a single
                // tap.
                Input.mouseButtonsDown[0] = true;
                PlayerLoop.Frame();
                Input.mouseButtonsDown[0] = false;
            }
            Assert.Equal(1, taps);
            // Input is static, so the mouse position is put back for later tests.
            Input.mousePosition = Vector3.zero;
        }
    }
}
