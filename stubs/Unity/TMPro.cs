// Stand-in for TextMeshPro (TMPro): texts keep their text and style fields, and measure their
// preferred size from the text's length and font size; input fields keep their text, events and
// focus. Nothing is drawn.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, MidlineLeft, Midline, MidlineRight, BottomLeft, Bottom, BottomRight }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }
    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public class TMP_FontAsset : Object { }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36, fontSizeMin = 18, fontSizeMax = 72;
        public bool enableAutoSizing, richText = true;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public Vector4 margin;
        public float alpha { get => color.a; set => color = new Color(color.r, color.g, color.b, value); }

        // Half the font size a character, one line height a line.
        public Vector2 GetPreferredValues() => GetPreferredValues(text);
        public Vector2 GetPreferredValues(string value)
        {
            var lines = (value ?? "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        string value = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public Graphic placeholder;
        public TMP_Text textComponent;
        public RectTransform textViewport;
        public LineType lineType;
        public int characterLimit;
        public bool isFocused { get; private set; }

        public string text
        {
            get => value;
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (this.value == v) return;
                this.value = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }

        public override void Select() { base.Select(); ActivateInputField(); }
        public void ActivateInputField()
        {
            // Focus moves from any other field to this one.
            foreach (var other in Resources.FindObjectsOfTypeAll<TMP_InputField>()) if (other != this) other.DeactivateInputField();
            // isFocused becomes true at once here; TextMeshPro's field only requests activation
            // and takes focus on its next update.
            isFocused = true;
        }
        public void DeactivateInputField()
        {
            // Only the flag is cleared, while TextMeshPro's field also sends its onEndEdit event
            // when it is deactivated.
            isFocused = false;
        }
        // What the host's typing does: the text, then Enter.
        public void Submit() => onSubmit.Invoke(value);
    }
}
