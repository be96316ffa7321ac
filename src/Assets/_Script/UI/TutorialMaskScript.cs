/*
 * Covers a UI Image with a generated texture that leaves one hole in colorMask, with a blended
 * edge, then shows a pointer at the hole and runs a callback on click. CreateNewTutorialMask is
 * the entry point: it resets the collider and texture and converts the centre-based rectangle to
 * texture pixels. AddMask then builds one quarter of the hole in a small buffer (ClipMask,
 * DrawFull, Gradients), mirrors it four ways into the full texture (Copy) and uploads it as a
 * sprite (Apply). The fields width, height, startX, startY and aryColor carry state between these
 * steps, so the steps must run in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialMaskScript : MonoBehaviour {
    public Color colorBackground;
    public Rect[] aryRect;
    public Transform pointer;

    [Range(0, 100)]
    public int gradients;
    public Camera _camera;
    public Color colorMask = Color.clear;

    private Action eventAction;
    private PolygonCollider2D polygonCollider;
    private Texture2D texture;
    private Color[] aryColor;
    private int width, height, startX, startY;

    void Start()
	{

	}
	
	void Update()
	{
		var mousePos = Input.mousePosition;
		var worldPos = _camera.ScreenPointToRay(mousePos);
        if (Input.GetMouseButtonDown(0))
        {
            // Hits any 2D collider on layer 11 within 500 units, not only this object's; the
            // callback runs only when something was hit and a callback was given.
            var targetObject = Physics2D.Raycast(worldPos.origin, worldPos.direction, 500, 1 << 11).collider;
            if (targetObject && eventAction != null)
            {
                eventAction();
            }
        }
	}

    public void TutorialMaskInit()
    {
        polygonCollider = GetComponent<PolygonCollider2D>();
        // Four identical points enclose no area, so nothing is clickable until CteateTouchArea
        // sets a real path.
        Vector2[] path = new Vector2[4];
        path[0] = new Vector2(0, 0);
        path[1] = new Vector2(0, 0);
        path[2] = new Vector2(0, 0);
        path[3] = new Vector2(0, 0);
        polygonCollider.SetPath(0, path);

        CreateTexture();
        pointer.gameObject.SetActive(false);
    }

    public void CreateNewTutorialMask(Rect rect, Action action = null)
    {
        RectTransform myTransform = GetComponent<RectTransform>();
        // Both anchors must be the centre. Then sizeDelta equals the rectangle's size, so the
        // texture matches it, and positions are measured from the centre. Otherwise the call does
        // nothing.
        if (myTransform.anchorMax != new Vector2(0.5f, 0.5f))
        {
            return;
        }
        if (myTransform.anchorMin != new Vector2(0.5f, 0.5f))
        {
            return;
        }
        TutorialMaskInit();
        pointer.localPosition = new Vector3(rect.x, rect.y + (rect.height / 2), pointer.localPosition.z);
        Debug.Log("rect :" + rect);
        aryRect[0] = rect;
        // Shifts from centre-based coordinates to texture pixels counted from the bottom-left: on
        // an 800 by 600 mask, a rect centred at (0, 0) becomes (400, 300). aryRect needs at least
        // one element.
        aryRect[0].x += myTransform.rect.width / 2;
        aryRect[0].y += myTransform.rect.height / 2;
        AddMask(aryRect[0]);
        CteateTouchArea(rect);
        eventAction = action;
        pointer.gameObject.SetActive(true);
     }


    public void AddMask(Rect rect)
    {
        Debug.Log("AddMask");
        // Truncates to whole pixels and raises odd values to even so halves are exact: a 201-wide
        // hole becomes 202, giving a 101-pixel quarter.
        rect = new Rect((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
        if (rect.x % 2 != 0)
            rect.x++;

        if (rect.y % 2 != 0)
            rect.y++;

        if (rect.width % 2 != 0)
            rect.width++;

        if (rect.height % 2 != 0)
            rect.height++;

        // The quarter spans half the hole plus the gradient border: a 200 by 100 hole at (400,
        // 300) with gradients 10 gives 110 by 60 pixels, starting at (290, 240).
        width = (int)(rect.width / 2) + gradients;
        height = (int)(rect.height / 2) + gradients;

        startX = (int)(rect.x) - width;
        startY = (int)(rect.y) - height;
        aryColor = new Color[width * height];
        for (int i = 0; i < aryColor.Length; i++)
            aryColor[i] = colorBackground;

        ClipMask();
        DrawFull();
        Gradients();
        Copy();
        Apply();
    }

    private void CteateTouchArea(Rect rect)
    {
        Vector2[] path = new Vector2[4];
        path[0] = new Vector2(rect.x - (rect.width / 2), rect.y - (rect.height / 2));
        path[1] = new Vector2(rect.x - (rect.width / 2), rect.y + (rect.height / 2));
        path[2] = new Vector2(rect.x + (rect.width / 2), rect.y + (rect.height / 2));
        path[3] = new Vector2(rect.x + (rect.width / 2), rect.y - (rect.height / 2));
        polygonCollider.SetPath(0, path);
    }

    private void CreateTexture()
    {
        var rectTransform = this.GetComponent<RectTransform>();
        var size = rectTransform.sizeDelta;
        texture = new Texture2D((int)size.x, (int)size.y);
        aryColor = texture.GetPixels();

        for (int i = 0; i < aryColor.Length; i++)
            aryColor[i] = colorBackground;

        Apply();
    }

    private void ClipMask()
    {
        for (int x = 0; x < width; x++)
            SetColor(x, 0, colorMask);

        for (int y = 0; y < height; y++)
            SetColor(0, y, colorMask);
    }

    /// <summary>
    /// Walks each column down from the top until it meets the colorMask pixel that ClipMask placed
    /// on row 0, so every quarter pixel becomes colorMask before Gradients blends the border.
    /// </summary>
    private void DrawFull()
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = height - 1; y >= 0; y--)
            {
                var drawn = new Color();
                if (!GetColor(x, y, ref drawn) || drawn == colorMask)
                    break;
                else
                    SetColor(x, y, colorMask);
            }
        }
    }

    /// <summary>
    /// Gives each pixel within gradients of the quarter's outer edges a level of min(x, y) + 1. The
    /// first scan stops each column after gradients pixels and resets the shared level counter, and
    /// the second does the same per row. The dictionary keeps the smaller level wherever the two
    /// scans overlap. Deeper pixels stay plain colorMask.
    /// </summary>
    private void Gradients()
    {
        Dictionary<int, int> dict = new Dictionary<int, int>();
        int level = 0;

        // 1.Get draw level
        Func<int, int, bool> check = (x, y) =>
        {
            var point = GetPoint(x, y, width);
            //option out range check
            if (point < 0 || point >= aryColor.Length || aryColor[point] == colorBackground)
                return false;

            level++;
            if (!dict.ContainsKey(point))
            {
                dict.Add(point, level);
            }
            else
            {
                if (dict[point] > level)
                    dict[point] = level;
            }

            if (level >= gradients)
            {
                level = 0;
                return true;
            }

            return false;
        };

        //left to right
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (check(x, y)) break;
            }
        }

        //up to down
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (check(x, y)) break;
            }
        }

        // 2.Render gradients
        float weight = 1.0f / (gradients + 1);
        foreach (var pair in dict)
        {
            aryColor[pair.Key] = Color.Lerp(colorBackground, colorMask, weight * pair.Value);
        }
    }

    /// <summary>
    /// Starts from the full texture's pixels, all colorBackground since CreateTexture, and writes
    /// each quarter pixel to four spots mirrored about the hole centre. It skips colorBackground
    /// pixels and positions off the texture.
    /// </summary>
    private void Copy()
    {
        var pixels = texture.GetPixels();
        var color = Color.white;
        int pixelX = 0;
        int pixelY = 0;
        Action check = () =>
        {
            var point = GetPoint(pixelX, pixelY, texture.width);
            //option out range check
            if (point >= 0 && point < pixels.Length && pixelX >= 0 && pixelX < texture.width && color != colorBackground)
                pixels[point] = color;
        };

        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                color = aryColor[GetPoint(i, j, width)];

                pixelX = i + startX;
                pixelY = j + startY;
                check();

                pixelX = i + startX;
                pixelY = startY + (height * 2) - j - 1;
                check();


                // This is the mirror in x. With startX 290 and width 110, i = 0 maps to 509 and i
                // = 109 maps to 400, the hole centre.
                pixelX = startX + (width * 2) - i - 1;
                pixelY = j + startY;
                check();

                pixelX = startX + (width * 2) - i - 1;
                pixelY = startY + (height * 2) - j - 1;
                check();

            }
        }

        aryColor = pixels;
    }

    private void Apply()
    {
        texture.SetPixels(aryColor);
        texture.Apply();
        var rect = new Rect(0, 0, texture.width, texture.height);
        // Each call replaces the Image's sprite with a new one that covers the whole texture, with
        // its pivot at the bottom-left.
        var sprite = Sprite.Create(texture, rect, Vector2.zero);
        GetComponent<Image>().sprite = sprite;
    }

    private bool SetColor(int x, int y, Color color)
    {
        var point = GetPoint(x, y, width);
        // The x check keeps an out-of-range x from wrapping into the next row of the quarter
        // buffer, whose index is row-major as GetPoint computes.
        var isSet = point >= 0 && point < aryColor.Length && x >= 0 && x < width;
        if (isSet)
            aryColor[point] = color;

        return isSet;
    }

    private bool GetColor(int x, int y, ref Color color)
    {
        var point = GetPoint(x, y, width);
        var isGet = point >= 0 && point < aryColor.Length && x >= 0 && x < width;
        if (isGet)
            color = aryColor[point];

        return isGet;
    }

    private int GetPoint(int x, int y, int w)
    {
        return x + (y * w);
    }
}
