/*
 * Turns a position plus an optional salt into repeatable pseudo-random values. The coordinates'
 * float bits are hashed into a seed, and PCG-style steps then advance it, so equal inputs always
 * give equal outputs.
 */
using System;
using System.Runtime.CompilerServices;

public static class StableRandom
{
    public static int[] GetStableRandom(Vec3f position, int length, uint salt = 0)
    {
        uint hash = HashPosition(position, salt);

        int[] randoms = new int[length];
        for (int i = 0; i < length; i++)
        {
            // Each value falls in 0..100 inclusive.
            randoms[i] = (int)(PCGNext(ref hash) % 101);
        }
        return randoms;
    }

    public static int GetStableRange(Vec3f position, int min, int max, bool inclusive = true, uint salt = 0)
    {
        uint hash = HashPosition(position, salt);

        // e.g. min 2 and max 5 give range 4 and results 2..5 when inclusive, or range 3 and
        // results 2..4 when not. When min equals max and inclusive is false, the range is 0 and
        // the modulo throws DivideByZeroException.
        uint range = (uint)(max - min + (inclusive ? 1 : 0));

        uint randomValue = PCGNext(ref hash) % range;
        return (int)(min + randomValue);
    }

    // FNV-1a over the bytes of the three coordinates, then the salt mixed in with one more FNV step.
    private static uint HashPosition(Vec3f position, uint salt)
    {
        uint hash = 2166136261u;
        const uint prime = 16777619u;

        hash = FNVMixFloat(hash, position.x, prime);
        hash = FNVMixFloat(hash, position.y, prime);
        hash = FNVMixFloat(hash, position.z, prime);

        hash ^= salt;
        hash *= prime;

        return hash;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint FNVMixFloat(uint hash, float value, uint prime)
    {
        // Mixes the raw IEEE bits in one byte at a time, low byte first.
        uint bits = (uint)BitConverter.SingleToInt32Bits(value);
        hash ^= bits & 0xFF;
        hash *= prime;
        hash ^= (bits >> 8) & 0xFF;
        hash *= prime;
        hash ^= (bits >> 16) & 0xFF;
        hash *= prime;
        hash ^= (bits >> 24) & 0xFF;
        hash *= prime;

        return hash;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint PCGNext(ref uint state)
    {
        uint prev = state;
        state = prev * 747796405u + 2891336453u;

        // The output is derived from the state before the step, as in PCG.
        uint rot = (prev >> ((int)(prev >> 28) + 4)) ^ prev;
        uint output = rot * 277803737u;

        return (output >> 22) ^ output;
    }
}
