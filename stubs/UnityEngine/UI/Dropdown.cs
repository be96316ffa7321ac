// Stands in for UnityEngine.UI.Dropdown: options, value with onValueChanged, the caption, and the list that Show
// builds from the template (the child "Template", or a plain one made on first use): one DropdownItem per option,
// made by the overridable CreateItem; choosing an item's toggle sets value and hides the list.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        protected internal class DropdownItem : MonoBehaviour
        {
            [SerializeField] Text m_Text;
            [SerializeField] Image m_Image;
            [SerializeField] RectTransform m_RectTransform;
            [SerializeField] Toggle m_Toggle;

            public Text text { get { return m_Text; } set { m_Text = value; } }
            public Image image { get { return m_Image; } set { m_Image = value; } }
            public RectTransform rectTransform { get { return m_RectTransform; } set { m_RectTransform = value; } }
            public Toggle toggle { get { return m_Toggle; } set { m_Toggle = value; } }
        }

        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] Text m_ItemText;
        [SerializeField] Image m_ItemImage;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        // The list while it is shown (readonly, so Instantiate's copy starts with none).
        class ShownList
        {
            public GameObject root;
            public readonly List<DropdownItem> items = new List<DropdownItem>();
        }

        readonly ShownList m_List = new ShownList();

        /// <summary>The list template: the child named "Template" unless one was given.</summary>
        public RectTransform template
        {
            get
            {
                // When no template is assigned, this getter searches for a descendant named
                // "Template" and keeps it; Unity's template property only returns the assigned
                // field.
                if (m_Template == null && gameObject != null) m_Template = UIUtility.FindDescendant(transform, "Template") as RectTransform;
                return m_Template;
            }
            set { m_Template = value; }
        }

        /// <summary>Shows the chosen option's text: the child named "Label" unless one was given (made blank if missing).</summary>
        public Text captionText
        {
            get
            {
                // Unlike Unity, whose captionText only returns the assigned field, this getter
                // looks up a missing caption as a child named "Label", or creates one.
                if (m_CaptionText == null && gameObject != null) m_CaptionText = UIUtility.FindOrCreate<Text>(transform, "Label");
                return m_CaptionText;
            }
            set { m_CaptionText = value; RefreshShownValue(); }
        }

        public Text itemText { get { return m_ItemText; } set { m_ItemText = value; } }
        public Image itemImage { get { return m_ItemImage; } set { m_ItemImage = value; } }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value ?? new DropdownEvent(); } }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input) { Set(input, false); }

        void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        protected override void Awake()
        {
            base.Awake();
            // Instantiate shares the option objects between copies; each dropdown keeps its own.
            var own = new List<OptionData>();
            foreach (var o in m_Options) if (o != null) own.Add(new OptionData(o.text, o.image));
            m_Options = own;
            var t = template;
            if (t != null) t.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            DestroyList(true);
            base.OnDisable();
        }

        /// <summary>Shows the chosen option (or nothing when there are none) in the caption.</summary>
        public void RefreshShownValue()
        {
            if (gameObject == null) return;
            OptionData data = null;
            if (m_Options.Count > 0) data = m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)];
            var caption = captionText;
            if (caption != null) caption.text = data == null || data.text == null ? "" : data.text;
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data == null ? null : data.image;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }


        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }

        /// <summary>Builds the list of options under the root canvas, one item per option.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_List.root != null) return;
            var tpl = template;
            // With no template, a plain one is built and kept; Unity instead logs an error that
            // the template is not assigned and shows no list.
            if (tpl == null) tpl = m_Template = BuildTemplate();
            var templateItem = SetupTemplate(tpl);

            var canvas = GetComponentInParent<Canvas>();
            var parent = canvas != null ? canvas.rootCanvas.transform : transform.parent;
            // No full-screen blocker is made behind the list, so a click outside does not close it
            // as it does in Unity. There is also no fade-in, no resizing of the list to fit the
            // items and no flipping to keep it inside the canvas.
            var list = Instantiate(tpl.gameObject, parent, false);
            list.name = "Dropdown List";
            list.SetActive(true);
            m_List.root = list;

            var itemTemplate = list.GetComponentInChildren<DropdownItem>(true);
            itemTemplate.gameObject.SetActive(false);
            var content = itemTemplate.rectTransform.parent;
            var step = itemTemplate.rectTransform.rect.height;
            for (int i = 0; i < m_Options.Count; i++)
            {
                var data = m_Options[i];
                var item = CreateItem(itemTemplate);
                if (item == null) continue;
                item.transform.SetParent(content, false);
                item.gameObject.SetActive(true);
                item.gameObject.name = "Item " + i + (data.text != null ? ": " + data.text : "");
                item.rectTransform.localPosition = itemTemplate.rectTransform.localPosition - new Vector3(0f, step * i, 0f);
                if (item.text != null) item.text.text = data.text ?? "";
                if (item.image != null)
                {
                    item.image.sprite = data.image;
                    item.image.enabled = data.image != null;
                }
                if (item.toggle != null)
                {
                    item.toggle.SetIsOnWithoutNotify(i == m_Value);
                    var toggle = item.toggle;
                    toggle.onValueChanged.AddListener(on =>
                    {
                        // Switched off because another item came on (a toggle group): that other item is the choice.
                        if (!on && m_List.items.Exists(x => x != null && x.toggle != toggle && x.toggle != null && x.toggle.isOn)) return;
                        OnSelectItem(toggle);
                    });
                }
                m_List.items.Add(item);
            }
        }

        /// <summary>Makes one list item from the item template (the list places and fills it).</summary>
        protected virtual DropdownItem CreateItem(DropdownItem itemTemplate)
        {
            return Instantiate(itemTemplate);
        }

        protected virtual void DestroyItem(DropdownItem item) { }

        /// <summary>Takes the list away.</summary>
        public void Hide()
        {
            if (m_List.root == null) return;
            // The list is removed at once; Unity fades it out over alphaFadeSpeed first and
            // destroys it afterwards.
            DestroyList(false);
            if (IsActive()) Select();
        }

        void DestroyList(bool immediate)
        {
            foreach (var item in m_List.items) if (item != null) DestroyItem(item);
            m_List.items.Clear();
            if (m_List.root != null)
            {
                if (immediate) DestroyImmediate(m_List.root); else Destroy(m_List.root);
            }
            m_List.root = null;
        }

        void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn) toggle.SetIsOnWithoutNotify(true);
            int index = m_List.items.FindIndex(i => i != null && i.toggle == toggle);
            if (index < 0) return;
            value = index;
            Hide();
        }

        // The template's item: the DropdownItem in it, else its first Toggle made into one; its text, image and
        // toggle are bound from itemText / itemImage or the item's children ("Item Label", "Item Image").
        DropdownItem SetupTemplate(RectTransform tpl)
        {
            var item = tpl.GetComponentInChildren<DropdownItem>(true);
            if (item == null)
            {
                var toggle = tpl.GetComponentInChildren<Toggle>(true);
                if (toggle == null)
                {
                    var content = UIUtility.FindDescendant(tpl, "Content") ?? tpl;
                    toggle = BuildItem(content, tpl.rect.width);
                }
                item = toggle.gameObject.AddComponent<DropdownItem>();
            }
            if (item.toggle == null) item.toggle = item.GetComponent<Toggle>();
            if (item.rectTransform == null) item.rectTransform = item.transform as RectTransform;
            if (item.text == null)
                item.text = m_ItemText != null && m_ItemText.transform.IsChildOf(item.transform) ? m_ItemText
                            : UIUtility.FindOrCreate<Text>(item.transform, "Item Label");
            if (item.image == null)
                item.image = m_ItemImage != null && m_ItemImage.transform.IsChildOf(item.transform) ? m_ItemImage
                             : UIUtility.FindOrCreate<Image>(item.transform, "Item Image");
            return item;
        }

        // A plain template, as Unity's default dropdown has: Template / Viewport / Content / Item.
        RectTransform BuildTemplate()
        {
            var rt = UIUtility.FindOrCreate<RectTransform>(transform, "Template");
            rt.gameObject.SetActive(false);
            var own = (transform as RectTransform).rect;
            rt.sizeDelta = new Vector2(own.width, 150f);
            rt.localPosition = new Vector3(0f, own.yMin - 75f, 0f);
            rt.gameObject.AddComponent<Image>();
            var viewport = UIUtility.FindOrCreate<RectTransform>(rt, "Viewport");
            viewport.gameObject.AddComponent<Mask>();
            viewport.gameObject.AddComponent<Image>();
            viewport.sizeDelta = rt.sizeDelta;
            var content = UIUtility.FindOrCreate<RectTransform>(viewport, "Content");
            content.sizeDelta = new Vector2(own.width, 28f);
            content.localPosition = new Vector3(0f, 75f - 14f, 0f);
            BuildItem(content, own.width);
            return rt;
        }

        static Toggle BuildItem(Transform content, float width)
        {
            var itemRect = UIUtility.FindOrCreate<RectTransform>(content, "Item");
            itemRect.sizeDelta = new Vector2(width, 20f);
            var toggle = itemRect.gameObject.AddComponent<Toggle>();
            var background = UIUtility.FindOrCreate<Image>(itemRect, "Item Background");
            toggle.targetGraphic = background;
            toggle.graphic = UIUtility.FindOrCreate<Image>(itemRect, "Item Checkmark");
            UIUtility.FindOrCreate<Image>(itemRect, "Item Image");
            UIUtility.FindOrCreate<Text>(itemRect, "Item Label");
            return toggle;
        }
    }
}
