/*
 * Wraps the Appodeal rewarded-video SDK in a singleton that persists across scenes. Start
 * initializes the SDK for rewarded video and registers this object as the listener. ShowAd stores
 * the caller's reward action and shows the video. The SDK callbacks then set and clear a loaded
 * flag, pause and resume music through SoundManager, and run the stored action once when a reward
 * is reported. IsLoaded is true when either that flag or the SDK's own loaded check is true.
 */
using UnityEngine.Purchasing;
using System;
using UnityEngine;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using DigitalRuby.SoundManagerNamespace;

using UnityEngine.Events;

public class ADManager : MonoBehaviour, IRewardedVideoAdListener
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject, so Instance stays null
    /// until one of these objects has woken.
    /// </summary>
    static ADManager instance = null;

    public static ADManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Becomes true in either load callback and false again when a video is shown; CheckAdAvalible
    /// ORs it with Appodeal.isLoaded.
    /// </summary>
    private bool bInit;

    void Awake()
    {
        if (instance == null)
        {
            Debug.Log("ADManager Awake");
            instance = this;
            bInit = false;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        UnityEngine.Object.DontDestroyOnLoad(gameObject);
    }
    string appOdealKey = "YOUR_APPODEAL_APP_KEY";
    void Start()
    {
        Debug.Log("Appodeal Start");
        Appodeal.disableLocationPermissionCheck();
        Appodeal.setTesting(false);
        // Only the rewarded-video ad type is initialized, and setRewardedVideoCallbacks on the
        // next line routes its events to the interface methods below.
        Appodeal.initialize(appOdealKey, Appodeal.REWARDED_VIDEO);
        Appodeal.setRewardedVideoCallbacks(this);
    }

    public bool IsLoaded
    {
        get
        {
            return CheckAdAvalible();
        }
    }

    /// <summary>
    /// Reward action from the most recent ShowAd; a second ShowAd before a reward arrives replaces
    /// it.
    /// </summary>
    UnityAction callback;

    public void ShowAd(UnityAction _callback)
    {
        Debug.Log("ShowAd");
        callback = _callback;
        var settings = new UserSettings();
        settings.setUserId(UserManager.Instance.playerId);
        Appodeal.show(Appodeal.REWARDED_VIDEO);
    }

    public bool CheckAdAvalible()
    {
        return bInit || Appodeal.isLoaded(Appodeal.REWARDED_VIDEO);
    }

    public void adReady()
    {
        Debug.Log("Unity adReady");
    }

    public void adError(string error)
    {
        Debug.Log("Unity adError : " + error);
    }

    public void adClicked()
    {
        Debug.Log("Unity adClicked");
    }

    public void adCompleted()
    {
        Debug.Log("Unity adCompleted");
    }

    public void adDismissed()
    {
        Debug.Log("Unity adDismissed");
    }

    #region Reward Video Callback
    public void onRewardedVideoLoaded()
    {
        Debug.Log("Video loaded");
        bInit = true;
    }

    public void onRewardedVideoFailedToLoad()
    {
        Debug.Log("Video failed");
    }

    public void onRewardedVideoShown()
    {
        Debug.Log("Video shown");
        bInit = false;
        SoundManager.PauseAllMusic();
        // Marks the next app resume as caused by the ad, so DSceneManager.OnApplicationPause skips
        // its idle-time re-login check once and then clears the flag.
        DSceneManager.bNotlogin = true;
    }

    public void onRewardedVideoClosed(bool finished)
    {
        Debug.Log("Video closed");
        SoundManager.ResumeAllMusic();
    }

    public void onRewardedVideoFinished(int amount, string name)
    {
        SoundManager.ResumeAllMusic();
        Debug.Log("Reward: " + amount + " " + name);
        if (callback != null)
        {
            // Cleared after running so that a repeated finish event, from either overload, cannot
            // grant the reward a second time.
            callback();
            callback = null;
        }
    }

    // Callback to notiy whether Rewarded Video precache was finished
    public void onRewardedVideoLoaded(bool precache) { Debug.Log("Appodeal Video loaded"); bInit = true; }

    // Callback to notify that Rewarded Video has finished
    public void onRewardedVideoFinished(double amount, string name)
    {
        Debug.Log("Appodeal Reward: " + amount + " " + name);
        if (callback != null)
        {
            callback();
            callback = null;
        }
    }

    // Callback to notify that Rewarded Video expired and is not availiable for displaying
    public void onRewardedVideoExpired() { Debug.Log("Appodeal Video Expired"); }

    #endregion

}
