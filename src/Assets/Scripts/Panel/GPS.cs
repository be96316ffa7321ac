using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SimpleJSON;

// The "Gps" panel: finds where the player is and sends it (POST game/social/updateGpsData {latitude, longitude});
// the answer brings the gps data (tag 1400) and the city (tag 1450). Then the panel closes and the caller's
// action runs. There is no location service here: the device's location is the setting DSTORE_LOCATION,
// "latitude,longitude"; without it the location is not available and the panel closes.
public class GPS : MonoBehaviour
{
    public Text messageText;

    public void StartGetGPS(UnityAction action)
    {
        messageText.text = LanguageManager.GetText("profile_locate");

        string[] location = (Environment.GetEnvironmentVariable("DSTORE_LOCATION") ?? string.Empty).Split(',');
        float latitude, longitude;
        if (location.Length != 2
            || !float.TryParse(location[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
            || !float.TryParse(location[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
        {
            Debug.Log("GPS : no location");
            UIManager.Instance.PopUpMessage(LanguageManager.GetErrorMessage(90060));
            UIManager.Instance.DestroyPanel(gameObject.name);
            return;
        }

        JSONObject json = new JSONObject();
        json["latitude"] = latitude;
        json["longitude"] = longitude;
        SocialRequest request = new SocialRequest();
        request.type = SocialRequest.RequestType.UPDATE_GPS_DATA;
        request.data = json.ToString();
        request.SetCompleteAction(() =>
        {
            Debug.Log("GPS : " + latitude + "," + longitude);
            UIManager.Instance.DestroyPanel(gameObject.name);
            if (action != null)
                action();
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
}
