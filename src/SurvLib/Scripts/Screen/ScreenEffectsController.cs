/*
 * Sets four full-screen effect materials through one shared shader float, clamped to the range 0
 * to 1. Each public setter picks a material and passes its value to one shared helper. The debug
 * drivers and the teleport director call these setters.
 */
using UnityEngine;

public class ScreenEffectsController : MonoBehaviour
{
    [SerializeField] private Material coldVignetteMaterial;
    [SerializeField] private Material radiationMaterial;
    [SerializeField] private Material wakeupTunnelMaterial;
    [SerializeField] private Material eyeCloseMaterial;
    

    /// <summary>
    /// Looked up once and shared by all instances.
    /// </summary>
    private static readonly int IntensityId = Shader.PropertyToID("_Intensity");

    /// <summary>
    /// Only checks that all four materials were assigned in the inspector.
    /// </summary>
    public void Setup()
    {
        SUtil.ReleaseAssert(coldVignetteMaterial != null, "");
        SUtil.ReleaseAssert(radiationMaterial != null, "");
        SUtil.ReleaseAssert(wakeupTunnelMaterial != null, "");
        SUtil.ReleaseAssert(eyeCloseMaterial != null, "");
    }

    public void doUpdate()
    {
    }

    public void SetColdIntensity(float value) => SetIntensity(coldVignetteMaterial, value);
    public void SetRadiationIntensity(float value) => SetIntensity(radiationMaterial, value);
    public void SetWakeupTunnelIntensity(float value) => SetIntensity(wakeupTunnelMaterial, value);
    public void SetEyeCloseIntensity(float value) => SetIntensity(eyeCloseMaterial, value);

    private static void SetIntensity(Material material, float value)
    {
        // Clamping means 1.4 is set as 1 and -0.2 as 0.
        material.SetFloat(IntensityId, Mathf.Clamp01(value));
    }
}
