/*
 * Draws an icon with a ring overlay that can pulse outward on a looping DOTween tween and can
 * briefly flash through a class. The tween field doubles as the pulsing flag, so SetPulsing
 * switches between the two states and hides the ring whenever it is not pulsing.
 */
using DG.Tweening;
using UnityEngine.UIElements;
using UnityEngine;

public class PulseIcon : VisualElement
{
    readonly VisualElement _icon;
    readonly VisualElement _ring;
    public VisualElement IconElement { 
        get { return _icon; }
    }

    private Tween _pulseTween;

    public PulseIcon(
        VectorImage iconImage,
        VectorImage outlineImage,
        string sizeClass)
    {
        AddToClassList("pulse-icon");
        AddToClassList(sizeClass);

        _icon = new VisualElement();
        _icon.AddToClassList("pulse-icon-image");
        _icon.style.backgroundImage = new StyleBackground(iconImage);
        Add(_icon);

        // Ring element ignores picking so the icon receives events
        _ring = new VisualElement();
        _ring.AddToClassList("pulse-icon-ring");
        _ring.style.backgroundImage = new StyleBackground(outlineImage);
        _ring.style.display = DisplayStyle.None;
        _ring.pickingMode = PickingMode.Ignore;
        Add(_ring);
    }

    public void SetTint(Color color)
    {
        _icon.style.unityBackgroundImageTintColor = color;
    }

    public void SetRingTint(Color color)
    {
        _ring.style.unityBackgroundImageTintColor = color;
    }


    public void SetPulsing(bool pulsing)
    {
        // A live tween means pulsing is already on, so repeated calls with the same value neither
        // stack tweens nor restart one.
        if (pulsing == (_pulseTween != null))
            return;

        if (pulsing)
        {
            _ring.style.display = DisplayStyle.Flex;

            var ringPulse = 0f;
            // Animates ringPulse from 0 to 1 over 1.2 seconds and loops forever; at 0.5 the ring
            // has opacity 0.45 and scale 1.35.
            _pulseTween = DOTween.To(
                () => ringPulse,
                x =>
                {
                    ringPulse = x;
                    _ring.style.opacity = Mathf.Lerp(0.9f, 0f, ringPulse);
                    _ring.style.scale = new Scale(Vector3.one * Mathf.Lerp(1, 1.7f, ringPulse));
                },
                1f, 
                1.2f)
                .SetEase(Ease.OutQuad)
                .SetLoops(-1);
        }
        else
        {
            _pulseTween?.Kill();
            _pulseTween = null;

            _ring.style.display = DisplayStyle.None;

        }
    }


    public void FlashPop()
    {
        RemoveFromClassList("flash");
        // Removing the class and re-adding it 1 ms later lets a repeated call start the flash
        // again.
        schedule.Execute(() => AddToClassList("flash")).ExecuteLater(1);
        schedule.Execute(() => RemoveFromClassList("flash")).ExecuteLater(1000);
    }
}
