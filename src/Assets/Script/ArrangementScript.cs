/*
 * Drives one placed decoration sprite. It keeps a GameData.Arrangement record whose flip, scale
 * index and priority setters push straight to the SpriteRenderer and transform. It also fits a
 * BoxCollider2D to the sprite's local size. Assigning Data replays those three values through
 * their setters, while reading Data first copies the ids and the current world position back into
 * the record. While Select is true, Update pulses a _FlashAmount material value; when deselected
 * it restores the shared material captured in Awake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ArrangementScript : MonoBehaviour
{
    public float BLINK_TIME = 0.5f;
    public float BLINK_MAX = 0.6f;
    private bool bSelect;
    public SpriteRenderer render;
    private Material defaultMaterial;
    private float timePass;
    private RaycastHit hit;
    public Camera mainCamera;
    private BoxCollider2D boxCollider;

    public int appearancId;
    public int arrangementId;
    public bool comfirm;
    public bool comfirmPosition
    {
        get
        {
            return _comfirmPosition;
        }
        set
        {
            _comfirmPosition = value;
        }
    }
    private bool _comfirmPosition;
    public bool bMove;
    private GameData.Arrangement data;
    public bool Flip
    {
        get
        {
            return data.bFlip;
        }
        set
        {
            data.bFlip = value;
            SetFlip();
        }
    }
    public int Scale
    {
        get
        {
            return data.scale;
        }
        set
        {
            data.scale = value;
            SetScale();
        }
    }
    public int Prior
    {
        get
        {
            return data.prior;
        }
        set
        {
            data.prior = value;
            SetPrior();
        }
    }
    /// <summary>
    /// Reading refreshes the ids and position from the scene before returning. Writing applies
    /// sorting order, scale and flip in that order, so the collider is refit after the new scale.
    /// </summary>
    public GameData.Arrangement Data
    {
        get
        {
            UpdateData();
            return data;
        }
        set
        {
            data = value;
            Prior = data.prior;
            Scale = data.scale;
            Flip = data.bFlip;
        }
    }
    public bool Select
    {
        get
        {
            return bSelect;
        }
        set
        {
            bSelect = value;
            // Clearing the selection also zeroes the pulse timer, so the next selection starts
            // from no flash.
            if (bSelect == false)
            {
                timePass = 0f;
            }
        }
    }

    public bool bLogCreate;

    private Vector2 minSize;

    void Awake()
    {
        timePass = 0;
        bLogCreate = false;
        bSelect = false;
        render = GetComponent<SpriteRenderer>();
        boxCollider = gameObject.GetComponent<BoxCollider2D>();
        // Kept so Update can swap back from the per-object material instance that render.material
        // creates during blinking.
        defaultMaterial = render.sharedMaterial;
        comfirm = false;
        comfirmPosition = true;
    }

    public void InitColliderSize()
    {
        // Renderer bounds are in world units, so dividing by localScale gives the local size that
        // BoxCollider2D.size expects; a 3-unit-wide sprite at scale 1.5 yields width 2. Each axis
        // is then raised to minSize, which stays zero until the overload sets it.
        var vSize = new Vector3(render.bounds.size.x / transform.localScale.x, render.bounds.size.y / transform.localScale.y, render.bounds.size.z / transform.localScale.z);
        if (vSize.x < minSize.x)
        {
            vSize.x = minSize.x;
        }
        if (vSize.y < minSize.y)
        {
            vSize.y = minSize.y;
        }
        boxCollider.size = vSize;
    }

    public void InitColliderSize(Vector2 _minSize)
    {
        minSize = _minSize;
        InitColliderSize();
    }

    public Vector3 GetColliderSize()
    {
        return boxCollider.size;
    }

    private void UpdateData()
    {
        data.appearance_id = appearancId;
        data.arrangement_id = arrangementId;
        data.position_x = transform.position.x;
        data.position_y = transform.position.y;
    }

    private void SetFlip()
    {
        render.flipX = data.bFlip;
    }

    private void SetPrior()
    {
        // Moves the object to the end of its parent's children and sets the renderer sorting order
        // from the stored priority.
        transform.SetAsLastSibling();
        render.sortingOrder = Prior;
    }

    public void ScaleNext()
    {
        SimpleJSON.JSONArray jsonArray = ConfigManager.GetData("appearance_scale_list").AsArray;
        // Cycles through the configured scale list: with three entries, index 2 wraps to 0.
        int nextScale = (Scale + 1) % jsonArray.Count;
        Scale = nextScale;
    }

    private void SetScale()
    {
        SimpleJSON.JSONArray jsonArray = ConfigManager.GetData("appearance_scale_list").AsArray;
        float scale = 1f;
        // An index outside the configured list falls back to scale 1.
        if (Scale >= 0 && Scale < jsonArray.Count)
        {
            scale = (float)jsonArray[Scale];
        }
        transform.localScale = new Vector3(scale, scale, scale);
        InitColliderSize();
    }


    void Update()
    {
        if (bSelect)
        {
            timePass += Time.deltaTime;
            var blink = 0f;
            // timePass runs over a 2 * BLINK_TIME cycle, and the flash rises linearly to BLINK_MAX
            // and then falls back. With BLINK_TIME 0.5 and BLINK_MAX 0.6, 0.25 s gives 0.3, 0.5 s
            // gives 0.6 and 0.75 s gives 0.3 again, and passing 1.0 s resets the timer.
            if (timePass > 2 * BLINK_TIME)
            {
                timePass = 0;
            }
            if (timePass > BLINK_TIME)
            {
                blink = (2f * BLINK_TIME - timePass) / BLINK_TIME * BLINK_MAX;
            }
            else
            {
                blink = timePass / BLINK_TIME * BLINK_MAX;
            }
            render.material.SetFloat("_FlashAmount", blink);
        }
        else
        {
            timePass = 0;
            render.sharedMaterial = defaultMaterial;
        }
    }

    private IEnumerator Flashing()
    {
        while (true)
        {
            Vector4 colorChanging;
            if (render.color.a == 1)
            {
                colorChanging = render.color;
                colorChanging.w = 0.5f;
                render.color = colorChanging;
            }
            else
            {
                colorChanging = render.color;
                colorChanging.w = 1f;
                render.color = colorChanging;
            }
            yield return new WaitForSeconds(0.3f);
        }
    }
}
