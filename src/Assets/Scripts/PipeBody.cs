/*
 * Draws a pipe between two connection points of the world and keeps its look in step with the
 * fluid inside. setup stores the endpoint pair, places the transform at endpoint a, builds the
 * mesh, plays a placement sound for new pipes, and creates the shared property block. Update later
 * uses that block to push the scroll speed and emission color of endpoint a's fluid to every child
 * renderer, so setup must run first. The class also builds a pipe tooltip and refreshes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PipeBody : PipeBase, TooltipProvider {
	public ConnectionPair connection = default;

    // Ring config.
    public GameObject RingPrefab;
    public float ringsPerLength;
    List<Transform> ringTFs;

    MaterialPropertyBlock contentsBlock;
    
    /// <summary>
    /// The sound plays at the midpoint of the two endpoints, and only when isNewPlacement is true.
    /// </summary>
    public unsafe void setup(ConnectionPair connection, bool isNewPlacement) {
	    this.connection = connection;
	    ConnectionPoint* a = PiperMain.p.game.world.get(this.connection.a);
	    ConnectionPoint* b = PiperMain.p.game.world.get(this.connection.b);

	    var aPos = a->getPosition(PiperMain.p.game.world);
	    var bPos = b->getPosition(PiperMain.p.game.world);

	    if (isNewPlacement) {
		    var middle = (aPos + bPos) / 2;
		    PiperMain.p.game.soundEffectManager.playOnce(nameof(SoundEffectAssetConfig.PlacePipe), middle);
	    }
	    
	    this.transform.position = aPos;
		 SetPipeMesh(aPos, bPos);
		 
		// Setup render contents conveyor offset / color
		contentsBlock = new MaterialPropertyBlock();
    }
    
    public unsafe void SetMaterial() {
	    
	    // Contents scroll at -0.2 while endpoint a is consuming; otherwise they stand still at 0.
	    float contentsOffset = (PiperMain.p.game.world.get(this.connection.a)->consuming) ? -0.2f : 0f;
	    FluidPrototypeId fluidType = PiperMain.p.game.world.get(this.connection.a)->currentItemType;
	    Vector4 fluidColor = FluidPrototypes.instance[fluidType].color;
	    // RGB channels are doubled, so 0.3 becomes 0.6, and alpha is forced to 1.
	    fluidColor.x *= 2f;
	    fluidColor.y *= 2f;
	    fluidColor.z *= 2f;
	    fluidColor.w = 1f;
	    
	    foreach (var mr in this.GetComponentsInChildren<MeshRenderer>()) {
		    // Reading the renderer's current block first keeps any other properties it already
		    // holds.
		    mr.GetPropertyBlock(contentsBlock);
		    contentsBlock.SetFloat("_ScrollSpeed", contentsOffset);
		    contentsBlock.SetVector("_EmissionColor", fluidColor);
		    mr.SetPropertyBlock(contentsBlock);
	    }
    }
    

    private void OnDisable() {
        if (ringTFs != null) {
            foreach (var ring in ringTFs) {
                DestroyImmediate(ring.gameObject);
            }

            ringTFs.Clear();
        }
    }

    private void Update() {
	    const int updateEveryNTicks = 6;
	    // Spreads the work across pipes: an entity id of 13 gives 13 % 6 = 1, so this pipe
	    // refreshes only on ticks 1, 7, 13 and so on.
	    if (EntityId.ToULong(this.gameObject.GetEntityId()) % updateEveryNTicks != PiperMain.p.game.world.data.currentTick % updateEveryNTicks) { return; }
	    
	    SetMaterial();
    }

    public override unsafe float CurrentPipeLength() {
	    ConnectionPoint* placeA = PiperMain.p.game.world.get(connection.a);
	    ConnectionPoint* placeB = PiperMain.p.game.world.get(connection.b);
	    var a = placeA->getPosition(PiperMain.p.game.world);
	    var b = placeB->getPosition(PiperMain.p.game.world);
	    
	    return Vector3.Distance(a, b);
    }

    PipeTooltip _pipeTooltip;
    public List<UnityEngine.UIElements.VisualElement> createTooltips(TooltipRequestTags requestedTags) {
	    // Returns an empty list when pipe tooltips are not requested.
	    if (!requestedTags.HasFlag(TooltipRequestTags.Pipe)) { return new(); }

	    _pipeTooltip = PipeTooltip.Create(this.connection);
	    
	    return new List<UnityEngine.UIElements.VisualElement>(){_pipeTooltip};
    }

    public void updateTooltips(TooltipRequestTags requestedTags) {
	    if (!requestedTags.HasFlag(TooltipRequestTags.Pipe)) { return; }
	    
	    // Does nothing if createTooltips has not built a tooltip yet.
	    _pipeTooltip?.Update(this.connection);
    }
}
