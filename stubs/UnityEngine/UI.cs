// A stand-in for the Unity engine (no engine on these machines): UI components as data, buttons
// with click events, the event system. There is no layout and no drawing; EngineLoop lists the
// visible texts and clicks buttons by label.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        /// <summary>Calls the listeners in the order they were added.</summary>
        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>The current event system is the one enabled last.</summary>
    public sealed class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        /// <summary>The stand-in lays out no UI, so no graphic has a screen rect for the pointer to be over.</summary>
        public bool IsPointerOverGameObject() => false;

        public bool IsPointerOverGameObject(int pointerId) => false;

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == (object)this) current = null;
        }
    }

    public sealed class StandaloneInputModule : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Truncate, Overflow }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public sealed class Image : Graphic { }

    public sealed class RawImage : Graphic { }

    public sealed class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        /// <summary>A Button that is not interactable ignores EngineLoop.ClickButton.</summary>
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Every state starts white here. Unity's default colour block shades the highlighted,
        /// pressed and disabled states darker.
        /// </summary>
        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = Color.white,
            pressedColor = Color.white,
            selectedColor = Color.white,
            disabledColor = Color.white,
        };
        public Graphic targetGraphic { get; set; }
    }

    public sealed class Button : Selectable
    {
        /// <summary>
        /// There is only a getter here. Unity's Button.onClick can also be replaced by assignment.
        /// </summary>
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public sealed class ButtonClickedEvent : UnityEvent { }
    }

    public sealed class CanvasScaler : MonoBehaviour
    {
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
    }

    public sealed class GraphicRaycaster : MonoBehaviour { }

    public class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    public sealed class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public sealed class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public sealed class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        public enum Constraint { Flexible, FixedColumnCount }
    }

    public sealed class LayoutElement : MonoBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
    }
}
