/*
 * One friend row that shows a name, an invite label and a photo downloaded from a URL, and records
 * whether the user ticked it. Instantiate runs Awake, the caller then runs InitData, and Start
 * begins the download after that, so the URL is already set when Load uses it.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using UnityEngine.UI;

public class FriendScript : MonoBehaviour {

	private string fbid;
	private string friend_name;
	private bool bInvited;
	public GameObject photoObject;
	public GameObject nameObject;
	public GameObject toggleObject;
    public GameObject inviteObject;

	private Image photoImage;
	private Text nameText;
	private Toggle toggle;
    private Text inviteText;
	private string url;

    public string FBID { get { return fbid; } }
    public bool IsInvite { get { return bInvited; } }

    private void Awake()
    {
        // Components are cached here because InitData is called right after Instantiate, before
        // Start.
        photoImage = photoObject.GetComponent<Image>();
        nameText = nameObject.GetComponent<Text>();
        toggle = toggleObject.GetComponent<Toggle>();
        inviteText = inviteObject.GetComponent<Text>();
    }
	// Use this for initialization
	void Start () {
		StartCoroutine(Load(url));
	}
	
	public void InitData (string _fbid, string _name, string photoUrl)
	{
		fbid = _fbid;
		friend_name = _name;
        // Each row starts unticked.
        toggle.isOn = false;
        nameText.text = friend_name;
        inviteText.text = LanguageManager.GetText("invite");
		url = photoUrl;
    }

	IEnumerator Load(string url)
	{
		UnityWebRequest req = UnityWebRequestTexture.GetTexture(url);
		DownloadHandlerTexture donwload = req.downloadHandler as DownloadHandlerTexture;
		yield return req.SendWebRequest ();

		// A blank 1x1 texture stands in when the download yields no texture, so a sprite is still
		// assigned.
		Texture2D texture = new Texture2D (1, 1);;
		if (donwload.texture != null) {
			texture = donwload.texture;
		}
		// The sprite covers the whole texture, with its pivot at the bottom-left corner.
		photoImage.sprite = Sprite.Create (texture, new Rect (0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
	}

    public void Invite()
    {
        // Copies the toggle into bInvited, so IsInvite reports only what was copied at the latest
        // call.
        bInvited = toggle.isOn;
    }
}
