/*
 * Shows a crosshair image centred in a square UI element and can draw a circular progress arc over
 * it. The image comes from a style enum: each style maps to a Resources path, and the loaded
 * sprite goes into a static cache that every instance shares. squareSize and imageSize both feed
 * RecalculateMargin, which sizes the inner image and pads it equally on all sides. SetProgress and
 * ClearProgress only show, hide and update the nested ring.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public enum CrosshairStyle
{
    Default,
    Interact,
    DeconstructHold,
    Collecting,
    PipeStart,
    PipeEdit,
    PipePlace,
    PipeNotAllowed,
    PipeRemove,
    PropPlace,
    PropRemove,
    PlaceNotAllowed,
    AddPart
}

public class CrosshairElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<CrosshairElement, UxmlTraits> { }

    /// <summary>
    /// Every enum value has an entry here, and LoadStyleSprite indexes this map directly, so a
    /// style with no entry would throw KeyNotFoundException. PipeNotAllowed and PlaceNotAllowed
    /// point at the same path but get separate cache entries.
    /// </summary>
    private static readonly Dictionary<CrosshairStyle, string> StylePaths = new()
    {
        { CrosshairStyle.Default,         "Crosshairs/crosshair_default" },
        { CrosshairStyle.Interact,        "Crosshairs/crosshair_interact" },
        { CrosshairStyle.DeconstructHold, "Crosshairs/crosshair_deconstruct_hold" },
        { CrosshairStyle.Collecting,      "Crosshairs/crosshair_collecting" },
        { CrosshairStyle.PipeStart,       "Crosshairs/crosshair_pipe_start" },
        { CrosshairStyle.PipeEdit,        "Crosshairs/crosshair_pipe_edit" },
        { CrosshairStyle.PipePlace,       "Crosshairs/crosshair_pipe_place" },
        { CrosshairStyle.PipeNotAllowed,  "Crosshairs/crosshair_not_allowed" },
        { CrosshairStyle.PipeRemove,      "Crosshairs/crosshair_pipe_remove" },
        { CrosshairStyle.PropPlace,       "Crosshairs/crosshair_prop_place" },
        { CrosshairStyle.PropRemove,      "Crosshairs/crosshair_prop_remove" },
        { CrosshairStyle.PlaceNotAllowed,   "Crosshairs/crosshair_not_allowed" },
        { CrosshairStyle.AddPart,         "Crosshairs/crosshair_add_part" },
    };

    private readonly VisualElement imageEl;
    private readonly CircularProgress _progressRing;
    private float _squareSize = 256f;
    private float _imageSize = 64f;

    /// <summary>
    /// Because this is static, the first instance to load a style fills it for all later
    /// crosshairs.
    /// </summary>
    private static readonly Dictionary<CrosshairStyle, Sprite> SpriteCache = new();
    private CrosshairStyle _currentStyle = CrosshairStyle.Default;

    public CrosshairElement()
    {
        style.width = _squareSize;
        style.height = _squareSize;

        imageEl = new VisualElement { name = "crosshair-image" };
        Add(imageEl);

        _progressRing = new CircularProgress();
        _progressRing.style.width = _squareSize;
        _progressRing.style.height = _squareSize;
        _progressRing.style.display = DisplayStyle.None;
        Add(_progressRing);

        // Pre-load default so there's no flash on first frame
        var defaultSprite = LoadStyleSprite(CrosshairStyle.Default);
        if (defaultSprite != null)
            imageEl.style.backgroundImage = new StyleBackground(defaultSprite);

        // This runs after imageEl is created because it writes imageEl's size and margins.
        RecalculateMargin();
    }

    private static Sprite LoadStyleSprite(CrosshairStyle style)
    {
        if (SpriteCache.TryGetValue(style, out var cached))
            return cached;

        var sprite = Resources.Load<Sprite>(StylePaths[style]);
        // A null result from Resources.Load is stored too, so a missing asset is looked up only
        // once and every later call returns null from the cache.
        SpriteCache[style] = sprite;
        return sprite;
    }

    public void SetStyle(CrosshairStyle style)
    {
        // The constructor already shows Default and _currentStyle starts as Default, so
        // SetStyle(Default) on a fresh element returns here.
        if (style == _currentStyle)
            return;

        // _currentStyle is updated before the null check, so when the sprite is missing the old
        // image stays on screen and repeating the same call returns early.
        _currentStyle = style;

        var sprite = LoadStyleSprite(style);
        if (sprite == null)
            return;

        imageEl.style.backgroundImage = new StyleBackground(sprite);
    }

    public float squareSize
    {
        get => _squareSize;
        set
        {
            _squareSize = value;
            style.width = value;
            style.height = value;
            // The ring is resized with the outer element because it is absolutely placed at 0,0
            // and covers the same square.
            _progressRing.style.width = value;
            _progressRing.style.height = value;
            RecalculateMargin();
        }
    }

    public float imageSize
    {
        get => _imageSize;
        set
        {
            _imageSize = value;
            RecalculateMargin();
        }
    }

    public Sprite sprite
    {
        // This sets the image directly without touching _currentStyle, so a following SetStyle
        // with the style already current returns early and leaves this sprite shown.
        set => imageEl.style.backgroundImage = new StyleBackground(value);
    }

    public void SetProgress(float progress)
    {
        // The ring is made visible on every call, and the value is passed through unclamped.
        _progressRing.style.display = DisplayStyle.Flex;
        _progressRing.progress = progress;
    }

    public void ClearProgress()
    {
        // This only hides the ring, and the last progress value stays stored until the next
        // SetProgress.
        _progressRing.style.display = DisplayStyle.None;
    }

    private void RecalculateMargin()
    {
        // With the defaults, (256 - 64) / 2 = 96, so 96 + 64 + 96 fills the 256 square and centres
        // the image; an imageSize larger than squareSize gives negative margins.
        float margin = (_squareSize - _imageSize) / 2;
        imageEl.style.width = _imageSize;
        imageEl.style.height = _imageSize;
        imageEl.style.marginTop = margin;
        imageEl.style.marginBottom = margin;
        imageEl.style.marginLeft = margin;
        imageEl.style.marginRight = margin;
    }

    private class CircularProgress : VisualElement
    {
        public CircularProgress()
        {
            generateVisualContent += Draw;
            // Absolute placement at the parent's top-left makes the ring overlay the image instead
            // of being laid out after it.
            style.position = Position.Absolute;
            style.left = 0;
            style.top = 0;
        }

        private float _progress;
        public float progress
        {
            get => _progress;
            // MarkDirtyRepaint makes the element regenerate its content, so Draw runs again with
            // the new value.
            set { _progress = value; MarkDirtyRepaint(); }
        }

        private void Draw(MeshGenerationContext ctx)
        {
            float w = resolvedStyle.width;
            float h = resolvedStyle.height;
            // Before layout resolves, the width or height can be zero, and nothing is drawn.
            if (w <= 0 || h <= 0) return;

            var painter = ctx.painter2D;
            var center = new Vector2(w * 0.5f, h * 0.5f);
            float thick = 8f;
            // For a 256 square, 256 / 8 - 8 = 24, so the arc is a small circle around the centre.
            float radius = (Mathf.Min(w, h) / 8f) - thick;

            painter.lineWidth = thick;
            painter.lineCap = LineCap.Round;

            if (_progress > 0.001f)
            {
                painter.strokeColor = new Color(1f, 107f / 255f, 91f / 255f, 0.9f);
                painter.BeginPath();
                // The arc starts at -90 degrees, at the top, and sweeps 360 * progress, so 0.5
                // ends at 90 degrees after half a circle; progress up to 0.001 draws nothing.
                painter.Arc(center, radius, -90f, -90f + 360f * _progress);
                painter.Stroke();
            }
        }
    }
}
