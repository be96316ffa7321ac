/*
 * Posts the caller-filled wwwForm to the social picture upload endpoint. Before building the
 * request it sets the inherited bChunkedTransfer flag to true.
 */
using UnityEngine;

public class UploadPictureRequest : GameRequest {

    /// <summary>
    /// Must be filled before InitRequest, which posts it as the form body.
    /// </summary>
    public WWWForm wwwForm;

    public UploadPictureRequest()
    {

    }

    public sealed override UnityEngine.Networking.UnityWebRequest InitRequest()
    {
        bChunkedTransfer = true;
        string url = IPConsts.IP_GAME_SERVER + "social/uploadPicture";
        return UnityEngine.Networking.UnityWebRequest.Post(url, wwwForm);
    }

}
