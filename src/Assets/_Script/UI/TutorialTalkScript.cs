/*
 * Plays one tutorial line as a typewriter effect. Run as a coroutine, it shows the speaker,
 * appends one character every 0.02 seconds, and at the end wires the continue button to clear the
 * text and run the given callback. PressTalkEnd sets the shared talkEnd flag, which the loop
 * checks after each wait so it can show the full line at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTalkScript : MonoBehaviour {

    [Header("Gaming Object")]
    public Image charaterImage;
    public Text dialogueText;
    public GameObject nameLeft;
    public Text nameLeftText;
    public GameObject nameRight;
    public Text nameRightText;
    public GameObject continueButton;
    public GameObject talkEndButton;

    bool talkEnd = false;
    public IEnumerator PlayTutorialTalk(FileData.TutorialData tutorialData, System.Action action)
    {
        talkEndButton.SetActive(true);
        talkEnd = false;
        dialogueText.text = string.Empty;
        // Character 0 is the player, shown with no portrait and the player's name on the left; any
        // other id gets a portrait and its name on the right.
        if (tutorialData.character == 0)
        {
            charaterImage.gameObject.SetActive(false);
            nameRight.SetActive(false);
            nameLeft.SetActive(true);
            nameLeftText.text = UserManager.Instance.PlayerBasicData.Name;
        }
        else
        {
            charaterImage.gameObject.SetActive(true);
            Sprite tmpSprite = null;
            if (DStore.Check.IsWorker(tutorialData.character))
            {
                tmpSprite = AssetManager.Instance.GetWorkerDramaImage(tutorialData.character);
            }
            else
            {
                tmpSprite = AssetManager.Instance.GetImage(tutorialData.character);
            }
            charaterImage.sprite = tmpSprite;
            nameLeft.SetActive(false);
            nameRight.SetActive(true);
            nameRightText.text = LanguageManager.GetName(tutorialData.character);
        }

        string talkStr = LanguageManager.GetText(tutorialData.talk_info_string);
        for (int i = 0; i < talkStr.Length; i++)
        {
            //Get character one by one
            char c = talkStr[i];
            dialogueText.text += c;

            yield return new WaitForSeconds(0.02f);

            // A skip press is seen only after the current wait, so the full line appears within
            // about 0.02 seconds.
            if (talkEnd)
            {
                dialogueText.text = LanguageManager.GetText(tutorialData.talk_info_string);
                break;
            }
        }

        talkEnd = true;
        talkEndButton.SetActive(false);
        // Clearing first keeps listeners added by earlier lines from also firing;
        // RemoveAllListeners leaves listeners set in the inspector in place.
        continueButton.GetComponent<Button>().onClick.RemoveAllListeners();
        continueButton.GetComponent<Button>().onClick.AddListener(
            () =>
            {
                dialogueText.text = string.Empty;
                action();
            }
            );
    }

    public void PressTalkEnd()
    {
        talkEnd = true;
        talkEndButton.SetActive(false);
    }


}
