/*
 * Shows another player's model and name text and smoothly lowers both while that player crouches.
 * SetCrouching only records the target; Update moves crouchProgress toward 0 or 1 and offsets both
 * objects from the standing heights captured in Awake.
 */
using UnityEngine;

public class OtherPlayerBehaviour : MonoBehaviour
{
    public GameObject head;
    public PlayerText playerText;
    public GameObject visuals;

    /// <summary>
    /// At 4 per second, a full crouch or stand takes 0.25 seconds; at progress 0.5 both objects sit
    /// 0.55 units below their standing height.
    /// </summary>
    const float crouchTweenSpeed = 4f;
    const float crouchDropDistance = 1.1f;

    float standVisualsLocalY;
    float standPlayerTextLocalY;
    float crouchProgress;
    bool wantsCrouch;

    public void Awake()
    {
        SUtil.ReleaseAssert(head != null);
        SUtil.ReleaseAssert(playerText != null);

        standVisualsLocalY = visuals.transform.localPosition.y;
        standPlayerTextLocalY = playerText.transform.localPosition.y;
    }

    public void SetCrouching(bool crouching)
    {
        wantsCrouch = crouching;
    }

    private void Update()
    {
        // When cameraToUse is above -1, the model is hidden and the text cleared every frame,
        // while the crouch offset is still applied.
        if (PiperMain.p.cameraToUse > -1)
        {
            visuals.SetActive(false);
            playerText.setText("");
        }

        crouchProgress = Mathf.MoveTowards(
            crouchProgress,
            wantsCrouch ? 1f : 0f,
            crouchTweenSpeed * Time.deltaTime
        );

        Vector3 visualsPos = visuals.transform.localPosition;
        visualsPos.y = standVisualsLocalY - crouchDropDistance * crouchProgress;
        visuals.transform.localPosition = visualsPos;

        Vector3 playerTextPos = playerText.transform.localPosition;
        playerTextPos.y = standPlayerTextLocalY - crouchDropDistance * crouchProgress;
        playerText.transform.localPosition = playerTextPos;
    }
}
