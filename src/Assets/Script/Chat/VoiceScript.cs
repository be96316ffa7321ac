using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The voice part of the chat panel's bottom bar.
/// Decode turns a voice message's data into samples for its ChatBlock: the server keeps a message as
/// chunks of 16-bit PCM values ("[[v,v,...],[v,...]]", which AssetManager.GetVoice splits into one
/// "v,v,..." string a chunk) at data.frequence Hz, mono. One chunk is read a frame.
/// </summary>
public class VoiceScript : MonoBehaviour
{
    public ChatPanel chatScript;

    public IEnumerator Decode(GameData.VoiceData data)
    {
        List<float> samples = new List<float>();
        foreach (string chunk in data.data)
        {
            foreach (string value in chunk.Split(','))
            {
                samples.Add(float.Parse(value, CultureInfo.InvariantCulture) / 32768f);
            }
            yield return null;
        }

        Debug.Log("Voice decoded : " + data._id + " " + samples.Count + " samples");
        chatScript.UpdateVoice(data, samples.ToArray());
    }
}
