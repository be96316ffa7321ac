/*
 * Shows a player's profile, either the local user's or a friend's, and lets the owner edit it.
 * InitData(string, UnityAction) is the entry point: it stores the player id, picks the data
 * source, sets which edit buttons are visible, then fills the info, tag lists, picture and action
 * bar. Each Change method opens an editor panel and passes back one of the Update methods as its
 * callback, so the view refreshes after the edit. A new picture goes through UpdatePicture, which
 * places the texture and starts RecordFrameWithCamera. That coroutine renders the UI camera to a
 * texture, crops the masked area, uploads it as a JPG and caches it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using RallaLin;
using static GameData;
using UnityEngine.UI;

/// <summary>
/// Most fields are scene references set in the Inspector; uiCamera is instead looked up by name in
/// Awake.
/// </summary>
public class ProfilePanel : MonoBehaviour {
	[Header("Picture")]
	public Image pictureImage;
	public GameObject captureBackgroundImage;
	public Mask pictureMask;
	public Text addressText;
	public RectTransform maskRect;
	[Header("Info")]
	public Text levelTitleText;
	public Text levelText;
	public Text revenutTitleText;
	public Text revenutText;
	public Text nameTitleText;
	public Text nameText;
	public Text genderTitleText;
	public Text genderText;
	public Text birthdayTitleText;
	public Text birthdayText;
	public Text zodiacTitleText;
	public Text zodiacText;
	public Text locateTitleText;
	public Text locateText;
	[Header("Personality")]
	public Text instructText;
	public Text interestTitleText;
	public GameObject interestContent;
	public Text myselfTitleText;
	public GameObject myselfContent;
	public Text aboutTitleText;
	public GameObject aboutContent;
	[Header("Edit Button")]
	public GameObject editPictureButton;
	public Text editPictureText;
	public GameObject changeGenderButton;
	public Text changeGenderText;
	public GameObject changeBirthdayButton;
	public Text changeBirthdayText;
	public GameObject changeLocateButton;
	public Text changeLocateText;
	public GameObject changeInstructiontButton;
	public Text changeInstructiontText;
	public GameObject changeInterestButton;
	public Text changeInterestText;
	public GameObject changeMyselfButton;
	public Text changeMyselfText;
	public Button changeAboutButton;
	public Text changeAboutText;
	[Header("Action")]
	public ActionPanel actionPanelScript;
	public RectTransform rectTransform;
	public Camera uiCamera;
	public UIAction uiAction;
	public Animator generalAnimator;
	/// <summary>
	/// Id of the player being shown; it stays empty until InitData(string, UnityAction) runs, and
	/// the parameterless InitData checks for that.
	/// </summary>
	string playerId;
	/// <summary>
	/// Callback given to InitData(string, UnityAction); it stays null until that call and is
	/// invoked from the second action registered in Awake.
	/// </summary>
	UnityAction updateAction;

	private void Awake() {
		// Throws if no object named UICamera exists in the scene, since GetComponent is called on
		// the Find result directly.
		uiCamera = GameObject.Find ("UICamera").GetComponent<Camera> ();
		SetLanguage ();
		playerId = string.Empty;
		// Registers two callbacks with uiAction: the first fires the animator trigger and reloads
		// the picture, the second runs the caller's updateAction.
		uiAction.SetAction (() => {
			generalAnimator.SetTrigger("OnTrigger");
			InitData();
		}, () => {
			updateAction.Invoke();
		});
	}

	/// <summary>
	/// Fills the static labels from the language tables. The picture, gender and birthday buttons
	/// share one key, and the instruction, interest, myself and about buttons share another.
	/// </summary>
	public void SetLanguage(){
		locateTitleText.text = LanguageManager.GetText("profile_locate");
		revenutTitleText.text = LanguageManager.GetText("mainui_title_revenuebar");
		levelTitleText.text = LanguageManager.GetText("level");
		nameTitleText.text = LanguageManager.GetText("profile_name");
		genderTitleText.text = LanguageManager.GetText("profile_gender");
		birthdayTitleText.text = LanguageManager.GetText("profile_birthday");
		zodiacTitleText.text = LanguageManager.GetText("profile_zodiac");
		myselfTitleText.text = LanguageManager.GetText("profile_i_think_me");
		aboutTitleText.text = LanguageManager.GetText("profile_other_think_me");

		editPictureText.text = LanguageManager.GetText("profile_change");
		changeGenderText.text = LanguageManager.GetText("profile_change");
		changeBirthdayText.text = LanguageManager.GetText("profile_change");
		changeLocateText.text = LanguageManager.GetText("profile_locate");
		changeInstructiontText.text = LanguageManager.GetText("profile_edit");
		changeInterestText.text = LanguageManager.GetText("profile_edit");
		changeMyselfText.text = LanguageManager.GetText("profile_edit");
		changeAboutText.text = LanguageManager.GetText("profile_edit");
	}

	void InitData(){
		Debug.Log ("ProfilePanel InitData");
		// Skips the picture reload while no player has been loaded yet.
		if (playerId.Length > 0) {
			AssetManager.Instance.GetProfilePicture (playerId, pictureImage);
		}
	}

	/// <summary>
	/// The same personality and player objects are reused for every section, so the friend lookup
	/// runs twice but the self check only once.
	/// </summary>
	public void InitData(string id, UnityAction update){
        playerId = id;
        updateAction = update;
		// For any id other than the local user's, data comes from SocialManager.GetFriend, so the
		// id is expected to belong to a known friend.
		var isMe = UserManager.Instance.IsMe (playerId);
		var personality = isMe ? UserManager.Instance.PlayerPersonalityData : SocialManager.Instance.GetFriend (playerId).personality;
		var player = isMe ? UserManager.Instance.PlayerBasicData : SocialManager.Instance.GetFriend (playerId).player;

		// Edit buttons are shown only on the user's own profile.
		editPictureButton.SetActive(isMe);
		changeGenderButton.SetActive (isMe);
		changeBirthdayButton.SetActive (isMe);
		changeInterestButton.SetActive (isMe);
		changeMyselfButton.SetActive (isMe);
		changeLocateButton.SetActive (isMe);
		changeInstructiontButton.SetActive (isMe);
		// The about-edit button is the reverse case: it is hidden on the own profile and shown for
		// another player only when that player is in the user's friend list.
		changeAboutButton.gameObject.SetActive (isMe ? false : UserManager.Instance.PlayerSocialData.IsFriend(playerId));

		UpdateInstruction (personality);
		UpdateInterest (personality);
		UpdatePersonality (personality);
		UpdateInfo (player, personality);
        UpdateAbout();
        // Uses the id stored in the player data rather than the playerId argument.
        AssetManager.Instance.GetProfilePicture (player._id, pictureImage);

		UpdateActionPanel ();
		CheckFirstOpen ();
	}

	public void UpdateInfo(PlayerBasicData player, PlayerPersonalityData personality){
		// Any gender value that matches neither configured tag keeps the female_tag label.
		var genderType = "female_tag";
		if (player.gender == ConfigManager.GetData("female_tag").AsInt) {
			genderType = "female_tag";
		} else if (player.gender == ConfigManager.GetData("male_tag").AsInt) {
			genderType = "male_tag";
		}

		var date = Date.ParseDateTime (personality.birthday);

		if (player.address == 0) {
			addressText.gameObject.SetActive (false);
		} else {
			addressText.text = player.address.ToString();
		}

		levelText.text = player.revenue_level.ToString ();
		revenutText.text = player.revenue_per_hour.ToString();
		nameText.text = player.Name;
		genderText.text = LanguageManager.GetText (genderType);
		// Shows only month and day, without padding; a 5 March birthday becomes "3/5".
		birthdayText.text = (date.Month) + "/" + (date.Day);
		zodiacText.text = LanguageManager.GetName(personality.zodiac);
		// An empty or null city shows the localized unknown text.
		locateText.text = string.IsNullOrEmpty(personality.city) ? LanguageManager.GetText("profile_unknown") : personality.city;
	}

	public void UpdateActionPanel(){
		// The own profile hides the action bar; another player's profile initializes it in PROFILE
		// mode for that id.
		if (UserManager.Instance.IsMe (playerId)) {
			actionPanelScript.gameObject.SetActive (false);
		} else {
			actionPanelScript.gameObject.SetActive (true);
			actionPanelScript.InitData (ActionPanel.PageType.PROFILE, playerId);
		}
	}

	/// <summary>
	/// The edit panel returns a texture, or null when the picture is removed, to UpdatePicture.
	/// </summary>
	public void ChangePicture(){
		var panel = UIManager.Instance.ShowPanelOnTop ("ProfileEditPanel");
		var profileEditPanelScript = panel.GetComponent<ProfileEditPanel>();
		profileEditPanelScript.InitPicture (UpdatePicture);
	}

	void UpdatePicture(Texture2D texture){
		// Null means removal: the server is told to delete the picture, and the default picture is
		// shown tinted with the configured default color.
		if (texture == null) {
			var req = new GeneralGetRequest ("game/social/deletePicture");
			DNetworkManager.Instance.PushRequest (req).StartSend ();

			pictureImage.sprite = AssetManager.Instance.GetImage (AssetManager.Instance.GetProfilePicture(UserManager.Instance.playerId));
			pictureImage.color = ConfigManager.GetColor ("color_default_picture");
		} else {
			var textureSize = new Vector2 (texture.width, texture.height);
			var originalSize = pictureImage.rectTransform.sizeDelta;
			// Uses the larger of the two scale ratios so the image covers the box on both axes.
			// For a 200x200 box and a 400x800 texture the ratios are 0.5 and 0.25, so the image is
			// scaled by 0.5 to 200x400.
			var resize = Mathf.Max (originalSize.x / textureSize.x, originalSize.y / textureSize.y);
            Debug.Log("Load Success size " + new Vector2(texture.width, texture.height));

            // Pivot at the bottom-left corner, and the image is moved to local origin on the next
            // line.
            pictureImage.sprite = Sprite.Create(texture, new Rect(Vector2.zero, textureSize), Vector2.zero);
			pictureImage.transform.localPosition = Vector2.zero;
			pictureImage.rectTransform.sizeDelta = textureSize * resize;
			pictureImage.color = Color.white;

			Debug.Log ("sprite rect : " + pictureImage.sprite.rect);
			Debug.Log ("pictureImage pos : " + pictureImage.transform.position + ", size : " + textureSize + " / " + texture.texelSize);

            // Captures the placed image only after the sprite and size are set, so the capture
            // shows the new layout.
            StartCoroutine(RecordFrameWithCamera());
		}
	}

	/// <summary>
	/// These buttons are only visible on the own profile, so the callback refreshes from the local
	/// user's data.
	/// </summary>
	public void ChangeGender(){
		var panel = UIManager.Instance.ShowPanelOnTop ("ProfileEditPanel");
		var profileEditPanelScript = panel.GetComponent<ProfileEditPanel>();
		profileEditPanelScript.InitGender (() => {
			UpdateInfo(UserManager.Instance.PlayerBasicData, UserManager.Instance.PlayerPersonalityData);
		});
	}

	public void ChangeBirthday(){
		var panel = UIManager.Instance.ShowPanelOnTop ("ProfileEditPanel");
		var profileEditPanelScript = panel.GetComponent<ProfileEditPanel>();
		profileEditPanelScript.InitBirthday (() => {
			UpdateInfo(UserManager.Instance.PlayerBasicData, UserManager.Instance.PlayerPersonalityData);
		});
	}

	/// <summary>
	/// Location comes from the GPS panel instead of the edit panel; afterwards the info section is
	/// refreshed the same way.
	/// </summary>
	public void ChangeLocate(){
		var panel = UIManager.Instance.ShowPanelOnTop ("Gps");
		var gpsScript = panel.GetComponent<GPS>();
		gpsScript.StartGetGPS(() => {
			UpdateInfo(UserManager.Instance.PlayerBasicData, UserManager.Instance.PlayerPersonalityData);
		});
	}

	public void ChangeInstruction(){
		var panel = UIManager.Instance.ShowPanelOnTop ("ProfileEditPanel");
		var profileEditPanelScript = panel.GetComponent<ProfileEditPanel>();
		profileEditPanelScript.InitInstruction (UpdateInstruction);
	}

	public void ChangeInterest() {
		var panel = UIManager.Instance.ShowPanelOnTop ("SelectPersonalityPanel");
		var script = panel.GetComponent<SelectPersonalityPanel>();
		script.InitData (SelectPersonalityPanel.SelectType.INTEREST, UserManager.Instance.PlayerPersonalityData, UpdateInterest);
	}

	public void ChangePersonality() {
		var panel = UIManager.Instance.ShowPanelOnTop ("SelectPersonalityPanel");
		var script = panel.GetComponent<SelectPersonalityPanel>();
		script.InitData (SelectPersonalityPanel.SelectType.PERSONALITY, UserManager.Instance.PlayerPersonalityData, UpdatePersonality);
	}

	public void ChangeAbout(){
		var panel = UIManager.Instance.ShowPanelOnTop ("SelectPersonalityPanel");
		var script = panel.GetComponent<SelectPersonalityPanel>();
		// Unlike the other selectors, it receives the viewed player's id rather than personality
		// data, because the about tags belong to the viewed player.
		script.InitData (SelectPersonalityPanel.SelectType.ABOUT, playerId, UpdateAbout);
	}

	/// <summary>
	/// Each parameterless Update overload resolves the data the same way InitData does, so it can
	/// be passed as a callback without arguments.
	/// </summary>
	public void UpdateInstruction(){
		var personality = UserManager.Instance.IsMe (playerId) ? UserManager.Instance.PlayerPersonalityData : SocialManager.Instance.GetFriend (playerId).personality;
		UpdateInstruction (personality);
	}

	public void UpdateInstruction(PlayerPersonalityData personality){
		instructText.text = personality.instruction;
		StartCoroutine(UpdatePanel());
	}

	public void UpdateInterest() {
		var personality = UserManager.Instance.IsMe (playerId) ? UserManager.Instance.PlayerPersonalityData : SocialManager.Instance.GetFriend (playerId).personality;
		UpdateInterest (personality);
	}

	public void UpdateInterest(PlayerPersonalityData personality) {
		// Clears old tag items first, so a repeated refresh does not duplicate them; one item is
		// then created per interest entry.
		Utils.DestoryAllChildren (interestContent.transform);
		var itemRes = AssetManager.Instance.GetPrefab ("InterestingTagItem");
		foreach (var tag in personality.interest) {
			var item = Instantiate (itemRes, interestContent.transform);
			var itemScript = item.GetComponent<PersonalityTagFrame> ();
			itemScript.InitData (tag, false);
		}
		StartCoroutine (UpdatePanel());
	}

	public void UpdatePersonality() {
		var personality = UserManager.Instance.IsMe (playerId) ? UserManager.Instance.PlayerPersonalityData : SocialManager.Instance.GetFriend (playerId).personality;
		UpdatePersonality (personality);
	}

	public void UpdatePersonality(PlayerPersonalityData personality) {
		// Same rebuild as the interest list, but for the player's self-chosen tags, using the
		// PersonalityTagItem prefab.
		Utils.DestoryAllChildren (myselfContent.transform);
		var itemRes = AssetManager.Instance.GetPrefab ("PersonalityTagItem");
		foreach (var tag in personality.myself) {
			var item = Instantiate (itemRes, myselfContent.transform);
			var itemScript = item.GetComponent<PersonalityTagFrame> ();
			itemScript.InitData (tag, false);
		}
		StartCoroutine (UpdatePanel());
	}

    public void UpdateAbout(){
		// For the own profile these are labels others gave the user; for a friend, that friend's
		// labels.
		var tags = UserManager.Instance.IsMe (playerId) ? UserManager.Instance.PlayerLabelData : SocialManager.Instance.GetFriend (playerId).labels;
        Debug.Log("Update Abount : " + playerId);
        UpdateAbout(tags);
    }

	public void UpdateAbout(List<PersonalityTagData> tags) {
		// A null tag list leaves the section empty.
		Utils.DestoryAllChildren (aboutContent.transform);
		var itemRes = AssetManager.Instance.GetPrefab ("PersonalityTagItem");
		if (tags != null) {
            // Sorted by tag score
            tags.Sort((PersonalityTagData a, PersonalityTagData b) => { return b.score - a.score; });

            // List.Sort reorders the caller's list in place. Only the highest-scoring tags up to
            // the configured maximum are shown; with 7 tags and a maximum of 5, the top 5 by score
            // appear.
            int maxTags = ConfigManager.GetData("max_personality_tags").AsInt;
            for (int i = 0; i < tags.Count && i < maxTags; ++i) {
                var tag = tags[i];
				var item = Instantiate (itemRes, aboutContent.transform);
				var itemScript = item.GetComponent<PersonalityTagFrame> ();
				itemScript.InitData (tag.tag, false);
			}
		}
		StartCoroutine (UpdatePanel());
	}

	IEnumerator UpdatePanel(){
		yield return null;
	}

	/// <summary>
	/// SendGift, Shop and Chat open their panels with ShowPanel, not ShowPanelOnTop, and pass the
	/// viewed player's id.
	/// </summary>
	public void SendGift(){
		var panel = UIManager.Instance.ShowPanel ("SocialGiftPanel");
		var script = panel.GetComponent<SocialGiftPanel> ();
		script.InitData (playerId);
	}

	public void Shop(){
		var panel = UIManager.Instance.ShowPanel ("FriendShopPanel");
		var script = panel.GetComponent<FriendShopPanel> ();
		script.InitData (playerId);
	}

	public void Chat(){
		var panel = UIManager.Instance.ShowPanel ("ChatPanel");
		var script = panel.GetComponent<ChatPanel> ();
		script.InitData (playerId);
	}

	void CheckFirstOpen () {
		// The saved flag is written only when the tutorial is actually shown, so opening the own
		// profile does not use it up. The tutorial appears once, on the first visit to another
		// player's profile.
		if (!SaveManager.HasKey (true, "FirstInOtherProfile")) {
			if (playerId != UserManager.Instance.playerId) {
				var panel = UIManager.Instance.ShowPanelOnTop ("TutorialGodVoice");
				panel.GetComponent<TutorialGodVoiceScript> ().SetTutorialGodVoice (LanguageManager.GetText ("tutorial_first_in_otherprofile"));
				SaveManager.Save (true, "FirstInOtherProfile", true);
			}
		}
	}

    private IEnumerator RecordFrameWithCamera()
    {
		// Hides the edit button and the mask, and shows a backdrop, so the render holds the full
		// picture without overlays; the crop below keeps only the mask area.
		editPictureButton.SetActive (false);
		captureBackgroundImage.SetActive (true);
		pictureMask.enabled = false;

		uiCamera.clearFlags = CameraClearFlags.Color;
		uiCamera.backgroundColor = Color.white;
		Canvas mainCanvas = UIManager.Instance.GetComponent<Canvas> ();
		RectTransform mainRect = mainCanvas.GetComponent<RectTransform>();

		// Screen position and mask size are read before waiting for the end of the frame, while
		// the layout is still current.
		var originalPixelRect = uiCamera.pixelRect;

		var originalRect = uiCamera.rect;
		var rect = maskRect.rect;
		var pos = (Vector2)uiCamera.WorldToScreenPoint (maskRect.position);
		yield return new WaitForEndOfFrame ();

		// The render target is sized in main-canvas units, not screen pixels, so the screen
		// position is scaled into the same units below.
		var rt = new RenderTexture(Mathf.RoundToInt(mainRect.sizeDelta.x), Mathf.RoundToInt(mainRect.sizeDelta.y), 1);       //Creates new RenderTexture
			uiCamera.targetTexture = rt;                                             //Sets uiCamera to render to RenderTexture
			uiCamera.Render ();                                                       //Forces uiCamera to render
			RenderTexture.active = rt;                                                //Sets the new RenderTexture active

		Debug.Log ("mainRect size : " + mainRect.sizeDelta);
		// Converts the mask centre from screen pixels to canvas units, then subtracts half the
		// mask size to get the lower-left corner. With a 1080-pixel screen, a 720-wide canvas, a
		// centre at 540 and a 300-wide mask, this gives 360 − 150 = 210. This assumes the mask
		// pivot is centred.
		var offsetX = Mathf.RoundToInt(pos.x / Screen.width * mainRect.sizeDelta.x - rect.width / 2.0f);
		Debug.Log ("Position X : " + pos.x + ", offsetX : " + offsetX);
		var offsetY = Mathf.RoundToInt(pos.y / Screen.height * mainRect.sizeDelta.y - rect.height / 2.0f);
		Debug.Log ("Offset : (" + offsetX + "," + offsetY + ")  mainRect : " + mainRect.sizeDelta + ", rect : " + rect + ", maskRect.position : " + maskRect.localPosition);
		var readRect = new Rect (offsetX, offsetY, rect.width, rect.height);
		Debug.Log ("readRect : " + readRect);

		Debug.Log ("maskRect position : " + maskRect.position + ", viewport : " + pos);

		Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);		//Creates new empty Texture2D
		// ReadPixels copies from RenderTexture.active, which is why rt was made active above.
		screenShot.ReadPixels(readRect, 0, 0);										//Reads the pixels of the picture area from the new RenderTexture
		screenShot.Apply();                                             //Applies the screenshot

		byte[] bytes = screenShot.EncodeToJPG();                                  //Encodes Texture2D to jpg bytes
		var wwwForm = new WWWForm ();
		Debug.Log ("bytes : " + bytes.Length);
		// The JPG is sent as the picture form field and also cached locally under the user's id,
		// so the new picture is shown without downloading it again.
		wwwForm.AddBinaryData ("picture", bytes);

		var req = new UploadPictureRequest ();
		req.wwwForm = wwwForm;
		DNetworkManager.Instance.PushRequest (req).StartSend ();

		AssetManager.Instance.AddProfilePicture(UserManager.Instance.PlayerBasicData._id, screenShot);

		// The camera must stop targeting rt before rt is destroyed; after that it renders to the
		// screen again.
		uiCamera.targetTexture = null;                                               //Resets uiCamera and destroys the render texture
		RenderTexture.active = null;                                              //Clears the active RenderTexture
		Destroy(rt);

		uiCamera.rect = originalRect;
		// Restores the camera rect and sets clear flags back to Depth rather than to their earlier
		// value, then undoes the overlay changes made at the start.
		uiCamera.clearFlags = CameraClearFlags.Depth;
		editPictureButton.SetActive (true);
		captureBackgroundImage.SetActive (false);
		pictureMask.enabled = true;
	}
}
