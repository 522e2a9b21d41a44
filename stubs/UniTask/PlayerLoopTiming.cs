// Stand-in for UniTask's PlayerLoopTiming (Cysharp.Threading.Tasks): a plain stand-in, not the vendor's code.
// Every timing resolves on the stand-in frame loop's tick.
namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update = 8,
        TimeUpdate = 14
    }
}
