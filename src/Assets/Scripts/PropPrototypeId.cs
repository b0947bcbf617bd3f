/// <summary>
/// Every kind of prop. Stored as a byte in Prop and the network identifiers; <c>PropPrototypes</c> is indexed by it.
/// The ids after "Data keys only" have no prototype or prefab: they are only keys of the tables in Constants.
/// Other names Constants gives a prop are aliases (PropPrototypeIdAliases, below).
/// </summary>
public enum PropPrototypeId : byte
{
    /// <summary>
    /// None is 0, the default of a byte field, so zeroed prop data reads as no prop.
    /// </summary>
    None = 0,
    /// <summary>
    /// Each value is the member's position. Stored values are these bytes, so inserting or
    /// reordering shifts every later id.
    /// </summary>
    AccessServer,
    AreaFluidSocketAether,
    AreaFluidSocketFixFoamSmall,
    AreaFluidSocketSpark,
    AreaFluidSourceAether,
    AreaFluidSourceFixFoamSmall,
    AreaFluidSourceSpark,
    BigPipeSplitter,
    BioVat,
    BladeUnit,
    BoxCrate,
    BrokenPipe,
    CanisterRack,
    Cauldron,
    ColdBooster,
    CollectableCanisterCrate,
    CollectableCanisterLong,
    CollectableCanisterShort,
    CollectableCarbine,
    CollectableCart,
    CollectableChairBacked,
    CollectableChairControl,
    CollectableComponent,
    CollectableControlDeskLong,
    CollectableControlDeskSingle,
    CollectableDrone,
    CollectableGeneric,
    CollectableGreenSlate,
    CollectableHackSpike,
    CollectableKeyboard,
    CollectableLocker,
    CollectableObtainiumTank,
    CollectableOrbReactor,
    CollectableOverrideModule,
    CollectablePlasmaCell,
    CollectablePowerCell,
    CollectableRifle,
    CollectableScreen,
    CollectableSlideRack,
    CollectableStool,
    CollectableStruct,
    CollectableWorkshopTable,
    Compressor,
    Congealer,
    Consolidator,
    CrateRackShort,
    CrateRackTall,
    Crimper,
    DataPanel,
    DeckLathe,
    Decrypter,
    DoorGarageItem,
    DoorHatch,
    DoorMaint,
    DoorSingleGlass,
    DoorSingleItem,
    DoorTriplePanel,
    DoubleSlideLocker,
    EndGoalSink,
    Fabricator,
    FoamGen,
    FridgeZone,
    HabPanel1,
    HabPanel2,
    HabPanel3,
    HabPanel4,
    HabPanel5,
    HabPanel6,
    HabPanel7,
    HabPanel8,
    IntermediatePipeSphere,
    JunkObject,
    Keysmith,
    LifeSupport,
    Locker,
    Loom,
    LootablePanel,
    MaintLock,
    MonitorDome,
    NanitePress,
    OverheadLocker,
    OxyRack,
    PanelCover2x1,
    PanelCover2x2,
    PanelCover2x3,
    PipePassThrough,
    PipePuzzle,
    PlaceableLamp,
    Platform,
    PulseCoil,
    PumpCapBox,
    Recycler,
    Reducer,
    Refinery,
    RefreshableBox,
    RefreshableTank,
    RemovableVentGrill,
    Replicator,
    ResearchNode,
    SecretCompartment,
    SocketStation,
    SourceFlux,
    SourceMatter,
    SourceMulti,
    SourceMultiOperations,
    SourceSingle,
    SourceSmall,
    SourceSpark,
    Splicer,
    StackableCrate,
    Sublimator,
    SubstrateMaker,
    TankDrainer,
    TeleportPad,
    ToolRack,
    UnpackerBooster,
    UnpackerOutlet,
    UnpackerPlatform,
    VendingMachine,
    Workshop,
    /// <summary>
    /// WorkshopDouble is the last id with a prototype. New props with a prefab go above the
    /// data-key block, because PropPrototypes checks only the ids before it.
    /// </summary>
    WorkshopDouble,

    // Data keys only (no prototype); PropPrototypes checks every id before the first of them:
    AreaFluidSourceFixFoamLarge,
    /// <summary>
    /// The data keys continue the same numbering: SparkRelay ends up as 147, which leaves room in
    /// the byte up to 255.
    /// </summary>
    AreaFluidSourceGlimmer,
    AreaFluidSourceSludge,
    AreaFluidSourceSocketStation,
    AutoclavePanel,
    CanisterRecycler,
    CauldronComplex,
    ClosedCircuit,
    CollectableEdgeWasherTank,
    CollectableVoreBrain,
    CollectableWorkshopBench,
    CollectableWorkshopCabinet,
    CollectableXenobiologySmall,
    CollectableXenobiologyUnknown,
    CriticalDataPanel,
    FabricationFortuneCircuits,
    FabricationSocketConsole,
    FabricatorModuleCircuits,
    FridgeCryo,
    GoalSink,
    Lever,
    PowerConduit,
    PressurePlate,
    RepairPlatformConsole,
    RepairPlatformUpgradeBay,
    SparkRelay,
}

/// <summary>
/// The names Constants uses for props that have a prototype under another name. Not enum members: an enum name for an
/// existing value would make ToString ambiguous, and ToString gives the PropPrefabs path.
/// </summary>
public static class PropPrototypeIdAliases
{
    /// <summary>
    /// The extension block lets an alias be written like an enum member, as
    /// PropPrototypeId.LockerFull. Each alias returns an existing value, so it compares equal to
    /// its target. Several aliases can share one target, as LockerFull and MachineKit both give
    /// Keysmith.
    /// </summary>
    extension(PropPrototypeId)
    {
        // slot crafters, in setupProp's order
        public static PropPrototypeId ExpansionTerminal => PropPrototypeId.Fabricator;
        public static PropPrototypeId LockerFull => PropPrototypeId.Keysmith;
        public static PropPrototypeId FridgeMedium => PropPrototypeId.SocketStation;
        public static PropPrototypeId FridgeLarge => PropPrototypeId.Recycler;
        public static PropPrototypeId ChamberComplex => PropPrototypeId.Compressor;
        // research unlocks, by the research's text
        public static PropPrototypeId MachineKit => PropPrototypeId.Keysmith;
        public static PropPrototypeId DecayRing => PropPrototypeId.Replicator;
        public static PropPrototypeId LightUnit => PropPrototypeId.PlaceableLamp;
        public static PropPrototypeId NanitePump => PropPrototypeId.NanitePress;
        // area fluid sockets
        public static PropPrototypeId AetherTap => PropPrototypeId.AreaFluidSocketAether;
        public static PropPrototypeId SparkTap => PropPrototypeId.AreaFluidSocketSpark;
        public static PropPrototypeId FixFoamTap => PropPrototypeId.AreaFluidSocketFixFoamSmall;
        // unpacker machines
        public static PropPrototypeId OutletPipe => PropPrototypeId.UnpackerOutlet;
        public static PropPrototypeId BoosterPipe => PropPrototypeId.UnpackerBooster;
        // multi-part props, by their parts
        public static PropPrototypeId CrateRecycler => PropPrototypeId.CollectableCanisterCrate;
        public static PropPrototypeId OrbLoader => PropPrototypeId.CollectableOrbReactor;
        public static PropPrototypeId BigVat => PropPrototypeId.CollectableObtainiumTank;
        public static PropPrototypeId MorselContainer => PropPrototypeId.CollectableLocker;
        public static PropPrototypeId SuitRepairStation => PropPrototypeId.CollectableDrone;
        // the hab panels, by the parts their code reads (the terminal, the panel, the cell the upgrade replaces)
        public static PropPrototypeId PipeIntake => PropPrototypeId.HabPanel2;
        public static PropPrototypeId FilingComputer => PropPrototypeId.HabPanel4;
        public static PropPrototypeId FridgeKnob => PropPrototypeId.HabPanel5;
        public static PropPrototypeId FridgeDifferential => PropPrototypeId.HabPanel7;
    }
}
