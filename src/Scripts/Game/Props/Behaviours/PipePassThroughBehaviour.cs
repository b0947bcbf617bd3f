/*
 * Drives the visuals of a two-ended pipe pass-through. On reset it places the far end from stored
 * pass-through data and picks a mesh variant from the prop's position. On each update it hides the
 * upgrade objects once the prop is upgraded and classifies each of the two ports from the flow
 * network's satisfied flags and producer distances. That classification sets the port's input
 * cover, arrow direction, emission colours and particle systems.
 */
using UnityEngine;

public class PipePassThroughBehaviour : PropBehaviour {
    public PipePassThroughBehaviour() : base(PropPrototypeId.PipePassThrough) {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        this.end.transform.position = (*this.propHandle.p).data.passthrough.farPos;
        this.end.transform.rotation = Quaternion.LookRotation((*this.propHandle.p).data.passthrough.farForward);
        this.applyRandomMesh();
    }

    private unsafe void applyRandomMesh() {
        if (this.meshVariants == null || this.meshVariants.Length == 0) {
            return;
        }
        // The index depends only on the position and a fixed seed of 0, so a reset picks the same
        // variant again. Filters and colliders get the same mesh, so collision matches what is
        // drawn.
        Mesh mesh = this.meshVariants[StableRandom.GetStableRange((*this.propHandle.p).position, 0, this.meshVariants.Length - 1, true, 0U)];
        foreach (MeshFilter meshFilter in this.meshFilters) {
            if (meshFilter != null) {
                meshFilter.sharedMesh = mesh;
            }
        }
        foreach (MeshCollider meshCollider in this.meshColliders) {
            if (meshCollider != null) {
                meshCollider.sharedMesh = mesh;
            }
        }
    }

    public override unsafe void updateVisualisation() {
        base.updateVisualisation();
        bool upgraded = (*this.propHandle.p).getUpgraded(0);
        // Upgrade objects are visible only while upgrade slot 0 is not set.
        for (int i = 0; i < this.upgradeObjects.Length; i++) {
            this.upgradeObjects[i].SetActive(!upgraded);
        }
        World world = PiperMain.p.game.world;
        this.updatePortVisuals(world, this.startPoint, this.startHull, this.startInputCover, this.startInputCoverRenderer);
        this.updatePortVisuals(world, this.endPoint, this.endHull, this.endInputCover, this.endInputCoverRenderer);
    }

    private unsafe void updatePortVisuals(World world, ConnectionPointBody body, MeshRenderer hull, GameObject inputCover, MeshRenderer inputCoverRenderer) {
        ConnectionPoint* connectionPoint = body.getConnectionPoint();
        ConnectionPoint* otherSide = NodeLogic.passThroughOtherSide(world, connectionPoint);
        ConnectionPoint* connected = world.tryGet(connectionPoint->connectedTo);
        bool isConnected = connected != null;
        // A port is an output when flow leaves through it: it and the opposite side are satisfied
        // and it is one step further from the producer. For example, distance 3 against the other
        // side's 2 is an output.
        bool isOutput = connectionPoint->satisfied && otherSide->satisfied && connectionPoint->distanceFromProducer == otherSide->distanceFromProducer + 1;
        // A fed input is a satisfied port one step further from the producer than the port it is
        // connected to, meaning fluid arrives from outside.
        bool isFedInput = !isOutput && connectionPoint->satisfied && isConnected && connected->satisfied && connectionPoint->distanceFromProducer == connected->distanceFromProducer + 1;
        // A port that is connected but is neither output nor fed input falls into no state. Its
        // cover is hidden, its arrow shows input, its hull glow is cleared, both particle systems
        // stop and its particle colour is left unchanged.
        bool isEmptyInput = !isOutput && !isFedInput && !isConnected;
        bool isInput = isFedInput || isEmptyInput;
        inputCover.SetActive(isInput);
        if (body.hologramArrow != null) {
            body.hologramArrow.localRotation = (isOutput ? PipePassThroughBehaviour.outputArrowRotation : PipePassThroughBehaviour.inputArrowRotation);
        }
        // The cover's colour is only updated in the input states, because the cover is hidden
        // otherwise.
        if (isFedInput) {
            this.setFluidColor(inputCoverRenderer, 0, connectionPoint->currentItemType);
        } else if (isEmptyInput) {
            this.setFluidColor(inputCoverRenderer, 0, FluidPrototypeId.None);
        }
        // Material slot 1 of the hull glows with the fluid colour only on an output port.
        this.setFluidColor(hull, 1, isOutput ? connectionPoint->currentItemType : FluidPrototypeId.None);
        if (isOutput) {
            body.SetParticleColor(connectionPoint->currentItemType);
        } else if (isInput) {
            body.SetParticleColor(isFedInput ? connectionPoint->currentItemType : FluidPrototypeId.None);
        }
        PipePassThroughBehaviour.setParticlePlaying(body.outputParticles, isOutput);
        PipePassThroughBehaviour.setParticlePlaying(body.inputParticles, isInput);
    }

    private static void setParticlePlaying(ParticleSystem ps, bool shouldPlay) {
        if (ps == null) {
            return;
        }
        // State is checked first, so calling this on every update changes nothing once the system
        // is already in the wanted state.
        if (shouldPlay) {
            if (!ps.isPlaying) {
                ps.Play();
                return;
            }
        } else if (!ps.isStopped) {
            ps.Stop();
        }
    }

    private void setFluidColor(MeshRenderer renderer, int matIndex, FluidPrototypeId fluid) {
        if (renderer == null) {
            return;
        }
        // A single property block is created on first use and reused for every renderer and slot.
        if (this._block == null) {
            this._block = new MaterialPropertyBlock();
        }
        // The cast keeps only RGB, which is then doubled for a brighter emission, and alpha is
        // fixed at 1; (0.2, 0.5, 0.1) becomes (0.4, 1.0, 0.2, 1).
        Vector4 v = (Vector3)FluidPrototypes.instance[fluid].color;
        v.x *= 2f;
        v.y *= 2f;
        v.z *= 2f;
        v.w = 1f;
        // Reading the renderer's current block first keeps any other properties already set on
        // that material slot.
        renderer.GetPropertyBlock(this._block, matIndex);
        this._block.SetVector(PipePassThroughBehaviour.EmissionColorID, v);
        renderer.SetPropertyBlock(this._block, matIndex);
    }

    public PropHandle GetHandle() {
        return this.propHandle;
    }

    /// <summary>
    /// Far-end object, moved to the stored far position and facing on every reset.
    /// </summary>
    public GameObject end;

    public ConnectionPointBody startPoint;

    public MeshRenderer startHull;

    public GameObject startInputCover;

    public MeshRenderer startInputCoverRenderer;

    public ConnectionPointBody endPoint;

    public MeshRenderer endHull;

    public GameObject endInputCover;

    public MeshRenderer endInputCoverRenderer;

    public GameObject[] upgradeObjects;

    public Mesh[] meshVariants;

    public MeshFilter[] meshFilters;

    public MeshCollider[] meshColliders;

    private MaterialPropertyBlock _block;

    /// <summary>
    /// The output and input arrow rotations differ by 180 degrees of yaw, so the arrow flips
    /// direction.
    /// </summary>
    private static readonly Quaternion outputArrowRotation = Quaternion.Euler(0f, 90f, 90f);

    private static readonly Quaternion inputArrowRotation = Quaternion.Euler(0f, -90f, 90f);

    private static readonly int EmissionColorID = Shader.PropertyToID("_EmissionColor");
}
