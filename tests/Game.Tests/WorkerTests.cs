/*
 * Tests the worker features by running UI steps and checking both the shown text and the server's
 * player record. Own and StoreLevel write the same value to the server player, under
 * Server.SyncRoot, and to the client's UserManager copies, so both sides agree without a fresh
 * login. They cover the party panel, pay raises and promotion, compounding and selling pieces,
 * gacha payment and insurance, and worker stories with their chapters.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Workers: the panel and party, detail, pay and promotion, compound and selling, the gacha, the dramas.
public class WorkerTests : GameTest
{
    GameServer.Player P { get { return Server.Players.Single(); } }

    // What a login would bring after the server changed: the same on both sides.
    void Own(int id, int n)
    {
        lock (Server.SyncRoot) P.Inventory[id] = n;
        // The client entry is replaced with a new OwnMaterial, so any earlier count is dropped.
        UserManager.Instance.PlayerBag.ownInventory[id] = new GameData.OwnMaterial(id, n);
    }

    void StoreLevel(int level)
    {
        lock (Server.SyncRoot) P.RevenueLevel = level;
        UserManager.Instance.PlayerBasicData.revenue_level = level;
    }

    [Fact]
    public void ThePanelSortsThePartyFirstAndAPartyChangeIsSentWhenItCloses()
    {
        EnterStoreAsGuest();
        Run("StoreMainUI.WorkerButtonOnClick");
        var panel = Find<WorkerPanelManager>();
        // The three party members, 200103, 200101 and 200102, are listed ahead of the other
        // workers.
        Assert.Equal(new[] { 200103, 200101, 200102, 200105, 200106, 200104 },
            panel.workerListContent.Cast<Transform>().Select(t => t.GetComponent<WorkerItem>().workerId));
        // Only the first three of the six party slots are filled at the start.
        Assert.Equal(new[] { true, true, true, false, false, false }, panel.partyMemberPanel.Select(m => m.workerBackground.gameObject.activeSelf));
        Assert.Contains("These are your staff.", Run("show TutorialGodVoiceScript"));
        Run("tap TutorialGodVoice");   // a tap closes the hint
        Assert.False(UIManager.Instance.CheckPanelExist("TutorialGodVoice"));

        // Without an index this acts on the first item, 200103, which leaves the party: its button
        // reads Assign and slot 2 empties.
        Run("WorkerItem.WorkerAddInParty");
        Assert.Contains("WorkerItem_200103/OperateButton/OperateText: Assign", Run("show WorkerPanelManager"));
        Assert.False(panel.partyMemberPanel[2].workerBackground.gameObject.activeSelf);
        Run("UIManager.ReturnPanel");
        // The server sees the change only once the panel returns; a party has six slots, with -1
        // for an empty one.
        Assert.Equal(new[] { 200101, 200102, -1, -1, -1, -1 }, P.Parties[0]);
        // The workers walking in the store follow the new party at once.
        Assert.Equal(new[] { 200101, 200102 }, Object.FindObjectsOfType<WorkerAI>().Select(w => w.workerId).OrderBy(i => i));
        Run("StoreMainUI.WorkerButtonOnClick", "WorkerItem[2].WorkerAddInParty", "UIManager.ReturnPanel");   // put back: in the running store at once
        Assert.Equal(new[] { 200101, 200102, 200103 }, Object.FindObjectsOfType<WorkerAI>().Select(w => w.workerId).OrderBy(i => i));
    }

    [Fact]
    public void DetailShowsTheWorkerAndPayRaisesAndPromotionGoThroughTheServer()
    {
        EnterStoreAsGuest();
        // Store level 4 is needed for a pay raise; the next test is refused with error 90300
        // without it.
        StoreLevel(4);
        Run("StoreMainUI.WorkerButtonOnClick", "WorkerItem.OnPointerClick -");
        string shown = Run("show WorkerDetail");
        // The first item opens 200103 (Chloe) at level 1, with 0 of 10 promotion pieces and skill
        // 1 still locked.
        foreach (var s in new[] { "workerNameText: Chloe", "levelValueText: 1", "salaryValueText: 80", "speedValueText: 16",
                                  "PayRaiseValueText: 300", "QuantityText: 0/10", "SkillDescription_1/SkillCondition: Unlocks at promotion 1" })
            Assert.Contains(s, shown);

        Run("WorkerDetail.WorkerLevelUp");
        Assert.Equal(2, P.Workers[200103].Level);
        shown = Run("show UIManager");
        Assert.Contains("ValueBefore: 1", shown);
        Assert.Contains("ValueAfter: 2", shown);

        // After confirming, the worker rises from 2 to 4, the store level set above.
        Run("WorkerDetail.WorkerLevelUpAllCheck");
        Run("tap ConfirmButton");
        Assert.Equal(4, P.Workers[200103].Level);
        Assert.Contains("levelValueText: 4", Run("show WorkerDetail"));

        // Ten pieces match the 0/10 need; promotion uses all of them, and the next promotion needs
        // 6.
        Own(618103, 10);
        Run("WorkerDetail.WorkerPromotionUp");
        Assert.Equal(1, P.Workers[200103].Promotion);
        Assert.Equal(0, P.Inventory[618103]);
        shown = Run("show WorkerDetail");
        Assert.DoesNotContain("SkillDescription_1/SkillCondition", shown);
        Assert.Contains("QuantityText: 0/6", shown);
    }

    [Fact]
    public void PayRaisesAreRefusedAboveTheStoreLevelWithoutCoinsAndAtTheLevelLimitAndPromotionWithoutPieces()
    {
        EnterStoreAsGuest();
        Run("StoreMainUI.WorkerButtonOnClick", "WorkerItem.OnPointerClick -");
        Run("WorkerDetail.WorkerLevelUp");
        // At the default store level a raise gives error 90300, and promotion with no pieces gives
        // 90110 naming piece 618103.
        Assert.Contains(LanguageManager.GetErrorMessage(90300), Run("show UIManager"));
        Run("WorkerDetail.WorkerPromotionUp");
        Assert.Contains(LanguageManager.GetErrorMessage(90110, LanguageManager.GetName(618103)), Run("show UIManager"));
        Assert.Equal(0, P.Workers[200103].Promotion);
        StoreLevel(4);
        // Only the client's coins are cut to 100, below the raise cost of 300, so the no-coin
        // popup shows.
        UserManager.Instance.PlayerBasicData.coin = 100;
        Run("WorkerDetail.WorkerLevelUp");
        Assert.Contains(LanguageManager.GetText("popupui_info_nocoin"), Run("show UIManager"));
        StoreLevel(60);
        // With the store at 60 and the worker at 50, the refusal is the level limit and not the
        // store level.
        UserManager.Instance.PlayerWorkerData.ownWorker[200103].worker_level = 50;
        Run("WorkerDetail.WorkerLevelUpAllCheck");
        Assert.Contains(LanguageManager.GetText("worker_reach_maxlv"), Run("show UIManager"));
        // Every refusal in this test is made by the client, so no level-up request reaches the
        // server.
        Assert.DoesNotContain("POST game/worker/levelUpWorker", Server.Requests);
    }

    [Fact]
    public void PiecesCompoundIntoAWorkerAndSellForCoins()
    {
        EnterStoreAsGuest();
        // Fifty-five pieces; compounding uses 50 and leaves 5.
        Own(618104, 55);
        Run("StoreMainUI.WorkerButtonOnClick");
        Assert.Contains("WorkerItem_200104/OperateButton/OperateText: " + LanguageManager.GetText("compound"), Run("show WorkerPanelManager"));
        Run("WorkerItem.WorkerCompound");
        Assert.True(P.Workers.ContainsKey(200104));
        Assert.Equal(5, P.Inventory[618104]);
        Assert.Contains("WorkerItem_200104/OperateButton/OperateText: " + LanguageManager.GetText("worker_addin_party"), Run("show WorkerPanelManager"));

        long coins = P.Coin;
        // Selling the 5 left pieces at the maximum shows 1000 coins, i.e. 200 each.
        Run("WorkerPanelManager.SwitchSellMode", "WorkerItem.OnPointerClick -", "SellPanelScript.PressMaxBtn");
        Assert.Contains("coinValueText: 1000", Run("show SellPanelScript"));
        Run("SellPanelScript.Confirm");
        Assert.Equal(0, P.Inventory[618104]);
        Assert.True(P.Coin >= coins + 1000);
        Assert.Contains("WorkerItem_200104/PieceLayout/PieceText: 0", Run("show WorkerPanelManager"));
    }

    [Fact]
    public void ADrawIsPaidWithATicketAndItsResultIsRevealed()
    {
        EnterStoreAsGuest();
        // Two tickets pay two single draws at 1 each, so they run out after the repeat below.
        Own(617101, 2);
        Run("MainUIScript.ClickShop");
        Assert.Contains("gachaOneCostValue: 1", Run("show WorkerGachaItem"));
        Run("WorkerGachaItem.GachaOne");
        Run("tap ConfirmButton");
        Assert.Equal(1, P.Inventory[617101]);
        var result = Find<WorkerGachaResultScript>();
        Assert.Single(result.resultContent.Cast<Transform>());

        // After a single draw the result button shows, and there is no next button.
        Run("WorkerGachaResultScript.GachaStart", "wait 2");
        Assert.True(result.resultBtn.activeSelf);
        Assert.False(result.nextBtn.activeSelf);
        Run("WorkerGachaResultScript.ShowFinalResult");
        Assert.True(result.animator.GetCurrentAnimatorStateInfo(0).IsName("GachaResult"));
        Run("WorkerGachaResultScript.OneMoreGacha");
        Run("tap ConfirmButton");
        Assert.Equal(0, P.Inventory[617101]);
        Assert.Equal(2, P.GachaRecords.Count);
        Run("WorkerGachaResultScript.Leave");
        Assert.Empty(Object.FindObjectsOfType<WorkerGachaResultScript>());
    }

    [Fact]
    public void TenDrawsArePaidWithCouponsThenSoySauceAndTooFewAreRefused()
    {
        EnterStoreAsGuest();
        // A hundred coupons pay one ten-draw in full (100 to 0), and that draw gives ten results.
        Own(617104, 100);
        Run("MainUIScript.ClickShop", "WorkerGachaItem.GachaTen");
        Run("tap ConfirmButton");
        Assert.Equal(0, P.Inventory[617104]);
        var result = Find<WorkerGachaResultScript>();
        Assert.Equal(10, result.resultContent.childCount);
        Run("WorkerGachaResultScript.GachaStart", "wait 4", "WorkerGachaResultScript.playGachaResult", "wait 2");
        Assert.True(result.nextBtn.activeSelf);

        // With no coupons left, the 20 soy sauce are too few, so the client refuses and the server
        // gets only the first gacha request.
        Run("WorkerGachaResultScript.TenMoreGacha");
        Run("tap ConfirmButton");
        Assert.Contains(LanguageManager.GetText("popupui_info_nosoysauce"), Run("show UIManager"));
        Assert.Equal(1, Server.Requests.Count(r => r == "POST game/worker/gachaWorker"));
        Assert.Equal(20, P.SoySauce);

        // Free soy sauce is set on both sides, and with it the second ten-draw goes through,
        // giving 20 records.
        lock (Server.SyncRoot) P.FreeSoySauce = 300;
        UserManager.Instance.PlayerBasicData.free_soy_sauce = 300;
        Run("WorkerGachaResultScript.TenMoreGacha");
        Run("tap ConfirmButton");
        Assert.Equal(0, P.SoySauce);
        Assert.Equal(20, P.GachaRecords.Count);
    }

    [Fact]
    public void TheInsuranceBringsARareWorkerAndADuplicateTurnsIntoPieces()
    {
        EnterStoreAsGuest();
        lock (Server.SyncRoot)
        {
            // The player already owns the workers 200104 to 200106, so a rare pull is likely a
            // duplicate.
            foreach (int id in new[] { 200104, 200105, 200106 }) P.Gain(Server.Data, id, P.CreatedAt);
            // A star count of 50 makes the draw give a worker of rate 4 or more.
            P.Insurance["510001"] = new Newtonsoft.Json.Linq.JObject { ["star_count"] = 50, ["activity_count"] = 0 };
        }
        Own(617101, 1);
        Run("MainUIScript.ClickShop", "WorkerGachaItem.GachaOne");
        Run("tap ConfirmButton");
        var record = P.GachaRecords.Single();
        // "from" holds the drawn worker and "itemId" holds what was given, its piece, in a number
        // equal to that rate's compound need.
        var worker = DataManager.Instance.GetWorkerDataById((int)record["from"]);
        Assert.True(worker.worker_rate >= 4);
        Assert.Equal(worker.part, (int)record["itemId"]);
        Assert.Equal(DataManager.Instance.GetWorkerCompoundPiece(worker.worker_rate), P.Inventory[worker.part]);
        // The insurance star count is reset to 0 once it is used.
        Assert.Equal(0, UserManager.Instance.PlayerGachaPool.GetInsuranceDataById(510001).star_count);
        Assert.Contains(LanguageManager.GetText("worker_gacha_conversion", P.Inventory[worker.part].ToString()), Run("show WorkerGachaResultScript"));
    }

    [Fact]
    public void TheContentPanelShowsTheHistoryAndTheRates()
    {
        EnterStoreAsGuest();
        Own(617101, 1);
        Run("MainUIScript.ClickShop", "WorkerGachaItem.GachaOne");
        Run("tap ConfirmButton");
        Run("WorkerGachaResultScript.Leave", "WorkerGachaItem.ShowContent");
        var record = P.GachaRecords.Single();
        // The history names the drawn worker when "from" is above 0, and the given item otherwise.
        Assert.Contains(LanguageManager.GetName((int)record[(int)record["from"] > 0 ? "from" : "itemId"]), Run("show WorkerGachaContentPanel"));
        Run("WorkerGachaContentPanel.SetGachaProbability true");
        string shown = Run("show WorkerGachaContentPanel");
        // The rate tab lists both a 4.00% and a 50.00% entry.
        Assert.Contains("ProbabilityText: 4.00%", shown);
        Assert.Contains("ProbabilityText: 50.00%", shown);
        Run("WorkerGachaContentPanel.SetGachaNotice true");
        Assert.Contains(LanguageManager.GetText("worker_gacha_notice"), Run("show WorkerGachaContentPanel"));
    }

    [Fact]
    public void AStoryPlaysFromTheCollectionAndItsChoiceBringsTheReward()
    {
        EnterStoreAsGuest();
        string shown = Run("UIManager.ShowPanel WorkerEventCollePanel", "show WorkerEventColleScript");
        // No stories are collected yet, 0 of 4.
        Assert.Contains("collectionProgressValue: 0/4", shown);
        Assert.Contains("NoHaveText: Not obtained", shown);
        Run("WorkerEventColleItem.OnPointerClick -");
        var detail = Find<WorkerEventColleDetail>();
        // The first collection item opens the detail for "Amy's Morning", and the handle button
        // starts its story.
        Assert.Contains("EventName: Amy's Morning", Run("show WorkerEventColleDetail"));
        Run("tap HandleButton", "wait 2");

        var drama = Find<WorkerEventManager>();
        Assert.Contains("dialogueText: Morning! Time to open the shop.", Run("show WorkerEventManager"));
        Run("tap ContinueButton", "wait 2");
        // After the first line, both choices are offered.
        Assert.True(drama.choiceOne.activeSelf && drama.choiceTwo.activeSelf);
        long coins = P.Coin;
        Run("tap ChoiceOne", "wait 2");
        // Choice one pays at least 300 coins and leads on to the ending line.
        Assert.True(P.Coin >= coins + 300);
        Assert.Contains("dialogueText: Hurry, the doors open soon!", Run("show WorkerEventManager"));
        Assert.Equal(LanguageManager.GetText("end"), drama.continueText.text);
        Run("tap ContinueButton");
        // Ending the story returns to the same detail panel instance.
        Assert.Same(detail, Find<WorkerEventColleDetail>());
        Assert.DoesNotContain("860301", P.DramaBook);
        // The story marks the 860003 drama of worker 200101 with bNext set, and 860301 does not
        // enter the drama book.
        Assert.True((bool)P.Workers[200101].Drama["860003"]["bNext"]);
    }

    [Fact]
    public void AChapterOutsideTheBookIsRefusedAndAClearedChapterOpensTheNext()
    {
        EnterStoreAsGuest();
        // Chapter 860102 is refused with error 90060 and no story opens.
        Run("UIManager.ShowPanel WorkerEventCollePanel", "WorkerEventColleItem.OnPointerClick -", "WorkerEventColleDetail.HandleEvent 860001 860102");
        Assert.Contains(LanguageManager.GetErrorMessage(90060), Run("show UIManager"));
        Assert.Empty(Object.FindObjectsOfType<WorkerEventManager>());
        // Once the player owns worker 200105, chapter 860101 can be played.
        lock (Server.SyncRoot) P.Gain(Server.Data, 200105, P.CreatedAt);
        Run("WorkerEventColleDetail.HandleEvent 860001 860101");
        Run("wait 2", "tap ContinueButton", "wait 2", "tap ContinueButton", "wait 2");
        Run("tap ChoiceTwo", "wait 2");
        Assert.Contains("dialogueText: Hmm, it might get in the way there", Run("show WorkerEventManager"));
        // Clearing 860101 with choice two adds 860102 to the book, after 860201; 860301 is left
        // out of the comparison.
        Assert.Equal(new[] { "860201", "860102" }, P.DramaBook.Where(c => c != "860301"));
        // Worker 200105 now records 860102 as its current chapter of 860001.
        Assert.Equal(860102, (int)P.Workers[200105].Drama["860001"]["chapter"]);
    }
}
