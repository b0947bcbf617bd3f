/*
 * Runs the local world with no network. Each update runs zero or more ticks. Each tick writes the
 * local player's data into the world, lets an active replay add its recorded actions, then
 * applies, records and clears the pending input actions before advancing the world.
 */
using UnityEngine;

public class SingleplayerNetworkManager : NetworkManager
{
    float updateAccumulatorTicks = 0;
    ReplayPlayer replayPlayer = null;
    // >1 = faster, <1 = slower, =1 = normal
    public float updateRate = 1f;

    public SingleplayerNetworkManager()
    {
        Debug.Log("starting singleplayer network manager");
    }

    public void startPlayingReplay(string path)
    {
        replayPlayer = new ReplayPlayer(path);
        replayPlayer.readInitialWorld(PiperMain.p.game.world);
    }

    public void stopPlayingReplay()
    {
        Debug.Log("stopping replay");
        replayPlayer.Dispose();
        replayPlayer = null;
    }

    public bool isPlayingReplay()
    {
        return replayPlayer != null;
    }


    public override void update(World world, InputActionManager inputActionManager)
    {

        // At updateRate 1 the accumulator is skipped and exactly one tick runs. Otherwise
        // fractional ticks carry over between calls. At 0.5 the first call reaches 0.5 and runs 0
        // ticks, and the next reaches 1.0 and runs 1. At 2.5 a call runs 2 ticks and keeps 0.5, so
        // the next reaches 3.0 and runs 3.
        int nTickUpdates = 1;
        if(updateRate != 1) {
            updateAccumulatorTicks += updateRate;
            nTickUpdates = (int)(System.Math.Floor(updateAccumulatorTicks));
            updateAccumulatorTicks -= nTickUpdates;
        }
        for (int i = 0; i < nTickUpdates; i++)
        {
            PlayerData ourPlayerData = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
            updatePlayerData(world, ourPlayerData);
            loadAllocatorStateIfNeeded(world);
            if (replayPlayer != null)
            {
                // The replay adds its actions to myInputActions before apply, so they are applied
                // and recorded like live input. A false result disposes the replay and clears
                // replayPlayer.
                bool keepPlaying = replayPlayer.update(world, inputActionManager.myInputActions);
                if (!keepPlaying)
                {
                    stopPlayingReplay();
                }
            }
            InputActionManager.apply(world, inputActionManager.myInputActions);
            if (PiperMain.p.game.replayRecorder != null)
            {
                PiperMain.p.game.replayRecorder.update(world, inputActionManager.myInputActions);
            }
            // Clearing here stops the next tick of this loop from applying the same actions again.
            inputActionManager.myInputActions.Clear();
            world.update();
        }
    }

    public override void Dispose()
    {
        // stopPlayingReplay dereferences replayPlayer, so it is only called while a replay exists.
        if (isPlayingReplay())
        {
            stopPlayingReplay();
        }
    }
}
