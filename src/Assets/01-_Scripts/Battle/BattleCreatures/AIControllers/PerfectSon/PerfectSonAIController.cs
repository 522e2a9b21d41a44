/// <summary>
/// While the owner has any ally it always uses wing slash and reports slot -1. Once alone it
/// prefers slot 1, uses hypnosis on turn 0, follows a wing slash with talent eraser, and otherwise
/// uses hypnosis. A move the owner cannot select comes back null.
/// </summary>
public class PerfectSonAIController : AbstractAIController
{
    public AttackScriptableObject wingSlashMove;
    public AttackScriptableObject hypnosisMove;
    public AttackScriptableObject talentEraserMove;
    public override AttackInstance GetAttackToUse(System.Collections.Generic.List<AttackInstance> blacklistedMoves = null)
    {

        var wingSlash = this.GetOwnerMoveByAttackData(wingSlashMove);
        var hypnosis = this.GetOwnerMoveByAttackData(hypnosisMove);
        var talentEraser = this.GetOwnerMoveByAttackData(talentEraserMove);


        if (this.EffectsAPI.GetCreatureAllies(this.Owner).Count > 0)
        {
            return wingSlash;
        }
        
        if (this.CurrentTurn == 0)
        {
            return hypnosis;
        }
              
        if (this.LastSelectedMove == wingSlash)
        {
            return talentEraser;
        }
        
        return hypnosis;
    }
    
    public override int GetPreferredSlot()
    {
        if (this.EffectsAPI.GetCreatureAllies(this.Owner).Count > 0)
        {
            return -1;
        }
        return 1;
    }
}
