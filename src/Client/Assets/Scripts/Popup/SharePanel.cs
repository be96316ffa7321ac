/*
 * Shows a captured image and shares it through the device share sheet. Init turns the texture into
 * a sprite sized to its pixels and picks the share kind from an int. NativeShare writes the
 * texture as a JPEG into the temporary cache and shares it with text for that kind. The panel owns
 * the texture and destroys it when disabled or closed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

// 分享
public class SharePanel : MonoBehaviour
{
    enum ShareEvent
    {
        APPEARANCE,
        FORTUNE
    }

    public Text shareText;
    public string path;

    public Image image;
    private Texture2D texture;
    private ShareEvent shareEvent;
    // Use this for initialization
    public void Init(Texture2D _texture, int shareEventPara = 0)
    {
        shareText.text = LanguageManager.GetText("daily_fortune_share");

        var rect = new Rect(0, 0, _texture.width, _texture.height);

        image.GetComponent<RectTransform>().sizeDelta = new Vector2(_texture.width, _texture.height);
        image.sprite = Sprite.Create(_texture, rect, new Vector2(0.5f, 0.5f));
        texture = _texture;

        // 0 is APPEARANCE and 1 is FORTUNE; any other value shares nothing, because neither branch
        // in NativeShare matches it.
        shareEvent = (ShareEvent)shareEventPara;
        if(shareEvent == ShareEvent.FORTUNE)
        {
            // The fortune image is reset to unit scale.
            image.GetComponent<RectTransform>().transform.localScale = Vector3.one;
        }
    }

    public void OnDisable()
    {
        Destroy(texture);
    }

    IEnumerator PostToServer(WWWForm wwwFrom)
    {
        yield return null;
    }

    private void NativeShare()
    {
        Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventShare, "appearance", 1);
        // The same file name is reused, so each share overwrites the previous image.
        string path = Path.Combine(Application.temporaryCachePath, "shared_img.jpg");
        File.WriteAllBytes(path, texture.EncodeToJPG());

        if (shareEvent == ShareEvent.APPEARANCE)
        {
            new NativeShare()
                .AddFile(path)
                .SetTitle("分享")
                .SetSubject("分享大街布置")
                .SetText("快來看看我蓋的房子！")
                .Share();
        }
        else if (shareEvent == ShareEvent.FORTUNE)
        {
            new NativeShare()
                .AddFile(path)
                .SetTitle("分享")
                .SetText("我的今日運勢！")
                .Share();
        }
        
    }

    // 分享FB
    public void ShareFacebook()
    {
        // Goes through the general share sheet rather than a separate Facebook path.
        NativeShare();
    }

    // 切換繼續行為
    public void ReturnWeb()
    {
    }

    // 關閉
    public void Close()
    {
        Destroy(texture);
        UIManager.Instance.DestroyPanel("SharePanel");
    }

    // 匯出（暫不開放）
    public void Export()
    {

    }

    // 匯入（暫不開放）
    public void Import()
    {

    }
}
