/*
 * Plays the opening animation with localized captions. It then runs the caller's callback and
 * destroys the "OpeningMovie" panel once the animator reaches the EndOfOpening state or SkipOp is
 * called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class OpeningMovieScript : MonoBehaviour {
    public Animator animator;
    public GameObject captionTexts;

    private bool isSkipOp;

    public void PlayOpeningMovie(Action callback)
    {
        this.isSkipOp = false;
        this.InitOpeningMovie();

        StartCoroutine(this.WaittingOpeningEnd(callback));
    }

    void InitOpeningMovie()
    {
        // Captions are keyed by child order: the third Text child found gets "op_caption_2".
        List<Text> texts = new List<Text>(captionTexts.GetComponentsInChildren<Text>());
        for (int i = 0; i < texts.Count; i++)
        {
            string text = "op_caption_" + i;
            texts[i].text = LanguageManager.GetText(text);
        }
    }

    IEnumerator WaittingOpeningEnd(Action callback)
    {
        animator.SetTrigger("PlayOP");
        // Polled once per frame on animator layer 0, so a skip takes effect on the next frame.
        while (!this.animator.GetCurrentAnimatorStateInfo(0).IsName("EndOfOpening") && !this.isSkipOp)
        {
            yield return null;
        }

        callback();

        UIManager.Instance.DestroyPanel("OpeningMovie");
    }

    public void SkipOp()
    {
        this.isSkipOp = true;
    }
}
