/// <summary>
/// Assertion helpers that throw System.Exception when the condition is false, ReleaseAssert and
/// DebugAssert alike, plus an in-place Fisher–Yates shuffle.
/// </summary>
public class SUtil
{
    public static void ReleaseAssert(bool val, string message = "")
    {
        if (!val)
        {
            throw new System.Exception("assertion failed" + (message.Length == 0 ? "" : (": " + message)));
        }
    }

    public static void ReleaseAssertEqual(int expected, int actual)
    {
        if (expected != actual)
        {
            throw new System.Exception("assertion failed, expected: " + expected + ", actual: " + actual);
        }
    }

    public static void DebugAssert(bool val, string message = "")
    {
        if (!val)
        {
            throw new System.Exception("assertion failed" + (message.Length == 0 ? "" : (": " + message)));
        }
    }

    /// <summary>
    /// Walks i down from Count to 2, swapping item i-1 with a random index below i; lists of zero
    /// or one item are left unchanged.
    /// </summary>
    public static void shuffle<T>(System.Collections.Generic.IList<T> list, System.Random random)
    {
        for (int i = list.Count; i > 1; i--)
        {
            int index = random.Next(i);
            T value = list[index];
            list[index] = list[i - 1];
            list[i - 1] = value;
        }
    }
}
