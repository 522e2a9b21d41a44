// Stand-in for UnityEngine.MonoBehaviour: a plain stand-in, not Unity's code.
// Messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) are found by reflection
// and called by the frame loop (PlayerLoop.RunFrame); coroutines and Invoke run there too.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> All = new List<MonoBehaviour>();
        private static readonly List<(MonoBehaviour owner, string method, double time, float repeat)> invokes =
            new List<(MonoBehaviour, string, double, float)>();
        private bool awoken;
        private bool started;
        private bool enabledState;

        internal void Refresh()
        {
            if (destroyed || gameObject == null)
            {
                return;
            }
            if (!awoken && gameObject.activeInHierarchy)
            {
                awoken = true;
                Messages.Send(this, "Awake");
            }
            bool active = !destroyed && gameObject.activeInHierarchy;
            if (!active)
            {
                StopAllCoroutines();
            }
            bool wanted = awoken && active && EnabledFlag;
            if (wanted != enabledState)
            {
                enabledState = wanted;
                Messages.Send(this, wanted ? "OnEnable" : "OnDisable");
            }
        }

        internal void Disable()
        {
            StopAllCoroutines();
            if (enabledState)
            {
                enabledState = false;
                Messages.Send(this, "OnDisable");
            }
        }

        internal void SendDestroy()
        {
            invokes.RemoveAll(i => i.owner == this);
            if (awoken)
            {
                Messages.Send(this, "OnDestroy");
            }
        }

        internal override void DestroyObject()
        {
            Disable();
            SendDestroy();
            base.DestroyObject();
        }

        internal static void RunStarts()
        {
            foreach (MonoBehaviour b in All.ToArray())
            {
                if (!b.destroyed && b.enabledState && !b.started)
                {
                    b.started = true;
                    Messages.Send(b, "Start");
                }
            }
        }

        internal static void RunMessage(string message)
        {
            foreach (MonoBehaviour b in All.ToArray())
            {
                if (!b.destroyed && b.enabledState && b.started)
                {
                    Messages.Send(b, message);
                }
            }
        }

        internal static void RunInvokes()
        {
            foreach (var call in invokes.Where(i => i.time <= Time.ScaledNow).OrderBy(i => i.time).ToList())
            {
                int index = invokes.IndexOf(call);
                if (index < 0)
                {
                    continue;
                }
                invokes.RemoveAt(index);
                if (call.repeat > 0f)
                {
                    invokes.Add((call.owner, call.method, call.time + call.repeat, call.repeat));
                }
                Messages.Send(call.owner, call.method, true);
            }
        }

        internal static void Sweep() => All.RemoveAll(b => b.destroyed);

        public void Invoke(string methodName, float time) => invokes.Add((this, methodName, Time.ScaledNow + time, 0f));

        /// <summary>
        /// A repeatRate of zero or less gives a single call here, unlike Unity, which throws when
        /// the repeat rate is not above a small positive minimum.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
            => invokes.Add((this, methodName, Time.ScaledNow + time, repeatRate));

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine?.Owner == this)
            {
                routine.Stop();
            }
        }

        public void StopAllCoroutines() => Coroutine.StopAll(this);
    }
}
