/*
 * Routes a numeric destination code to a screen, loading the right scene first when needed. Each
 * destination builds an action that opens its panel or sets up the scene. If DSceneManager already
 * reports the target scene, the action runs at once; otherwise it goes to the matching
 * DSceneManager load method, which runs it after the asynchronous load completes. Store-side
 * destinations share GoToStoreDo. Social destinations go through LoadSocial, whose level and
 * binding checks can refuse the load, and then the action never runs. Roulette and the shop load
 * their scene with no follow-up action.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class GotoManager : Singleton<GotoManager>
{
    /// <summary>
    /// The int is cast to GotoTypeInfo without validation; a code that matches no case does
    /// nothing.
    /// </summary>
    public void Goto(int gotoType)
    {
        switch ((GotoTypeInfo)gotoType)
        {
            case GotoTypeInfo.PRODUCT_PLACEMENT: // 상품진열
                GoToPlacement();
                break;
            case GotoTypeInfo.SHELF_MGT:    // 상품진열대 관리화면으로
                GoToShelfList();
                break;
            case GotoTypeInfo.WORKER_MGT:      // 근무사원 관리화면으로
                GoToWorkerList();
                break;
            case GotoTypeInfo.BUY_BUF:    // 버프 구매 화면으로
                GoToBuyBuff();
                break;
            case GotoTypeInfo.SHELF_UPGRADE:     // 상품진열대 업그레이드
                GoToShelfUpgradeList();
                break;
            case GotoTypeInfo.ROULETTE:       // 럭키룰렛으로
                GoToRoulette();
                break;
            case GotoTypeInfo.RARE: // 희귀가챠로
                GoToAppearanceGahca();
                break;
            case GotoTypeInfo.SHOP: // 상점
                GoToShop();
                break;
            case GotoTypeInfo.STREET_FATE:     // 운명의 상인
                GoToFateStreet();
                break;
            case GotoTypeInfo.FREE_SEND:  // 자유샌드박스
                GoToFreeSend();
                break;
            case GotoTypeInfo.PROFILE: // 유저프로필
                GoToProfile();
                break;
            case GotoTypeInfo.FREIND_STORE: // 친구가게
                GoToFriednShop();
                break;
        }
    }

    private void GoToPlacement()
    {
        Action action = () =>
        {
            // All open panels are returned first, then StoreMainUIPanel is found by object name,
            // so an active object with that name must exist in the loaded store scene.
            UIManager.Instance.ReturnAllPanel(false);

            GameObject mainPanel = GameObject.Find("StoreMainUIPanel");
            StoreMainUI storeMainUIPanel = mainPanel.GetComponent<StoreMainUI>();
            // 상품진열 
            storeMainUIPanel.EditPanelTrigger(true);
        };
        GoToStoreDo(action);
    }
    private void GoToShelfList()
    {
        Action action = () =>
        {
            GameObject panel1 = UIManager.Instance.ShowPanel("ShelfPanel");
        };
        GoToStoreDo(action);
    }
    /// <summary>
    /// Public entry for opening one shelf: shelfData must be assigned before SetShelfInformation,
    /// which fills the panel from it.
    /// </summary>
    public void GoToSpecificShelf(FileData.ShelfFileData shelfData)
    {
        Action action = () =>
        {
            GameObject panel = UIManager.Instance.ShowPanel("ShelfDetailPanel");
            ShelfDetail shelfDetailPanel = panel.GetComponent<ShelfDetail>();
            shelfDetailPanel.shelfData = shelfData;
            shelfDetailPanel.SetShelfInformation();
        };
        GoToStoreDo(action);
    }
    private void GoToWorkerList()
    {
        Action action = () =>
        {
            GameObject panel2 = UIManager.Instance.ShowPanel("WorkerPanel");
        };
        GoToStoreDo(action);
    }
    private void GoToBuyBuff()
    {
        Action action = () =>
        {
            GameObject panel3 = UIManager.Instance.ShowPanel("BuyBuffPanel");
        };
        GoToStoreDo(action);
    }

    private void GoToShelfUpgradeList()
    {
        Action action = () =>
        {
            GameObject panel1 = UIManager.Instance.ShowPanel("ShelfListPanel");
        };
        GoToStoreDo(action);
    }


    private void GoToRoulette()
    {

        // LoadRoulette takes no action, so when the roulette scene is already current this
        // destination does nothing further.
        if (DSceneManager.Instance.CurrentScene != DSceneManager.SceneType.ROULETTE)
        {
            DSceneManager.Instance.LoadRoulette();
        }
      
    }
    private void GoToAppearanceGahca()
    {
        Action action = () =>
        {
            GameObject panel = UIManager.Instance.ShowPanel("AppearanceGachaPanel");
        };
        // Same pattern as GoToStoreDo but for the appearance scene: outside it the action becomes
        // LoadStoreAppearance's completion callback, inside it runs directly.
        if (DSceneManager.Instance.CurrentScene != DSceneManager.SceneType.STORE_APPEARANCE)
        {
            DSceneManager.Instance.LoadStoreAppearance(action);
        }
        else
        {
            action();
        }
    }
    private void GoToShop()
    {
        if (DSceneManager.Instance.CurrentScene != DSceneManager.SceneType.SHOP)
        {
            DSceneManager.Instance.LoadShop();
        }
    }
    private void GoToFateStreet()
    {
        Action action = () =>
        {
            GameObject socialScript = GameObject.Find("SocialCanvas");
            // Depends on the SocialCanvas object from the social scene, which is why the action
            // runs only after LoadSocial finishes or when that scene is already current.
            socialScript.GetComponent<SocialScript>().SetStreetType(SocialScript.StreetType.FATE);
        };
        if (DSceneManager.Instance.CurrentScene != DSceneManager.SceneType.SOCIAL)
        {            
            DSceneManager.Instance.LoadSocial(action);
        }
        else
        {
            action();
        }

    }
    private void GoToFreeSend()
    {
        Action action = () =>
        {
            // Friend street data is fetched only when SocialManager has none cached. After a
            // fetch, the panel is shown from the request's complete action, and the return keeps
            // it from also being shown here.
            if (SocialManager.Instance.GetStreetData((int)SocialScript.StreetType.FRIEND) == null)
            {
              
                SocialRequest request = SocialRequest.GetStreetData((int)SocialScript.StreetType.FRIEND);
                request.SetCompleteAction(() =>
                {
                    UIManager.Instance.ShowPanel("SendGiftPanel");
                });
                // The request is queued first, and StartSend then sends the queue.
                DNetworkManager.Instance.PushRequest(request);
                DNetworkManager.Instance.StartSend();
                return;
            }
            UIManager.Instance.ShowPanel("SendGiftPanel");
        };
        if (DSceneManager.Instance.CurrentScene != DSceneManager.SceneType.SOCIAL)
        {
            DSceneManager.Instance.LoadSocial(action);
        }
        else
        {
            action();
        }
    }
    private void GoToProfile()
    {
        Action action = () =>
        {
            var profilePanel = UIManager.Instance.ShowPanel("ProfilePanel");
            ProfilePanel profile = profilePanel.GetComponent<ProfilePanel>();
            // Opens the current player's own profile, passing an empty completion callback.
            profile.InitData(UserManager.Instance.playerId,()=> 
            {
               
             });
        };
        if (DSceneManager.Instance.CurrentScene != DSceneManager.SceneType.SOCIAL)
        {
            DSceneManager.Instance.LoadSocial(action);
        }
        else
        {
            action();
        }
    }
    private void GoToFriednShop()
    {
        Action action = () =>
        {
            var friendStore = UIManager.Instance.ShowPanel("FriendShopPanel");
            FriendShopPanel profile = friendStore.GetComponent<FriendShopPanel>();
            // Passes the current player's own id to the friend shop panel.
            profile.InitData(UserManager.Instance.playerId);
        };
        if (DSceneManager.Instance.CurrentScene != DSceneManager.SceneType.SOCIAL)
        {
            DSceneManager.Instance.LoadSocial(action);
        }
        else
        {
            action();
        }
    }


    /// <summary>
    /// Shared by the store-side destinations. Outside the STORE scene, the action becomes
    /// LoadStore's completion callback and the early return keeps it from running twice; inside, it
    /// runs immediately. Example: from SOCIAL, Goto with WORKER_MGT loads Store and only then shows
    /// WorkerPanel.
    /// </summary>
    private void GoToStoreDo(Action action)
    {
        if (DSceneManager.Instance.CurrentScene != DSceneManager.SceneType.STORE)
        {
            DSceneManager.Instance.LoadStore(action);
            return;
        }
        action();
    }



    /// <summary>
    /// A protected constructor means outside code cannot create this class with new.
    /// </summary>
    protected GotoManager() { }
}
