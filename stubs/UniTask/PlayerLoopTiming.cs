// Stand-in for Cysharp.Threading.Tasks.PlayerLoopTiming (UniTask plug-in): the one timing the
// stand-in has, after Update on the frame loop.
namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update = 8,
    }
}
