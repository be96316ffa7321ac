/*
 * Runs a three-reel slot mini-game: a draggable lever starts a spin, reels 0 and 2 scroll number
 * cards and reel 1 scrolls operator cards. Press checks the coin cost, starts all three reels and
 * sends a request whose completion handler fills stop targets with Result and starts SlotStopFlag,
 * which releases the reels one at a time. Each reel then chains SlotStart, SlotRolling,
 * SlotRollToStop, SlotStopping and SlotPosFix, all moving its strip through SlotMoveTo, which
 * wraps the offset so the strip loops. When the centre reel settles, a reward count-up tier is
 * chosen by thresholds, and SlotEnding then clicks the return button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using static FileData;
using DStore;

using Random = UnityEngine.Random;

public class SlotScript : MonoBehaviour
{
	/// <summary>
	/// SlotStart ramps up to full speed over half of this, so 0.5 seconds by default.
	/// </summary>
	private float runningTime = 1f;

	/// <summary>
	/// Seconds of linear deceleration in SlotStopping; Result also uses it to size breakDistance.
	/// </summary>
	private float runningDelay = 1.5f;

	/// <summary>
	/// Full reel speed in local units per second.
	/// </summary>
	private float speed = 10000;

	/// <summary>
	/// Written by InitData, Press and SlotRolling; SlotStart declares a local of the same name that
	/// hides it.
	/// </summary>
	private float timeRoll = 0;

	private enum symbol
	{
		ADD,
		SUB,
		MULTI,
		DIVISION
	}

	/// <summary>
	/// START lets Press spin, WAIT disables the return button during a spin, LEAVE restores it
	/// after the reward.
	/// </summary>
	public enum SlotState
	{
		START,
		WAIT,
		LEAVE
	}
		
	/// <summary>
	/// World-space pointer position captured in OnDragBegin.
	/// </summary>
	private Vector2 dragBeginPoint;

	public UIAction uiAction;

	public Animator generalUIAnimator;

	public Animator slotAnimator;

	[Header("Language Text")]
	public Text slotText;

	public Text shareText;

	[Header("Gaming Object")]
	public GameObject slotButton;

	public GameObject bar;

	/// <summary>
	/// The three reel strips; indices 0 and 2 hold number cards, index 1 holds operator cards, and
	/// InitData rebuilds children only for 0 and 2.
	/// </summary>
	public GameObject[] content;

	public GameObject mask;

	public ParticleSystem halo;

	public ParticleSystem coinBurst;

	public ParticleSystem starBurst;

	public GameObject showCoin;

	public Text showCoinText;

	/// <summary>
	/// Four digit images that ShowCoin fills from the rightmost character leftwards.
	/// </summary>
	public Image[] showCoinNumber;

	public GameObject endingButton;

	public GameObject shareButton;

	public RectTransform screenShotPanel;

	public Text leaveHintText;

	private RectTransform[] contentRect;

	/// <summary>
	/// Per reel, (card count + 1) * card height, the upper wrap bound used by OffsetShift.
	/// </summary>
	private float[] contentHeight;

	private int[] contentAmount;

	/// <summary>
	/// Per reel, card count * card height: the amount OffsetShift adds or subtracts so a wrapped
	/// strip shows the same card.
	/// </summary>
	private float[] contentOffset;

	/// <summary>
	/// Set per reel by SlotStopFlag; SlotRolling leaves its full-speed loop once its flag is true.
	/// </summary>
	private bool[] bStop;

	private SlotState buttonState;

	private int lack;

	/// <summary>
	/// Per reel, the strip y at which the server's chosen card is centred, filled by Result.
	/// </summary>
	private float[] targetPosition = new float[3];
		
	/// <summary>
	/// Distance a reel covers while decelerating from full speed to zero over runningDelay.
	/// </summary>
	private float[] breakDistance = new float[3];
		
	/// <summary>
	/// Seconds a reel keeps full speed after its stop flag so the deceleration ends on target; zero
	/// means not yet computed this spin.
	/// </summary>
	private float[] breakDelay = new float[3];
		
	/// <summary>
	/// Time since a reel's stop flag, accumulated through SlotRollToStop and then SlotStopping,
	/// which both compare it with breakDelay.
	/// </summary>
	private float[] breakTime = new float[3];

	/// <summary>
	/// Measured in Awake from the prefab height plus 60 units of spacing; zero until that callback
	/// runs.
	/// </summary>
	private float numberCardHeight;

	/// <summary>
	/// Operator card height plus 45 units of spacing.
	/// </summary>
	private float operationCardHeight;

	private Canvas canvas;

	private bool draging;

	private GameObject numberCard;

	public GameObject operandCard;

	/// <summary>
	/// Matches the four entries added to symbolArray in Awake.
	/// </summary>
	private const int SYMBOL_AMOUNT = 4;

	/// <summary>
	/// Digit scale factors for displayed strings of length 2, 3 and 4; the unit-letter factors
	/// follow.
	/// </summary>
	private const float RATIO_NUMBER_LARGE = 0.86f;

	private const float RATIO_NUMBER_MEDIUM = 0.69f;

	private const float RATIO_NUMBER_SAMLL = 0.58f;

	private const float RATIO_WIDTH_UNIT_LARGE = 0.8f;

	private const float RATIO_HEIGHT_UNIT_LARGE = 0.836f;

	private const float RATIO_WIDTH_UNIT_MEDIUM = 0.674f;

	private const float RATIO_HEIGHT_UNIT_MEDIUM = 0.716f;

	private const float RATIO_WIDTH_UNIT_SAMLL = 0.26f;

	private const float RATIO_HEIGHT_UNIT_SAMLL = 0.26f;

	/// <summary>
	/// Operator order on reel 1; Result looks up the server's operation string here to get its
	/// index.
	/// </summary>
	private List<string> symbolArray;

	/// <summary>
	/// Four per-spin phase flags, set once each as a reel enters a phase; reallocated in
	/// SlotRollToStop.
	/// </summary>
	private bool[] bPrint;

	/// <summary>
	/// Lever travel accumulated since the last drag sound, as a fraction of the full lever range.
	/// </summary>
	private float total_percent;

	private float pre_percent;

	/// <summary>
	/// Lever local y is clamped between heightMin and heightMax, a 430-unit span that UpdateState
	/// maps to 0..1.
	/// </summary>
	private const float heightMax = -240f;

	/// <summary>
	/// Bar scale is zero when the lever sits here; OnDragEnd's threshold equals this height.
	/// </summary>
	private const float heightMiddle = -490f;

	private const float heightMin = -670f;

	private void Awake()
	{
		numberCard = AssetManager.Instance.GetPrefab ("SlotNumberCardPanel");

		contentRect = new RectTransform[3];
		contentHeight = new float[3];
		contentAmount = new int[3];
		contentOffset = new float[3];

		symbolArray = new List<string> ();
		symbolArray.Add ("/");
		symbolArray.Add ("*");
		symbolArray.Add ("-");
		symbolArray.Add ("+");

		// Card heights, the canvas lookup and InitData wait for this uiAction callback, so the
		// reels can only be laid out once it has run.
		uiAction.SetAction (() => {
			numberCardHeight = numberCard.GetComponent <RectTransform> ().sizeDelta.y + 60f;
			operationCardHeight = operandCard.GetComponent <RectTransform> ().sizeDelta.y + 45f;

			Debug.Log("numberCardHeight : " + numberCardHeight);
			Debug.Log("operationCardHeight : " + operationCardHeight);

			canvas = transform.root.GetComponent <Canvas> ();
				
			InitData ();

			generalUIAnimator.SetTrigger("OnTrigger");
		});
	}

	private void InitData()
	{
		SlotFileData slotFileData = DataManager.Instance.GetSlotDataByLv ();

		slotText.text = LanguageManager.GetText("slotui_info");
		shareText.text = LanguageManager.GetText ("daily_fortune_share");

		// Only the number reels are cleared and rebuilt; reel 1's existing children are kept and
		// only its position data is reset below.
		Utils.DestoryAllChildren (content [0].transform);
		Utils.DestoryAllChildren (content [2].transform);

		for (int i = 0; i < 3; i++)
		{
			contentRect [i] = content [i].GetComponent<RectTransform> ();
		}

		InitSlot (0, slotFileData.NumberArray);
		InitSlot (2, slotFileData.NumberArray);

		timeRoll = 1000;
		bStop = new bool[3];

		targetPosition = new float[3];
		breakDistance = new float[3];
		breakDelay = new float[3];
		breakTime = new float[3];

		// Lays out reel 1 with the same formula as InitSlot; with four symbols and card height h
		// this gives contentHeight 5h, contentOffset 4h and start y 4.5h.
		int index = 1;
		float symbolCardHeight = (index == 0 || index == 2) ? numberCardHeight : operationCardHeight;
		this.contentHeight [index]  = (symbolArray.Count + 1) * symbolCardHeight;
		this.contentAmount [index] = symbolArray.Count;
		Vector3 pos = contentRect [index].localPosition;
		pos.y = symbolArray.Count * symbolCardHeight + symbolCardHeight / 2f;
		contentRect [index].localPosition = pos;
		this.contentOffset [index] = symbolArray.Count * symbolCardHeight;

		draging = false;
		shareButton.SetActive (false);
		leaveHintText.text = LanguageManager.GetText("touch_to_leave");
        leaveHintText.gameObject.SetActive(false);

		UpdateButton (SlotState.START);
	}

	/// <summary>
	/// Creates Count + 2 cards: copies of entries 1 and 0, then the whole array in reverse. For [a,
	/// b, c] the children are b, a, c, b, a, so the first two repeat the last two and a shift by
	/// contentOffset lands on identical faces. With Count 3 and height h: contentHeight 4h,
	/// contentOffset 3h, start y 3.5h.
	/// </summary>
	public void InitSlot(int index, List<int> numberArray)
	{
		CreateCard (numberArray[1], contentRect[index].transform, index, numberCard);
		CreateCard (numberArray [0], contentRect [index].transform, index, numberCard);
		for(int i = numberArray.Count - 1; i >= 0; i--)
		{
			int number = numberArray [i];
			CreateCard (number, contentRect [index].transform, index, numberCard);
		}

		float cardHeight = (index == 0 || index == 2) ? numberCardHeight : operationCardHeight;
		this.contentHeight [index]  = (numberArray.Count + 1) * cardHeight;
		this.contentAmount [index] = numberArray.Count;
		Vector3 pos = contentRect [index].localPosition;
		pos.y = numberArray.Count * cardHeight + cardHeight / 2;
		contentRect [index].localPosition = pos;
		this.contentOffset [index] = numberArray.Count * cardHeight;
	}

	/// <summary>
	/// Instantiates a card template under the reel, removes its children and adds one sprite per
	/// character of the number's short form from Utils.ToShortNumber with limit 4.
	/// </summary>
	public void CreateCard(int number, Transform parent, int index, GameObject card)
	{
		string displayNumber = Utils.ToShortNumber (number, 4);
			
		GameObject numberCard = Instantiate (card, parent, false);
		Utils.DestoryAllChildren (numberCard.transform);

		float cSize;
		float wSize;
		float hSize;
		Color unitColor = new Color ();
		// Digit count minus one picks the colour: 25000 gives log10 4.39, n 4 and the million
		// colour; n 7 or more uses the billion colour and 0 to 3 the kilo colour.
		int n = (int)Mathf.Floor (Mathf.Log10 (number));
		if (n >= 7)
		{
			unitColor = ConfigManager.GetColor ("color_billion");
		}
		else if(n >= 4 && n < 7)
		{
			unitColor = ConfigManager.GetColor ("color_million");
		}
		else if(n >= 0 && n < 4)
		{
			unitColor = ConfigManager.GetColor ("color_kilo");
		}

		// Longer strings get smaller glyphs so they fit the card; any length other than 2, 3 or 4
		// keeps full sprite size.
		switch (displayNumber.Length)
		{
		case 2:
			cSize = RATIO_NUMBER_LARGE;
			wSize = RATIO_WIDTH_UNIT_LARGE;
			hSize = RATIO_HEIGHT_UNIT_LARGE;
			break;
		case 3:
			cSize = RATIO_NUMBER_MEDIUM;
			wSize = RATIO_WIDTH_UNIT_MEDIUM;
			hSize = RATIO_HEIGHT_UNIT_MEDIUM;
			break;
		case 4:
			cSize = RATIO_NUMBER_SAMLL;
			wSize = RATIO_WIDTH_UNIT_SAMLL;
			hSize = RATIO_HEIGHT_UNIT_SAMLL;
			break;
		default:
			cSize = 1.0f;
			wSize = 1.0f;
			hSize = 1.0f;
			break;
		}

        foreach (var c in displayNumber)
        {
            // The shared template is configured for this character and then copied under the card
            // by the Instantiate below.
            GameObject contentCard = AssetManager.Instance.GetPrefab("SlotCardContent");
            string contentName = "SlotNumbers_" + c;
            Sprite contentSprite = AssetManager.Instance.GetSubImage("SlotNumbers", contentName);
            contentCard.GetComponent<Image>().sprite = contentSprite;
            contentCard.GetComponent<Image>().color = unitColor;

            Vector2 size;
            // Digits scale uniformly by cSize; any other character uses the separate width and
            // height ratios.
            if (c >= '0' && c <= '9')
            {
                size = new Vector2(contentSprite.rect.width * cSize, contentSprite.rect.height * cSize);
                contentCard.GetComponent<RectTransform>().sizeDelta = size;
            }
            else
            {

                size = new Vector2(contentSprite.rect.width * wSize, contentSprite.rect.height * hSize);
                contentCard.GetComponent<RectTransform>().sizeDelta = size;
            }

            GameObject go = Instantiate(contentCard, numberCard.transform, false);
        }
    }

	/// <summary>
	/// Releases the left reel at once, the right one second later and the centre two seconds after
	/// that, so the centre reel, which triggers the reward, always stops last.
	/// </summary>
	IEnumerator SlotStopFlag()
	{
		// left
		bStop[0] = true;
		yield return new WaitForSeconds (1f);

		// right
		bStop[2] = true;
		yield return new WaitForSeconds (2f);

		// center
		bStop[1] = true;
	}

	/// <summary>
	/// Accelerates from the strip's current y: each frame moves deltaTime * speed * elapsed / 0.5,
	/// a linear ramp to full speed in half of runningTime, then hands over to SlotRolling.
	/// </summary>
	IEnumerator SlotStart(int index)
	{
		float timeRoll = 0;
		float offset = content[index].transform.localPosition.y;

		while (timeRoll <= runningTime / 2)
		{
			offset -= Time.deltaTime * speed * timeRoll / (runningTime / 2);
			SlotMoveTo (index, offset);
			yield return null;
			timeRoll += Time.deltaTime;
		}

		StartCoroutine (SlotRolling (index));
	}

	/// <summary>
	/// Scrolls down at full speed until the server reply has triggered this reel's stop flag.
	/// </summary>
	IEnumerator SlotRolling(int index)
	{
		float offset = content[index].transform.localPosition.y;

		while(!bStop[index])
		{
			offset -= Time.deltaTime * speed;
			SlotMoveTo (index, offset);
			yield return null;
			timeRoll += Time.deltaTime;
		}

		StartCoroutine(SlotRollToStop (index));
	}

	/// <summary>
	/// Runs the reel at full speed for breakDelay seconds so deceleration starts exactly
	/// breakDistance above the target.
	/// </summary>
	IEnumerator SlotRollToStop(int index)
	{
		float offsetNow = content[index].transform.localPosition.y;
		float offset = content[index].transform.localPosition.y;
		float cardHeight = (index == 0 || index == 2) ? numberCardHeight : operationCardHeight;

		// Computed once per spin because Press resets breakDelay to zero.
		if(breakDelay[index] == 0)
		{
			// Example with card height 200 and 3 numbers (period 600, contentHeight 800), target
			// 900 and breakDistance 7500: t = 8400 is reduced 13 times to 600.
			float t = targetPosition[index] + breakDistance[index];
			// Caps each wrap loop at 100 steps.
			int numberMaxLoop = 100;
			int numberIndex = 0;
			while(t > contentHeight[index] && numberIndex < numberMaxLoop)
			{
				numberIndex++;
				t -= (contentHeight[index] - cardHeight);	
			}
			// Distance still to travel down from the current y; from y 500, t = -100 becomes 500
			// after one period, giving breakDelay 500 / 10000 = 0.05 s.
			t = offsetNow - t;

			numberIndex = 0;
			while(t < 0 && numberIndex < numberMaxLoop)
			{
				numberIndex++;
				t += (contentHeight[index] - cardHeight);	
			}

			breakDelay[index] = t / speed;
			bPrint = new bool[4];
		}
			
		while(breakTime[index] <= breakDelay[index])
		{
			if(!bPrint[0])
			{
				bPrint [0] = true;
			}

			offset -= Time.deltaTime * speed;
			SlotMoveTo (index, offset);
			yield return null;
			breakTime[index] += Time.deltaTime;
		}

		StartCoroutine(SlotStopping (index));
	}

	/// <summary>
	/// Speed falls linearly from full to zero over runningDelay, so the distance covered is about
	/// speed * runningDelay / 2, the breakDistance used to start this phase.
	/// </summary>
	IEnumerator SlotStopping(int index)
	{
		float offset = content[index].transform.localPosition.y;

		while(breakTime[index] <= runningDelay + breakDelay[index])
		{
			if(!bPrint[1])
			{
				bPrint [1] = true;
			}

			offset -= Time.deltaTime * speed * (1 - ((breakTime[index] - breakDelay[index]) / runningDelay));
			SlotMoveTo (index, offset);
			yield return null;
			breakTime[index] += Time.deltaTime;
		}

		StartCoroutine(SlotPosFix (index));
	}

	/// <summary>
	/// Creeps the reel onto its exact target, using whichever of the target and its strip-height
	/// alias is nearer, then plays a small bounce.
	/// </summary>
	IEnumerator SlotPosFix(int index)
	{
		float offset = content[index].transform.localPosition.y;
		float target = OffsetShift (index, targetPosition [index]);
		// Moves up when the target lies above and is nearer directly than via the alias one rect
		// height away, or lies below but the alias is nearer; otherwise moves down.
		bool bForwardUp = offset < target && Mathf.Abs(offset - target) < Mathf.Abs(offset + contentRect[index].sizeDelta.y - target) ? true : offset > target && Mathf.Abs(offset - target) > Mathf.Abs(offset + contentRect[index].sizeDelta.y - target) ? true : false;
		float fixTime = 10;
		float passTime = 0;

		AudioSourceManager.Instance.PlaySoundSlotStop();

		// Step size grows with passTime / fixTime, so the creep starts near zero and speeds up;
		// the loop ends once either distance is within one step.
		while(Mathf.Abs(offset - target) > Time.deltaTime * speed * passTime / fixTime && Mathf.Abs(offset + contentRect[index].sizeDelta.y - target) > Time.deltaTime * speed * passTime / fixTime)
		{
			if(!bPrint[2])
			{
				bPrint [2] = true;
			}

			if(bForwardUp)
			{
				offset += Time.deltaTime * speed * passTime / fixTime;
			}
			else
			{
				offset -= Time.deltaTime * speed * passTime / fixTime;
			}

			SlotMoveTo (index, offset);
			// Rewrapping keeps offset in the same range as the wrapped target so the distance
			// checks stay valid.
			offset = OffsetShift (index, offset);
			yield return null;
			passTime += Time.deltaTime;
		}

		if(!bPrint[3])
		{
			bPrint [3] = true;
		}

		offset = target;

		// Two frames at +5 and -5 before the exact position give a short settle wobble.
		SlotMoveTo (index, offset + 5f);
		yield return null;
		SlotMoveTo (index, offset - 5f);
		yield return null;
		SlotMoveTo (index, offset);

		// Only the centre reel starts the reward, since SlotStopFlag releases it last.
		if(index == 1)
		{
            UserManager.Instance.PlayerBasicData.pre_coin = 0;
            UIManager.Instance.MainCoinChange();
            long number = UserManager.Instance.LittleGameData.slot.reward;

            Debug.Log("slot reward: " + number);

			// Rewards above threshold2 get the longest display, above threshold1 the middle one,
			// everything else the shortest.
			if (number > DataManager.Instance.GetSlotDataByLv ().threshold2)
			{
				StartCoroutine (PlayGetCoinLevelThree (number));
			}
			else if (number > DataManager.Instance.GetSlotDataByLv ().threshold1)
			{
				StartCoroutine (PlayGetCoinLevelTwo (number));
			}
			else
			{
				StartCoroutine (PlayGetCoinLevelOne (number));
			}
		}
	}

	void SlotMoveTo(int index, float offset)
	{
		offset = OffsetShift (index, offset);
		contentRect[index].localPosition = new Vector3 (0, offset, 0);
	}

	/// <summary>
	/// Keeps offset within [cardHeight/2, contentHeight - cardHeight/2] by steps of contentOffset,
	/// at most 100 per direction. With height 200 and 3 numbers the range is [100, 700]: -250
	/// becomes 350 and 900 becomes 300.
	/// </summary>
	float OffsetShift(int index, float offset)
	{
		float cardHeight = (index == 0 || index == 2) ? numberCardHeight : operationCardHeight;
		int maxLoop = 100;

		int loopIndex = 0;
		while (offset > contentHeight [index] - cardHeight / 2 && loopIndex < maxLoop)
		{
			offset -= contentOffset [index];
			loopIndex++;
		}

		loopIndex = 0;
		while (offset < cardHeight / 2 && loopIndex < maxLoop)
		{
			offset += contentOffset [index];
			loopIndex++;
		}

		return offset;
	}

	void UpdateButton(SlotState state)
	{
		Debug.Log ("UpdateButton : " + state);

		buttonState = state;
		switch (buttonState)
		{
		// Before a spin, the return button asks for confirmation; confirming sends slot/0, resets
		// the roulette button when that completes and closes this panel.
		case SlotState.START:
			UIManager.Instance.SetReturnButtonAction (() => {
				UIManager.Instance.PushCommonBox(LanguageManager.GetText("description_quit_slot"), () => {
					GeneralGetRequest request = new GeneralGetRequest("game/littlegame/slot/0");
					request.SetCompleteAction (() => {
						RouletteManager.UpdateButtonEvent (RouletteManager.ButtonState.START);
					});
					DNetworkManager.Instance.PushRequest (request);
					DNetworkManager.Instance.StartSend ();
					UIManager.Instance.SetReturnButtonAction (null, 
						LanguageManager.GetText ("return"), true);
					UIManager.Instance.ReturnPanel (true);
					UIManager.Instance.PopCommonBox ();
				});
			}, LanguageManager.GetText("quit"), false);
			break;

		case SlotState.LEAVE:
			UIManager.Instance.SetReturnButtonAction (null, LanguageManager.GetText("return"), true);
			UIManager.Instance.ReturnButtonInteractable (true);
			break;

		case SlotState.WAIT:
			UIManager.Instance.ReturnButtonInteractable (false);
			break;
		}
	}
		
	/// <summary>
	/// The spin starts before the server replies; reels roll at full speed until SendRequest's
	/// completion releases them.
	/// </summary>
	public void Press()
	{
		Debug.Log ("Press");

		// A drag already moves the lever, so the pull-down animation plays only for a direct
		// press.
		if(!draging)
		{
			slotAnimator.SetTrigger ("PullDown");
		}

		switch (buttonState)
		{
		case SlotState.START:
            int cost = DataManager.Instance.GetSlotDataByLv().coin_cost;
            int resourseid = 990001;
            // Checks resource 990001 against the level's coin cost before anything moves.
            if (UserManager.Instance.CheckResourceEnoughWithError(resourseid, cost))
            {
                timeRoll = 0;

                // Clearing these makes SlotRollToStop recompute breakDelay for the new target.
                for (int i = 0; i < breakDelay.Length; i++)
                {
                    breakDelay[i] = 0;
                }

                for (int i = 0; i < breakTime.Length; i++)
                {
                    breakTime[i] = 0;
                }

                AudioSourceManager.Instance.PlaySoundSlotDragEnd();

                StartCoroutine(SlotStart(0));
                StartCoroutine(SlotStart(1));
                StartCoroutine(SlotStart(2));

                SendRequest();

                // WAIT stops further spins; later presses fall to the default branch and only play
                // the sound.
                UpdateButton(SlotState.WAIT);
            }
            break;

		default:
			AudioSourceManager.Instance.PlaySoundSlotDragEnd();
			break;
		}
	}

	/// <summary>
	/// Turns the server's numbers and operator into list indices and strip positions. With 3
	/// numbers, height 200 and index 1: (3 - 1) * 200 + 300 = 700.
	/// </summary>
	void Result()
	{
		int[] index = new int[3];

		List<int> numberArray = DataManager.Instance.GetSlotDataByLv ().NumberArray;

		index [0] = numberArray.IndexOf (UserManager.Instance.LittleGameData.slot.number1);
		index [1] = symbolArray.IndexOf (UserManager.Instance.LittleGameData.slot.operation);
		index [2] = numberArray.IndexOf (UserManager.Instance.LittleGameData.slot.number2);

		targetPosition [0] = (numberArray.Count - index [0]) * numberCardHeight + numberCardHeight * 3 / 2;
		targetPosition [1] = (SYMBOL_AMOUNT - index [1]) * operationCardHeight + operationCardHeight * 3 / 2;
		targetPosition [2] = (numberArray.Count - index [2]) * numberCardHeight + numberCardHeight * 3 / 2;

		// Half of speed * runningDelay, the area under a linear ramp to zero; 7500 with the
		// defaults.
		breakDistance [0] = speed * runningDelay - 0.5f * speed * runningDelay;
		breakDistance [1] = speed * runningDelay - 0.5f * speed * runningDelay;
		breakDistance [2] = speed * runningDelay - 0.5f * speed * runningDelay;

		// An index of -1 means the server's value is not in the local lists.
		if(index [0] < 0
			|| index [1] < 0
			|| index [2] < 0)
		{
			ErrorHandle.OnError (90070);
		}

		Debug.Log (numberArray [index [0]]);
		Debug.Log (symbolArray [index [1]]);
		Debug.Log (numberArray [index [2]]);
		Debug.Log ("Number Height : " + targetPosition [0] + " , " + targetPosition [1] + " , " + targetPosition [2]);
		Debug.Log ("Break Distance : " + breakDistance [0] + " , " + breakDistance [1] + " , " + breakDistance [2]);
	}

	/// <summary>
	/// On reply the displayed coins are offset by the reward, and Result must fill targetPosition
	/// before SlotStopFlag lets the reels read it.
	/// </summary>
	private void SendRequest()
	{
		GeneralGetRequest request = new GeneralGetRequest ("game/littlegame/slot");
		request.SetCompleteAction (() => {
            UserManager.Instance.PlayerBasicData.pre_coin = -UserManager.Instance.LittleGameData.slot.reward;
            UIManager.Instance.MainCoinChange();
			Result ();
			RouletteManager.UpdateButtonEvent (RouletteManager.ButtonState.START);
			StartCoroutine (SlotStopFlag ());
		});
		DNetworkManager.Instance.PushRequest (request);
		DNetworkManager.Instance.StartSend ();
	}

	public void OnDragBegin()
	{
		draging = true;

		total_percent = 0;
		pre_percent = UpdateState();

		RectTransformUtility.ScreenPointToLocalPointInRectangle (canvas.transform as RectTransform,
			Input.mousePosition, canvas.worldCamera, out dragBeginPoint);
		dragBeginPoint = canvas.transform.TransformPoint (dragBeginPoint);
	}

	/// <summary>
	/// Every 0.1 of lever travel in either direction, 43 units, plays one drag sound.
	/// </summary>
	public void OnDrag()
	{
		float percent = UpdateState ();
		total_percent += Mathf.Abs (pre_percent - percent);
		pre_percent = percent;

		if (total_percent > 0.1f)
		{
			AudioSourceManager.Instance.PlaySoundSlotDrag();
			total_percent = 0;
		}
	}

	public void OnDragEnd()
	{
		float percent = UpdateState ();

		// 0.418604645 * 430 = 180 units above heightMin, i.e. heightMiddle: releasing below the
		// middle counts as a pull.
		if (percent < 0.418604645f)
		{
			if (buttonState == SlotState.START)
				Press ();
		}
		StartCoroutine (Rebound());

		draging = false;
	}

	/// <summary>
	/// Raises the lever 0.1 of its range per frame from wherever it was released until it reaches
	/// the top.
	/// </summary>
	IEnumerator Rebound()
	{
		Vector2 pos = slotButton.transform.localPosition;
		float percent = (pos.y - heightMin) / 430;
		while(percent < 1)
		{
			UpdateAnimation (percent);
			percent += 0.1f;
			yield return null;
		}
	}


	/// <summary>
	/// Moves the lever to the pointer's y, keeps its x, clamps local y to [-670, -240] and returns
	/// 0 at the bottom up to 1 at the top.
	/// </summary>
	public float UpdateState()
	{
		Vector2 pos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle (canvas.transform as RectTransform,
			Input.mousePosition, canvas.worldCamera, out pos);
		pos = canvas.transform.TransformPoint (pos);
		pos.x = slotButton.transform.position.x;
		slotButton.transform.position = pos;

		pos = slotButton.transform.localPosition;
		if (pos.y > heightMax)
			pos.y = heightMax;
		if (pos.y < heightMin)
			pos.y = heightMin;

		float percent = (pos.y - heightMin) / 430;

		UpdateAnimation (percent);
		return percent;
	}
	/// <summary>
	/// Bar y scale is (y + 490) / 250: 1 at the top, 0 at the middle and -0.72 at the bottom, so it
	/// turns over below the middle.
	/// </summary>
	public void UpdateAnimation(float percent)
	{
		Vector2 pos = slotButton.transform.localPosition;
		pos.y = percent * 430 + heightMin;
		slotButton.transform.localPosition = pos;

		float barscale = (pos.y - heightMiddle)/ 250;
		Vector3 scale = bar.transform.localScale;
		scale.y = barscale;
		bar.transform.localScale = scale;
	}



	/// <summary>
	/// Counts up by coin * deltaTime per frame, at least 1, so the display takes about one second;
	/// e.g. 5000 coins at 0.02 s frames step 100. The button waits until either burst ends.
	/// </summary>
	IEnumerator PlayGetCoinLevelOne(long coin)
	{
		setParticleSystem (1);
		
		yield return new WaitForSeconds (0.5f);
		AudioSourceManager.Instance.PlaySoundSlotCoinLv1 ();

		ShowCoinSetActive(true);
		long coinNow = 0;
		while(coinNow < coin)
		{
			ShowCoin (coinNow);
			yield return null;

			long difference = (long)Mathf.Floor(coin * Time.deltaTime);
			if (difference == 0)
				difference = 1;
			coinNow += difference;
		}
		coinNow = coin;
		ShowCoin (coinNow);

		while(coinBurst.IsAlive() && starBurst.IsAlive())
		{
			yield return null;
		}

		endingButton.SetActive (true);
	}

	IEnumerator PlayGetCoinLevelTwo(long coin)
	{
		setParticleSystem (2);
		
		yield return new WaitForSeconds (0.5f);
		AudioSourceManager.Instance.PlaySoundSlotCoinLv2 ();

		ShowCoinSetActive(true);
		long coinNow = 0;
		while(coinNow < coin)
		{
			ShowCoin (coinNow);
			yield return null;

			long difference = (long)(coin * Time.deltaTime);
			// Halving the step makes the count last about two seconds, matching the level-two
			// particle duration.
			difference = (long)Mathf.Ceil(difference / 2f);
			if (difference == 0)
				difference = 1;
			coinNow += difference;
		}
		coinNow = coin;
		ShowCoin (coinNow);

		while(coinBurst.IsAlive() && starBurst.IsAlive())
		{
			yield return null;
		}

		endingButton.SetActive (true);
	}

	IEnumerator PlayGetCoinLevelThree(long coin)
	{
		setParticleSystem (3);
		
		yield return new WaitForSeconds (0.5f);
		AudioSourceManager.Instance.PlaySoundSlotCoinLv3 ();

		ShowCoinSetActive(true);
		long coinNow = 0;
		while(coinNow < coin) 
		{
			ShowCoin (coinNow);
			yield return null;

			long difference = (long)(coin * Time.deltaTime);
			// Quartering the step stretches the count to about four seconds, matching the
			// level-three duration.
			difference = (long)Mathf.Ceil(difference / 4f);
			if (difference == 0)
				difference = 1;
			coinNow += difference;
		}
		coinNow = coin;
		ShowCoin (coinNow);

		while(coinBurst.IsAlive() && starBurst.IsAlive())
		{
			yield return null;
		}

		endingButton.SetActive (true);
	}

	void setParticleSystem(int level)
	{
		starBurst.gameObject.SetActive (true);
		coinBurst.gameObject.SetActive (true);
		halo.gameObject.SetActive (true);

		// Particle duration can only be changed while a system is stopped, so all three stop
		// before the modules are edited.
		coinBurst.Stop ();
		starBurst.Stop ();
		halo.Stop ();

		ParticleSystem.MainModule coinMain = coinBurst.main;
		ParticleSystem.EmissionModule coinEmission = coinBurst.emission;
		ParticleSystem.MainModule starMain = starBurst.main;
		ParticleSystem.EmissionModule starEmission = starBurst.emission;
		ParticleSystem.MainModule haloMain = halo.main;

		switch (level)
		{
		case 1:
			coinMain.duration = 1;
			coinMain.startSpeed = new ParticleSystem.MinMaxCurve (10, 15);
			coinEmission.rateOverTime = 10;
			starMain.duration = 1;
			starEmission.rateOverTime = 10;
			haloMain.duration = 1;
			break;
		case 2:
			coinMain.duration = 2;
			coinMain.startSpeed = new ParticleSystem.MinMaxCurve (10, 20);
			coinEmission.rateOverTime = 30;
			starMain.duration = 2;
			starEmission.rateOverTime = 30;
			haloMain.duration = 2;
			break;
		case 3:
			coinMain.duration = 4;
			coinMain.startSpeed = new ParticleSystem.MinMaxCurve (10, 30);
			coinEmission.rateOverTime = 60;
			starMain.duration = 4;
			starEmission.rateOverTime = 60;
			haloMain.duration = 4;
			break;
		}

		coinBurst.Play ();
		starBurst.Play ();
		halo.Play ();
	}

	/// <summary>
	/// Image 0 shows the last character, so the number is right-aligned; unused slots are hidden.
	/// </summary>
	void ShowCoin(long num)
	{
		string numText = Utils.ToShortNumber(num,4).ToLower();
		for(int i = 0; i < 4; i++)
		{
			if (i < numText.Length)
			{
				showCoinNumber [i].gameObject.SetActive (true);
				string contentName = "SlotNumbers_" + numText [numText.Length - 1 - i];
				Sprite contentSprite = AssetManager.Instance.GetSubImage ("SlotNumbers", contentName);
				showCoinNumber [i].sprite = contentSprite;
			}
			else
			{
				showCoinNumber [i].gameObject.SetActive (false);
			}
		}
	}

	void ShowCoinSetActive(bool active)
	{
		mask.SetActive (active);
		showCoin.SetActive (active);
	}

	public void SlotEnding()
	{
		endingButton.SetActive(false);

		ShowCoinSetActive (false);

		UpdateButton (SlotState.LEAVE);

		// Clicks the return button through the event system so leaving runs its normal handler,
		// now set up by LEAVE.
		ExecuteEvents.Execute<IPointerClickHandler>(UIManager.Instance.returnButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	public void ShareSlotResult()
	{
		StartCoroutine(RecordFrameWithCamera ());
	}

	/// <summary>
	/// Hides the reels, renders the UI camera into a texture scaled to 720 pixels wide and crops
	/// the area under screenShotPanel.
	/// </summary>
	IEnumerator RecordFrameWithCamera()
	{
		for (int i = 0; i < content.Length; i++)
		{
			content [i].SetActive (false);
		}

		Camera uiCamera = GameObject.Find ("UICamera").GetComponent<Camera> ();
		Rect originalPixelRect = uiCamera.pixelRect;
		Rect originalRect = uiCamera.rect;
		Rect rect = screenShotPanel.rect;
		
		// Reading pixels only works after the frame has finished rendering.
		yield return new WaitForEndOfFrame();

		Vector2 screenSize = new Vector2((float)Screen.width, (float)Screen.height);
		// A 1080-pixel-wide camera gives ratio 0.667; the panel's screen position is scaled by the
		// same ratio to match the texture.
		float ratio = 720 / originalPixelRect.width;
		Vector3 pos = uiCamera.WorldToScreenPoint(screenShotPanel.position) * ratio;
		Debug.Log("position : " + screenShotPanel.position + " , pos : " + pos + " , size : " + rect.size);

		RenderTexture rt = new RenderTexture(Mathf.RoundToInt(originalPixelRect.width * ratio), Mathf.RoundToInt(originalPixelRect.height * ratio), 1);

		Debug.Log("Render : " + rt.width + "," + rt.height);

		uiCamera.clearFlags = CameraClearFlags.SolidColor;
		uiCamera.targetTexture = rt;
		uiCamera.Render();
		RenderTexture.active = rt;

		// The crop rectangle is centred on the panel's scaled screen position.
		int offsetX = Mathf.RoundToInt(pos.x - rect.width / 2);
		int offsetY = Mathf.RoundToInt(pos.y - rect.height / 2);
		Debug.Log ("Offset : (" + offsetX + "," + offsetY + ")");
		Rect readRect = new Rect(offsetX, offsetY, rect.width, rect.height);

		Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		screenShot.ReadPixels(readRect, 0, 0);
		screenShot.Apply();
		Debug.Log ("Screenshot Size : " + screenShot.width + ", " + screenShot.height + " Rect : " + readRect);

		GameObject panel = UIManager.Instance.ShowPanelOnTop ("SharePanel");
		panel.GetComponent<SharePanel> ().Init (screenShot, 1);

		// Releases the render target and restores the camera before the reels are shown again.
		uiCamera.targetTexture = null;
		RenderTexture.active = null;
		GameObject.Destroy(rt);

		uiCamera.rect = originalRect;
		uiCamera.clearFlags = CameraClearFlags.Nothing;

		for (int i = 0; i < content.Length; i++)
		{
			content [i].SetActive (true);
		}
	}
}
