/*
 * Defines fixed-size, sequential player records and fixed-slot lists of them, so they can be
 * copied as raw bytes. BasicPlayerData holds a player's id, position, rotation and crouch flag.
 * PlayerData adds a zero-padded UTF-8 name buffer, which setName fills and getName reads.
 * PlayerDataList and BasicPlayerDataList each keep COUNT records in an inline byte buffer and
 * reach them by reading that buffer as a pointer to the record type.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary> Where a player is: sent every tick. 44 bytes (asserted in PiperMain). </summary>
[StructLayout(LayoutKind.Sequential)]
public struct BasicPlayerData
{
    public NetUid id;
    public Vec3f position;
    public Vec3f rotation;
    public bool isCrouching;
}

/// <summary> A player's id, place and name (UTF-8, at most 63 bytes, zero-terminated). 108 bytes (asserted in PiperMain). </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct PlayerData
{
    public BasicPlayerData basicData;
    /// <summary>
    /// Has one byte more than the name limit, so a name of full length is still followed by a zero.
    /// </summary>
    private fixed byte _name[Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES + 1];

    public PlayerData(NetUid id, string name, FirstPersonController player)
    {
        basicData = new BasicPlayerData { id = id };
        // With a null player, position and rotation stay at zero and isCrouching stays false.
        if (player != null)
        {
            basicData.position = (Vec3f)player.transform.position;
            // Rotation comes from the camera's Euler angles, not from the body transform.
            basicData.rotation = (Vec3f)player.characterCamera.transform.eulerAngles;
            basicData.isCrouching = player.isCrouching;
        }
        setName(name);
    }

    public NetUid id { readonly get => basicData.id; set => basicData.id = value; }
    public Vec3f position { readonly get => basicData.position; set => basicData.position = value; }
    public Vec3f rotation { readonly get => basicData.rotation; set => basicData.rotation = value; }
    public bool isCrouching { readonly get => basicData.isCrouching; set => basicData.isCrouching = value; }

    public void setName(string name)
    {
        byte[] utf8 = Encoding.UTF8.GetBytes(name ?? "");
        // The loop below backs off while the first byte left out is a UTF-8 continuation byte
        // (10xxxxxx). For example, a two-byte character that straddles the limit is left out
        // whole.
        int length = Math.Min(utf8.Length, Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES);
        // don't cut a character in half
        while (length > 0 && length < utf8.Length && (utf8[length] & 0xC0) == 0x80)
            length--;
        // Writes every byte up to and including the terminator slot, which clears anything left
        // over from a longer earlier name.
        for (int i = 0; i <= Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES; i++)
            _name[i] = i < length ? utf8[i] : (byte)0;
    }

    public string getName()
    {
        fixed (byte* p = _name)
        {
            int length = 0;
            // Stops at the first zero or at the limit, so the reserved last byte is never read.
            while (length < Constants.MAX_PLAYER_NAME_LENGTH_UTF8_BYTES && p[length] != 0)
                length++;
            return Encoding.UTF8.GetString(p, length);
        }
    }
}

/// <summary> The players of a world, one slot each (an empty slot has id NetUid.Empty). Copied raw into replays. </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct PlayerDataList
{
    public const int COUNT = Constants.MAX_PLAYER_COUNT;
    /// <summary>
    /// Each slot is 108 bytes, the size of PlayerData, so indexing the buffer as PlayerData* lands
    /// on slot boundaries.
    /// </summary>
    private fixed byte _bytes[COUNT * 108];

    /// <summary>
    /// Returns a copy of the record. Changes to the copy have to be written back with set.
    /// </summary>
    public PlayerData get(int i)
    {
        SUtil.ReleaseAssert(i >= 0 && i < COUNT, "bad player index");
        fixed (byte* p = _bytes)
            return ((PlayerData*)p)[i];
    }

    public void set(int i, PlayerData data)
    {
        SUtil.ReleaseAssert(i >= 0 && i < COUNT, "bad player index");
        fixed (byte* p = _bytes)
            ((PlayerData*)p)[i] = data;
    }

    public int indexOf(NetUid id)
    {
        // Scans every slot and returns the first one whose id matches, or -1 if none does.
        for (int i = 0; i < COUNT; i++)
            if (get(i).id == id)
                return i;
        return -1;
    }
}

/// <summary> The players' places, one slot each: the per-tick network form of PlayerDataList. </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct BasicPlayerDataList
{
    public const int COUNT = Constants.MAX_PLAYER_COUNT;
    /// <summary>
    /// Each slot is 44 bytes, the size of BasicPlayerData.
    /// </summary>
    private fixed byte _bytes[COUNT * 44];

    public BasicPlayerData get(int i)
    {
        SUtil.ReleaseAssert(i >= 0 && i < COUNT, "bad player index");
        fixed (byte* p = _bytes)
            return ((BasicPlayerData*)p)[i];
    }

    public void set(int i, BasicPlayerData data)
    {
        SUtil.ReleaseAssert(i >= 0 && i < COUNT, "bad player index");
        fixed (byte* p = _bytes)
            ((BasicPlayerData*)p)[i] = data;
    }

    public int indexOf(NetUid id)
    {
        // Same linear scan as PlayerDataList.indexOf: the first matching slot, or -1.
        for (int i = 0; i < COUNT; i++)
            if (get(i).id == id)
                return i;
        return -1;
    }
}
