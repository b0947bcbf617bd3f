/*
 * An ordered run of connection points with its pipe type and a closed-loop flag, usable as a set
 * or dictionary key through its point sequence.
 */
using System;
using System.Collections.Generic;

public struct PipeLine : IEquatable<PipeLine>
{
    public List<ConnectionPointHandle> points;
    public PipeType pipeType;
    public bool isClosedLoop;

    public PipeLine(List<ConnectionPointHandle> points, PipeType pipeType)
    {
        this.points = points;
        this.pipeType = pipeType;
        isClosedLoop = false;
    }

    /// <summary>
    /// Ignores pipeType and isClosedLoop; the same points in reverse order are unequal.
    /// </summary>
    public bool Equals(PipeLine other)
    {
        if (points.Count != other.points.Count) return false;
        for (int i = 0; i < points.Count; i++)
        {
            if (!points[i].Equals(other.points[i])) return false;
        }
        return true;
    }

    public override int GetHashCode()
    {
        // Order-sensitive: starts at 19, then multiplies by 31 and adds each point's hash.
        int hash = 19;
        foreach (var p in points)
        {
            hash = hash * 31 + p.GetHashCode();
        }
        return hash;
    }

    public override bool Equals(object obj)
    {
        return obj is PipeLine p && Equals(p);
    }

    public static bool operator ==(PipeLine left, PipeLine right) => left.Equals(right);
    public static bool operator !=(PipeLine left, PipeLine right) => !left.Equals(right);
}
