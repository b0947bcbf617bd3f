/*
 * Drives one float shader property on the MeshRenderer from the tween progress, using a property
 * block.
 */
using UnityEngine;

public class MaterialPropertyTweenIndicator : BaseTweenIndicator
{
    public string materialPropertyName;
    public float maxValue = 1.0f;
    public float minValue = 0.0f;

    private MaterialPropertyBlock _block;

    protected override void Initialize()
    {
        
        Debug.Assert(GetComponent<MeshRenderer>() != null, "MaterialPropertyTweenIndicator on " + gameObject.name + " needs a MeshRenderer component", gameObject);

        // A property block sets per-renderer values without creating a separate material instance.
        _block = new MaterialPropertyBlock();
        
        base.Initialize();
    }

    void Update()
    {
        if (tween != null)
        {
            MeshRenderer myRenderer = GetComponent<MeshRenderer>();
            // Reading the current block first keeps any other values already set on this renderer.
            myRenderer.GetPropertyBlock(_block);
            // Progress 0 gives minValue and progress 1 gives maxValue.
            _block.SetFloat(materialPropertyName, Mathf.Lerp(minValue, maxValue, progress));
            myRenderer.SetPropertyBlock(_block);
        }
    }
}
