// Stands in for UnityEngine.UI.InputField: the text (filtered by content type / character validation and cut to
// characterLimit), onValueChanged when it changes, focus (ActivateInputField / DeactivateInputField, a click, the
// selection) with onEndEdit when editing ends, and the shown label and placeholder.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] protected string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_Focused;

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value ?? new SubmitEvent(); } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value ?? new OnChangeEvent(); } }

        /// <summary>The label showing the text: the child named "Text" unless one was given (made blank if missing).</summary>
        public Text textComponent
        {
            get
            {
                // Unlike Unity, whose getter just returns the assigned label (null when none was
                // assigned), this getter finds or adds one, so even reading the property can
                // change the hierarchy.
                if (m_TextComponent == null && gameObject != null) m_TextComponent = UIUtility.FindOrCreate<Text>(transform, "Text");
                return m_TextComponent;
            }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        /// <summary>Shown while the text is empty: the child named "Placeholder" unless one was given (made blank if missing).</summary>
        public Graphic placeholder
        {
            get
            {
                // Unity leaves an unassigned placeholder null; this getter finds or adds a Text
                // child, as textComponent does.
                if (m_Placeholder == null && gameObject != null) m_Placeholder = UIUtility.FindOrCreate<Text>(transform, "Placeholder");
                return m_Placeholder;
            }
            set { m_Placeholder = value; UpdateLabel(); }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); }
        }


        /// <summary>Setting the line type, input type or validation by hand makes the content type Custom.</summary>
        public LineType lineType
        {
            get { return m_LineType; }
            set { if (m_LineType == value) return; m_LineType = value; m_ContentType = ContentType.Custom; SetText(m_Text, true); }
        }

        public InputType inputType
        {
            get { return m_InputType; }
            set { if (m_InputType == value) return; m_InputType = value; m_ContentType = ContentType.Custom; UpdateLabel(); }
        }

        public CharacterValidation characterValidation
        {
            get { return m_CharacterValidation; }
            set { if (m_CharacterValidation == value) return; m_CharacterValidation = value; m_ContentType = ContentType.Custom; SetText(m_Text, true); }
        }

        /// <summary>A content type sets the input type, line type and validation that go with it.</summary>
        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                switch (value)
                {
                    case ContentType.Standard: Apply(InputType.Standard, CharacterValidation.None, null); break;
                    case ContentType.Autocorrected: Apply(InputType.AutoCorrect, CharacterValidation.None, null); break;
                    case ContentType.IntegerNumber: Apply(InputType.Standard, CharacterValidation.Integer, LineType.SingleLine); break;
                    case ContentType.DecimalNumber: Apply(InputType.Standard, CharacterValidation.Decimal, LineType.SingleLine); break;
                    case ContentType.Alphanumeric: Apply(InputType.Standard, CharacterValidation.Alphanumeric, LineType.SingleLine); break;
                    case ContentType.Name: Apply(InputType.Standard, CharacterValidation.Name, LineType.SingleLine); break;
                    case ContentType.EmailAddress: Apply(InputType.Standard, CharacterValidation.EmailAddress, LineType.SingleLine); break;
                    case ContentType.Password: Apply(InputType.Password, CharacterValidation.None, LineType.SingleLine); break;
                    case ContentType.Pin: Apply(InputType.Password, CharacterValidation.Integer, LineType.SingleLine); break;
                }
                SetText(m_Text, true);
            }
        }

        void Apply(InputType input, CharacterValidation validation, LineType? line)
        {
            m_InputType = input;
            m_CharacterValidation = validation;
            if (line.HasValue) m_LineType = line.Value;
            UpdateLabel();
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }


        void SetText(string input, bool sendCallback)
        {
            var filtered = Filter(input ?? "");
            if (filtered == m_Text) { UpdateLabel(); return; }
            m_Text = filtered;
            UpdateLabel();
            if (sendCallback) { m_OnValueChanged.Invoke(m_Text); InvokePersistent(null); }
        }

        // Drops what the line type and validation do not allow and cuts to the character limit.
        string Filter(string input)
        {
            var sb = new StringBuilder();
            foreach (var c in input)
            {
                if (c == '\0') continue;
                if (m_LineType == LineType.SingleLine && (c == '\n' || c == '\r')) continue;
                if (!Allowed(sb.ToString(), sb.Length, c)) continue;
                sb.Append(c);
                if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit) break;
            }
            return sb.ToString();
        }

        bool Allowed(string sofar, int pos, char c)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                    return char.IsDigit(c) && c < 128 || (c == '-' && pos == 0);
                case CharacterValidation.Decimal:
                    return char.IsDigit(c) && c < 128 || (c == '-' && pos == 0) || (c == '.' && sofar.IndexOf('.') < 0);
                case CharacterValidation.Alphanumeric:
                    return c < 128 && char.IsLetterOrDigit(c);
                // Letters pass unchanged in this stub, whereas Unity's Name validation also
                // upper-cases the first letter of a word and lower-cases the letters after it.
                case CharacterValidation.Name:
                    if (char.IsLetter(c)) return true;
                    if (c == ' ' || c == '\'') return pos > 0 && sofar[pos - 1] != ' ' && sofar[pos - 1] != '\'';
                    return false;
                case CharacterValidation.EmailAddress:
                    if (c < 128 && char.IsLetterOrDigit(c)) return true;
                    if (c == '@') return sofar.IndexOf('@') < 0;
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(c) >= 0) return true;
                    if (c == '.') return pos > 0 && sofar[pos - 1] != '.';
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>Shows the current text (asterisks for a password) and the placeholder when empty.</summary>
        public void ForceLabelUpdate() { UpdateLabel(); }

        void UpdateLabel()
        {
            if (gameObject == null) return;
            var label = textComponent;
            if (label != null)
                label.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            var ph = placeholder;
            if (ph != null) ph.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Text = Filter(m_Text ?? "");
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>Starts editing (the keyboard would open).</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            // Focus takes effect at once in this stub and no keyboard opens, whereas Unity's
            // ActivateInputField only asks for activation on its next update and opens an
            // on-screen keyboard where the platform has one.
            m_Focused = true;
        }

        /// <summary>Ends editing; onEndEdit gets the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            // A submit on a focused field ends editing here, whereas Unity's InputField only
            // starts editing on submit and leaves a focused field focused.
            if (m_Focused) DeactivateInputField(); else ActivateInputField();
        }
    }
}
