/*
 * Switches between scene cameras that carry a CutsceneCamera, turning exactly the chosen entries
 * on and the rest off, and disables the player's character camera. Init fills the list by finding
 * every CutsceneCamera and ordering it by its index field. The L key steps through list positions
 * and K turns all cutscene cameras off. SetCamera instead picks by the CutsceneCamera.index value,
 * moves the player to that camera, and starts any transform tween or DOTween path on it. The
 * onComplete callback goes to both the tween and the path.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using DG.Tweening;
public class CameraSwitcherPiperspace : MonoBehaviour
{
    public List<CutsceneCamera> cameras;
    public int index;
    public void Init()
    {
        getCameras();
    }
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.L))
        {
            // Wraps the list position, e.g. with 3 cameras and index 2 the next press gives 3 % 3
            // = 0; the list must be non-empty here, since % by a Count of 0 throws
            // DivideByZeroException.
            index++;
            index %= cameras.Count;
            nextCamera();
        }
        if (Input.GetKeyDown(KeyCode.K))
        {
            // Only turns the cutscene cameras off; the character camera's enabled state is not
            // touched.
            disableCutsceneCameras();
        }
    }
    void disableCutsceneCameras()
    {
        for (int i = 0; i < cameras.Count; i++)
        {
            
            cameras[i].SetCameraState(false);
        }
    }
    void nextCamera()
    {
        // Here index is a position in the ordered list, not CutsceneCamera.index, though the two
        // agree only when the indices run 0, 1, 2 without gaps.
        for (int i = 0; i < cameras.Count; i++)
        {
            if (i == index)
            {
                cameras[i].SetCameraState(true);
                cameras[i].GetComponent<ObjectTransformTweener>()?.StartTween();
                var path = cameras[i].gameObject.GetComponent<DG.Tweening.DOTweenPath>();
                if (path != null)
                {
                    // Replays the path from its start on each switch instead of resuming it.
                    path.DORestart();
                    Debug.Log("Restarting Path");
                }
            }
            else
            {
                cameras[i].SetCameraState(false);
                cameras[i].GetComponent<ObjectTransformTweener>()?.KillTween();
            }
        }
        // The list is re-queried after switching, so the next L press steps through whatever
        // cameras exist at that moment.
        getCameras();
        PiperMain.p.game.playerObject.characterCamera.enabled =false;
    }
    public void SetCamera(int index, Action onComplete = null)
    {
        Debug.Log("Setting Camera");

        for (int i = 0; i < cameras.Count; i++)
        {
            // Matches on the camera's own index value, so every camera sharing that value is
            // enabled, and none is if the value is absent.
            if (cameras[i].index == index)
            {
                cameras[i].SetCameraState(true);
                // The out variable is null when the component is missing, which the
                // null-conditional call below relies on.
                cameras[i].transform.TryGetComponent<ObjectTransformTweener>(out var tweener);
                tweener?.StartTween(onComplete);
                // Moves the player to the active camera's position.
                PiperMain.p.game.playerObject.teleport(cameras[i].transform.position);
                
                DOTweenPath path = cameras[i].gameObject.GetComponent<DOTweenPath>();
                if (path != null)
                {
                    path.DORestart();
                    if (onComplete != null)
                    {
                        // The flag is captured by the lambda, so this path can invoke onComplete
                        // at most once; a tweener on the same camera may also invoke it.
                        bool firedOnce = false;
                        path.tween.OnComplete(() => 
                        {
                            if (!firedOnce)
                            {
                                firedOnce = true;
                                onComplete();
                            }
                        });
                    }
                }
            }
            else
            {
                cameras[i].SetCameraState(false);
                cameras[i].GetComponent<ObjectTransformTweener>()?.KillTween();
            }
        }
        PiperMain.p.game.playerObject.characterCamera.enabled = false;
    }
    void getCameras()
    {
        // FindObjectsSortMode.None gives no order, so OrderBy by index fixes the list order that
        // the L key and nextCamera depend on.
        cameras = FindObjectsByType<CutsceneCamera>(FindObjectsSortMode.None).ToList().OrderBy(a => a.index).ToList();
    }
}
