/*
 * Writes a replay file in the layout ReplayPlayer reads. The constructor creates the replays
 * folder, opens a file named from the current local time and writes the saved world, prefixed by
 * its int32 length. Each update call then appends one frame of player data and input actions.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ReplayRecorder: IDisposable
{
    FileStream outputFile;

    public ReplayRecorder(World world)
    {
        Directory.CreateDirectory(Constants.replaysFolder);

        string fileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".bin";
        outputFile = File.OpenWrite(Path.Join(Constants.replaysFolder, fileName));

        byte[] worldData = world.save();
        outputFile.Write(BitConverter.GetBytes(worldData.Length));
        outputFile.Write(worldData);
    }

    PlayerDataList[] playerDataList = new PlayerDataList[1];
    /// <summary>
    /// Staging arrays reused across frames and grown whenever a frame needs more room.
    /// </summary>
    InputAction[] unboxed = new InputAction[256];
    byte[] buffer = new byte[20 * 1024];
    public unsafe void update(World world, List<BoxStruct<InputAction>> inputActions)
    {
        if (buffer.Length < sizeof(PlayerDataList))
        {
            buffer = new byte[sizeof(PlayerDataList)];
        }

        playerDataList[0] = world.data.players;
        fixed (PlayerDataList* pointer = playerDataList)
        {
            fixed (byte* pointerB = buffer)
            {
                NativeFuncs.memcpy((IntPtr)pointerB, (IntPtr)pointer, sizeof(PlayerDataList));
            }
        }
        outputFile.Write(buffer, 0, sizeof(PlayerDataList));

        // Frame layout: the raw PlayerDataList bytes, the int32 action count, then 80 bytes per
        // action. For 3 actions, that is 4 bytes of count followed by 240 bytes of actions.
        outputFile.Write(BitConverter.GetBytes(inputActions.Count));

        if (unboxed.Length < inputActions.Count)
        {
            unboxed = new InputAction[inputActions.Count];
        }
        if (buffer.Length < (inputActions.Count * 80))
        {
            buffer = new byte[inputActions.Count * 80];
        }
        for (int i = 0; i < inputActions.Count; i++)
        {
            unboxed[i] = inputActions[i].v;
        }
        fixed (InputAction* pointer = unboxed)
        {
            fixed (byte* pointerB = buffer)
            {
                NativeFuncs.memcpy((IntPtr)pointerB, (IntPtr)pointer, inputActions.Count * 80);
            }
        }
        outputFile.Write(buffer, 0, inputActions.Count * 80);
    }

    public void Dispose()
    {
        outputFile.Dispose();
    }
}
