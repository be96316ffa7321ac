using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// A Text that shows a number (shortened as the resource bar does). ValueChange with a time counts from the
// number it shows to the new one over that many seconds; without a time the new number shows at once.
public class NumberText : Text
{
    private long value;
    private Coroutine counting;

    public void ValueChange(long newValue, float secs = 0f)
    {
        if (counting != null)
        {
            StopCoroutine(counting);
            counting = null;
        }

        if (secs <= 0f || !gameObject.activeInHierarchy)
            SetValue(newValue);
        else
            counting = StartCoroutine(CountTo(value, newValue, secs));
    }

    IEnumerator CountTo(long from, long to, float secs)
    {
        for (float time = 0f; time < secs; time += Time.deltaTime)
        {
            SetValue(from + (long)((to - from) * (time / secs)));
            yield return null;
        }
        SetValue(to);
        counting = null;
    }

    void SetValue(long number)
    {
        value = number;
        text = DStore.Utils.ToShortNumber(number);
    }
}
