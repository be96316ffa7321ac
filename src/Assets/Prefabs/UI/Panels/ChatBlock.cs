/*
 * Renders one chat message (text, voice clip or sticker) and plays voice messages through a small
 * state machine. InitChatBlock fills in the name, date and avatar, shows the part that matches the
 * message type, and returns the height the layout needs. On the first Play, a voice message asks
 * AssetManager for its audio. UpdateVoice, once given the samples, builds an AudioClip and starts
 * playback. Play notifies ChatPanel first, and Update polls the AudioSource to refresh the elapsed
 * time and to stop when playback ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using static GameData;
using System;
using RallaLin;

public class ChatBlock : MonoBehaviour
{
    /// <summary>
    /// GET_DATA means no audio has been loaded yet. STOP, PLAY and PAUSE apply once UpdateVoice has
    /// supplied a clip.
    /// </summary>
    private enum VoiceState {
        GET_DATA,
        STOP,
        PLAY,
        PAUSE
    }
    public RectTransform rectTransfrom;
    public RectTransform  messageRect;
    public VerticalLayoutGroup messageLayout;
    public HorizontalLayoutGroup mainLayout;
    public Text dateText;
    public Image frameImage;
    [Header("Top")]
    public GameObject pictureObj;
    public Image pictureImage;
    public Text nameText;
    public Text contentText;
    public Text timeText;
    public RectTransform messageContent;
    [Header("Sticker")]
    public GameObject stickerObj;
    public Image stickerImage;
    [Header("Voice")]
    public RectTransform voiceRect;
    public GameObject playObj;
    public GameObject stopObj;
    public GameObject pauseObj;
    public GameObject timeObj;

    /// <summary>
    /// Set in InitChatBlock. type, Play and ClickPicture all read it, so InitChatBlock must run
    /// first.
    /// </summary>
    private ChatData data;
    private VoiceState state;
    /// <summary>
    /// Added only for voice messages. For text and sticker blocks it stays null, so isPlaying is
    /// false and Update does nothing.
    /// </summary>
    private AudioSource aud;
    /// <summary>
    /// The sample rate from UpdateVoice, used to turn timeSamples into seconds.
    /// </summary>
    private int frequence;
    private ChatPanel chatScript;
    private Vector2 blockSize;
    public ChatType type {
        get {
            return data.Type;
        }
    }


    public bool isPlaying
    {
        get{
            return aud!=null && state == VoiceState.PLAY;
        }
    }
    private void Awake() {
        if(messageContent == null) {
            messageContent = transform.Find("MessagePanel/MessageContent").GetComponent<RectTransform>();
        }
    }

    void Start()
    {
        
    }

    void Update()
    {
        // When the state is PLAY but the source has finished, the clip has ended, so the block
        // resets to STOP. Otherwise the elapsed time is shown; for example, 88200 samples at 44100
        // Hz gives 2 s.
        if(aud!=null && state == VoiceState.PLAY && !aud.isPlaying ) {
            Stop();
        }else if(aud!=null && state == VoiceState.PLAY ) {
            timeText.text = Date.TimeToMsDigital(((float)aud.timeSamples / frequence));
        }
    }

    public Vector2 InitChatBlock(ChatData _data , ChatPanel _chatScript){
        chatScript = _chatScript;
        data = _data;
        blockSize = messageRect.sizeDelta;

            ChatType type = data.Type;
            string date = Date.DateTimeToTime(data.UpdateDate.AddHours(8));
            dateText.text = date;

            PlayerBasicData player = SocialManager.Instance.GetPlayerBasicData(data.from);
            // fromName takes precedence. If it is empty and the player is not cached, nameText
            // keeps its existing text.
            if(!string.IsNullOrEmpty(data.fromName)) {
                nameText.text = data.fromName;
            }else if(player!=null) {
                nameText.text = player.NameDetail;
            }
            AssetManager.Instance.GetPicture(data.from, pictureImage);
            
            Vector2 addSize = Vector2.zero;

            // A type outside these three branches returns a zero size.
            if( type == ChatType.TEXT) {
                contentText.text = data.msg;
                contentText.gameObject.SetActive(true);
                voiceRect.gameObject.SetActive(false);
                stickerObj.SetActive(false);

                addSize += SetLayout(data.from , type );
            }else if( type == ChatType.VOICE) {
                contentText.gameObject.SetActive(false);
                voiceRect.gameObject.SetActive(true);
                stickerObj.SetActive(false);
                UpdateState(VoiceState.GET_DATA);
                // For voice messages, msg is formatted as the clip length shown before playback.
                // UpdateState restores this text in GET_DATA and STOP.
                timeText.text = Date.TimeToMsDigital(data.msg);
                // The source starts with no clip. UpdateVoice supplies one later.
                aud = gameObject.AddComponent<AudioSource>();

                addSize += SetLayout(data.from , type );
            }else if(type == ChatType.STICKER){
                frameImage.enabled = false;
                contentText.gameObject.SetActive(false);
                voiceRect.gameObject.SetActive(false);
                stickerObj.SetActive(true);

                // msg holds an integer image id, and a non-numeric value throws. The sprite is set
                // before SetLayout so that SetNativeSize measures it.
                stickerImage.sprite = AssetManager.Instance.GetImage( int.Parse(data.msg));

                addSize += SetLayout(data.from , type );
            }
            return  addSize;   
    }

    /// <summary>
    /// Builds a mono, non-streamed clip sized to the sample count. Setting STOP makes the following
    /// Play take the start-from-beginning branch.
    /// </summary>
    public void UpdateVoice(float[] data , int freq){
        frequence = freq;
        AudioClip aC = AudioClip.Create("test", data.Length, 1, freq, false);
        aC.SetData(data, 0);
        aud.clip = aC;
        state = VoiceState.STOP;
        Play();
    }

    private void UpdateState(VoiceState _state) {
        state = _state;
        switch (state)
        {
            case VoiceState.GET_DATA:
            case VoiceState.STOP:
                stopObj.SetActive(false);
                playObj.SetActive(true);
                pauseObj.SetActive(false);
                timeText.text = Date.TimeToMsDigital(data.msg);
                break;
            case VoiceState.PLAY:
                stopObj.SetActive(false);
                playObj.SetActive(false);
                pauseObj.SetActive(true);
                break;
            case VoiceState.PAUSE:
                stopObj.SetActive(false);
                playObj.SetActive(true);
                pauseObj.SetActive(false);
                break;

        }
    }

    /// <summary>
    /// ChatPanel is told first in every state. GET_DATA only requests the audio and keeps the
    /// state. STOP starts from the beginning. PAUSE resumes. Background music is paused while the
    /// voice plays, and Stop and Pause resume it.
    /// </summary>
    public void Play()
    {
        chatScript.PlayVoice(this);
        if(state == VoiceState.GET_DATA) {
            AssetManager.Instance.GetVoice(data._id);
        }else if(state == VoiceState.STOP) {
            aud.Play();
            DigitalRuby.SoundManagerNamespace.SoundManager.PauseAllMusic();
            UpdateState(VoiceState.PLAY);
        }else if( state == VoiceState.PAUSE) {
            DigitalRuby.SoundManagerNamespace.SoundManager.PauseAllMusic();
            aud.UnPause();
            UpdateState(VoiceState.PLAY);
        }
    }

    public void Stop()
    {
        aud.Stop();
        DigitalRuby.SoundManagerNamespace.SoundManager.ResumeAllMusic();
        UpdateState(VoiceState.STOP);
    }

    public void Pause()
    {
        aud.Pause();
        DigitalRuby.SoundManagerNamespace.SoundManager.ResumeAllMusic();
        UpdateState(VoiceState.PAUSE);
    }

    /// <summary>
    /// The height is the vertical padding, plus the name height for other senders, plus the content
    /// height; the width is always 0. For example, with padding 10+10, a name of 30 and text 40,
    /// another sender's message gives 90 and the player's own gives 60. Own messages are
    /// right-aligned without avatar or name, and the bubble is mirrored by an x scale of -1.
    /// </summary>
    private Vector2 SetLayout(string playerId , ChatType type ) {
        Vector2 layoutSize = Vector2.zero;
        layoutSize.y += messageLayout.padding.top + messageLayout.padding.bottom;
        if( playerId == UserManager.Instance.playerId) {
            mainLayout.childAlignment = TextAnchor.UpperRight;
            pictureObj.SetActive(false);
            nameText.gameObject.SetActive(false);

            stickerImage.rectTransform.pivot = new Vector2(1 ,0.5f);
            stickerImage.rectTransform.anchorMax = new Vector2(1 , 0.5f);
            stickerImage.rectTransform.anchorMin = new Vector2(1, 0.5f);
            stickerImage.rectTransform.anchoredPosition = new Vector2(-10 , 0);
            stickerImage.SetNativeSize();
            dateText.rectTransform.SetAsFirstSibling();
            frameImage.rectTransform.localScale = new Vector2(-1 , 1);
        }else{
            mainLayout.childAlignment = TextAnchor.UpperLeft;
            layoutSize.y += nameText.rectTransform.sizeDelta.y;
            nameText.alignment = TextAnchor.MiddleLeft;

            stickerImage.rectTransform.pivot = new Vector2(0 ,0.5f);
            stickerImage.rectTransform.anchorMax = new Vector2(0 , 0.5f);
            stickerImage.rectTransform.anchorMin = new Vector2(0, 0.5f);
            stickerImage.rectTransform.anchoredPosition = new Vector2(10 , 0);
            stickerImage.SetNativeSize();
            pictureImage.rectTransform.SetAsFirstSibling();
            dateText.rectTransform.SetAsLastSibling();
        }

        if( type == ChatType.TEXT) {
            // preferredHeight reflects contentText.text, which InitChatBlock sets before calling
            // this.
            layoutSize.y += contentText.preferredHeight;
        }else if( type == ChatType.VOICE){
            layoutSize.y += voiceRect.sizeDelta.y;
        }else if( type == ChatType.STICKER ) {
            layoutSize.y += stickerImage.rectTransform.sizeDelta.y;
        }
        

        return new Vector2(0 , layoutSize.y );

    }

    public void ClickPicture() {
        // Tapping your own avatar does nothing.
        if(UserManager.Instance.IsMe( data.from)) {
            return;
        }
        UnityAction action = ()=>{
            GameObject panel = UIManager.Instance.ShowPanelOnTop("PlayerInfoPanel");
            var script = panel.GetComponent<PlayerInfoPanel>();
            script.InitPlayer(data.from);
        };
        // When the sender's data is not cached, it is fetched first with a body of
        // {"playerIds":[id]}, and the info panel opens when the request completes. Otherwise the
        // panel opens immediately.
        if(SocialManager.Instance.GetPlayerBasicData(data.from) == null){
            var json = new SimpleJSON.JSONObject();
            json["playerIds"] = new SimpleJSON.JSONArray();
            json["playerIds"].Add( data.from);
            var req = new GeneralPostRequest("game/social/getBaseData" , json.ToString());
            req.SetCompleteAction(action);
            DNetworkManager.Instance.PushRequest(req).StartSend();
        }else{
            action();
        }
        
    }

}
