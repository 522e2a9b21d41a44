/*
 * Async hook run before a token change is applied, given its TokenContext.
 */
using System.Threading.Tasks;

public interface IBeforeAppliedTokenChangeTrigger
{
    Task OnBeforeAppliedTokenChange(TokenContext tokenContext);
}
