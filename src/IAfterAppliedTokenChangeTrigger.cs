/*
 * Async hook run after a token change is applied, given its TokenContext.
 */
using System.Threading.Tasks;

public interface IAfterAppliedTokenChangeTrigger
{
    Task OnAfterAppliedTokenChange(TokenContext tokenContext);
}
