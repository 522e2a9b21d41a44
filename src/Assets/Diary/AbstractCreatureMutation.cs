// Named by DiaryEventAPI's `using static`; the API uses none of its members (mutations are AbstractMutation)
public abstract class AbstractCreatureMutation
{
}
