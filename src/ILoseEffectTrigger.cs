/*
 * Async hook run when its holder loses this ability.
 */
using System.Threading.Tasks;

public interface ILoseEffectTrigger
{
    Task OnLoseThisAbility();
}
