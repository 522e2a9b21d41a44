// Stand-in for UnityEngine.EventSystems.UIBehaviour: a plain stand-in, not Unity's code.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
