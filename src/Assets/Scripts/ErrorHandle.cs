/*
 * Turns server error replies and HTTP failures into player-facing dialogs. A parsed JSON reply
 * with an error object, or a bare HTTP status from the request queue, becomes a numeric error code
 * plus a handle code, and both paths end in the long OnError overload. That overload clears the
 * purchase-waiting state and picks a message and an optional action/cancel pair by error code. If
 * no action was set, it chooses one from the handle code, then shows either a one-button check
 * message or a two-button common box. Some branches chain further dialogs or queue follow-up
 * requests on DNetworkManager.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ErrorHandle
{
    /// <summary>
    /// Reads error.error.index and error.error.handle from a reply. When error is an object it
    /// shows the dialog and returns the index; a reply without an error object returns 0, which
    /// callers treat as success. Any exception inside, including one thrown while building the
    /// dialog, is logged together with the raw reply, and the method then returns 0.
    /// </summary>
    public static int OnError(SimpleJSON.JSONNode N, UnityAction errorAction)
    {
        try
        {
            if (N["error"].IsObject)
            {
                int error_code = N["error"]["error"]["index"].AsInt;
                string handle_code = (string)N["error"]["error"]["handle"];

                // Stays null when error.param is missing or not an array, so the dialog receives
                // no parameters; otherwise each entry is cast to string in order.
                string[] param = null;
                if (N["error"]["param"].IsArray)
                {
                    param = new string[N["error"]["param"].Count];
                    for (int i = 0; i < N["error"]["param"].Count; i++)
                    {
                        param[i] = (string)N["error"]["param"][i];
                    }
                }


                // errorAction is only forwarded here; it runs later, from a dialog button, not at
                // this point.
                OnError(error_code, handle_code, errorAction, param);

                return error_code;
            }
        }
        catch (Exception ex)
        {
            Debug.Log(N.ToString());
            Debug.LogError(ex.ToString());
        }

        return 0;
    }

    /// <summary>
    /// Shows the dialog for a locally detected error. The handle code comes from LanguageManager's
    /// table for that code, and no follow-up action is passed.
    /// </summary>
    public static void OnError(int errorCode, string[] para = null)
    {
        OnError(errorCode, LanguageManager.GetErrorHandle(errorCode), null, para);
    }

    /// <summary>
    /// Maps a failed HTTP status to a client error code and shows it: 0 and 500–508 give 90006, 404
    /// gives 90060, and anything else gives 90007. It returns true only for the first two groups,
    /// so for example 403 shows 90007 and returns false.
    /// </summary>
    public static bool OnResponseError(long responseCode)
    {
        int errorCode = 0;
        switch (responseCode)
        {
            case 0:
            case 500:
            case 501:
            case 502:
            case 503:
            case 504:
            case 505:
            case 506:
            case 507:
            case 508:
                errorCode = 90006;
                OnError(errorCode, LanguageManager.GetErrorHandle(errorCode));
                return true;
            case 404:
                errorCode = 90060;
                OnError(errorCode, LanguageManager.GetErrorHandle(errorCode));
                return true;
            default:
                errorCode = 90007;
                OnError(errorCode, LanguageManager.GetErrorHandle(errorCode));
                return false;
        }
    }

    /// <summary>
    /// Shows the dialog for one error. The error code picks the message and may preset action and
    /// cancel; handleCode supplies action only if none was preset. With a null cancel, a one-button
    /// check message runs action and then errorAction. With a non-null cancel, a two-button common
    /// box runs errorAction only after cancel. For code 90110, para is indexed without a null
    /// check, so callers must pass at least one entry.
    /// </summary>
    public static void OnError(long errorCode, string handleCode, UnityAction errorAction = null, string[] para = null)
    {
        string message = "";

        // Cleared first for every error, AUTO_LOGIN included.
        UIManager.Instance.SetWaitingPurchase(false);
        // AUTO_LOGIN calls LoginWithFirebase(false) in place of any sound or dialog, and
        // errorAction is not run on this path.
        if (handleCode.Equals("AUTO_LOGIN"))
        {
            AccountManager.Instance.LoginWithFirebase(false);
        }
        else
        {
            AudioSourceManager.Instance.PlaySoundError();

            string title = string.Empty;
            string cancelString = string.Empty;
            UnityAction cancel = null;
            UnityAction action = null;

            switch (errorCode)
            {
                // Code 0 reuses the 90006 message and forces the RESTART handle, whatever handle
                // code was passed, so dismissing it calls DSceneManager.StartGame.
                case 0:
                    message = LanguageManager.GetErrorMessage(90006);
                    title = LanguageManager.GetText("error");
                    handleCode = "RESTART";
                    break;
                // para[0] is a key for LanguageManager.GetName and its name fills the message.
                // Three matching values replace the message and set both action and cancel, which
                // leads to the two-button box. Any other value leaves both null, so the handle
                // code decides the button.
                case 90110:
                    string nameType = LanguageManager.GetName(para[0]);
                    message = LanguageManager.GetErrorMessage((int)errorCode, nameType);
                    title = LanguageManager.GetText("error");

                    // Compared as strings, so para[0] must hold the plain decimal form, e.g.
                    // "990001".
                    if (para[0] == 990001.ToString())
                    {
                        message = LanguageManager.GetText("popupui_info_nocoin");
                        action = () =>
                            {
                                UIManager.Instance.PopCommonBox();
                                GameObject panel = UIManager.Instance.ShowPanelOnTop("BuyCoinPanel");
                                panel.GetComponent<BuyCoinPanel>().InitBuyCoinPanel(FileData.BuyShopFileData.ShopType.COIN);
                            };
                        cancel = new UnityAction(UIManager.Instance.PopCommonBox);
                    }
                    else if (para[0] == 990004.ToString())
                    {
                        message = LanguageManager.GetText("popupui_info_nosocialcoin");
                        action = () =>
                            {
                                UIManager.Instance.PopCommonBox();
                                GameObject panel = UIManager.Instance.ShowPanelOnTop("BuyCoinPanel", "BuySocialCoinPanel");
                                panel.GetComponent<BuyCoinPanel>().InitBuyCoinPanel(FileData.BuyShopFileData.ShopType.SOCIAL_COIN);
                            };
                        cancel = new UnityAction(UIManager.Instance.PopCommonBox);
                    }
                    else if (para[0] == 990010.ToString() || para[0] == 990011.ToString())
                    {
                        // Both values open BuySoySaucePanel as the main action; only 990010 can
                        // turn the cancel button into a rewarded-video offer.
                        action = () => 
                        {
                            UIManager.Instance.PopCommonBox();
                            UIManager.Instance.ShowPanelOnTop("BuySoySaucePanel");
                        };
                        message = LanguageManager.GetText("popupui_info_nosoysauce");
                        Debug.Log("type : " + para[0]);
                        // The video offer also needs a loaded ad; without one, cancel just closes
                        // the box.
                        if (para[0] == 990010.ToString() && ADManager.Instance.IsLoaded)
                        {
                            int amount = UserManager.Instance.PlayerMarket.videoSoysauce;
                            // True only when videoTimes has reached shop_market_video_limit and
                            // VideoUpdateDate counts as today for IsToday with
                            // default_update_hour. For example, with a limit of 3, videoTimes 3
                            // and a VideoUpdateDate on an earlier day, bLimit is false and the
                            // offer is shown.
                            bool bLimit = UserManager.Instance.PlayerMarket.videoTimes >= (int)ConfigManager.GetData("shop_market_video_limit") && DStore.Date.IsToday(UserManager.Instance.PlayerMarket.VideoUpdateDate, ConfigManager.GetData("default_update_hour").AsInt);
                            Debug.Log("bLimit : " + bLimit + " , get : " + amount);
                            // A video reward amount of 0 also suppresses the offer.
                            if(!bLimit && amount!=0)
                            {
                                // Cancel closes this box, then shows the reward text for
                                // confirmation. Only on confirm does it hand GetSoysauceRequest to
                                // ShowAd as its callback; amount is captured when the dialog is
                                // built.
                                cancel = () => 
                                {
                                    UIManager.Instance.PopCommonBox();
                                    UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("watch_video_reward", amount.ToString(), LanguageManager.GetName(990010)));
                                    UIManager.Instance.PopUpConfirmMessage(() => 
                                    {
                                        ADManager.Instance.ShowAd(GetSoysauceRequest);
                                    });
                                };
                            }
                            else
                            {
                                cancel = new UnityAction(UIManager.Instance.PopCommonBox);
                            }
                        }
                        else
                        {
                            cancel = new UnityAction(UIManager.Instance.PopCommonBox);
                        }
                    }
                    break;
                // Bag full: the main button starts an expansion flow instead of just closing.
                // cancel stays null, so a one-button check message is shown and errorAction runs
                // right after the flow's first step.
                case 90120:
                    Debug.Log("ERROR_BAG_FULL");
                    message = LanguageManager.GetErrorMessage((int)errorCode);
                    cancelString = LanguageManager.GetText("expand");
                    action = () =>
                        {
                            // Looks up the tier after the player's current CapacityId at the
                            // moment of the press; a null result shows message 90121 and stops
                            // there.
                            FileData.BagCapacityData bagData = DataManager.Instance.GetNextCapacityData(UserManager.Instance.PlayerBag.CapacityId);
                            if (bagData == null)
                            {
                                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90121));
                                UIManager.Instance.PopUpMessage();
                            }
                            else
                            {
                                int cost = bagData.cost;
                                int cost_type = bagData.cost_type;
                                // The gain over the bag's capacity without effects, e.g. a tier
                                // capacity of 60 against a current 50 gives 10.
                                int gridCount = bagData.capacity - UserManager.Instance.PlayerBag.GetBagCapacityWithoutEffect();

                                UIManager.Instance.PushCommonBox(LanguageManager.GetText("popupui_info_noitemspace", cost.ToString(), LanguageManager.GetName(cost_type), gridCount.ToString()), () =>
                                {
                                    // Checked on confirm and before the resource check, so a
                                    // player below the tier level sees the level message and no
                                    // request is sent.
                                    if(bagData.level > UserManager.Instance.PlayerBasicData.revenue_level)
                                    {
                                        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("needlv", bagData.level.ToString()));
                                        UIManager.Instance.PopUpMessage();
                                        return;
                                    }

                                    // A failed resource check returns without sending the request.
                                    if (!UserManager.Instance.CheckResourceEnoughWithError(cost_type, cost, false))
                                    {
                                        return;
                                    }

                                    // Cost, cost_type and the target capacity go to the server as
                                    // query pairs; the success message appears only when the reply
                                    // carries no error code.
                                    GeneralGetRequest request = new GeneralGetRequest("game/player/incBagCapacity", "cost", cost.ToString(), "cost_type", cost_type.ToString(), "capacity", bagData.capacity.ToString());
                                    request.SetCompleteAction(() =>
                                    {
                                        string str = LanguageManager.GetText("info_openok");
                                        UIManager.Instance.PopUpMessage(str);
                                    });
                                    DNetworkManager.Instance.PushRequest(request).StartSend();

                                }, () =>
                                {

                                    // Declining the expansion offers to open the bag so materials
                                    // can be sold.
                                    UIManager.Instance.PushCommonBox(LanguageManager.GetText("bag_full_to_sell_material"), () =>
                                    {
                                        if (DSceneManager.Instance.CurrentScene == DSceneManager.SceneType.STORE)
                                        {
                                            // Relies on a scene object named EditManager that
                                            // carries EditStoreManager whenever the current scene
                                            // is STORE; in grid mode the bag is not opened.
                                            EditStoreManager editManager = GameObject.Find("EditManager").GetComponent<EditStoreManager>();
                                            if (!editManager.bGridMode)
                                            {
                                                UIManager.Instance.ShowPanel("BagPanel", true);
                                            }
                                            else
                                            {
                                                UIManager.Instance.PopUpMessage(LanguageManager.GetText("bag_cannot_open"));
                                            }
                                        }
                                        else
                                        {
                                            // Outside the store the scene is loaded first, and the
                                            // bag opens in the load callback.
                                            DSceneManager.Instance.LoadStore(() =>
                                            {
                                                UIManager.Instance.ShowPanel("BagPanel", true);
                                            });
                                        }
                                    });
                                });
                            }
                        };
                    break;
                // When para has an entry, a second message naming that item is appended. para[0]
                // must parse as an int, or int.Parse throws out of this method.
                case 90501:
                    message = LanguageManager.GetErrorMessage((int)errorCode);
                    if (para != null && para.Length > 0)
                    {
                        string itemName = LanguageManager.GetName(int.Parse(para[0]));
                        message += LanguageManager.GetErrorMessage(90502, itemName);
                    }
                    title = LanguageManager.GetText("info");
                    break;
                // Any other code passes all parameters into its message template.
                default:
                    if (para != null && para.Length > 0)
                    {
                        message = LanguageManager.GetErrorMessage((int)errorCode, para);
                    }
                    else
                    {
                        message = LanguageManager.GetErrorMessage((int)errorCode);
                    }
                    title = LanguageManager.GetText("error");
                    break;
            }
            Debug.Log("error code : " + errorCode + ", handleCode : " + handleCode + "\nMessage : " + message);
            // 90021 also calls LogoutFacebook, in addition to the dialog that follows.
            if (errorCode == 90021)
                AccountManager.Instance.LogoutFacebook();
            #region send error to handle code
            // The handle code picks the main button only when no error-specific action was set.
            // For example, 90120 keeps its expansion flow whatever the handle says.
            if (action == null)
            {
                switch (handleCode)
                {
                    // FORCE_UPDATE opens the update page and sets no cancel, so it gets the
                    // one-button message; UPDATE adds a close button and uses the two-button box.
                    case "FORCE_UPDATE":
                        action = () => 
                        { 
                            Application.OpenURL("https://app.example/update");
                        };
                        break;
                    case "UPDATE":
                        action = () => { Application.OpenURL("https://app.example/update"); };
                        cancel = new UnityAction(UIManager.Instance.PopCommonBox);
                        break;
                    // REGISTER clears the saved account before restarting, so the restart begins
                    // without it.
                    case "REGISTER":
                        action = () =>
                        {
                            Debug.Log("REGISTER");
                            UIManager.Instance.PopAllCommonBox();
                            SaveManager.ClearAccount();
                            DSceneManager.Instance.StartGame();
                        };
                        break;
                    case "RESTART":
                        action = () =>
                        {
                            Debug.Log("Restart");
                            DSceneManager.Instance.StartGame();
                        };
                        break;
                    case "LOGIN":
                        action = () =>
                        {
                            UIManager.Instance.PopAllCommonBox();
                            AccountManager.Instance.LoginWithFirebase();
                        };
                        break;
                    case "POP_TO_ROOT":
                        action = UIManager.Instance.PopAllCommonBox;
                        break;
                    // NONE shows nothing and errorAction never runs; the error sound has already
                    // played.
                    case "NONE":
                        return;
                    // Unknown handle codes fall back to closing the box.
                    default:
                        action = new UnityAction(UIManager.Instance.PopCommonBox);
                        break;
                }
            }
            // cancel is set only by the matching 90110 branches and by UPDATE; every other error
            // uses the one-button message.
            if (cancel == null)
            {
                UIManager.Instance.PreparePopUpMessageItem(message);
                UIManager.Instance.PopUpCheckMessage(() =>
                {
                    action();
                    if (errorAction != null)
                    {
                        errorAction();
                    }
                });
            }
            else
            {
                // In the two-button box errorAction runs only from cancel, so taking the main
                // action skips it.
                UIManager.Instance.PushCommonBox(message, () =>
                {
                    action();
                }, () => 
                {
                    cancel();
                    if (errorAction != null)
                    {
                        errorAction();
                    }
                });
            }
            #endregion
        }
    }

    /// <summary>
    /// Sends game/purchase/buyVideoSoysauce through the queue. On an error-free reply it calls
    /// ShowGetItem(false) and refreshes the market through ShopManager.UpdateMarketEvent.
    /// </summary>
    public static void GetSoysauceRequest()
    {
        GeneralGetRequest request = new GeneralGetRequest("game/purchase/buyVideoSoysauce");
        request.SetCompleteAction(() =>
        {
            UIManager.Instance.ShowGetItem(false);
            ShopManager.UpdateMarketEvent();
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
}
