/*
 * Drives the visuals and tooltips of one connection point stored in the world data. setup must run
 * first: it stores the owning NodeBody and index that getConnectionPoint uses to look up the
 * native point on each call, and it creates the property block that SetMaterial needs. Update
 * refreshes the fluid tint and particle effects only on a share of ticks. createTooltips builds
 * tooltip elements and keeps references that updateTooltips later refreshes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class ConnectionPointBody : MonoBehaviour, TooltipProvider
{
    [FormerlySerializedAs("pipeType")]
    public PipeType editorOnly_pipeType;
    
    [FormerlySerializedAs("connectionPointType")]
    public ConnectionPointType editorOnly_connectionPointType;

    [FormerlySerializedAs("fluidType")]
    public FluidPrototypeId editorOnly_fluidType;
    
    /// <summary>
    /// Assigned by setup at runtime rather than in the editor.
    /// </summary>
    [HideInInspector]
    public NodeBody owner;
    [HideInInspector]
    public int indexInOwner;
    
    public MeshRenderer fluidRenderer;
    public int fluidMatIndex;
    private MaterialPropertyBlock contentsBlock;
    
    public ParticleSystem inputParticles;
    public ParticleSystem outputParticles;
    public Transform hologramArrow;
    /// <summary>
    /// Resolved through the owner node on every call instead of being cached.
    /// </summary>
    public unsafe ConnectionPoint* getConnectionPoint()
    {
        return owner.getNode()->getConnectionPoint(indexInOwner).p;
    }

    public unsafe void setup(NodeBody owner, int indexInOwner)
    {
        this.owner = owner; 
        this.indexInOwner = indexInOwner;

        contentsBlock = new MaterialPropertyBlock();
        SetArrowVisability(false);
        // owner and indexInOwner must already be assigned here because getConnectionPoint depends
        // on them; the scale is four times the pipe radius, so a radius of 0.1 gives a scale of
        // 0.4.
        float radius = Constants.pipeTypeRadii[getConnectionPoint()->pipeType]*4f;
        transform.localScale = new Vector3(radius, radius, radius);

    }

    /// <summary>
    /// Rejects connecting to itself and connecting when this point already has a pipe; the other
    /// point's own state is not checked.
    /// </summary>
    public bool CanConnectTo(ConnectionPointBody other)
    {
        if (other == this)
            return false;
        return !IsAlreadyConnected();
    }
    
    public unsafe bool IsAlreadyConnected()
    { 
        return getConnectionPoint()->connectedTo != null;
    }

    public void SetArrowVisability(bool visible)
    {
        if (hologramArrow == null)
            return;
        hologramArrow.gameObject.SetActive(visible);
    }


    
    public unsafe void Update()
    {
        const ulong fractionInverse = 6;
        // Runs the body only when the entity id and the current tick agree modulo 6, so refresh
        // work is spread across objects; an id of 14 matches ticks 2, 8, 14 and so on, and the
        // body runs on every frame while such a tick lasts.
        if (EntityId.ToULong(gameObject.GetEntityId()) % fractionInverse != PiperMain.p.game.world.data.currentTick % fractionInverse)
        {
            return;
        }

        var cp = getConnectionPoint();
        var hasConnection = cp->connectedTo != null;
        
        // Inputs show the fluid they expect through staticItemType, while other points show what
        // currently flows through them.
        SetMaterial(cp->connectionType == ConnectionPointType.Input ? cp->staticItemType : cp->currentItemType);

        // Intermediate points only receive the material tint and no particle effects.
        if (cp->connectionType == ConnectionPointType.IntermediateConnection)
        {
            return;
        }

        if (inputParticles == null || outputParticles == null)
        {
            return;
        }

        // While unconnected, an output emits only when satisfied and an input always emits, both
        // colored by the expected fluid.
        if (!hasConnection)
        {
            var satisfied = cp->satisfied;
            switch (cp->connectionType)
            {
                case ConnectionPointType.Output:
                {
                    if (satisfied)
                    {
                        SetParticleColor(cp->staticItemType);
                        outputParticles.Play();
                    }
                    else
                    {
                        outputParticles.Stop();
                    }

                    break;
                }

                case ConnectionPointType.Input:
                {
                    SetParticleColor(cp->staticItemType);
                    inputParticles.Play();
                    break;
                }
            }
        }
        else
        {
            // Once connected, both systems are stopped and cleared so no leftover particles
            // remain.
            inputParticles.Stop();
            inputParticles.Clear();
            outputParticles.Stop();
            outputParticles.Clear();
        }
    }

    public void SetMaterial(FluidPrototypeId fluidType)
    {
        if (fluidRenderer == null)
        {
            return;
        }
        
        // Doubles the RGB channels for a brighter emission and forces alpha to 1; for example
        // (0.4, 0.2, 0.1, 0.5) becomes (0.8, 0.4, 0.2, 1).
        var color = (Vector4)FluidPrototypes.instance[fluidType].color;
        color.x *= 2;
        color.y *= 2;
        color.z *= 2;
        color.w = 1;

        // Reads the current block for this material slot first so other per-renderer properties
        // are kept; contentsBlock exists only after setup has run.
        fluidRenderer.GetPropertyBlock(contentsBlock, fluidMatIndex);
        contentsBlock.SetFloat("_ScrollSpeed", 0);
        contentsBlock.SetVector("_EmissionColor", color);
        fluidRenderer.SetPropertyBlock(contentsBlock, fluidMatIndex);
    }

    public void SetParticleColor(FluidPrototypeId fluidType)
    {
        // The main module and startColor are structs, so each color is edited on a copy and then
        // assigned back to take effect.
        var outputParticlesMain = this.outputParticles.main;
        var oColor = outputParticlesMain.startColor;
        var inputParticlesMain = this.inputParticles.main;
        var iColor = inputParticlesMain.startColor;

        var color = (Vector4)FluidPrototypes.instance[fluidType].color;

        iColor.color = color;
        oColor.color = color;

        outputParticlesMain.startColor = oColor;
        inputParticlesMain.startColor = iColor;
    }
    
    private ConnectionPointTooltip _cpTooltip;
    private TooltipElement _fluidListTooltip;

    /// <summary>
    /// Returns an empty list unless the PipeConnection tag is requested; otherwise it builds the
    /// connection tooltip and possibly one fluid tooltip.
    /// </summary>
    public unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.PipeConnection) == 0)
        {
            return new List<VisualElement>();
        }

        var cpPointer = getConnectionPoint();
        var node = cpPointer->owner.p;
        var prop = node->owner.p;

        var isWinCondition = prop->prototypeId == PropPrototypeId.EndGoalSink;
        // Only the first connection point on the first node of a HabPanel3 counts as the match
        // booster.
        var isMatchBooster = prop->prototypeId == PropPrototypeId.HabPanel3
            && node == prop->getNode(0).p
            && indexInOwner == 0;
        var isUnpackerBooster = prop->prototypeId == PropPrototypeId.UnpackerBooster
            && cpPointer->connectionType == ConnectionPointType.Input;
        var isDecrypterInput = prop->prototypeId == PropPrototypeId.Decrypter
            && node == prop->getNode(0).p
            && cpPointer->connectionType == ConnectionPointType.Input;
        var extendedTooltip = isWinCondition || isMatchBooster || isUnpackerBooster || isDecrypterInput;

        _cpTooltip = ConnectionPointTooltip.Create(cpPointer->getHandleToSelf(), extendedTooltip, isWinCondition, isDecrypterInput);
        var list = new List<VisualElement> { _cpTooltip };

        // Cleared so that updateTooltips does not refresh a fluid list left over from an earlier
        // call.
        _fluidListTooltip = null;
        if (isWinCondition)
        {
            _fluidListTooltip = EndGoalSinkBehaviour.BuildFluidListTooltip();
            list.Add(_fluidListTooltip);
        }
        else if (isUnpackerBooster)
        {
            _fluidListTooltip = UnpackerBoosterBehaviour.BuildFluidListTooltip();
            list.Add(_fluidListTooltip);
        }
        else if (isDecrypterInput)
        {
            _fluidListTooltip = DecrypterBehavior.BuildFluidListTooltip();
            list.Add(_fluidListTooltip);
        }
        else if (!extendedTooltip && prop->prototypeId != PropPrototypeId.HabPanel3
            && cpPointer->connectionType == ConnectionPointType.Input
            && cpPointer->staticItemType != FluidPrototypeId.None)
        {
            list.Add(FluidInfoTooltip.Create(cpPointer->staticItemType));
        }

        return list;
    }

    /// <summary>
    /// Refreshes only the elements remembered by the most recent createTooltips call.
    /// </summary>
    public unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.PipeConnection) == 0)
        {
            return;
        }

        var cpPointer = getConnectionPoint();
        _cpTooltip?.Update(cpPointer->getHandleToSelf());

        if (_fluidListTooltip != null)
        {
            var prop = cpPointer->owner.p->owner.p;
            if (prop->prototypeId == PropPrototypeId.UnpackerBooster)
            {
                UnpackerBoosterBehaviour.UpdateFluidListTooltip(_fluidListTooltip, cpPointer);
            }
            else if (prop->prototypeId == PropPrototypeId.Decrypter)
            {
                DecrypterBehavior.UpdateFluidListTooltip(_fluidListTooltip, cpPointer);
            }
            else
            {
                EndGoalSinkBehaviour.UpdateFluidListTooltip(_fluidListTooltip, cpPointer);
            }
        }
    }
}
