/*
 * Chains eye-close and wakeup-tunnel intensity tweens on the ScreenEffectsController of the same
 * GameObject using DOTween. Each sequence raises both intensities from 0 to 1 together, runs a
 * callback at that point, then lowers both back to 0. The teleport sequence lowers them at once,
 * while both respawn variants wait until Update sees Space or a left click. One flag per sequence
 * kind rejects a new request of that kind until its down tween completes. The pending confirm
 * action is kept in onRespawnConfirmed, which Update takes and invokes.
 */
using DG.Tweening;
using UnityEngine;

public class TeleportEffectsDirector : MonoBehaviour
{
    private ScreenEffectsController screenEffectsController;

    [Header("Eye Close")]
    public float eyeCloseUpDuration = 0.6f;
    public Ease eyeCloseUpEase = Ease.InQuad;
    public float eyeCloseDownDuration = 0.6f;
    public Ease eyeCloseDownEase = Ease.OutQuad;

    [Header("Wake Up Tunnel")]
    public float wakeupTunnelUpDuration = 0.8f;
    public Ease wakeupTunnelUpEase = Ease.InQuad;
    public float wakeupTunnelDownDuration = 1.2f;
    public Ease wakeupTunnelDownEase = Ease.OutQuad;

    /// <summary>
    /// Each flag is cleared only in the completion callback of its down tween.
    /// </summary>
    private bool teleportSequencePlaying = false;
    private bool respawnSequencePlaying = false;
    private bool waitingForRespawnConfirm = false;
    private System.Action onRespawnConfirmed;

    private void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    private void Update()
    {
        // Input is polled only while a respawn sequence is waiting for confirmation.
        if (!waitingForRespawnConfirm)
            return;

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
        {
            waitingForRespawnConfirm = false;
            // Copying and clearing before invoking makes the action run once, and a new wait
            // registered inside it is not erased afterward.
            System.Action confirmed = onRespawnConfirmed;
            onRespawnConfirmed = null;
            confirmed?.Invoke();
        }
    }

    public bool PlayTeleportSequence(
        System.Action onFullyClosed,
        System.Action onComplete = null)
    {
        // A rejected call returns false and drops its callbacks without invoking them.
        if (teleportSequencePlaying) return false;
        teleportSequencePlaying = true;

        JoinedTweenUp(
            eyeCloseUpDuration, eyeCloseUpEase,
            wakeupTunnelUpDuration, wakeupTunnelUpEase,
            () =>
            {
                // The joined sequence ends when its longest tween ends: with the defaults the eye
                // close reaches 1 at 0.6 s and this runs at 0.8 s.
                onFullyClosed?.Invoke();
                JoinedTweenDown(
                    eyeCloseDownDuration, eyeCloseDownEase,
                    wakeupTunnelDownDuration, wakeupTunnelDownEase,
                    () =>
                    {
                        teleportSequencePlaying = false;
                        onComplete?.Invoke();
                    });
            });

        return true;
    }

    public bool PlayRespawnSequence(
        System.Action onFullyOpen,
        System.Action onInputReturned,
        System.Action onComplete = null)
    {
        // Separate from the teleport flag, so a respawn can start while a teleport sequence is
        // running.
        if (respawnSequencePlaying) return false;
        respawnSequencePlaying = true;

        JoinedTweenUp(
            eyeCloseUpDuration, eyeCloseUpEase,
            wakeupTunnelUpDuration, wakeupTunnelUpEase,
            () =>
            {
                // Runs once both intensities have reached 1.
                onFullyOpen?.Invoke();
                WaitForRespawnConfirmThenTweenDown(onInputReturned, onComplete);
            });

        return true;
    }

    public bool PlayRespawnSequenceFromOpen(
        System.Action onFullyOpen,
        System.Action onInputReturned,
        System.Action onComplete = null)
    {
        if (respawnSequencePlaying) return false;
        respawnSequencePlaying = true;

        // Instantly jump to fully closed — no up tween
        screenEffectsController.SetEyeCloseIntensity(1f);
        screenEffectsController.SetWakeupTunnelIntensity(1f);

        // Deferring the callbacks to a DOTween update keeps them from running inside this call, so
        // the caller gets true before they fire.
        DOVirtual.DelayedCall(0f, () =>
        {
            onFullyOpen?.Invoke();
            WaitForRespawnConfirmThenTweenDown(onInputReturned, onComplete);
        });

        return true;
    }

    private void WaitForRespawnConfirmThenTweenDown(
        System.Action onInputReturned,
        System.Action onComplete)
    {
        // Only one pending confirm action is held; setting another replaces the previous one.
        waitingForRespawnConfirm = true;
        onRespawnConfirmed = () =>
        {
            onInputReturned?.Invoke();
            JoinedTweenDown(
                eyeCloseDownDuration, eyeCloseDownEase,
                wakeupTunnelDownDuration, wakeupTunnelDownEase,
                () =>
                {
                    respawnSequencePlaying = false;
                    onComplete?.Invoke();
                });
        };
    }

    private void JoinedTweenUp(
        float eyeCloseDuration, Ease eyeCloseEase,
        float wakeupDuration, Ease wakeupEase,
        System.Action onComplete)
    {
        var seq = DOTween.Sequence();
        seq.Append(DOTween.To(screenEffectsController.SetEyeCloseIntensity, 0f, 1f, eyeCloseDuration).SetEase(eyeCloseEase));
        // Join starts this tween together with the appended one, so both begin at 0 at the same
        // moment regardless of their current values.
        seq.Join(DOTween.To(screenEffectsController.SetWakeupTunnelIntensity, 0f, 1f, wakeupDuration).SetEase(wakeupEase));
        seq.OnComplete(() => onComplete?.Invoke());
    }

    private void JoinedTweenDown(
        float eyeCloseDuration, Ease eyeCloseEase,
        float wakeupDuration, Ease wakeupEase,
        System.Action onComplete)
    {
        var seq = DOTween.Sequence();
        // Starts from 1 whatever the current intensities are; with the defaults both tweens finish
        // together at 1.2 s because the tunnel tween is the longer one.
        seq.Append(DOTween.To(screenEffectsController.SetEyeCloseIntensity, 1f, 0f, eyeCloseDuration).SetEase(eyeCloseEase));
        seq.Join(DOTween.To(screenEffectsController.SetWakeupTunnelIntensity, 1f, 0f, wakeupDuration).SetEase(wakeupEase));
        seq.OnComplete(() => onComplete?.Invoke());
    }
}
