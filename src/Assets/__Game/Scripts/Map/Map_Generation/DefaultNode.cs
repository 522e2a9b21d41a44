// A node of the map whose room type is not assigned yet
public class DefaultNode : AbstractMapNode
{
}
