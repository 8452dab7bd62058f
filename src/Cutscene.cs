/*
 * Awaitable delay in seconds, truncated to whole milliseconds, that follows Time.timeScale.
 */
using Cysharp.Threading.Tasks;

public static class Cutscene
{
    public static UniTask Wait(float seconds)
    {
        return UniTask.Delay((int)(seconds * 1000f), ignoreTimeScale: false);
    }
}
