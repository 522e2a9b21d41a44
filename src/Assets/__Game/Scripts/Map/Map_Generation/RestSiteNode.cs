// A node of the map where the creatures rest
public class RestSiteNode : AbstractMapNode
{
    public RestSiteNode()
    {
        icon = ConstantsManager.BattleConfig.restSiteMapIcon;
    }
}
