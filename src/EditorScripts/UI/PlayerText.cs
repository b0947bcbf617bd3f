/*
 * Keeps a TextMesh turned away from the player's character camera and rescales its font every
 * frame so the text keeps a constant size on screen; setText skips text that has not changed.
 */
using UnityEngine;

public class PlayerText : MonoBehaviour
{
    public TextMesh textMesh;

    private int originalFontSize;
    private string lastText;

    private void Start()
    {
        originalFontSize = textMesh.fontSize;
    }

    void Update()
    {
        // Constant on-screen size for the TextMesh.
        Camera camera = PiperMain.p.game.playerObject.characterCamera;
        transform.rotation = Quaternion.LookRotation(transform.position - camera.transform.position);
        float distance = Vector3.Distance(camera.transform.position, transform.position);
        float frustumHeight = 2.0f * distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        // Font scales with the visible height at this distance, e.g. a 60° view at distance 10
        // gives a height of about 11.55, and at 1080 pixels a factor of about 1.07.
        float factor = (10f / Screen.height) * (frustumHeight) * 10;
        textMesh.fontSize = Mathf.RoundToInt(originalFontSize * factor);
    }

    public void setText(string text)
    {
        if (text == lastText)
            return;

        textMesh.text = text;
        lastText = text;
    }
}
