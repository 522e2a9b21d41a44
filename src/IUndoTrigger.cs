/*
 * Async hooks run on undo and on redo.
 */
using System.Threading.Tasks;

public interface IUndoTrigger
{
    Task OnUndo();
    Task OnRedo();
}
