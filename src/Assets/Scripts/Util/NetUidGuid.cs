using System;

/// <summary>
/// NetUid as a Guid: construction from one, equality, and a ToString that <c>new NetUid(string)</c> parses back.
/// </summary>
public unsafe partial struct NetUid
{
    public NetUid(Guid guid)
    {
        // Bytes are kept in Guid.ToByteArray order, which new Guid(byte[]) reads back, so toGuid
        // returns the same Guid.
        byte[] bytes = guid.ToByteArray();
        for (int i = 0; i < 16; i++)
            data[i] = bytes[i];
    }

    public Guid toGuid()
    {
        byte[] bytes = new byte[16];
        for (int i = 0; i < 16; i++)
            bytes[i] = data[i];
        return new Guid(bytes);
    }

    public bool Equals(NetUid other)
    {
        for (int i = 0; i < 16; i++)
            if (data[i] != other.data[i])
                return false;
        return true;
    }

    public override bool Equals(object obj)
    {
        return obj is NetUid other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Hashing through the Guid keeps equal ids hashing alike, matching Equals.
        return toGuid().GetHashCode();
    }

    public override string ToString()
    {
        return toGuid().ToString();
    }
}
