// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, Canvas and CanvasGroup): the
// components hold their values and raise their events; layout groups and fitters hold their
// settings, and nothing lays children out or draws.
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class Canvas : Behaviour
    {
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent) root = t.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
        /// <summary>
        /// Does nothing in this stub; in Unity it runs the pending layout and graphic updates of
        /// all canvases.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class PointerEventData
    {
        public Vector2 scrollDelta;
    }
    public interface IScrollHandler { void OnScroll(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject go) => currentSelectedGameObject = go;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance = new Vector2(1, -1);
    }
    public class Outline : Shadow { }

    public class RectMask2D : UIBehaviour { }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable = true;
        public Graphic targetGraphic;
        public Transition transition = Transition.ColorTint;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        /// <summary>
        /// Every CanvasGroup on this object and its ancestors counts here, disabled ones too; Unity
        /// skips disabled groups and stops at a group that ignores parent groups.
        /// </summary>
        public bool IsInteractable() => interactable && GetComponentsInParent().All(g => g.interactable);
        CanvasGroup[] GetComponentsInParent()
        {
            var groups = new System.Collections.Generic.List<CanvasGroup>();
            for (var t = transform; t != null; t = t.parent) groups.AddRange(t.gameObject.GetComponents<CanvasGroup>());
            return groups.ToArray();
        }
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// The event data is never read, so null works here; Unity's button reads it and reacts
        /// only to the left pointer button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        bool on;
        public bool isOn
        {
            get => on;
            set
            {
                // Only the value and the event change here; Unity's toggle also fades its graphic
                // in or out.
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
        public void SetIsOnWithoutNotify(bool value) => on = value;
    }

    public class Scrollbar : Selectable { }

    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        public Scrollbar verticalScrollbar;
        /// <summary>
        /// An empty body: scrolling moves nothing here, while Unity's scroll rect moves its
        /// content.
        /// </summary>
        public void OnScroll(PointerEventData data) { }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public interface ILayoutElement
    {
        float preferredHeight { get; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth, childControlHeight;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100), spacing;
        public Constraint constraint;
        public int constraintCount = 2;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public bool ignoreLayout;
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
        float ILayoutElement.preferredHeight => preferredHeight;
    }

    public static class LayoutUtility
    {
        // A LayoutElement's or a text's own preferred height; a vertical group adds up its active
        // children's, with spacing and padding; otherwise the rect's height.
        public static float GetPreferredHeight(RectTransform rect)
        {
            var go = rect.gameObject;
            var element = go.GetComponent<LayoutElement>();
            if (element != null && element.preferredHeight >= 0) return element.preferredHeight;
            var own = go.GetComponents<ILayoutElement>().FirstOrDefault(e => !(e is LayoutElement));
            if (own != null) return own.preferredHeight;
            var group = go.GetComponent<VerticalLayoutGroup>();
            // A rect with no layout source gives its own height here; Unity gives 0 when no layout
            // element reports a value.
            if (group == null) return rect.rect.height;
            var shown = rect.children.Where(c => c.gameObject.activeSelf && (c.GetComponent<LayoutElement>() == null || !c.GetComponent<LayoutElement>().ignoreLayout)).ToList();
            float sum = group.padding.vertical + group.spacing * System.Math.Max(0, shown.Count - 1);
            foreach (var child in shown) sum += GetPreferredHeight((RectTransform)child);
            return sum;
        }
    }
}
