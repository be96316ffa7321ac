/*
 * Plays game sound effects and looping music through a lazily created singleton that survives
 * scene loads. Effect names resolve to prefabs through AssetManager. The first request for a name
 * instantiates its prefab under this object and caches that prefab's AudioSource in _dict, so
 * later plays reuse the same source. Volume and pitch for each sound come from DataManager when it
 * has an entry for the name. Looping music makes a fresh instance on every call instead of using
 * the cache, and the many named wrappers just pass fixed prefab names to PlayOneShotSound.
 */
using DigitalRuby.SoundManagerNamespace;
using UnityEngine;
using System.Collections.Generic;

public class AudioSourceManager : MonoBehaviour
{
	/// <summary>
	/// Cache of instantiated effect sources keyed by prefab name; GetAudio fills it and
	/// UnloadAllAudio empties it.
	/// </summary>
	private Dictionary<string, AudioSource> _dict;

    private static GameObject root = null;
    private static AudioSourceManager instance = null;
    /// <summary>
    /// Reading this goes through Instance, so it creates the manager when none exists yet.
    /// </summary>
    public static bool IsInit { get { return Instance != null; } }
    public static AudioSourceManager Instance {
        get {
            EnsureCreated();
            return instance;
        }
    }

    /// <summary>
    /// Last sources returned for the two drag effects, kept so a new drag sound waits until the
    /// previous one has stopped.
    /// </summary>
    private AudioSource slotDrag;
    private AudioSource shelfDrag;

    public enum MusicType{
        NONE, STORE, ROULETTE
    }

    /// <summary>
    /// Unity runs Awake inside AddComponent, before the assignment to instance completes, so Awake
    /// still sees instance as null and sets up _dict and the settings itself.
    /// </summary>
    static void EnsureCreated()
    {
        if (instance == null)
        {
            // create the game object as a singleton
            root = new GameObject();
            root.name = "AudioSourceManager";
            root.hideFlags = HideFlags.HideAndDontSave;
            instance = root.AddComponent<AudioSourceManager>();
            DontDestroyOnLoad(root);
        }
    }

	private void Awake()
    {
	    if (instance == null)
		{
			instance = this;
			_dict = new Dictionary<string, AudioSource>();
            Debug.Log("AudioSourceManager Awake Finish");
            SettingManager.Instance.Init();
		}
		else if(instance != this)
		{
			Destroy(gameObject);
		}
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Destroys every cached source object, so the next play of any name instantiates its prefab
    /// again. Music objects made by PlayLoopingMusic are not in _dict and stay.
    /// </summary>
    public void UnloadAllAudio()
    {
        foreach(KeyValuePair<string, AudioSource> item in _dict)
        {
            Destroy(item.Value.gameObject);
        }
        _dict.Clear();
    }
    
    /// <summary>
    /// Instantiates only on the first request for each name. The prefab must carry an AudioSource,
    /// since the result of the component lookup is stored as is.
    /// </summary>
    private AudioSource GetAudio(string audioName)
    {
        if (!_dict.ContainsKey(audioName))
        {
            var obj = GameObject.Instantiate(AssetManager.Instance.GetPrefab(audioName, string.Empty), transform);
            _dict.Add(audioName, obj.GetComponent<AudioSource>());
        }
        return _dict[audioName];
    }

    public AudioSource PlayOneShotSound(string audioName)
    {
        // Volume 1 and a fixed pitch of 1 apply when DataManager is absent or has no entry for the
        // name.
        float volumn = 1f;
        float low = 1f;
        float high = 1f;
        if(DataManager.Instance != null && DataManager.Instance.GetAudioDataByName(audioName) != null)
        {
            FileData.AudioData data = DataManager.Instance.GetAudioDataByName(audioName);
            volumn = data.volumn;
            // Ordering the pair tolerates swapped data: for example, lowPitch 1.2 and highPitch
            // 0.9 give the range 0.9 to 1.2.
            low = Mathf.Min(data.lowPitch, data.highPitch);
            high = Mathf.Max(data.lowPitch, data.highPitch);
        }
        return PlayOneShotSound(audioName, volumn, low, high);
    }

    public AudioSource PlayOneShotSound(string audioName, float volumeScale, float lowPitch, float highPitch)
    {
        // Names without a prefab play nothing and return null.
        if (AssetManager.Instance.CheckPrefab(audioName))
        {
            // This local shadows the static singleton field; it holds the cached source for
            // audioName.
            AudioSource instance = GetAudio(audioName);
            SoundManager.PlayOneShotSound(instance, instance.clip, volumeScale, lowPitch, highPitch);
            return instance;
        }
        return null;
    }

    public void PlayLoopingMusic(string audioName)
    {
        // Default music volume is 0.85, with a one-second fade and no persistence.
        PlayLoopingMusic(audioName, 0.85f, 1.0f, false);
    }

    public void PlayLoopingMusic(string audioName, float volumeScale, float fadeSeconds = 1.0f, bool persist = false)
    {
        // Nothing is cached here: every call instantiates another copy of the prefab under this
        // object.
        var obj = GameObject.Instantiate(AssetManager.Instance.GetPrefab(audioName, string.Empty), transform);
        SoundManager.PlayLoopingMusic(obj.GetComponent<AudioSource>(), volumeScale, fadeSeconds, persist);
    }

    public bool PlaySoundSlotDrag()
    {
        // The cached source is shared per name, so isPlaying reflects the previous drag sound;
        // while that sound plays, the call is skipped and returns false.
        if (Instance.slotDrag == null || !Instance.slotDrag.isPlaying)
        {
            // Returns true even when the prefab check fails and null is stored, which lets the
            // next call play again.
            Instance.slotDrag = Instance.PlayOneShotSound("SFX_SlotDrag");
            return true;
        }
        else return false;
    }

    public bool PlaySoundShelfMove()
    {
        if (Instance.shelfDrag == null || !Instance.shelfDrag.isPlaying)
        {
            Instance.shelfDrag = Instance.PlayOneShotSound("SFX_ShelfMove");
            return true;
        }
        else return false;
    }

    public void PlaySoundBuy()
    {
        // Each remaining method plays one fixed effect name with the volume and pitch from its
        // data.
        Instance.PlayOneShotSound("SFX_Buy");
    }

    public void PlaySoundClick()
    {
        Instance.PlayOneShotSound("SFX_Click");
    }

    public void PlaySoundCoin()
    {
        Instance.PlayOneShotSound("SFX_Coin");
    }

    public void PlaySoundCustomer()
    {
        Instance.PlayOneShotSound("SFX_Customer");
    }

    public void PlaySoundCustomerFly()
    {
        Instance.PlayOneShotSound("SFX_CustomerFly");
    }

    public void PlaySoundError()
    {
        Instance.PlayOneShotSound("SFX_Error");
    }

    public void PlaySoundGachaHand()
    {
        Instance.PlayOneShotSound("SFX_GachaHand");
    }

    public void PlaySoundGachaPopUp()
    {
        Instance.PlayOneShotSound("SFX_GachaPopUp");
    }

    public void PlaySoundGachaStamp()
    {
        Instance.PlayOneShotSound("SFX_GachaStamp");
    }

    public void PlaySoundGachaTruck()
    {
        Instance.PlayOneShotSound("SFX_GachaTruck");
    }

    public void PlaySoundGetEvent()
    {
        Instance.PlayOneShotSound("SFX_GetEvent");
    }

    public void PlaySoundGetGacha()
    {
        Instance.PlayOneShotSound("SFX_GetGacha");
    }

    public void PlaySoundGetItem()
    {
        Instance.PlayOneShotSound("SFX_GetItem");
    }

    public void PlaySoundGetCoin()
    {
        Instance.PlayOneShotSound("SFX_GetCoin");
    }

    public void PlaySoundGetCustomer()
    {
        Instance.PlayOneShotSound("SFX_GetCustomer");
    }

    public void PlaySoundLevelUp()
    {
        Instance.PlayOneShotSound("SFX_LevelUp");
    }

    public void PlaySoundLittleGameEnter()
    {
        Instance.PlayOneShotSound("SFX_LittleGameEnter");
    }

    public void PlaySoundMemgameStart()
    {
        Instance.PlayOneShotSound("SFX_MemgameStart");
    }

    public void PlaySoundPopUp()
    {
        Instance.PlayOneShotSound("SFX_PopUp");
    }

    public void PlaySoundRouletteRotate()
    {
        Instance.PlayOneShotSound("SFX_RouletteRotate");
    }

    public void PlaySoundRouletteStart()
    {
        Instance.PlayOneShotSound("SFX_RouletteStart");
    }

    public void PlaySoundRouletteStop()
    {
        Instance.PlayOneShotSound("SFX_RouletteStop");
    }

    public void PlaySoundShelf()
    {
        Instance.PlayOneShotSound("SFX_Shelf");
    }

    public void PlaySoundShelfLevelUp()
    {
        Instance.PlayOneShotSound("SFX_ShelfLevelUp");
    }

    public void PlaySoundShelfPlace()
    {
        Instance.PlayOneShotSound("SFX_ShelfPlace");
    }

    public void PlaySoundSlider()
    {
        Instance.PlayOneShotSound("SFX_Slider");
    }

    public void PlaySoundSlot()
    {
        Instance.PlayOneShotSound("SFX_Slot");
    }

    public void PlaySoundSlotCoinLv1()
    {
        Instance.PlayOneShotSound("SFX_SlotCoinLv1");
    }

    public void PlaySoundSlotCoinLv2()
    {
        Instance.PlayOneShotSound("SFX_SlotCoinLv2");
    }

    public void PlaySoundSlotCoinLv3()
    {
        Instance.PlayOneShotSound("SFX_SlotCoinLv3");
    }

    public void PlaySoundSlotDragEnd()
    {
        Instance.PlayOneShotSound("SFX_SlotDragEnd");
    }

    public void PlaySoundSlotProcess()
    {
        Instance.PlayOneShotSound("SFX_SlotProcess");
    }

    public void PlaySoundSlotStop()
    {
        Instance.PlayOneShotSound("SFX_SlotStop");
    }

    public void PlaySoundUnlock()
    {
        Instance.PlayOneShotSound("SFX_Unlock");
    }

    public void PlaySoundWarResult()
    {
        Instance.PlayOneShotSound("SFX_WarResult");
    }

    public void PlaySoundWorker()
    {
        Instance.PlayOneShotSound("SFX_Worker");
    }

    public void PlaySoundWorkerLevelUp()
    {
        Instance.PlayOneShotSound("SFX_WorkerLevelUp");
    }

    public void PlaySoundWorkerPromotion()
    {
        Instance.PlayOneShotSound("SFX_WorkerPromotion");
    }
}
