/*
 * Async hook run when a tame happens, given its TameContext.
 */
using System.Threading.Tasks;

public interface ITameTrigger
{
    Task OnTameTrigger(TameContext tameContext);
}
