/*
 * Loads Unity asset bundles, first from the local StreamingAssets folder and then against a remote
 * manifest, and serves prefabs, sprites, materials and text assets from them through per-name
 * caches. Startup is a chain of callbacks: StartManager loads local bundles one at a time, then a
 * resource-version request leads to a HEAD pass that adds up the sizes of bundles that are neither
 * local nor cached. If anything needs downloading, the user confirms, the bundles are downloaded,
 * and a load pass follows; DownloadFinish then has the language, config and data managers reload.
 * The passes share the downloadList and headerList stacks, so only one pass should run at a time.
 * Player pictures and QR codes are fetched as textures, with concurrent requests for one id
 * merged, and voice messages are fetched as JSON for the message manager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using ConstObjects;
using AssetBundles;
using System;
using System.IO;
using SimpleJSON;

public class AssetManager : MonoBehaviour
{
    /// <summary>
    /// Signature of the callbacks stored in eventUpdatePicture and raised by UpdatePicture.
    /// </summary>
    public delegate void ChangeSpriteEvent(string playerId, Sprite sprite);
    /// <summary>
    /// Kind of picture request passed into GetPictureCoroutine.
    /// </summary>
    public enum PictureType
    {
        QRCODE,
        PICTURE
    }

    /// <summary>
    /// Singleton set by the first Awake; later copies destroy their own GameObject.
    /// </summary>
    private static AssetManager instance;
    public static AssetManager Instance { get { return instance; } }
    /// <summary>
    /// Bytes still to download, summed from Content-Length headers in CheckAssetBundleSizeAndNew
    /// and reset by CheckAllAssetBundleSizeAndNew; any value above 0 triggers the confirm popup.
    /// </summary>
    private float downloadSize;
    /// <summary>
    /// Bundles keyed by bundle name; its Count is the numerator of the progress bar.
    /// </summary>
    private Dictionary<string, AssetBundle> loadedAssetBundle = null;
    /// <summary>
    /// Sprite cache keyed by sprite name, or by main name plus sub-sprite name for GetSubImage.
    /// </summary>
    private Dictionary<string, Sprite> loadedSprite = null;
    /// <summary>
    /// Prefab cache keyed by bundleStart plus prefab name.
    /// </summary>
    private Dictionary<string, GameObject> loadedGameObject = null;
    private Dictionary<string, TextAsset> textAssets = null;
    /// <summary>
    /// Downloaded picture textures keyed by player id; a replaced or removed texture is destroyed.
    /// </summary>
    private Dictionary<string, Texture2D> downloadPicture = null;
    /// <summary>
    /// Images waiting on an in-flight picture request, keyed by id; a present key means a request
    /// for that id is already running.
    /// </summary>
    private Dictionary<string, List<Image>> waitForDownload = null;

    /// <summary>
    /// Remote manifest, fetched lazily and reused while non-null; InitData does not clear it, so
    /// later passes skip the fetch.
    /// </summary>
    private AssetBundleManifest DLCManifest = null;
    /// <summary>
    /// Manifest from StreamingAssets; stays null when the local manifest file is missing, and then
    /// every remote bundle counts as non-local.
    /// </summary>
    private AssetBundleManifest localManifest = null;

    private static uint resourceVersion;

    private static int tryTimes;

    /// <summary>
    /// Bundle names awaiting a HEAD size check, popped one at a time by CheckHeaderNext.
    /// </summary>
    private Stack<string> headerList;
    /// <summary>
    /// Reused by three passes in turn: local loading, downloading and remote loading.
    /// </summary>
    private Stack<string> downloadList;
    /// <summary>
    /// Denominator of the progress text for the local and download passes.
    /// </summary>
    private int totalDownloadNum;


    /// <summary>
    /// Set to true only in DownloadFinish; reset by Awake, InitData and StartManager.
    /// </summary>
    public bool bFinish = false;

    /// <summary>
    /// Bundle holding the local manifest; unloaded with Unload(false) once the remote manifest
    /// arrives, which keeps the already loaded localManifest object usable.
    /// </summary>
    AssetBundle localAssetBundle;
    public Dictionary<string, AssetBundle> LoadedAssetBundle { get { return loadedAssetBundle; } }

    public GameObject logoPanel;
    public Animator logoAnimator;
    public Slider downloadBar;
    public Text downloadText;

    public static string assetPath = string.Empty;

    /// <summary>
    /// Fallback sprite for failed image lookups; null until DownloadFinish looks up "none".
    /// </summary>
    private Sprite notFoundImage;

    public static ChangeSpriteEvent eventUpdatePicture;

    /// <summary>
    /// True once any instance has run Awake.
    /// </summary>
    public static bool IsInit
    {
        get
        {
            return instance != null;
        }
    }

    public static uint ResourceVersion
    {
        get
        {
            return resourceVersion;
        }
        set
        {
            resourceVersion = value;
        }
    }

    /// <summary>
    /// Raises eventUpdatePicture only if something has subscribed.
    /// </summary>
    public static void UpdatePicture(string playerId, Sprite sprite)
    {
        if(eventUpdatePicture != null)
        {
            eventUpdatePicture(playerId, sprite);
        }
    }

    // Use this for initialization
    void Awake()
    {
        // Only the first instance resets resourceVersion and registers itself; a later copy
        // destroys its GameObject but still runs the rest of this method.
        if (instance == null)
        {
            resourceVersion = 0;
            instance = this;
            Debug.Log("AssetManager Awake Finish");
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        loadedAssetBundle = new Dictionary<string, AssetBundle>();
        loadedSprite = new Dictionary<string, Sprite>();
        loadedGameObject = new Dictionary<string, GameObject>();
        textAssets = new Dictionary<string, TextAsset>();
        downloadPicture = new Dictionary<string, Texture2D>();

        headerList = new Stack<string>();
        downloadList = new Stack<string>();

        waitForDownload = new Dictionary<string, List<Image>>();

        DLCManifest = null;
        localManifest = null;


        // Keeps the manager and its caches alive across scene loads.
        DontDestroyOnLoad(gameObject);

        bFinish = false;
    }

    void Start()
    {
        ConfigManager.UpdateData();
    }

    /// <summary>
    /// Clears the caches and stacks but keeps DLCManifest and waitForDownload, so the remote
    /// manifest is not fetched again and picture requests in flight still complete.
    /// </summary>
    void InitData()
    {
        loadedAssetBundle.Clear();
        loadedSprite.Clear();
        loadedGameObject.Clear();
        textAssets.Clear();
        downloadPicture.Clear();
        headerList.Clear();
        downloadList.Clear();
        localManifest = null;
        bFinish = false;
    }

    /// <summary>
    /// Must run before CheckAllAssetBundleSizeAndNew or SetDownloadText, because they write
    /// downloadText and downloadBar with no null check; the panel needs a child at
    /// "LoadingBar/LoadingText".
    /// </summary>
    public void SetLogoPanel(GameObject _logoPanel)
    {
        logoPanel = _logoPanel;
        logoAnimator = logoPanel.GetComponent<Animator>();
        downloadBar = logoPanel.GetComponentInChildren<Slider>();
        downloadText = logoPanel.transform.Find("LoadingBar/LoadingText").GetComponent<Text>();
    }

    /// <summary>
    /// Resets all loaded state and sets the animator State to 1; StartManager later sets it to 3
    /// and DownloadFinish to 2.
    /// </summary>
    public void Begin()
    {
        InitData();
        if (logoAnimator != null)
        {
            logoAnimator.SetInteger("State", 1);
        }
    }

    /// <summary>
    /// Entry point for the full load: local bundles first, then the remote check as their
    /// completion callback.
    /// </summary>
    public void StartManager()
    {
        bFinish = false;
        if (logoAnimator != null)
        {
            logoAnimator.SetInteger("State", 3);
        }
        LoadAllLocalAsset(CheckAndDownLoadDLC);
    }

    /// <summary>
    /// Runs the remote phase once the resource-version request completes; the rest is nested
    /// callbacks, so each step starts only after the previous one finishes.
    /// </summary>
    void CheckAndDownLoadDLC()
    {
        GeneralGetRequest request = new GeneralGetRequest("/login/resourceVersion/" + Utility.GetPlatformName());
        request.SetCompleteAction(() =>
        {
            Debug.Log("resourceVersion : " + resourceVersion);
            CheckAllAssetBundleSizeAndNew(resourceVersion, () =>
            {
                // When something must be downloaded, the user confirms first; cancelling reruns
                // this whole method, sending a new request and repeating the size check.
                if (downloadSize > 0)
                {
                    string willDown = LanguageManager.GetText("popupui_download_check", LanguageManager.GetSize(downloadSize));
                    UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("popupui_download_check", LanguageManager.GetSize(downloadSize)));
                    UIManager.Instance.PopUpConfirmMessage(() =>
                    {
                        DownloadNewAssetBundle(() =>
                        {
                            // After downloading, the load pass fetches every bundle whose hash
                            // differs from the local one again; these are now in Unity's cache, so
                            // they load without downloading and replace any copy loaded earlier.
                            LoadAllAssetBundle(resourceVersion, () =>
                            {
                                // DownloadFinish runs only when every remote bundle is cached or
                                // listed in the local manifest; otherwise the chain ends here.
                                if (CheckDownLoadComplete())
                                {
                                    DownloadFinish();
                                }
                            });
                        });
                    },
                        () =>
                        {
                            CheckAndDownLoadDLC();
                        }, string.Empty, string.Empty);
                }
                else
                {
                    LoadAllAssetBundle(resourceVersion, () =>
                    {
                        if (CheckDownLoadComplete())
                        {
                            DownloadFinish();
                        }
                    });
                }
            });
        });

        // The request is queued first and only goes out when StartSend runs.
        DNetworkManager.Instance.PushRequest(request);
        DNetworkManager.Instance.StartSend();
    }

    /// <summary>
    /// The file at streamingAssets/&lt;platform&gt;/&lt;platform&gt; is the manifest bundle for the
    /// local bundles; when it is missing the callback runs at once and localManifest stays null.
    /// </summary>
    void LoadAllLocalAsset(System.Action callback)
    {
        string uri = Application.streamingAssetsPath + "/" + Utility.GetPlatformName() + "/" + Utility.GetPlatformName();
        if (File.Exists(uri))
        {
            localAssetBundle = AssetBundle.LoadFromFile(uri);
            localManifest = localAssetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            // Counts local bundles for the "Loading Local Data" progress text.
            totalDownloadNum = localManifest.GetAllAssetBundles().Length;
            foreach (string assetBundleName in localManifest.GetAllAssetBundles())
            {
                downloadList.Push(assetBundleName);
            }
            LocalLoadSuccessive(callback);
        }
        else
        {
            callback();
        }
    }

    /// <summary>
    /// Loads one bundle at a time: each load's completion pops the next name, and the stack means
    /// bundles load in reverse manifest order.
    /// </summary>
    void LocalLoadSuccessive(System.Action callback = null)
    {
        if (downloadList.Count > 0)
        {
            string temp = downloadList.Pop();
            StartCoroutine(LoadLocalAssetAsync(temp, () =>
            {
                LocalLoadSuccessive(callback);
            })
            );
        }
        else
        {
            callback();
        }
    }
    IEnumerator LoadLocalAssetAsync(string assetBundleName, System.Action callback)
    {
        // Start a load operation for the asset bundle from the virtual file system path.
        AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, Utility.GetPlatformName() + "/" + assetBundleName));
        // Wait until the asset bundle has loaded.
        yield return bundleLoadRequest;
        AssetBundle myLoadedAssetBundle = bundleLoadRequest.assetBundle;
        // A bundle that fails to load is skipped, but the callback still runs so the chain keeps
        // going.
        if (myLoadedAssetBundle == null)
        {
            Debug.Log("Failed to load AssetBundle!");
            callback();
            yield break;
        }

        SetDownloadText("Loading Local Data", totalDownloadNum);
        // Dictionary.Add throws on a duplicate name; Begin's InitData empties the dictionary
        // before this pass.
        loadedAssetBundle.Add(assetBundleName, myLoadedAssetBundle);
        callback();
    }

    string GetAssetPath()
    {
        // Base URL for remote bundles; the platform folder ends with a slash.
        return IPConsts.ASSET_SERVER + "Assets/StreamingAssets/" + Utility.GetPlatformName() + "/";
    }

    /// <summary>
    /// Downloads the remote manifest bundle with up to six attempts, waiting retryTimes + 1 seconds
    /// after each failure: 1, 2, 3, 4, 5 and 6 seconds, 21 seconds in all. After the sixth failure,
    /// retryTimes is 6, error 90006 is shown and the callback never runs.
    /// </summary>
    IEnumerator GetManifest(uint version, System.Action callback)
    {

        Debug.Log("platform: " + Utility.GetPlatformName());
        string uri = GetAssetPath() + Utility.GetPlatformName();
        bool bSuccess = true;
        int retryTimes = 0;
        do
        {
            if (retryTimes > 5)
            {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90006, new string[0]));
                UIManager.Instance.PopUpCheckMessage(null);
                yield break;
            }

            UnityWebRequest request = UnityWebRequest.GetAssetBundle(uri);
            yield return request.SendWebRequest();
            if (request.isHttpError || request.isNetworkError)
            {
                bSuccess = false;
                yield return new WaitForSeconds(retryTimes + 1);
                retryTimes++;
            }
            else
            {
                bSuccess = true;
                // The local manifest bundle is released here, once the remote manifest has
                // arrived.
                if (localAssetBundle != null)
                {
                    localAssetBundle.Unload(false);
                }
                AssetBundle assetBundle = DownloadHandlerAssetBundle.GetContent(request);
                DLCManifest = assetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            }
        } while (!bSuccess);

        Debug.Log("GetManifest callback");
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Returns true when each remote bundle is either cached at its remote hash or has a valid hash
    /// in the local manifest. A bundle listed locally counts as available even when its local hash
    /// differs from the remote one.
    /// </summary>
    public bool CheckDownLoadComplete()
    {
        bool bResult = true;
        foreach (string assetBundleName in DLCManifest.GetAllAssetBundles())
        {
            if (!Caching.IsVersionCached(assetBundleName, DLCManifest.GetAssetBundleHash(assetBundleName)))
            {
                if (localManifest == null || !localManifest.GetAssetBundleHash(assetBundleName).isValid)
                {
                    bResult = false;
                }
            }
        }
        return bResult;
    }

    /// <summary>
    /// Resets the size and count, fetches the manifest if needed, then queues every remote bundle
    /// name and checks them one by one; Callback runs after the last check.
    /// </summary>
    public void CheckAllAssetBundleSizeAndNew(uint version, System.Action Callback = null)
    {
        downloadText.text = "Checking New Resource...";
        downloadSize = 0;
        downloadList.Clear();
        totalDownloadNum = 0;
        if (DLCManifest == null)
        {
            StartCoroutine(GetManifest(version, () =>
            {
                foreach (string assetBundleName in DLCManifest.GetAllAssetBundles())
                {
                    headerList.Push(assetBundleName);
                }
                CheckHeaderNext(Callback);
            }));
        }
        else
        {
            foreach (string assetBundleName in DLCManifest.GetAllAssetBundles())
            {
                headerList.Push(assetBundleName);
            }
            CheckHeaderNext(Callback);
        }
    }

    /// <summary>
    /// Downloads the bundles that the HEAD pass left in downloadList, labelled "Downloading"
    /// against totalDownloadNum.
    /// </summary>
    public void DownloadNewAssetBundle(System.Action Callback = null)
    {
        DownloadNext(true, Callback);
    }

    /// <summary>
    /// Queues bundles whose remote hash differs from the local hash, or all of them when there is
    /// no local manifest, and loads each through the cache with the "Loading" label. Bundles with
    /// matching hashes stay as loaded from StreamingAssets.
    /// </summary>
    public void LoadAllAssetBundle(uint version, System.Action Callback = null)
    {
        downloadList.Clear();
        if (DLCManifest == null)
        {
            StartCoroutine(GetManifest(version, () =>
            {
                foreach (string assetBundleName in DLCManifest.GetAllAssetBundles())
                {
                    if (localManifest == null || DLCManifest.GetAssetBundleHash(assetBundleName) != localManifest.GetAssetBundleHash(assetBundleName))
                    {
                        downloadList.Push(assetBundleName);
                    }
                }
                DownloadNext(false, Callback);
            }));
        }
        else
        {
            foreach (string assetBundleName in DLCManifest.GetAllAssetBundles())
            {
                if (localManifest == null || DLCManifest.GetAssetBundleHash(assetBundleName) != localManifest.GetAssetBundleHash(assetBundleName))
                {
                    downloadList.Push(assetBundleName);
                }
            }
            DownloadNext(false, Callback);
        }
    }

    /// <summary>
    /// Uses the same retry limit and waits as GetManifest. A bundle whose local hash matches, or
    /// whose version is already cached, is skipped without adding size. Otherwise a HEAD request
    /// reads Content-Length.
    /// </summary>
    public IEnumerator CheckAssetBundleSizeAndNew(string assetBundleName, Hash128 versionHash, System.Action callback)
    {
        string uri = GetAssetPath() + "/" + assetBundleName;
        bool bSuccess = true;
        int retryTimes = 0;
        do
        {
            if (retryTimes > 5)
            {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90006, new string[0]));
                UIManager.Instance.PopUpCheckMessage(null);
                yield break;
            }
            List<Hash128> listOfCachedVersions = new List<Hash128>();
            Caching.GetCachedVersions(assetBundleName, listOfCachedVersions);


            // Checked on every attempt, so a version cached during a retry wait is also skipped.
            if ((localManifest != null && localManifest.GetAssetBundleHash(assetBundleName) == versionHash) || listOfCachedVersions.Contains(versionHash))
            {
                yield return null;
                break;
            }
            UnityWebRequest request = UnityWebRequest.Head(uri);
            yield return request.SendWebRequest();
            if (request.isHttpError || request.isNetworkError)
            {
                bSuccess = false;
                yield return new WaitForSeconds(retryTimes + 1);
                retryTimes++;
            }
            else
            {
                float fileSize = 0.0f;
                string contentLengthStr = request.GetResponseHeader("Content-Length");
                if (!string.IsNullOrEmpty(contentLengthStr))
                {
                    // A header that fails to parse leaves fileSize at 0, but the bundle is still
                    // queued below.
                    float.TryParse(contentLengthStr.ToString(), out fileSize);
                }
                bSuccess = true;
                downloadSize += fileSize;
                // Queued for DownloadNewAssetBundle; totalDownloadNum counts only these bundles.
                downloadList.Push(assetBundleName);
                totalDownloadNum++;
            }
        } while (!bSuccess);

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Fetches a bundle through Unity's cache by hash, with CRC 0 so no CRC check is made, and
    /// stores it under its name. It retries like GetManifest and gives up after six failures
    /// without calling the callback.
    /// </summary>
    public IEnumerator DownloadAssetBundle(bool isDownload, string assetBundleName, Hash128 versionHash, System.Action callback, bool deleteOld = true)
    {
        if (deleteOld)
        {
            // By default, every other cached version of this bundle is dropped before the fetch.
            Caching.ClearOtherCachedVersions(assetBundleName, versionHash);
        }
        string uri = GetAssetPath() + "/" + assetBundleName;
        bool bSuccess = true;
        int retryTimes = 0;
        do
        {
            if (retryTimes > 5)
            {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90006, new string[0]));
                UIManager.Instance.PopUpCheckMessage(null);
                yield break;
            }

            if (retryTimes > 0)
            {
                Debug.Log("retryTimes : " + retryTimes);
            }

            UnityWebRequest request = UnityWebRequest.GetAssetBundle(uri, versionHash, 0);
            yield return request.SendWebRequest();
            if (request.isHttpError || request.isNetworkError)
            {
                bSuccess = false;
                yield return new WaitForSeconds(retryTimes + 1);
                retryTimes++;
            }
            else
            {
                bSuccess = true;
                // A bundle of the same name that is already loaded is unloaded with Unload(true),
                // which also destroys assets loaded from it, before the new one is added.
                if (loadedAssetBundle.ContainsKey(assetBundleName))
                {
                    loadedAssetBundle[assetBundleName].Unload(true);
                    loadedAssetBundle.Remove(assetBundleName);
                }
                AssetBundle assetBundle = DownloadHandlerAssetBundle.GetContent(request);
                loadedAssetBundle.Add(assetBundleName, assetBundle);
                string downloadingText;
                int totalNum = 0;
                // Example: a download pass with 3 queued bundles shows "Downloading: n/3", while a
                // load pass uses the full remote manifest count; n is always
                // loadedAssetBundle.Count, including bundles loaded from StreamingAssets.
                if (isDownload)
                {
                    downloadingText = "Downloading";
                    totalNum = totalDownloadNum;
                }
                else
                {
                    downloadingText = "Loading";
                    totalNum = DLCManifest.GetAllAssetBundles().Length;
                }
                SetDownloadText(downloadingText, totalNum);
            }
        } while (!bSuccess);

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Checks one name at a time: each check's completion pops the next one. If a check gives up
    /// after its retries, the chain stops and callback is not reached.
    /// </summary>
    void CheckHeaderNext(System.Action callback)
    {
        if (headerList.Count > 0)
        {
            string temp = headerList.Pop();
            StartCoroutine(
                CheckAssetBundleSizeAndNew(temp, DLCManifest.GetAssetBundleHash(temp),
                () =>
                {
                    CheckHeaderNext(callback);
                }));
        }
        else
        {
            callback();
        }
    }

    /// <summary>
    /// Same sequential pattern as CheckHeaderNext, for downloads or loads.
    /// </summary>
    void DownloadNext(bool isDownload, System.Action callback)
    {
        if (downloadList.Count > 0)
        {
            string temp = downloadList.Pop();
            StartCoroutine(
                DownloadAssetBundle(isDownload, temp, DLCManifest.GetAssetBundleHash(temp),
                () =>
                {
                    DownloadNext(isDownload, callback);
                })
            );
        }
        else
        {
            callback();
        }
    }

    /// <summary>
    /// Starts the bundle and its direct dependencies as separate coroutines that run at the same
    /// time, with no callback and no wait. It needs DLCManifest to be set.
    /// </summary>
    public void LoadAssetBundle(string assetBundleName)
    {
        StartCoroutine(DownloadAssetBundle(false, assetBundleName, DLCManifest.GetAssetBundleHash(assetBundleName), null));
        string[] depList = DLCManifest.GetDirectDependencies(assetBundleName);
        foreach (string depName in depList)
        {
            StartCoroutine(DownloadAssetBundle(false, depName, DLCManifest.GetAssetBundleHash(depName), null));
        }
    }

    /// <summary>
    /// Unloads every bundle and its loaded assets, forces a garbage collection and clears the
    /// caches; DLCManifest survives.
    /// </summary>
    public void UnloadAllAssetBundle()
    {
        foreach (AssetBundle assetBundle in loadedAssetBundle.Values)
        {
            assetBundle.Unload(true);
        }
        AssetBundle.UnloadAllAssetBundles(true);
        System.GC.Collect();
        InitData();
    }

    /// <summary>
    /// The cache check uses the bare name, with no bundleStart prefix; on a miss, any loaded bundle
    /// containing the name gives true without loading anything.
    /// </summary>
    public bool CheckPrefab(string prefabName)
    {
        if (prefabName != null && prefabName.Length > 0 && loadedGameObject.ContainsKey(prefabName))
        {
            return true;
        }
        foreach (AssetBundle bundle in loadedAssetBundle.Values)
        {
            if (bundle.Contains(prefabName))
            {
                return true;
            }
        }

        return false;
    }

    public GameObject GetPrefab(int id, string bundleStart = "")
    {
        string prefabName = DataManager.Instance.GetPrefabName(id);
        return GetPrefab(prefabName, bundleStart);
    }

    /// <summary>
    /// Example: bundleStart "ui" and prefabName "Button" use the cache key "uiButton" and search
    /// only bundles whose names start with "ui". With an empty bundleStart every bundle is
    /// searched, and the first bundle in dictionary order that yields the asset wins.
    /// </summary>
    public GameObject GetPrefab(string prefabName, string bundleStart = "")
    {
        if (loadedGameObject.ContainsKey(bundleStart + prefabName))
        {
            return loadedGameObject[bundleStart + prefabName];
        }

        foreach (KeyValuePair<string, AssetBundle> kv in loadedAssetBundle)
        {
            if (bundleStart.Length > 0 && !kv.Key.StartsWith(bundleStart))
            {
                continue;
            }
            AssetBundle bundle = kv.Value;

            if (bundle.Contains(prefabName))
            {
                GameObject prefab = (GameObject)bundle.LoadAsset(prefabName, typeof(GameObject));
                if (prefab != null)
                {
                    loadedGameObject.Add(bundleStart + prefabName, prefab);
                    return loadedGameObject[bundleStart + prefabName];
                }
            }
        }
        Debug.LogError("Prefab not exist: " + prefabName);
        return null;
    }

    /// <summary>
    /// A miss in both the cache and all bundles logs an error and returns notFoundImage, which is
    /// null before DownloadFinish.
    /// </summary>
    public Sprite GetImage(string spriteName)
    {
        if (loadedSprite.ContainsKey(spriteName))
        {
            return loadedSprite[spriteName];
        }

        foreach (AssetBundle bundle in loadedAssetBundle.Values)
        {
            if (bundle.Contains(spriteName))
            {
                Sprite sprite = (Sprite)bundle.LoadAsset(spriteName, typeof(Sprite));
                if (sprite != null)
                {
                    loadedSprite.Add(spriteName, sprite);
                    return loadedSprite[spriteName];
                }
            }
        }
        Debug.LogError("Image name not exist: " + spriteName);
        return notFoundImage;
    }

    /// <summary>
    /// Resolves the id to a sprite name through DataManager; a null name returns the fallback
    /// sprite.
    /// </summary>
    public Sprite GetImage(int id)
    {
        string spriteName = DataManager.Instance.GetPictureName(id);
        if (spriteName != null)
        {
            return GetImage(spriteName);
        }
        Debug.LogError("Image id: " + id + " not exist");
        return notFoundImage;
    }

    /// <summary>
    /// Loads every sub-sprite of the main asset and caches each under the main name plus the
    /// sub-sprite name, so one load fills the cache for its siblings. For example, main "W1" and
    /// sub "W1_Drama" use the key "W1W1_Drama".
    /// </summary>
    public Sprite GetSubImage(string mainSpriteName, string subSpriteName)
    {
        if (loadedSprite.ContainsKey(mainSpriteName + subSpriteName))
        {
            return loadedSprite[mainSpriteName + subSpriteName];
        }

        foreach (AssetBundle bundle in loadedAssetBundle.Values)
        {
            if (bundle.Contains(mainSpriteName))
            {
                Sprite[] sprites = bundle.LoadAssetWithSubAssets<Sprite>(mainSpriteName);
                foreach (Sprite sprite in sprites)
                {
                    // The indexer overwrites, so loading the same main asset again does not throw.
                    loadedSprite[mainSpriteName + sprite.name] = sprite;
                }
                if (loadedSprite.ContainsKey(mainSpriteName + subSpriteName))
                {
                    return loadedSprite[mainSpriteName + subSpriteName];
                }
            }
        }
        Debug.LogError("Image name not exist: " + subSpriteName);
        return notFoundImage;
    }

    /// <summary>
    /// Drama and big profile images are sub-sprites of the main picture, while the small profile
    /// and piece images below are separate sprites looked up with GetImage.
    /// </summary>
    public Sprite GetWorkerDramaImage(int id)
    {
        string spriteName = DataManager.Instance.GetPictureName(id);
        string subSpriteName = spriteName + "_Drama";
        return GetSubImage(spriteName, subSpriteName);
    }

    public Sprite GetWorkerProfileBigImage(int id)
    {
        string spriteName = DataManager.Instance.GetPictureName(id);
        string subSpriteName = spriteName + "_Profile";
        return GetSubImage(spriteName, subSpriteName);
    }

    public Sprite GetWorkerProfileSmallImage(int id)
    {
        string spriteName = DataManager.Instance.GetPictureName(id);
        spriteName = spriteName + "_ProfilePic";
        return GetImage(spriteName);
    }

    public Sprite GetWorkerPieceImage(int id)
    {
        string spriteName = DataManager.Instance.GetPictureName(id);
        spriteName = spriteName + "_Piece";
        return GetImage(spriteName);
    }

    /// <summary>
    /// No cache: each call searches the bundles and loads the material again.
    /// </summary>
    public Material GetMaterial(string materialName)
    {
        foreach (AssetBundle bundle in loadedAssetBundle.Values)
        {
            if (bundle.Contains(materialName))
            {
                Material material = (Material)bundle.LoadAsset(materialName, typeof(Material));
                if (material != null)
                {
                    return material;
                }
            }
        }
        Debug.LogError("material name not exist: " + materialName);
        return null;
    }

    /// <summary>
    /// Same lookup as GetImage, but a miss only logs a warning and returns null.
    /// </summary>
    public TextAsset GetTextAsset(string filename)
    {
        if (textAssets.ContainsKey(filename))
        {
            return textAssets[filename];
        }

        foreach (AssetBundle bundle in loadedAssetBundle.Values)
        {
            if (bundle.Contains(filename))
            {
                TextAsset textAsset = (TextAsset)bundle.LoadAsset(filename, typeof(TextAsset));
                if (textAsset != null)
                {
                    textAssets.Add(filename, textAsset);
                    return textAssets[filename];
                }
            }
        }
        Debug.LogWarning("text name not exist: " + filename);
        return null;
    }

    /// <summary>
    /// Needs the panel references, which DownloadFinish sets to null.
    /// </summary>
    public void SetDownloadText(string headingText, int totalDownload)
    {
        downloadBar.maxValue = (float)totalDownload;
        downloadText.text = headingText + ": " + loadedAssetBundle.Count + "/" + totalDownload;
        downloadBar.value = (float)loadedAssetBundle.Count;
    }

    /// <summary>
    /// Releases the loading panel references, lets the other managers reload from the new bundles,
    /// and only then looks up the fallback sprite.
    /// </summary>
    public void DownloadFinish()
    {
        if (logoAnimator != null)
        {
            logoAnimator.SetInteger("State", 2);
        }
        bFinish = true;
        logoPanel = null;
        logoAnimator = null;
        downloadBar = null;
        downloadText = null;
        StartCoroutine(WaitForUpdate());
        notFoundImage = GetImage("none");
    }

    /// <summary>
    /// Waits frame by frame until the language and config managers exist, reloads them, then waits
    /// separately for DataManager before it loads all data.
    /// </summary>
    IEnumerator WaitForUpdate()
    {
        while (!LanguageManager.IsInit || !ConfigManager.IsInit)
        {
            yield return null;
        }
        Debug.Log("Update LanguageManager");
        LanguageManager.UpdateData();
        ConfigManager.UpdateData();
        while (!DataManager.IsInit)
        {
            yield return null;
        }
        Debug.Log("Update DataManager");
        DataManager.Instance.loadAllData();
    }

    // Image: QRCode
    public void GetQRCodePicture(string path, Image image, UnityAction callback = null)
    {
        string qrcodeURL = (string)ConfigManager.GetData("qrcode_url")
            + UnityWebRequest.EscapeURL(path);
        StartCoroutine(GetPictureCoroutine(PictureType.QRCODE, qrcodeURL, string.Empty, false, image, 0.0f, callback));
    }

    public void GetPicture(string id, Image image, UnityAction callback = null)
    {
        GetPicture("player/getPicture/", id, image, 0.0f, callback);
    }

    /// <summary>
    /// Falls back to the configured female tag when no basic data is known for the player.
    /// </summary>
    public int GetGender(string id)
    {
        GameData.PlayerBasicData playerData = SocialManager.Instance.GetPlayerBasicData(id);
        if (playerData != null)
        {
            return playerData.gender;
        }
        return ConfigManager.GetData("female_tag").AsInt;
    }

    public string GetProfilePicture(string id)
    {
        int gender = GetGender(id);
        if (gender == ConfigManager.GetData("male_tag").AsInt)
            return "ProPicMale";
        return "ProPicFemale";
    }

    /// <summary>
    /// Shows the gender placeholder at once; only ids of exactly 24 characters also start a
    /// download from the social endpoint.
    /// </summary>
    public void GetProfilePicture(string id, Image image, UnityAction callback = null)
    {
        image.sprite = GetImage(GetProfilePicture(id));
        if (id.Length == 24)
            GetPicture("social/getPicture/", id, image, 0.0f, callback);
    }

    public void GetProfilePicture(string id, Image image, float waitSeconds, UnityAction callback = null)
    {
        image.sprite = GetImage(GetProfilePicture(id));
        if (id.Length == 24)
            GetPicture("social/getPicture/", id, image, waitSeconds, callback);
    }

    /// <summary>
    /// A cached texture replaces the sprite only when it is wider than 20 pixels, but the callback
    /// runs either way; a null image skips both. On a cache miss, the download is sent with the
    /// game request header.
    /// </summary>
    public void GetPicture(string path, string id, Image image, float waitSeconds, UnityAction callback = null)
    {
        if (downloadPicture.ContainsKey(id))
        {
            if (image != null)
            {
                Texture2D texture = downloadPicture[id];
                if (texture != null && texture.width > 20)
                {
                    image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    image.color = Color.white;
                }
                if (callback != null)
                {
                    callback();
                }
            }
        }
        else
        {
            StartCoroutine(GetPictureCoroutine(PictureType.PICTURE, IPConsts.IP_GAME_SERVER + path + id, id, true, image, waitSeconds, callback));
        }
    }

    /// <summary>
    /// Replaces any stored texture for the id and destroys the old one.
    /// </summary>
    public void AddProfilePicture(string id, Texture2D texture)
    {
        RemoveProfilePicture(id);
        downloadPicture.Add(id, texture);
    }

    public void RemoveProfilePicture(string id)
    {
        if (downloadPicture.ContainsKey(id))
        {
            Texture2D temp = downloadPicture[id];
            downloadPicture.Remove(id);
            Destroy(temp);
        }
    }

    /// <summary>
    /// Waits one frame before anything else. A request for an id already in flight only adds its
    /// image to the waiting list, so only the first request's callback runs. The optional delay
    /// comes after registration, so requests that arrive meanwhile join the same download.
    /// </summary>
    IEnumerator GetPictureCoroutine(PictureType type, string path, string id, bool bHeader, Image image, float waitSeconds, UnityAction callback)
    {
        yield return null;
        if (waitForDownload.ContainsKey(id))
        {
            waitForDownload[id].Add(image);
            yield break;
        }

        waitForDownload.Add(id, new List<Image>());
        waitForDownload[id].Add(image);

        if (waitSeconds > 0)
        {
            yield return new WaitForSeconds(waitSeconds);
        }
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(path);
        Debug.Log("Send GetTexture : " + www.url);
        if (bHeader)
        {
            GameRequest.AttachHeader(www);
        }
        yield return www.SendWebRequest();
        try
        {
            if (www.isNetworkError || www.isHttpError)
            {
                // On a network or HTTP error the key is removed and the waiting images keep their
                // current sprites; the callback does not run.
                waitForDownload.Remove(id);
            }
            else
            {
                Texture2D texture = DownloadHandlerTexture.GetContent(www);

                List<Image> images = waitForDownload[id];
                foreach (Image tempImage in images)
                {
                    // A texture is applied only when it decoded and the response body, read as
                    // text, does not contain "picture".
                    if (www.downloadHandler.text.IndexOf("picture") < 0 && texture != null)
                    {
                        tempImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                        tempImage.color = Color.white;
                    }
                }

                waitForDownload.Remove(id);
                // Only non-empty ids are stored, and an older texture for the id is destroyed
                // first.
                if (id.Length > 0)
                {
                    RemoveProfilePicture(id);
                    downloadPicture.Add(id, texture);
                }

                if (callback != null)
                    callback();
            }

        }
        catch (System.Exception e)
        {
            waitForDownload.Remove(id);
            Debug.Log(e);
        }
    }

    public void GetVoice(string id)
    {
        StartCoroutine(SendVoiceRequest(id));
    }

    /// <summary>
    /// Reads the response as text and parses JSON. Example for the data field: "[[a,b],[c,d]]"
    /// becomes "a,b;c,d" and then the list "a,b" and "c,d". Network or HTTP errors are ignored, and
    /// parsing errors are only logged.
    /// </summary>
    IEnumerator SendVoiceRequest(string id)
    {
        string path = IPConsts.IP_GAME_SERVER + "chat/voice?voice=" + id;
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(path);
        Debug.Log("Send GetVoice : " + www.url);
        GameRequest.AttachHeader(www);
        yield return www.SendWebRequest();
        try
        {
            if (www.isNetworkError || www.isHttpError)
            {
            }
            else
            {
                string text = www.downloadHandler.text;
                Debug.Log("text : " + text);
                JSONNode node = JSON.Parse(text);
                string voiceId = (string)node["_id"];
                string data = (string)node["data"];
                data = data.Replace("],[", ";").Replace("[[", string.Empty).Replace("]]", string.Empty);
                List<string> voiceDataList = new List<string>(data.Split(';'));
                int frequency = node["freq"].AsInt;
                float second = node["msg"].AsFloat;
                GameData.VoiceData voiceData = new GameData.VoiceData(voiceId, voiceDataList, frequency, second);
                MessageManager.Instance.Voice(voiceData);
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
    }
}
