/// <summary>
/// Returns the regular attack on turn 0, and afterwards returns the ally-armoring move whenever the
/// owner can select it, falling back to the regular attack; either lookup may give null.
/// </summary>
public class OrphanColonyAIController : AbstractAIController
{
    public AttackScriptableObject regularAttackMove;
    public AttackScriptableObject armorAlliesMove;
    public override AttackInstance GetAttackToUse(System.Collections.Generic.List<AttackInstance> blacklistedMoves = null)
    {

        
        var regularAttack = this.GetOwnerMoveByAttackData(regularAttackMove);
        var armorAllies = this.GetOwnerMoveByAttackData(armorAlliesMove);

        if (this.CurrentTurn == 0)
        {
            return regularAttack;
        }
              
        if (armorAllies != null)
        {
            return armorAllies;
        }

        return regularAttack;
    }
}
