/*
 * Persistent singleton that owns scene switching, background music, the logo panel and the
 * resume-time re-login check. The first instance starts the game by force-loading the loading
 * scene. After that, every scene change goes through LoadScene: it picks the music, resets the
 * shared UI, records the target scene and starts an asynchronous Unity load. Once that load
 * completes, it runs per-scene setup and then the caller's action. Loading-scene and main-scene
 * setup continue in coroutines that wait for other managers to report initialized, and
 * OnApplicationPause reads the static bNotlogin flag that ADManager sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Firebase.Analytics;
using System;

public class DSceneManager : MonoBehaviour
{
	static DSceneManager instance = null;

    /// <summary>
    /// Set by ADManager when a rewarded video is shown; while it is true, the next resume skips the
    /// idle-time re-login, and every resume path clears it again.
    /// </summary>
    public static bool bNotlogin;

    public enum SceneType
    {
        UNLOAD,
        LOADING_SCENE,
        MAIN,
        STORE,
        FRIEND_STORE,
        STORE_APPEARANCE,
        SHOP,
        SOCIAL,
        ROULETTE
    }
    private SceneType nowSceneType;
    private GameObject storeCamera;

    /// <summary>
    /// Which looping track LoadScene last started, so that later loads in the same music group do
    /// not restart it.
    /// </summary>
    private AudioSourceManager.MusicType nowMusic;

    public SceneType CurrentScene
    {
        get { return nowSceneType; }
    }

    public static DSceneManager Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // Starts null so the first LoadScene has no logo panel to destroy;
            // WaitForCreateLoadingSceneManager creates it later.
            instance.logoPanel = null;
            nowMusic = AudioSourceManager.MusicType.NONE;

            if (InfoManager.Instance == null && GetComponent<InfoManager>() == null)
            {
                gameObject.AddComponent<InfoManager>();
            }

            // Keeps the shared MainCanvas alive across scene loads; an object with that name must
            // exist in the first scene.
            UnityEngine.Object.DontDestroyOnLoad(GameObject.Find("MainCanvas"));

            Debug.Log("DSceneManager Awake Finish");
            nowSceneType = SceneType.UNLOAD;
            bNotlogin = false;
            
            // StartGame force-loads the loading scene, so the whole boot sequence begins from this
            // first Awake.
            this.StartGame();
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        UnityEngine.Object.DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        StartCoroutine(PlayBackgroundMusic(AudioSourceManager.MusicType.STORE));
    }

    DateTime pauseDate;

    /// <summary>
    /// Resolves the asset name from the type, with any type but STORE and ROULETTE falling back to
    /// BackgroundMusic. It then waits frame by frame until AssetManager has that prefab before
    /// looping it.
    /// </summary>
    IEnumerator PlayBackgroundMusic(AudioSourceManager.MusicType type)
    {
        string music = "BackgroundMusic";
        switch (type)
        {
            case AudioSourceManager.MusicType.STORE:
                music = "StoreMusic";
                break;
            case AudioSourceManager.MusicType.ROULETTE:
                music = "RouletteMusic";
                break;
        }
        while (!AssetManager.Instance.CheckPrefab(music))
        {
            yield return null;
        }
        float volumn = ConfigManager.GetData("music_volumn").AsFloat;
        // Any volume below 0.1, including zero, is replaced by 0.85; for example 0.05 plays at
        // 0.85, while 0.4 is kept.
        if (volumn < 0.1f) volumn = 0.85f;
        AudioSourceManager.Instance.PlayLoopingMusic(music, volumn);
    }


    public void LoadRoulette()
    {
        LoadScene(SceneType.ROULETTE, false);
    }
    public void LoadStore(Action action = null)
    {
        LoadScene(SceneType.STORE, false, string.Empty, action);
    }
    public void LoadFriendStore(string _id)
    {
        LoadScene(SceneType.FRIEND_STORE, true, _id);
    }
    public void LoadStoreAppearance(Action action = null)
    {
        LoadScene(SceneType.STORE_APPEARANCE, false, string.Empty, action);
    }
    public void LoadShop(Action action = null)
    {
        LoadScene(SceneType.SHOP, false, string.Empty, action);
    }
    /// <summary>
    /// With isForce the checks are skipped. Otherwise the notice flag is saved as seen, and the
    /// scene opens only if revenue_level reaches social_open_level; with an open level of 5, a
    /// level-3 player gets the needlv popup. A player for whom IsBinding is false and who is at or
    /// above social_restrict_level gets the restrict panel instead. In both refused cases the
    /// action is dropped.
    /// </summary>
    public void LoadSocial(Action action = null, bool isForce = false)
    {
        if (isForce)
        {
            LoadScene(SceneType.SOCIAL, false, string.Empty, action);
            return;
        }
        bool noticed = SaveManager.Load<bool>(false, "ToPlayerSocialNotice");
        if(!noticed)
        {
            SaveManager.Save<bool>(false, "ToPlayerSocialNotice", true);
        }
        
        if (UserManager.Instance.PlayerBasicData.revenue_level < ConfigManager.GetData("social_open_level").AsInt)
        {
            UIManager.Instance.PopUpMessage(LanguageManager.GetText("needlv", ConfigManager.GetData("social_open_level")));
            return;
        }
        if(!FirebaseManager.Instance.IsBinding() && UserManager.Instance.PlayerBasicData.revenue_level >= ConfigManager.GetData("social_restrict_level").AsInt)
        {
            UIManager.Instance.ShowPanel("EnterSocialRestrictPanel");
            return;
        }
        LoadScene(SceneType.SOCIAL, false, string.Empty, action);
    }
    public void LoadMainSecene()
    {
        LoadScene(SceneType.MAIN, true);
    }
    /// <summary>
    /// The screen is logged to Firebase Analytics on every call. A load follows only when the
    /// target differs from the current scene or bForce is set, so an unforced call for the current
    /// scene also skips the action.
    /// </summary>
    public void LoadScene(SceneType type, bool bForce = false, string _id="", Action action = null)
    {
        FirebaseAnalytics.SetCurrentScreen(GetSceneNameByType(type), "main");
        
        // The logo panel survives loads of the loading and main scenes and is destroyed on the
        // first move to any other scene.
        if (type != SceneType.LOADING_SCENE && type != SceneType.MAIN && logoPanel != null)
        {

            Debug.Log("Destory LogoPanel");
            Destroy(logoPanel);
            logoPanel = null;
        }
        if (nowSceneType != type || bForce)
        {
            // Roulette gets its own track, while main, store, shop, social and appearance share
            // store music, restarted only if another track was last started; FRIEND_STORE leaves
            // the music as it is.
            if (type == SceneType.ROULETTE && nowMusic != AudioSourceManager.MusicType.ROULETTE)
            {
                nowMusic = AudioSourceManager.MusicType.ROULETTE;
                StartCoroutine(PlayBackgroundMusic(AudioSourceManager.MusicType.ROULETTE));
            }
                
            if (type == SceneType.MAIN || type == SceneType.STORE || type == SceneType.SHOP || type == SceneType.SOCIAL || type == SceneType.STORE_APPEARANCE)
            {
                if (nowMusic != AudioSourceManager.MusicType.STORE)
                {
                    nowMusic = AudioSourceManager.MusicType.STORE;
                    StartCoroutine(PlayBackgroundMusic(AudioSourceManager.MusicType.STORE));
                }
            }




            // Resets the shared UI before the new scene arrives: popups and panels are closed and
            // destroyed, and the main buttons, return button and resource updates are restored for
            // the target type.
            if (UIManager.Instance != null)
            {
                UIManager.Instance.PopAllCommonBox();
                UIManager.Instance.ReturnAllPanel(true);
                UIManager.Instance.DestroyAllPanel();
                UIManager.Instance.SetMainUIButtonActive(true);
                UIManager.Instance.SetMainUIButtonVisible(true);
                UIManager.Instance.SetMainUIButtonState(type);
                UIManager.Instance.SetReturnButtonAction();
                UIManager.Instance.SetReturnButtonActive(true);
                UIManager.Instance.ReturnButtonInteractable(true);
                UIManager.Instance.RecoverResourceUpdate();
            }
			
            // Recorded before the load starts, so callers that check CurrentScene during the load
            // already see the target scene.
            nowSceneType = type;
            AsyncOperation AOP = SceneManager.LoadSceneAsync(GetSceneNameByType(type));
			// Both store types load the Store scene and find StoreManager by name; STORE
			// initializes it with the player's UserManager, FRIEND_STORE with the friend
			// SocialManager returns for _id.
			if(type == SceneType.STORE || type == SceneType.FRIEND_STORE)
			{
                Debug.Log("Load Store");
                UIManager.Instance.ShowLoading(AOP);
				StartCoroutine(CheckLoadSceneComplete(AOP,
				()=>{
					storeCamera = GameObject.Find("StoreCamera");
					StoreManager storeManager = GameObject.Find("StoreManager").GetComponent<StoreManager>();
                    if (type == SceneType.STORE)
                    {
                        storeManager.InitGame(UserManager.Instance);
                        // Attack events are shown only after unforced store loads.
                        if (!bForce)
                        {
                            StartCoroutine(CheckLoadSceneComplete(AOP, ()=>
                            {
                                UIManager.Instance.ShowBeAttackEvents();
                            }));
                        }
                    } else
                    {
                        storeManager.InitGame(SocialManager.Instance.GetFriend(_id));
                    }			
				}));
			} else if (type == SceneType.LOADING_SCENE)
			{
                // Clearing nowMusic means the next store-group load starts store music again after
                // the loading scene.
                nowMusic = AudioSourceManager.MusicType.NONE;
                StartCoroutine(CheckLoadSceneComplete(AOP,
                    ()=>{
					    StartCoroutine(WaitForCreateLoadingSceneManager());
					}));
			} else if(type == SceneType.MAIN) {
                UIManager.Instance.ShowLoading(AOP);
                StartCoroutine(CheckLoadSceneComplete(AOP,
				    ()=>{
					    StartCoroutine(WaitForCreateMainSceneManager());
					}));
			}

            // The caller's action waits on the same operation in its own coroutine, so it runs
            // only after the new scene has finished loading.
            StartCoroutine(CheckLoadSceneComplete(AOP, ()=> {
                    if (action != null)
                    {
                        action();
                    }
            }));
		}
    }
	
	public void StartGame()
	{
		LoadScene(SceneType.LOADING_SCENE, true);
	}
	
	IEnumerator WaitForCreateLoadingSceneManager()
	{
		// Polls once per frame until the network, asset, UI and audio managers all report
		// initialized.
		while(DNetworkManager.IsInit == false || AssetManager.IsInit == false || UIManager.IsInit == false || AudioSourceManager.IsInit == false)
		{
			yield return null;
		}

        // Unloads all audio and asset bundles before the asset pipeline is restarted with Begin.
        AudioSourceManager.Instance.UnloadAllAudio();
        AssetManager.Instance.UnloadAllAssetBundle();

        if (logoPanel != null)
        {
            Destroy(logoPanel);
            logoPanel = null;
        }

        // A fresh logo panel is loaded from Resources, parented to the UI's top canvas without
        // keeping its world position, and handed to AssetManager before Begin.
        GameObject prefab = Resources.Load("Prefabs/LogoPanel") as GameObject;
        logoPanel = Instantiate(prefab, UIManager.Instance.TopCanvas, false);
        logoPanel.name = "LogoPanel";
		AssetManager.Instance.SetLogoPanel(logoPanel);
		AssetManager.Instance.Begin();
	}
	
	IEnumerator WaitForCreateMainSceneManager()
	{
		while(AccountManager.IsInit == false)
		{
			yield return null;
		}

        // The component is added only when missing, so repeated main-scene loads keep a single
        // PurchaseManager.
        if (GetComponent<PurchaseManager>() == null)
            gameObject.AddComponent<PurchaseManager>();

        // An existing account starts the account flow at once. Otherwise the logo is removed and
        // the opening movie plays, with StartManager passed as its completion callback.
        if(AccountManager.Instance.HasInitAccount())
        {
            AccountManager.Instance.StartManager();
        } else
        {
            Debug.Log("not HasAccountData");
            Destroy(logoPanel);
            logoPanel = null;
            GameObject openingMoviePanel = UIManager.Instance.ShowPanelOnTop("OpeningMovie");
            openingMoviePanel.GetComponent<OpeningMovieScript>().PlayOpeningMovie(AccountManager.Instance.StartManager);
        }

	}
	
	

    

	
	/// <summary>
	/// STORE and FRIEND_STORE share the Store scene; MAIN, UNLOAD and any other value reach
	/// MainScene through default.
	/// </summary>
	public string GetSceneNameByType(SceneType type)
	{
		string sceneName = "";
		switch(type)
		{
			case SceneType.ROULETTE:
				sceneName = "Roulette";
				break;
			case SceneType.STORE:
            case SceneType.FRIEND_STORE:
				sceneName = "Store";
				break;
            case SceneType.STORE_APPEARANCE:
				sceneName = "StoreAppearance";
				break;
			case SceneType.LOADING_SCENE:
				sceneName = "LoadingScene";
				break;
            case SceneType.SHOP:
                sceneName = "Shop";
                break;
            case SceneType.SOCIAL:
                sceneName = "Social";
                break;
            default:
				sceneName = "MainScene";
				break;
		}
		return sceneName;
	}
	
	/// <summary>
	/// Reverses GetSceneNameByType, except that Store always maps to STORE, never FRIEND_STORE, and
	/// any unmatched name gives MAIN.
	/// </summary>
	public SceneType GetTypeBySceneName(string name)
	{
		SceneType type = SceneType.MAIN;
		switch(name)
		{
			case "Roulette":
				type = SceneType.ROULETTE;
				break;
			case "Store":
				type = SceneType.STORE;
				break;
            case "StoreAppearance":
                type = SceneType.STORE_APPEARANCE;
                break;
            case "LoadingScene":
				type = SceneType.LOADING_SCENE;
				break;
            case "Shop":
                type = SceneType.SHOP;
                break;
            case "Social":
                type = SceneType.SOCIAL;
                break;
            case "MainScene":
				type = SceneType.MAIN;
				break;
		}
		return type;
	}
	
	public void SetStoreCamera(bool active)
	{
		// storeCamera is assigned only after a store or friend-store load completes, so one of
		// those must have happened first.
		storeCamera.SetActive(active);
	}

	/// <summary>
	/// Polls the operation once per frame and calls the optional callback once it reports done;
	/// several of these coroutines can wait on the same operation.
	/// </summary>
	IEnumerator CheckLoadSceneComplete(AsyncOperation AOP, Action callback = null)
    {
		while (!AOP.isDone)
        {
            yield return null;
        }
		if (callback != null)
        {
            callback();
        }
        yield break;
    }


    GameObject logoPanel = null;

    void OnApplicationFocus(bool hasFocus)
    {
        
    }

    void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("OnApplicationPause : " + pauseStatus);
        if (pauseStatus)
        {
            // Pause time comes from DNetworkManager.Now and is compared with the same clock after
            // the resume sync.
            pauseDate = DNetworkManager.Now;
        }
        else
        {
            // Only a logged-in, initialized account triggers the time sync; otherwise the flag is
            // cleared at once.
            if (AccountManager.IsInit && AccountManager.Instance.IsLogin)
            {
                GeneralGetRequest request = new GeneralGetRequest("login/timeSync");
                request.SetCompleteAction(() =>
                {
                    // Now is read after the sync completes, and the absolute gap in minutes is
                    // compared with offline_pause_time; for example, a 45-minute pause with a
                    // limit of 30 restarts login, while a 20-minute pause does not.
                    var diffTime = Math.Abs((pauseDate - DNetworkManager.Now).TotalMinutes);
                    var logOut_time = ConfigManager.GetData("offline_pause_time").AsInt;

                    Debug.Log("Pass Time : " + diffTime +" , "+ logOut_time+" , bNotlogin : "+ bNotlogin);

                    if (!bNotlogin && AccountManager.IsInit && AccountManager.Instance.IsLogin)
                    {
                        if(diffTime > logOut_time)
                        {                       
                            AccountManager.Instance.InitFirstLogin();
                            AccountManager.Instance.LoginWithFirebase(true);
                        }            
                    }
                    // Cleared after the check so that one ad suppresses only one resume; the error
                    // action below clears it as well.
                    bNotlogin = false;
                });
                request.SetErrorAction((int errorCode)=> {
                    bNotlogin = false;
                });
                DNetworkManager.Instance.PushRequest(request).StartSend();
                return;
            }

            bNotlogin = false;
        }
    }
}
