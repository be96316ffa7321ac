/*
 * Plays a worker drama scene as a coroutine. When the panel's UIAction runs, it hides the return
 * button, loads the current drama step and its drama data, sets the title and starts PlayDrama.
 * Each PlayDrama pass takes the next talk id from the shared nextTalk queue and lays out
 * portraits, names and any item. It then types the line out and either offers choices, which
 * report to the server and play again, or a continue button that plays the next talk or ends the
 * scene. TalkEnd lets the player finish the typing at once.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using static FileData;
using static GameData;

public class WorkerEventManager : MonoBehaviour {
	public System.Action preAction;

	public DramaData dramaData;
	public DramaStepData dramaStepData;

	[Header("Gaming Object")]
	public Image workerLeftImage;
	public Image workerMiddleImage;
	public Image workerRightImage;
	public Image itemImage;
	public Text dialogueText;

	public GameObject nameLeft;
	public Text nameLeftText;
	public GameObject nameRight;
	public Text nameRightText;

	public GameObject choiceMask;
	public GameObject choiceOne;
	public GameObject choiceTwo;
	public Text choiceOneText;
	public Text choiceTwoText;
	public GameObject continueButton;
	public GameObject talkEndButton;

	[Header("langugue Text")]
	public Text titleText;
	public Text continueText;

	public UIAction uiAction;
	public Animator generalAnimator;

	/// <summary>
	/// Skip flag for the typing loop: ResetDrama clears it for each talk, and TalkEnd sets it.
	/// </summary>
	bool talkEnd = false;

	// Use this for initialization
	void Awake() {
		// Order matters here: both data fields must be loaded before SetWorkerEventPanel reads the
		// chapter name from them.
		this.uiAction.SetAction(() => {
			// hide return
			UIManager.Instance.SetReturnButtonActive(false);

			// get data
			this.dramaStepData = UserManager.Instance.LittleGameData.drama;
			this.dramaData = DataManager.Instance.GetDramaDataById(this.dramaStepData.dramaId);

			// init panel
			this.SetWorkerEventPanel();

			// start drama
			StartCoroutine(this.PlayDrama());

			// set panel animator
			this.generalAnimator.SetTrigger("OnTrigger");
		}
		, () => {
			UIManager.Instance.Notice();
		});
	}

	#region UI command
	private void SetWorkerEventPanel() {
		// Title is the localized name of the current chapter of this drama.
		this.titleText.text = LanguageManager.GetText(this.dramaData.GetChapterDataById(this.dramaStepData.chapter).chapter_name_string);

		this.continueText.text = LanguageManager.GetText("continue");
	}
	#endregion

	/// <summary>
	/// Each talk starts from a blank stage so portraits, names and choices from the previous talk
	/// do not linger. The skip button is shown again because TalkEnd hid it.
	/// </summary>
	private void ResetDrama() {
		this.workerLeftImage.gameObject.SetActive(false);
		this.workerMiddleImage.gameObject.SetActive(false);
		this.workerRightImage.gameObject.SetActive(false);
		this.itemImage.gameObject.SetActive(false);
		this.choiceMask.SetActive(false);
		this.choiceOne.SetActive(false);
		this.choiceTwo.SetActive(false);
		this.nameLeft.SetActive(false);
		this.nameRight.SetActive(false);
		this.continueButton.SetActive(false);
		this.talkEnd = false;
		this.talkEndButton.SetActive(true);

		this.dialogueText.text = string.Empty;
	}

	private IEnumerator PlayDrama() {
		// wait for a moment to mask coroutine render issue
		yield return new WaitForSeconds(0.1f);

		// check play or not
		if(UserManager.Instance.LittleGameData.drama.nextTalk.Count > 0 && UserManager.Instance.LittleGameData.drama.nextTalk[0] < 100) {
			// init drama
			this.ResetDrama();

			// load drama
			int talkId = UserManager.Instance.LittleGameData.drama.nextTalk[0];
			// Dequeues the talk id, changing the shared drama data so the next pass gets the
			// following id. An empty queue, or a front id of 100 or more, sends the pass to the
			// end branch instead.
			UserManager.Instance.LittleGameData.drama.nextTalk.RemoveAt(0);
			TalkData _talkData = dramaData.GetChapterDataById(UserManager.Instance.LittleGameData.drama.chapter).GetTalkDataById(talkId);
			Debug.Log("PlayDrama : " + talkId + " : " + _talkData.choice1 + " vs " + _talkData.choice2);
			
			// parse drama data
			if(_talkData.character1 != 0 && _talkData.character2 == 0) {
				// A lone first character is centred, with the name in the left label. In this
				// layout no item image is shown even if itemId is set.
				this.workerMiddleImage.gameObject.SetActive(true);
				this.workerMiddleImage.sprite = AssetManager.Instance.GetWorkerDramaImage(_talkData.character1);

				this.nameLeft.SetActive(true);
				this.nameLeftText.text = LanguageManager.GetName(_talkData.character1);
			}
			else {
				// Otherwise each non-zero character gets its own side and name label, and a
				// non-zero itemId adds the item image.
				if(_talkData.character1 != 0) {
					this.workerLeftImage.gameObject.SetActive(true);
					this.workerLeftImage.sprite = AssetManager.Instance.GetWorkerDramaImage(_talkData.character1);

					this.nameLeft.SetActive(true);
					this.nameLeftText.text = LanguageManager.GetName(_talkData.character1);
				}

				if(_talkData.character2 != 0) {
					this.workerRightImage.gameObject.SetActive(true);
					this.workerRightImage.sprite = AssetManager.Instance.GetWorkerDramaImage(_talkData.character2);

					this.nameRight.SetActive(true);
					this.nameRightText.text = LanguageManager.GetName(_talkData.character2);
				}

				if(_talkData.itemId != 0) {
					this.itemImage.gameObject.SetActive(true);
					this.itemImage.sprite = AssetManager.Instance.GetImage(_talkData.itemId);
				}
			}

			// play talk
			string text = LanguageManager.GetText(_talkData.talk_info_string);
			// Types one character every 0.02 s, so a 50-character line takes about a second. After
			// TalkEnd, the next tick replaces the partial text with the full line and stops.
			for(int i = 0; i < text.Length; i++) {
				char _char = text[i];
				this.dialogueText.text += _char;
				yield return new WaitForSeconds(0.02f);
				if(this.talkEnd) {
					this.dialogueText.text = LanguageManager.GetText(_talkData.talk_info_string);
					break;
				}
			}

			// init choice
			if(_talkData.choice1 != 0) {
				// The mask appears whenever either choice exists, blocking the stage behind the
				// choice buttons.
				this.choiceMask.SetActive(true);
				this.choiceOne.SetActive(true);
				this.choiceOneText.text = LanguageManager.GetText(_talkData.choice1_info_string);

				// init action
				this.choiceOne.GetComponent<Button>().onClick.RemoveAllListeners();
				// The button is reused for every talk, so its old handler was cleared first. A
				// click requests game/littleGame/drama/1/ followed by the drama id, and on
				// completion shows gained items and runs PlayDrama again.
				this.choiceOne.GetComponent<Button>().onClick.AddListener(() => {
					// create new http request
					GeneralGetRequest httpRequest = new GeneralGetRequest("game/littleGame/drama/" + 1 + "/" + dramaData.id);
					httpRequest.SetCompleteAction(() => {
						UIManager.Instance.ShowGetItem(false, null);
						StartCoroutine(this.PlayDrama());
					});

					// push http request
					DNetworkManager.Instance.PushRequest(httpRequest);
					DNetworkManager.Instance.StartSend();
				});
			}
			if(_talkData.choice2 != 0) {
				this.choiceMask.SetActive(true);
				this.choiceTwo.SetActive(true);
				this.choiceTwoText.text = LanguageManager.GetText(_talkData.choice2_info_string);

				// init action
				this.choiceTwo.GetComponent<Button>().onClick.RemoveAllListeners();
				// Same as the first choice, but sends 2 in the request path.
				this.choiceTwo.GetComponent<Button>().onClick.AddListener(() => {
					// create new http request
					GeneralGetRequest httpRequest = new GeneralGetRequest("game/littleGame/drama/" + 2 + "/" + dramaData.id);
					httpRequest.SetCompleteAction(() => {
						UIManager.Instance.ShowGetItem(false, null);
						StartCoroutine(this.PlayDrama());
					});

					// push http request
					DNetworkManager.Instance.PushRequest(httpRequest);
					DNetworkManager.Instance.StartSend();

				});
			}

			// init continue button
			if(_talkData.choice1 == 0) {
				// Whether continue appears depends only on choice1 being zero.
				this.continueButton.SetActive(true);
				this.continueButton.GetComponent<Button>().onClick.RemoveAllListeners();
				// Peeks at the queue with the same test as the start of PlayDrama. A playable next
				// id makes continue play it; otherwise the button reads "end" and returns from the
				// panel, restoring the return button hidden in Awake.
				if(UserManager.Instance.LittleGameData.drama.nextTalk.Count > 0 && UserManager.Instance.LittleGameData.drama.nextTalk[0] < 100) {
					this.continueButton.GetComponent<Button>().onClick.AddListener(() => {
						StartCoroutine(this.PlayDrama());
					});
				}
				else {
					this.continueText.text = LanguageManager.GetText("end");
					this.continueButton.GetComponent<Button>().onClick.AddListener(() => {
						UIManager.Instance.ReturnPanel();
						UIManager.Instance.SetReturnButtonActive(true);
					});
				}
			}
		}
		// play end
		else {
			// Nothing is reset here, so the last talk's portraits and dialogue stay visible behind
			// the end button.
			this.choiceMask.SetActive(false);
			this.choiceOne.SetActive(false);
			this.choiceTwo.SetActive(false);
			this.continueText.text = LanguageManager.GetText("end");
			this.continueButton.SetActive(true);

			// init action
			this.continueButton.GetComponent<Button>().onClick.RemoveAllListeners();
			this.continueButton.GetComponent<Button>().onClick.AddListener(() => {
				UIManager.Instance.ReturnPanel();
				UIManager.Instance.SetReturnButtonActive(true);
			});
		}
	}

	/// <summary>
	/// Hides the skip button until ResetDrama shows it for the next talk.
	/// </summary>
	public void TalkEnd() {
		this.talkEnd = true;
		this.talkEndButton.SetActive(false);
	}

	private void PlayAnimation(string name)
	{
		// Uses the Animator on this GameObject, not generalAnimator.
		GetComponent<Animator>().SetTrigger(name);
	}
}
