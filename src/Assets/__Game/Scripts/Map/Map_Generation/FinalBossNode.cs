// The map's last node, where every path ends: the final boss
public class FinalBossNode : AbstractMapNode
{
}
