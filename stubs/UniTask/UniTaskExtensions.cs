// Stand-in for UniTask's extension methods (Cysharp.Threading.Tasks): a plain stand-in, not the vendor's code.
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true)
        {
            return new UniTask(task);
        }
    }
}
