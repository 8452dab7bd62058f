using UnityEngine;

public static class RandomX
{
    /// <summary>
    /// Picks from [min, max) while skipping except. With min 0, max 4 and except 2, the pick is
    /// from 0..2 and 2 maps to 3, so every other value stays equally likely.
    /// </summary>
    public static int RandomExcept(int min, int max, int except = -1)
    {
        // An except outside the range, including the default -1, falls back to a plain range pick.
        if (except < min || except >= max)
            return Random.Range(min, max);

        // With max equal to min + 1 and except inside the range, the range is empty, so this
        // yields min, which is the excluded value, and it is not shifted past max.
        int result = Random.Range(min, max - 1);

        if (result >= except && result < max - 1)
            result++;

        return result;
    }
}
