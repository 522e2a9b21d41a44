// Stand-in for UnityEngine.Behaviour: a plain stand-in, not Unity's code.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool EnabledFlag = true;

        public bool enabled
        {
            get => EnabledFlag;
            set
            {
                if (EnabledFlag != value)
                {
                    EnabledFlag = value;
                    (this as MonoBehaviour)?.Refresh();
                }
            }
        }

        public bool isActiveAndEnabled => EnabledFlag && gameObject != null && gameObject.activeInHierarchy;
    }
}
