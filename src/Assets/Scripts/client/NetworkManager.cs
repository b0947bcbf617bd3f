using System;
using System.Diagnostics;

/// The system through which the game talks to other instances of the game: SingleplayerNetworkManager, Server or Client.
/// update() runs once per fixed tick and applies the queued input actions to the world.
public abstract class NetworkManager : IDisposable
{
    /// Counters for the handles this player allocates; InputActionManager.apply stamps local actions with them and writes them back.
    public AllocatorContextData allocatorContextData;

    /// Our index among the players (0 for single player and the host); the allocator's player index.
    public int playerIndex
    {
        get => allocatorContextData.playerIndex;
        set => allocatorContextData.playerIndex = value;
    }

    static readonly Stopwatch stopwatch = Stopwatch.StartNew();

    public abstract void update(World world, InputActionManager inputActionManager);

    public abstract void Dispose();

    /// Stores a player's data in world.data.players: in its own slot if it has one, else in the first free slot.
    protected void updatePlayerData(World world, PlayerData playerData)
    {
        var index = world.data.players.indexOf(playerData.id);
        if (index == -1)
        {
            index = world.data.players.indexOf(NetUid.Empty);
        }

        if (index == -1)
        {
            return;
        }

        world.data.players.set(index, playerData);
    }

    /// After a world was loaded (or at the first tick), the world may hold handles of ours with generations at or above
    /// our counters: move the counters past them so that no generation is handed out twice.
    protected void loadAllocatorStateIfNeeded(World world)
    {
        var built = SystemSync.buildAllocatorContext(world, playerIndex).data;
        allocatorContextData.nextPropId = Math.Max(allocatorContextData.nextPropId, built.nextPropId);
        allocatorContextData.nextNodeId = Math.Max(allocatorContextData.nextNodeId, built.nextNodeId);
        allocatorContextData.nextConnectionPointId =
            Math.Max(allocatorContextData.nextConnectionPointId, built.nextConnectionPointId);
    }

    protected long getTimeMs()
    {
        return stopwatch.ElapsedMilliseconds;
    }
}
