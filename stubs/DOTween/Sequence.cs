// Stand-in for DOTween's Sequence (DG.Tweening): a plain stand-in, not the vendor's code.
// Nested tweens and callbacks sit on the sequence's timeline, kept in order of their start time.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            internal float time;
            internal Tween tween;
            internal TweenCallback callback;
            internal bool fired;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastTweenTime;

        internal Sequence()
        {
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(lastTweenTime, t);
        }

        /// <summary>
        /// No checks are made here; DOTween refuses a tween that is inactive or already nested.
        /// </summary>
        public Sequence Insert(float atPosition, Tween t)
        {
            t.parent = this;
            lastTweenTime = atPosition;
            Add(new Item { time = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            Add(new Item { time = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            return this;
        }

        private void Add(Item item)
        {
            int index = items.FindLastIndex(i => i.time <= item.time) + 1;
            items.Insert(index, item);
        }

        internal override void Apply(float p, bool callbacks)
        {
            float at = p * duration;
            foreach (Item item in items.ToArray())
            {
                if (item.tween != null)
                {
                    item.tween.Goto(at - item.time, callbacks);
                }
                else if (!item.fired && at >= item.time)
                {
                    item.fired = true;
                    if (callbacks)
                    {
                        item.callback?.Invoke();
                    }
                }
            }
        }

        internal override void KillTween(bool complete)
        {
            base.KillTween(complete);
            foreach (Item item in items)
            {
                item.tween?.KillTween(false);
            }
        }
    }
}
