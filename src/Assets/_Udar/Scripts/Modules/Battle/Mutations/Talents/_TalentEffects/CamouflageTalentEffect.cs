/*
 * When the owner is placed, adds camouflageToken to it using AddToken's default settings.
 */
using System.Threading.Tasks;

public class CamouflageTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject camouflageToken;


    protected override async Task OnThisCreaturePlayed()
    {
        await EffectsAPI.AddToken(TalentOwner, camouflageToken);
    }
}
