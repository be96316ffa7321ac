/*
 * A Unity Dropdown that fetches the chat channels from the server each time it is clicked, and
 * changes the player's channel when a different entry is picked. OnPointerClick rebuilds the
 * options from SocialManager.channelDict, opens the list, and then restyles each created item.
 * CreateItem records those items in option_list so the restyling can reach them. channel_list maps
 * an option index to a channel name for ChangeChannel, which sends a change request and reverts
 * the selection on error.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static GameData;

public class ChannelDropdown : Dropdown
{
    private List<DropdownItem> option_list;
    private List<string> channel_list;
    [SerializeField]
    public ChatPanel panel;

    /// <summary>
    /// channel_list is filled only when the list opens, so the index must come from the most
    /// recently opened list.
    /// </summary>
    public string GetChannelByIndex(int index) {
        return channel_list[index];
    }

    protected override void Awake() {
        base.Awake();
        option_list = new List<DropdownItem>();
        channel_list = new List<string>();
        onValueChanged.AddListener(ChangeChannel);
    }

    /// <summary>
    /// Falls back to 0 when the player's topic is not in the current list.
    /// </summary>
    public int GetPlayerTopicIndex() {
        for(int i = 0; i < channel_list.Count; i++){
            if(channel_list[i] == UserManager.Instance.PlayerBasicData.topic) {
                return i;
            }
        }
        return 0;
    }

    public void ChangeChannel(int index){
        Debug.Log("ChangeChannel : " + index);
        string topic = GetChannelByIndex(index);
        // Skips the request when the topic is unchanged. This matters because assigning value, as
        // the error handler and the restyling loop do, fires onValueChanged again.
        if(topic != UserManager.Instance.PlayerBasicData.topic) {
            var req = new GeneralGetRequest("game/chat/changeChannel", "topic", topic);
            req.SetCompleteAction(()=>{
                panel.InitWithTopic(UserManager.Instance.PlayerBasicData.topic);
            });
            req.SetErrorAction((errorCode)=>{
                // Reverting to the current topic fires ChangeChannel once more, but the topic
                // matches, so no request is sent.
                value = GetPlayerTopicIndex();
            });
            DNetworkManager.Instance.PushRequest(req).StartSend();
        }
    }

    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        GeneralGetRequest req = new GeneralGetRequest("game/chat/getChannels");
        req.SetCompleteAction( () => {
                        
            // Clears everything before rebuilding, so items from a previous open are not restyled
            // again.
            ClearOptions();
            option_list.Clear();
            channel_list.Clear();
            List<OptionData> options = new List<OptionData>();
            int maxPlayers = ConfigManager.GetData("channel_max_player").AsInt;
            Sprite circle = AssetManager.Instance.GetImage( "circle" );
            foreach (KeyValuePair<string, ChannelData> pair in SocialManager.Instance.channelDict)
            {
                options.Add( new Dropdown.OptionData(pair.Key , circle) );
            }

            AddOptions(options);
            // Opening the list creates the items through CreateItem, which fills option_list, so
            // the loop below must come after this call.
            base.OnPointerClick(eventData);
            var percents = ConfigManager.GetData("channel_states").AsArray;
            var labels = ConfigManager.GetData("channel_state_colors").AsArray;
            var colors = ConfigManager.GetData("channel_state_colors").AsArray;
            Color color = Color.white;
            for (int i = 0; i < option_list.Count; i++)
            {
                var option = option_list[i];
                var channelName = option.text.text ;
                // Expects names like "chat.3", where the part after the first dot is parsed to 3.
                // A name without a dot throws.
                int channel = int.Parse( channelName.Split('.')[1] );
                channel_list.Add( channelName );

                var d = SocialManager.Instance.channelDict[channelName];
                // Integer percentage: 45 players out of 60 gives 75.
                var channelPercent = d.number * 100 / maxPlayers;
                var text = string.Empty; 
                float diff = 0 ;
                // Picks the highest threshold that does not exceed channelPercent. For example,
                // with thresholds 0, 50 and 80, a value of 75 takes the color and label of 50.
                for(int j = 0 ; j < percents.Count && j < colors.Count && j < labels.Count ; j ++ ) {
                    float percent = percents[j].AsFloat;
                    if(channelPercent >= percent && percent>=diff ) {
                        diff = percent;
                        color = ConfigManager.GetColor(colors[j]);
                        if( LanguageManager.HasText(labels[j])) {
                            text = LanguageManager.GetText(labels[j]);
                        } 
                    }
                }
                option.image.color = color;
                option.text.text = LanguageManager.GetText( "channel_text" ,channel.ToString(), text );
                if(channelName == UserManager.Instance.PlayerBasicData.topic) {
                    // Selects the player's current channel. The resulting ChangeChannel call sends
                    // nothing, because the topic matches.
                    value = i;
                }
            
            }
        });
        DNetworkManager.Instance.PushRequest(req).StartSend();
        
    }

    protected override DropdownItem CreateItem(DropdownItem itemTemplate) {
        DropdownItem item = base.CreateItem(itemTemplate);
        option_list.Add(item);
        return item;
    }

    /// <summary>
    /// Only logs, and does not call the base handler.
    /// </summary>
    public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData) {
        Debug.Log( "OnSelect : " + eventData.selectedObject.name );
    }

}
