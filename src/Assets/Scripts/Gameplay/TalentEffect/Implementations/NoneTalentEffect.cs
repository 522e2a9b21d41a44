/// <summary>
/// Talent effect with no behaviour; all base hooks are left as they are.
/// </summary>
public class NoneTalentEffect : AbstractTalentEffect
{
}
