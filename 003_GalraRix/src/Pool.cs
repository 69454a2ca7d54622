/*
 * Keeps a generic free list. GetFreeItem hands back a queued free item or builds one with the
 * supplied factory, recording every built item in Items, and FlagFreeItem returns an item to the
 * queue.
 */
using System;
using System.Collections.Generic;

namespace GalraRix
{
    internal class Pool<T>
    {
        private readonly Func<T> _createNew;
        private readonly List<T> _items = new List<T>();
        private readonly Queue<T> _pool = new Queue<T>();

        public Pool(Func<T> createNew)
        {
            _createNew = createNew;
        }

        public void FlagFreeItem(T msg)
        {
#pragma warning disable 252,253
            // Null is ignored and an item already queued is not queued twice, so one item cannot
            // be handed out to two callers.
            if (msg == null || _pool.Contains(msg))
                return;
#pragma warning restore 252,253
            _pool.Enqueue(msg);
        }

        public T GetFreeItem()
        {
            if (_pool.Count == 0)
            {
                var newmsg = _createNew();
                _items.Add(newmsg);
                return newmsg;
            }
            return _pool.Dequeue();
        }

        public List<T> Items
        {
            get { return _items; }
        }

        public void Clear()
        {
            _items.Clear();
            _pool.Clear();
        }
    }
}
