// Stand-in for UnityEngine.EventSystems.BaseInputModule: a plain stand-in, not Unity's code.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// GetBaseEventData returns a new object on each call here, while Unity reuses and resets one.
    /// </summary>
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();

        protected virtual BaseEventData GetBaseEventData() => new BaseEventData(eventSystem);

        protected static MoveDirection DetermineMoveDirection(float x, float y)
        {
            if (new Vector2(x, y).sqrMagnitude < 0.36f)
            {
                return MoveDirection.None;
            }
            if (Mathf.Abs(x) > Mathf.Abs(y))
            {
                return x > 0f ? MoveDirection.Right : MoveDirection.Left;
            }
            return y > 0f ? MoveDirection.Up : MoveDirection.Down;
        }
    }
}
