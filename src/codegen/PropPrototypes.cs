/*
 * Builds and checks one fixed table of prop definitions, indexed by prop id, and provides a helper
 * that fills a tooltip from that table. The constructor runs one fluent Builder chain per prop.
 * The chain's upgrade() step hands off to UpgradeSlotGroupBuilder, whose build() returns the same
 * Builder, so slot groups and plain fields can be mixed in one expression. Each Builder.build()
 * loads the prop's prefab from Resources and instantiates it under an inactive temporary parent.
 * It then asserts the prefab's root layout and node count, copies node and connection-point data,
 * reads optional wireframe meshes, computes bounds and destroys the temporary objects. The tooltip
 * helper reads the table back through the static instance, so that field must refer to a
 * constructed table first.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Label = UnityEngine.UIElements.Label;

/// <summary>
/// Holds every PropPrototype in an array whose slot index is the byte value of its PropPrototypeId.
/// Lookups are plain array reads, and ids that were never built read as null.
/// </summary>
public class PropPrototypes
{
    /// <summary>
    /// Fluent builder for one PropPrototype. Setter methods only assign fields and return this, so
    /// they can be called in any order. The costly work, prefab loading and validation, all happens
    /// in build().
    /// </summary>
    private class Builder
    {
        /// <summary>
        /// Group number given to upgrade slots added by the next upgrade() block. It starts at 0
        /// for each prop and goes up by one each time UpgradeSlotGroupBuilder.build() closes a
        /// block.
        /// </summary>
        public int nextSlateGroup;
        /// <summary>
        /// The object that build() fills in and returns. Upgrade slot builders write into its
        /// upgradeSlots list directly through this field.
        /// </summary>
        public PropPrototype prototype = new PropPrototype();

        public Builder(PropPrototypeId id)
        {
            prototype.id = id;
            // Starts with no linked inventory item. build() then skips the back-link to
            // InventoryItemPrototypes, and a missing name falls back to this id's text.
            prototype.itemId = InventoryItemPrototypeId.None;
        }

        /// <summary>
        /// Shorthand for costs(Obtainium, craftCost). For example, costs(30) on FoamGen yields
        /// craftCost 30 paid in Obtainium.
        /// </summary>
        public Builder costs(int craftCost)
        {
            prototype.craftCost = craftCost;
            prototype.craftCostItemId = InventoryItemPrototypeId.Obtainium;
            return this;
        }

        /// <summary>
        /// Sets both the currency item and the amount. For example, costs(LogOfMagnetism, 1) means
        /// one LogOfMagnetism.
        /// </summary>
        public Builder costs(InventoryItemPrototypeId craftCostItemId, int craftCost)
        {
            prototype.craftCost = craftCost;
            prototype.craftCostItemId = craftCostItemId;
            return this;
        }

        public Builder name(String name)
        {
            prototype.name = name;
            return this;
        }

        public Builder description(String description)
        {
            prototype.description = description;
            return this;
        }

        public Builder descriptiveType(String descriptiveType)
        {
            prototype.descriptiveType = descriptiveType;
            return this;
        }

        public Builder tier(int tier)
        {
            prototype.tier = tier;
            return this;
        }

        /// <summary>
        /// Opens a new upgrade slot group. The returned builder adds slots under the current
        /// nextSlateGroup value until its build() returns control here.
        /// </summary>
        public UpgradeSlotGroupBuilder upgrade()
        {
            return new UpgradeSlotGroupBuilder(this);
        }

        /// <summary>
        /// Finishes the prototype by combining the builder's fields with data read from the prefab.
        /// A failed assertion aborts construction of the whole table, because every entry is built
        /// inside the PropPrototypes constructor.
        /// </summary>
        public PropPrototype build()
        {
            // Only when an inventory item is linked does that item's prototype get pointed back at
            // this prop id, so placing the item can find what to build.
            if (prototype.itemId != InventoryItemPrototypeId.None)
            {
                InventoryItemPrototypes.instance[prototype.itemId].placedBuildingId = prototype.id;
            }

            // Props built without name() get the enum text of itemId. For example,
            // IntermediatePipeSphere, with itemId still None, is named "None".
            if (prototype.name == null)
                prototype.name = prototype.itemId.ToString();

            // Prefabs are looked up by the enum member's name under a Resources folder. For
            // example, PropPrototypeId.Loom loads "PropPrefabs/Loom". A missing asset fails the
            // next assertion, which includes the path in its message.
            var prefabGameObject = Resources.Load<GameObject>("PropPrefabs/" + prototype.id.ToString());
            SUtil.ReleaseAssert(prefabGameObject != null, $"couldn't find PropPrefabs/{prototype.id}");
            prototype.prefab = prefabGameObject.GetComponent<PropBehaviour>();
            SUtil.ReleaseAssert(prototype.prefab, $"PropPrefabs/{prototype.id} is missing PropBehaviour");

            // The container is deactivated before anything is parented to it. The instantiated
            // copy is therefore inactive in the hierarchy, and its components' Awake and OnEnable
            // don't run while it is only being inspected.
            var tempContainer = new GameObject();
            tempContainer.SetActive(false);
            var tempInstance = GameObject.Instantiate(prototype.prefab, tempContainer.transform);
            
            // The prefab's own PropPrototypeId field must agree with the id this builder was
            // created for. This catches a prefab saved under the wrong file name or copied without
            // updating the field.
            SUtil.ReleaseAssert(tempInstance.PropPrototypeId == prototype.id, $"PropPrefabs/{prototype.id} has incorrect PropPrototypeId");

            // The root must sit within 0.001 units of its parent's origin. The next check requires
            // its rotation to be within 0.1 degrees of identity. Connection points and bounds
            // below are measured in the root's frame, so an offset root would shift them all.
            SUtil.ReleaseAssert(tempInstance.transform.localPosition.magnitude < 0.001f,
                $"PropPrefabs/{prototype.id} root is not centered at the origin (localPosition = {tempInstance.transform.localPosition}). Re-center the prefab root before committing.");
            SUtil.ReleaseAssert(Quaternion.Angle(tempInstance.transform.localRotation, Quaternion.identity) < 0.1f,
                $"PropPrefabs/{prototype.id} root is not at identity rotation (localRotation euler = {tempInstance.transform.localRotation.eulerAngles}). Re-center the prefab root before committing.");

            // Node count is capped by Prop.MAX_NODE_COUNT. A prefab with exactly that many nodes
            // passes, and one more fails.
            SUtil.ReleaseAssert(tempInstance.myNodeBodies.Count <= Prop.MAX_NODE_COUNT,
                string.Format("{0} has too many nodes!", prototype.id));

            // Nodes are copied in the prefab's myNodeBodies order, so prototype.nodes[i] describes
            // the i-th NodeBody. Node 0 is special, since other nodes may declare a dependency on
            // it.
            for (int nodeIdx = 0; nodeIdx < tempInstance.myNodeBodies.Count; nodeIdx++)
            {
                NodeBody nodeBody = tempInstance.myNodeBodies[nodeIdx];
                // For index 0 the flag must be false. For every other index the condition is
                // always true, so only node 0 is constrained.
                SUtil.ReleaseAssert(nodeIdx != 0 || nodeBody.editorOnly_dependsOnNode0 == false,
                    $"{prototype.id}: node 0 can't depend on itself (editorOnly_dependsOnNode0)");
                NodePrototype nodeProto = new NodePrototype();
                nodeProto.dependsOnNode0 = nodeBody.editorOnly_dependsOnNode0;
                foreach (var cpb in nodeBody.myConnectionPointBodies)
                {
                    // Connection point position and forward direction are converted into the prop
                    // root's local space. Stored values then stay valid however the prop is later
                    // placed.
                    Vector3 cpbPosition = tempInstance.transform.InverseTransformPoint(cpb.transform.position);
                    Vector3 cpbDirection = tempInstance.transform.InverseTransformDirection(cpb.transform.forward);
                    nodeProto.connections.Add(new ConnectionPointPrototype
                    {
                        pipeType = cpb.editorOnly_pipeType,
                        connectionType = cpb.editorOnly_connectionPointType,
                        staticItemType = cpb.editorOnly_fluidType,
                        positionRelativeToProp = cpbPosition,
                        directionRelativeToProp = cpbDirection,
                    });
                }
                prototype.nodes.Add(nodeProto);
            }

            // This must run before calculateBounds, because that method uses
            // prototype.wireframeTriangleMesh, when set, in place of the renderer walk.
            fetchBlobMeshData(tempInstance.gameObject);
            prototype.bounds = calculateBounds(tempInstance.gameObject);

            // Destroying the container also destroys the temporary instance under it. It comes
            // last because the node, wireframe and bounds steps all read the instance's transforms
            // and components.
            GameObject.DestroyImmediate(tempContainer);

            return prototype;
        }

        /// <summary>
        /// Reads optional wireframe assets from the first WireframeData found in the instance
        /// hierarchy. With none found, both wireframe fields stay unset and bounds come from
        /// renderers instead.
        /// </summary>
        void fetchBlobMeshData(GameObject tempInstance)
        {
            WireframeData wireframeData = tempInstance.GetComponentInChildren<WireframeData>();

            if (wireframeData == null)
            {
                return;
            }

            // Once a WireframeData exists, both its triangle mesh and its complex mesh text asset
            // are required. Having only one of them fails here.
            SUtil.ReleaseAssert(wireframeData.triangleMesh != null && wireframeData.complexMesh != null,
                $"Bad wireframe data on prop {prototype.id}!");

            prototype.wireframeTriangleMesh = wireframeData.triangleMesh;
            prototype.wireframeComplexMesh = new ComplexPolygonMesh();
            // The complex mesh is parsed from the text of the referenced asset in OBJ-style text
            // form by ComplexPolygonMesh.loadFromObjString.
            prototype.wireframeComplexMesh.loadFromObjString(wireframeData.complexMesh.text);
        }

        /// <summary>
        /// Starts from PropBounds.initial() and grows it point by point with expand. The source is
        /// either the wireframe triangle mesh's vertices or every vertex of the visible meshes in
        /// the hierarchy, not both.
        /// </summary>
        PropBounds calculateBounds(GameObject initialItem)
        {
            PropBounds bounds = PropBounds.initial();
            
            void checkMesh(Mesh mesh)
            {
            }

            // Recursive depth-first walk over the GameObject tree. A GameObject whose own active
            // flag is off is skipped together with all its children, because the return comes
            // before the child loop.
            void process(GameObject item)
            {
                if (!item.activeSelf)
                {
                    return;
                }

                var meshFilter = item.GetComponent<MeshFilter>();
                var meshRenderer = item.GetComponent<MeshRenderer>();
                // A mesh counts only when the object has both a MeshFilter and a MeshRenderer and
                // the renderer is enabled. A bare MeshFilter, or a disabled renderer, adds nothing
                // to the bounds.
                if (meshRenderer != null && meshFilter != null && meshRenderer.enabled)
                {
                    checkMesh(meshFilter.sharedMesh);
                    for (int i = 0; i < meshFilter.sharedMesh.vertices.Length; i++)
                    {
                        // TransformPoint gives world coordinates. The temporary container is
                        // created fresh at the origin and the root was asserted centred and
                        // unrotated, so these points are in the prop's own frame, with any root
                        // scale applied.
                        var p = item.transform.TransformPoint(meshFilter.sharedMesh.vertices[i]);
                        bounds.expand(p);
                    }
                }

                foreach (Transform child in item.transform)
                {
                    process(child.gameObject);
                }
            }

            // Wireframe vertices are added as stored, with no transform. They are taken to already
            // be in the prop's frame, and the renderer hierarchy is ignored entirely when a
            // wireframe exists.
            if(prototype.wireframeTriangleMesh != null)
            {
                checkMesh(prototype.wireframeTriangleMesh);
                for(int i = 0; i < prototype.wireframeTriangleMesh.vertices.Length; i++)
                {
                    Vector3 p = prototype.wireframeTriangleMesh.vertices[i];
                    bounds.expand(p);
                }
            }
            else
            {
                process(initialItem);
            }

            return bounds;
        }
    }

    /// <summary>
    /// Collects upgrade slots for one group on behalf of a Builder. Its build() advances the group
    /// counter and hands the Builder back, which is why entries end in .build().build(): one call
    /// for the group, one for the prop.
    /// </summary>
    private class UpgradeSlotGroupBuilder
    {
        private Builder builder;

        public UpgradeSlotGroupBuilder(Builder builder)
        {
            this.builder = builder;
        }

        /// <summary>
        /// Defaults give an empty description, quantity 1, empty upgrade name and ResearchId.None.
        /// For example, .slot(InventoryItemPrototypeId.HackSpike) adds one HackSpike slot with no
        /// research requirement.
        /// </summary>
        public UpgradeSlotGroupBuilder slot(InventoryItemPrototypeId itemType, String desc = "", int quantity = 1, String upgradeName = "", ResearchId researchId = ResearchId.None)
        {
            // All slots added within one upgrade() block share the current group number. Separate
            // upgrade() blocks produce separate groups even when their slots look identical, as on
            // SourceMultiOperations.
            builder.prototype.upgradeSlots.Add(new UpgradeSlotPrototype()
            {
                itemType = itemType,
                desc = desc,
                group = builder.nextSlateGroup,
                itemQuantity = quantity,
                upgradeName = upgradeName,
                researchId = researchId,
            });
            return this;
        }

        public Builder build()
        {
            // Advancing here, not in upgrade(), is what gives each block its own group. For
            // example, SourceMultiOperations' three blocks get groups 0, 1 and 2, leaving
            // nextSlateGroup at 3.
            builder.nextSlateGroup++;
            return builder;
        }
    }

    /**
     * This is a big list of all the static properties of our props. Things like what changes can be made to improve
     * a prop, what can be crafted, etc. Try not to make anything crazy like querying, keeping mutable state, etc.
     */
    public static PropPrototypes instance;
    /// <summary>
    /// Written only by the constructor. Its length is the largest PropPrototypeId value plus one,
    /// and ids without a builder entry hold null.
    /// </summary>
    public PropPrototype[] prototypes { get; private set; }

    /// <summary>
    /// Indexes by the id's byte value, so a lookup for an id with no prototype returns null rather
    /// than failing.
    /// </summary>
    public PropPrototype this[PropPrototypeId id] => prototypes[(byte)id];

    /// <summary>
    /// Builds every entry and stores it at its id's slot. It then checks two things: no id is built
    /// twice, and every defined non-zero id below AreaFluidSourceFixFoamLarge has an entry. Each
    /// entry loads and instantiates its prefab during construction, so this constructor does real
    /// asset work.
    /// </summary>
    public PropPrototypes()
    {
        // Order in this array does not matter, because entries are placed by id below. Where a
        // chain sets fields after an upgrade block, as DataPanel does with description, the result
        // is the same as setting them first. Only the final Builder.build() produces the
        // PropPrototype.
        var all = new PropPrototype[]
        {
            new Builder(PropPrototypeId.CollectableDrone).name("Drone")
                .descriptiveType("Salvageable Object").build(),
            new Builder(PropPrototypeId.CollectableCarbine).name("Carbine")
                .descriptiveType("Salvageable Object").build(),
            new Builder(PropPrototypeId.CollectableRifle).name("Rifle")
                .descriptiveType("Salvageable Object").build(),
            new Builder(PropPrototypeId.IntermediatePipeSphere)
                .build(),

            new Builder(PropPrototypeId.FoamGen).name("Foam Generator")
                .description(
                    "Filters FixFoam out of Flux for use in the Consolidator.")
                .descriptiveType("Movable Machine").costs(30).build(),

            new Builder(PropPrototypeId.Replicator).name("Replicator")
                .description("Converts Glimmer into Boost.")
                .descriptiveType("Movable Machine").costs(30).build(),

            new Builder(PropPrototypeId.AreaFluidSourceAether)
                .name("Area Fluid Source (Aether)")
                .description("Anchors nearby Aether Fluid Sockets.")
                .descriptiveType("Area")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows modifying fluid output",
                    10,
                    "Fluid Controls", ResearchId.MachineModification)
                .build().build(),

            new Builder(PropPrototypeId.AreaFluidSourceSpark)
                .name("Area Fluid Source (Spark)")
                .description("Anchors nearby Spark Fluid Sockets.")
                .descriptiveType("Area")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows modifying fluid output", 10,
                    "Fluid Controls", ResearchId.MachineModification)
                .build().build(),

            new Builder(PropPrototypeId.AreaFluidSourceFixFoamSmall)
                .name("Area Fluid Source (FixFoam, Small)")
                .description("Anchors nearby FixFoam Fluid Sockets.")
                .descriptiveType("Area")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows modifying fluid output", 10,
                    "Fluid Controls", ResearchId.MachineModification)
                .build().build(),

            new Builder(PropPrototypeId.AreaFluidSocketAether)
                .name("Fluid Socket (Aether)")
                .description(
                    "Outputs Aether. Must be built near an Area Fluid Source (Aether).")
                .descriptiveType("Movable Machine").costs(InventoryItemPrototypeId.LeverUnlit, 1)
                .build(),

            new Builder(PropPrototypeId.AreaFluidSocketSpark)
                .name("Fluid Socket (Spark)")
                .description(
                    "Outputs Spark. Must be built near an Area Fluid Source (Spark).")
                .descriptiveType("Movable Machine").costs(InventoryItemPrototypeId.LeverUnlit, 1)
                .build(),

            new Builder(PropPrototypeId.AreaFluidSocketFixFoamSmall)
                .name("Fluid Socket (FixFoam)")
                .description(
                    "Outputs FixFoam at Small pipe size. Must be built near an Area Fluid Source (FixFoam, Small).")
                .descriptiveType("Movable Machine").costs(InventoryItemPrototypeId.CarbineMagazine, 15)
                .build(),

            new Builder(PropPrototypeId.SourceMultiOperations).name("Aether source")
                .descriptiveType("Machine")
                .upgrade().slot(InventoryItemPrototypeId.Socket, "Adds an Aether output.", 1,
                    "Aether output", ResearchId.None)
                .build()
                .upgrade().slot(InventoryItemPrototypeId.Socket,
                    "Adds an additional Aether output.", 1, "Extra Aether output", ResearchId.None)
                .build()
                .upgrade().slot(InventoryItemPrototypeId.Socket,
                    "Adds an additional Aether output.", 1, "Extra Aether output", ResearchId.None)
                .build()
                .build(),

            new Builder(PropPrototypeId.Congealer).name("Congealer")
                .descriptiveType("Movable Machine")
                .description("Hardens Sludge into Chunks using Endo.")
                .costs(InventoryItemPrototypeId.LogOfNature, 1)
                .build(),

            new Builder(PropPrototypeId.Loom).name("Loom")
                .descriptiveType("Movable Machine")
                .description("Weaves Filament from Chunks and Flux.")
                .costs(InventoryItemPrototypeId.LogOfNature, 1)
                .build(),

            new Builder(PropPrototypeId.BioVat).name("Bio Vat")
                .descriptiveType("Movable Machine")
                .description(
                    "Produces Sludge from Matter. Requires Spark but does not consume it.")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1).upgrade()
                .slot(InventoryItemPrototypeId.Lattice, "Use Boost for double output", 1,
                    "Fluid Boost", ResearchId.LatticeUpgrades)
                .build().build(),

            new Builder(PropPrototypeId.Cauldron).name("Cauldron")
                .descriptiveType("Movable Machine")
                .description("Combines Flux and Spark then splits it into Exo and Endo.")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1).upgrade()
                .slot(InventoryItemPrototypeId.Lattice, "Use Boost for double output", 1,
                    "Fluid Boost", ResearchId.LatticeUpgrades)
                .build().build(),

            new Builder(PropPrototypeId.Refinery).name("Refinery")
                .descriptiveType("Movable Machine")
                .description("A machine that converts Aether into Matter and Flux.")
                .costs(InventoryItemPrototypeId.CarbineMagazine, 50)
                .build(),
            new Builder(PropPrototypeId.Reducer).name("Reducer")
                .descriptiveType("Movable Machine")
                .description("Produces Gel from Sludge and Exo.")
                .costs(InventoryItemPrototypeId.LogOfNature, 1)
                .build(),
            new Builder(PropPrototypeId.NanitePress)
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1).description(
                    "Produces Nanites from Matter, Filament and Gel.")
                .name("Nanite Press")
                .descriptiveType("Movable Machine").build(),
            new Builder(PropPrototypeId.Fabricator).costs(50)
                .description("Creates machine kits from Obtainum.")
                .name("Fabricator")
                .descriptiveType("Movable Crafting station").build(),
            new Builder(PropPrototypeId.SocketStation)
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1).description(
                    "Fabricates Sockets from Obtainium using Flux. Doubles crafting speed once FixFoam is also connected.")
                .name("Socket Station")
                .descriptiveType("Movable Crafting station")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Adds sockets which speed up Socket manufacture.", 30,
                    "Fluid Boost")
                .build()
                .build(),
            new Builder(PropPrototypeId.Recycler)
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .description("Breaks down Clusters into raw Obtainium using Flux.")
                .name("Recycler")
                .descriptiveType("Movable Crafting station")
                .build(),

            new Builder(PropPrototypeId.TankDrainer)
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .description("Drains Tanks using Flux, salvaging their contents as Clusters.")
                .name("Tank Drainer")
                .descriptiveType("Movable Crafting station")
                .build(),

            new Builder(PropPrototypeId.SourceSpark).name("Spark source")
                .descriptiveType("Machine")
                .upgrade().slot(InventoryItemPrototypeId.Socket, "Adds a Spark output.", 1,
                    "Spark output", ResearchId.None)
                .build()
                .upgrade().slot(InventoryItemPrototypeId.Socket,
                    "Adds an additional Spark output.",
                    1, "Extra Spark output", ResearchId.None)
                .build()
                .build(),

            new Builder(PropPrototypeId.SourceFlux).build(),
            new Builder(PropPrototypeId.SourceMatter).build(),
            new Builder(PropPrototypeId.TeleportPad).name("Teleport Pad").build(),
            new Builder(PropPrototypeId.BrokenPipe).build(),
            new Builder(PropPrototypeId.PipePuzzle).build(),
            new Builder(PropPrototypeId.EndGoalSink).name("Overclocker")
                .description("Takes one of several different fluids and creates Effort.")
                .descriptiveType("Movable Machine")
                .costs(50)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Doubles the effort output of this Overclocker", 1,
                    "Power Booster")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PlasmaCell, "Doubles the effort output of this Overclocker", 1,
                    "Plasma Booster")
                .build()
                .build(),

            new Builder(PropPrototypeId.PipePassThrough)
                .upgrade()
                .slot(InventoryItemPrototypeId.Lance, "Gives access to fluid bypass", 1,
                    "Bypass access", ResearchId.LogisticsHacking)
                .build().build(),
            new Builder(PropPrototypeId.Platform).build(),

            new Builder(PropPrototypeId.VendingMachine)
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .name("Vending Machine")
                .description(
                    "Can turn Obtainium into many useful items. New recipes are unlocked by connecting Research Nodes.")
                .build(),
            new Builder(PropPrototypeId.ToolRack).name("Tool Rack")
                .descriptiveType("Respawning salvage")
                .description(
                    "A handheld tool that can be refined into Obtainium. The ship will replace it over time.")
                .build(),
            new Builder(PropPrototypeId.CanisterRack).name("Canister Rack")
                .descriptiveType("Respawning salvage")
                .description(
                    "Canisters be refined into large amounts of Obtainium. The ship will replace them over time.")
                .build(),

            new Builder(PropPrototypeId.OverheadLocker).name("Overhead Locker")
                .descriptiveType("Respawning salvage")
                .description("Contains equipment that can be refined into Obtainium. The ship will replace it over time.")
                .upgrade()
                .slot(InventoryItemPrototypeId.None)
                .build()
                .build(),
            new Builder(PropPrototypeId.OxyRack).name("Atmo Station").descriptiveType(
                    "Respawning salvage")
                .description(
                    "The canister can be refined into Obtainium. The ship will replace it over time. ")
                .build(),
            new Builder(PropPrototypeId.LootablePanel).name("Maintenance Panel").descriptiveType(
                    "Respawning salvage")
                .description(
                    "The tools inside but can be refined into Obtainium. The ship will replace them over time.")
                .upgrade()
                .slot(InventoryItemPrototypeId.None)
                .build()
                .build(),
            new Builder(PropPrototypeId.RefreshableBox).name("Refreshable Box")
                .descriptiveType("Respawning salvage")
                .description(
                    "Contents can be refined into Obtainium. The ship will replace them over time. Must be built near an Area Fluid Source (FixFoam, Small).")
                .costs(InventoryItemPrototypeId.LogOfLight, 1)
                .build(),
            new Builder(PropPrototypeId.RefreshableTank).name("Refreshable Tank")
                .descriptiveType("Respawning salvage")
                .description(
                    "Contents can be refined into Obtainium. The ship will replace them over time. Must be built near an Area Fluid Source (FixFoam, Small).")
                .costs(InventoryItemPrototypeId.LogOfMotion, 1)
                .build(),
            new Builder(PropPrototypeId.DoorSingleItem).upgrade()
                .slot(InventoryItemPrototypeId.HackSpike)
                .build().build(),
            new Builder(PropPrototypeId.DoorSingleGlass).upgrade()
                .slot(InventoryItemPrototypeId.HackSpike).build().build(),
            new Builder(PropPrototypeId.DoorGarageItem).upgrade()
                .slot(InventoryItemPrototypeId.HackSpike).build().build(),
            new Builder(PropPrototypeId.DoorMaint).upgrade()
                .slot(InventoryItemPrototypeId.HackSpike).build().build(),
            new Builder(PropPrototypeId.MaintLock).upgrade()
                .slot(InventoryItemPrototypeId.HackSpike).build().build(),
            new Builder(PropPrototypeId.DoorTriplePanel).upgrade()
                .slot(InventoryItemPrototypeId.HackSpike).build().build(),
            new Builder(PropPrototypeId.BoxCrate).upgrade().slot(InventoryItemPrototypeId.None).build().build(),
            new Builder(PropPrototypeId.Locker).upgrade().slot(InventoryItemPrototypeId.None).build().build(),
            new Builder(PropPrototypeId.DoorHatch).upgrade()
                .slot(InventoryItemPrototypeId.HackSpike).build().build(),
            new Builder(PropPrototypeId.SourceMulti).upgrade()
                .slot(InventoryItemPrototypeId.PowerCell).build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell).build()
                .build(),
            new Builder(PropPrototypeId.SourceSmall).build(),
            new Builder(PropPrototypeId.SourceSingle).build(),
            new Builder(PropPrototypeId.CollectableGreenSlate).name("Green Slate").build(),
            new Builder(PropPrototypeId.CollectablePowerCell).name("Power Cell").build(),
            new Builder(PropPrototypeId.CollectableGeneric).name("Package").build(),
            new Builder(PropPrototypeId.CollectableOverrideModule).name("Override Module")
                .build(),
            new Builder(PropPrototypeId.CollectableHackSpike).name("Hack Spike").build(),
            new Builder(PropPrototypeId.CollectableComponent).name("Component").build(),
            new Builder(PropPrototypeId.CollectableStruct).name("Box").build(),
            new Builder(PropPrototypeId.CollectableCart).build(),
            new Builder(PropPrototypeId.CollectableCanisterLong).name("Canister").build(),
            new Builder(PropPrototypeId.CollectableCanisterShort).name("Canister").build(),
            new Builder(PropPrototypeId.CollectableChairBacked).name("Chair").build(),
            new Builder(PropPrototypeId.CollectableChairControl).name("Chair").build(),
            new Builder(PropPrototypeId.CollectableStool).name("Stool").build(),
            new Builder(PropPrototypeId.CollectableWorkshopTable).name("Table").build(),
            new Builder(PropPrototypeId.CollectableSlideRack).name("Rack").build(),
            new Builder(PropPrototypeId.CollectableObtainiumTank).name("Tank").build(),
            new Builder(PropPrototypeId.CollectableOrbReactor).name("Reactor").build(),
            new Builder(PropPrototypeId.CollectableControlDeskSingle).name("Workstation")
                .build(),
            new Builder(PropPrototypeId.CollectableControlDeskLong).name("Workstation")
                .build(),
            new Builder(PropPrototypeId.CollectableScreen).name("Screen").build(),
            new Builder(PropPrototypeId.CollectableKeyboard).name("Keyboard").build(),
            new Builder(PropPrototypeId.CollectableCanisterCrate).name("Crate").build(),
            new Builder(PropPrototypeId.CollectableLocker).name("Locker").build(),
            new Builder(PropPrototypeId.BladeUnit).name("Blade Unit").build(),
            new Builder(PropPrototypeId.PulseCoil).name("Pulse Coil").build(),
            new Builder(PropPrototypeId.DeckLathe).name("Deck Lathe").build(),
            new Builder(PropPrototypeId.CrateRackShort).name("Crate Rack").build(),
            new Builder(PropPrototypeId.CrateRackTall).name("Crate Rack").build(),
            new Builder(PropPrototypeId.MonitorDome).name("Monitor Dome").build(),
            new Builder(PropPrototypeId.CollectablePlasmaCell).name("Plasma Cell").build(),
            new Builder(PropPrototypeId.JunkObject).build(),
            new Builder(PropPrototypeId.HabPanel7).name("Contamination Sensor").build(),
            new Builder(PropPrototypeId.HabPanel1).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel2).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel3).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel4).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel5).name("Door Override")
                .upgrade().slot(InventoryItemPrototypeId.PowerCell, "", 1, "Door Override", ResearchId.Base).build()
                .build(),
            new Builder(PropPrototypeId.HabPanel6).name("Service panel").build(),
            new Builder(PropPrototypeId.HabPanel8).name("Service panel").build(),
            new Builder(PropPrototypeId.PlaceableLamp).name("Lamp")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1).build(),
            new Builder(PropPrototypeId.SubstrateMaker).name("Substrate Maker")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Adds an upgrade for building Overclockers.", 20, "Overclocker workshop", ResearchId.MachineModification)
                .build()
                .build(),
            new Builder(PropPrototypeId.LifeSupport).name("Life Support").build(),
            new Builder(PropPrototypeId.ResearchNode).name("Research Node")
                .description(
                    "Unlocks new options when given the correct fluids and a Substrate.")
                .costs(InventoryItemPrototypeId.CarbineMagazine, 20)
                .upgrade().slot(InventoryItemPrototypeId.Substrate).build()
                .build(),
            new Builder(PropPrototypeId.Consolidator).name("Consolidator")
                .description(
                    "Turns FixFoam into itemized Obtainium. A power cell can be added to increase efficiency.")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .upgrade().slot(InventoryItemPrototypeId.PowerCell).build().build(),
            new Builder(PropPrototypeId.SecretCompartment).name(
                    "Secret Compartment")
                .build(),
            new Builder(PropPrototypeId.DoubleSlideLocker).name("Double Slide Locker")
                .build(),
            new Builder(PropPrototypeId.PumpCapBox).name("Pump Cap Box").build(),
            new Builder(PropPrototypeId.RemovableVentGrill).name(
                "Removable Vent Grill").build(),
            new Builder(PropPrototypeId.PanelCover2x1).name("Panel Cover").build(),
            new Builder(PropPrototypeId.PanelCover2x2).name("Panel Cover").build(),
            new Builder(PropPrototypeId.PanelCover2x3).name("Panel Cover").build(),
            new Builder(PropPrototypeId.DataPanel).name("Data Panel")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Provides machine recipes.", 10, "Data Bypass")
                .build()
                .description("Displays information about linked research.").build(),
            new Builder(PropPrototypeId.Workshop).name("Workshop")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Unlocks the workshop bench.", 1, "Add Recipe")
                .build()
                .description("Provides a place to build a specific machine.").build(),
            new Builder(PropPrototypeId.WorkshopDouble).name("Workshop")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Unlocks the workshop bench.", 2, "Add Recipe")
                .build()
                .description("Provides a place to build two specific machines.").build(),
            new Builder(PropPrototypeId.StackableCrate).name("Slate Crate")
                .descriptiveType("Stackable Object").build(),
            new Builder(PropPrototypeId.UnpackerPlatform).name("Unpacker Platform")
                .descriptiveType("Area")
                .description(
                    "Crates placed on the platform will be unpacked over time, if there are outlets available.")
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Increases effort applied to this platform by 50%.", 1, "Effort Amplifier", ResearchId.None)
                .build()

                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Distributes 5 more resources per cycle.", 1, "Distribution Booster I")
                .build()

                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Distributes 10 more resources per cycle.", 1, "Distribution Booster II")
                .build()

                .upgrade()
                .slot(InventoryItemPrototypeId.Kit, "Powers on the platform. Required before it will unpack anything.", 1, "Activation Core")
                .build()

                .build(),
            new Builder(PropPrototypeId.UnpackerOutlet).name("Unpacker Outlet")
                .descriptiveType("Movable Machine")
                .description("Receives output from the Unpacker Platform.")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Doubles the maximum stored amount.", 1, "Capacity Booster I")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Doubles the maximum stored amount.", 1, "Capacity Booster II")
                .build()
                .build(),
                new Builder(PropPrototypeId.UnpackerBooster).name("Unpacker Booster")
                    .descriptiveType("Movable Machine")
                    .description("Increases the unpacking rate of the nearest Unpacker Platform. Each additional PowerCell node connected doubles its effort.")
                    .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                    .upgrade()
                        .slot(InventoryItemPrototypeId.PowerCell, "Doubles effort provided", 1, "Power boost", ResearchId.None)
                    .build()
                    .upgrade()
                        .slot(InventoryItemPrototypeId.Lattice, "Adds sockets to boost effort further", 1, "Fluid boost", ResearchId.None)
                    .build()
                    .build(),
            new Builder(PropPrototypeId.AccessServer).name("Access Server")
                .descriptiveType("Hackable Machine")
                .upgrade()
                .slot(InventoryItemPrototypeId.None,  "Allows the server to be decrypted.", 10, "Crack firewall")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows building of Decrypters.", 10,"Decrypter module")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows building of Keysmiths.", 10, "Keysmith module", ResearchId.Keysmith)
                .build()
                .build(),
            new Builder(PropPrototypeId.Decrypter).name("Decrypter")
                .descriptiveType("Movable Machine")
                .description("Increases the decryption rate of the nearest Access Server.")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Doubles the effort given by this Decrypter.", 1, "Effort Doubler I")
                .build()
                .build(),
            new Builder(PropPrototypeId.Keysmith).name("Keysmith")
                .descriptiveType("Movable Crafting Station")
                .description("Crafts a range of items from Obtainium and Matter.")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .build(),
                
            //Tier 2
            new Builder(PropPrototypeId.BigPipeSplitter).name("Big Pipe Splitter")
                .description("Splits big pipes into multiple medium pipes")
                .costs(10)
                .build(),
            new Builder(PropPrototypeId.FridgeZone).name("Fridge Zone")
                .description("Props that need refrigeration must be built inside a Fridge Zone.")
                .descriptiveType("Zone")
                .build(),
            new Builder(PropPrototypeId.ColdBooster).name("Cold Booster")
                .description("Extends the capacity of the Fridge Zone it's built in.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.LogOfNature, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Sublimator).name("Sublimator")
                .description("Produces Slates over time using Aether. Must be built inside a Fridge Zone.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Compressor).name("Compressor")
                .description("Compresses Machine Kits into Lattice using Echo.")
                .descriptiveType("Movable Crafting station")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Splicer).name("Splicer")
                .description("Splices Lattice, Slate, and Shards into Tech Substrate using Neurogel.")
                .descriptiveType("Movable Crafting station")
                .costs(InventoryItemPrototypeId.LogOfNature, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Crimper).name("Crimper")
                .description("Crimps Obtainium, Hack Spikes, and Tanks into Lances using FixFoam. Requires Exo.")
                .descriptiveType("Movable Crafting station")
                .costs(InventoryItemPrototypeId.LogOfMagnetism, 1)
                .tier(2)
                .build()
        };

        // Finds the largest numeric value among the enum's members. For example, if the highest id
        // were 120, the array would get 121 slots, 0 through 120, so every id indexes directly.
        int n = Enum.GetValues(typeof(PropPrototypeId)).Cast<PropPrototypeId>().Select(x => (int)x).Max();
        prototypes = new PropPrototype[n + 1];
        foreach (var prototype in all)
        {
            // A slot that is already filled means two builders used the same id, and this
            // assertion stops construction.
            SUtil.ReleaseAssert(prototypes[(byte)prototype.id] == null, "");
            prototypes[(byte)prototype.id] = prototype;
        }

        // Walks every value from 0 to n and asks whether the enum defines it. Gaps in the
        // numbering are therefore not required to have prototypes.
        for (byte b = 0; b <= n; b++)
        {
            if (Enum.IsDefined(typeof(PropPrototypeId), b) && b != 0 && b < (byte)PropPrototypeId.AreaFluidSourceFixFoamLarge) // the data keys come after
            {
                // A defined id in the required range with no builder entry fails construction
                // here. Adding a new id below the boundary therefore requires adding its Builder
                // chain too.
                SUtil.ReleaseAssert(prototypes[b] != null, "");
            }
        }
    }

    /// <summary>
    /// Fills a tooltip from top to bottom: prop name heading, research requirement, cost line, then
    /// the description if there is one. The cost amount shown is the cost argument, while the
    /// currency name comes from the prototype's craftCostItemId.
    /// </summary>
    public static void AddPropTooltipWithCostAndTech(TooltipElement tooltip, PropPrototypeId propId, ResearchId researchId, int cost) {
        // Reads through the static instance, which must already hold a constructed table. The
        // indexer returns null for ids without a prototype.
        var proto = PropPrototypes.instance[propId];
        {
            var label = new Label { name = "heading", text = proto.name };
            label.AddToClassList("hudtext-large");
            tooltip.Add(label);
        }
        {
            // The research id is shown by its enum name. For example, ResearchId.Keysmith renders
            // as "Requires research Keysmith".
            var label = new Label { name = "description", text = $"Requires research {researchId}" };
            label.AddToClassList("hudtext");
            // The line gets the extra "incorrect" class only while the research is still locked in
            // the current world's research data. Unlocked research shows with the plain "hudtext"
            // style.
            if(!PiperMain.p.game.world.data.researchData.getUnlocked(researchId))
                label.AddToClassList("incorrect");
            tooltip.Add(label);
        }
        {
            // The currency name is looked up from the prototype's cost item. For example, a prop
            // set up with costs(30) shows its cost in Obtainium's name.
            String costTypeName = InventoryItemPrototypes.instance[proto.craftCostItemId].name;
            var label = new Label { name = "description", text = $"Costs {cost} {costTypeName}" };
            label.AddToClassList("hudtext");
            tooltip.Add(label);
        }
        // Props built without description() have no description, so no fourth line is added for
        // them.
        if (proto.description != null)
        {
            var label = new Label { name = "description", text = proto.description };
            label.AddToClassList("hudtext");
            tooltip.Add(label);
        }
    }
}
