/*
 * Reads a replay file in the layout ReplayRecorder writes. readInitialWorld must come first: it
 * reads an int32 length, then that many bytes of saved world. Each update call then reads one
 * frame, made of a raw PlayerDataList, an int32 action count and that many 80-byte InputAction
 * records, and returns false once the file has no more data.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ReplayPlayer : IDisposable
{
    FileStream replayFile;

    public ReplayPlayer(string path)
    {
        replayFile = File.OpenRead(path);
    }

    byte[] tempBuffer = new byte[20 * 1024];

    /// <summary>
    /// One-element arrays give fixed storage that memcpy can copy the raw bytes into.
    /// </summary>
    public PlayerDataList[] playerDataList = new PlayerDataList[1];
    public InputAction[] action = new InputAction[1];

    public unsafe void readInitialWorld(World world)
    {
        SUtil.ReleaseAssert(read(4) == 4);
        int worldLen = BitConverter.ToInt32(tempBuffer, 0);
        tempBuffer = new byte[worldLen];
        SUtil.ReleaseAssert(read(worldLen) == worldLen);
        world.load(tempBuffer, false);
    }

    public unsafe bool update(World world, List<BoxStruct<InputAction>> inputActions)
    {
        int readLen = read(sizeof(PlayerDataList));
        if (readLen == 0)
        {
            return false;
        }
        SUtil.ReleaseAssert(readLen == sizeof(PlayerDataList));

        fixed (byte* pointerB = tempBuffer)
        {
            fixed (PlayerDataList* pointer = playerDataList)
            {
                NativeFuncs.memcpy((IntPtr)pointer, (IntPtr)pointerB, sizeof(PlayerDataList));
            }
        }
        for (int i = 0; i < PlayerDataList.COUNT; i++)
        {
            PlayerData pd = playerDataList[0].get(i);
            // Spectator entries in the recording are not written back, so the matching player
            // slots in the world keep their current data.
            if (pd.id != Constants.spectatorGuid)
            {
                world.data.players.set(i, pd);
            }
        }

        SUtil.ReleaseAssert(read(4) == 4);
        int actionCount = BitConverter.ToInt32(tempBuffer, 0);
        for (int i = 0; i < actionCount; i++)
        {
            SUtil.ReleaseAssert(read(80) == 80);

            fixed (byte* pointerB = tempBuffer)
            {
                fixed (InputAction* pointer = action)
                {
                    NativeFuncs.memcpy((IntPtr)pointer, (IntPtr)pointerB, 80);
                }
            }
            inputActions.Add(new BoxStruct<InputAction>(action[0]));
        }

        return true;
    }

    /// <summary>
    /// Grows tempBuffer when it is too small and returns the byte count that FileStream.Read
    /// reports, which is zero at the end of the file.
    /// </summary>
    private int read(int count)
    {
        if (tempBuffer.Length < count)
        {
            tempBuffer = new byte[count];
        }
        return replayFile.Read(tempBuffer, 0, count);
    }

    public void Dispose()
    {
        replayFile.Dispose();
    }
}
