/*
 * Drives the visuals of disassembling a single collectable item. A tween eases progress from 0 to
 * 1 over removeTime, and UpdateVisuals turns progress into the particle emission rate and start
 * colour. EndVisuals detaches the running particle system so it can finish alone and swaps in a
 * fresh copy. ResetVisuals then clears progress, which also makes IsBeingInteractedWith return
 * false.
 */
using DG.Tweening;
using UnityEngine;

public class DeconstructableSingleItemBehavior : CollectableItemBehavior
{
    public float removeTime = 0.25f;
    public int deconParticles = 1000;
    public ParticleSystem takenSystem;
    Tween tween;
    float progress;
    public DeconstructableSingleItemBehavior(PropPrototypeId propPrototypeId) : base(propPrototypeId)
    {
    }

    public override float interactionTime()
    {
        return removeTime;
    }

    public override void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        base.GetPrimaryVerb(out text, out actionEnabled, out errorMessage);
        text = "Disassemble " + PropPrototypes.instance[PropPrototypeId].name;
    }

    public override void StartVisuals()
    {
        takenSystem.Play();
        // Only progress changes here; UpdateVisuals reads it. At progress 0.5 the emission is 0.5
        // * 1000 = 500 with the default deconParticles.
        tween = DOTween.To(x => {
            progress = x;
            }, 0,1, interactionTime()).SetEase(Ease.OutQuad);
        tween.Play();

        
    }

    public override void EndVisuals()
    {
        // Particle System End
        GameObject emptySystem = Instantiate(takenSystem.gameObject, takenSystem.transform.parent);
        // The clone is made before the original is detached. The clone under the same parent
        // becomes takenSystem for the next use, while the original fires sub-emitter 0 and is left
        // to finish through OneTimeParticle.
        takenSystem.TriggerSubEmitter(0);
        takenSystem.transform.SetParent(null);
        takenSystem.gameObject.AddComponent<OneTimeParticle>();
        takenSystem.Stop(false);
        takenSystem = emptySystem.GetComponent<ParticleSystem>();
        ResetVisuals();
    }

    public override void ResetVisuals()
    {
        takenSystem.Stop();
        tween.Kill();
        progress = 0;
        UpdateVisuals();
    }

    public override void UpdateVisuals()
    {
        var emission = takenSystem.emission;
        emission.rateOverTime = progress * deconParticles;
        var main = takenSystem.main;
        // Hue scales from 0 to 120 as progress goes from 0 to 1, and alpha is fixed at 0.5.
        Color col = Utils.HSVToRGB(progress * 120, 1, 1);
        col.a = .5f;
        main.startColor = col;
    }

    public override bool IsBeingInteractedWith()
    {
        return progress > 0;
    }
}
