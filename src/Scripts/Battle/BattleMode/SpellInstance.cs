// Named by BattleChoiceMenuManager's `using static`; the menu uses none of its members
public class SpellInstance
{
}
