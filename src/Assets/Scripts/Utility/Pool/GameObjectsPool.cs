/*
 * Reuses instances of one prefab instead of creating and destroying them. Idle instances sit
 * inactive on a stack. Instances handed out by Get are linked in a doubly linked list whose head,
 * _inUseRef, is always the newest. Each instance carries a hidden Storable component that knows
 * its pool and caches the object's IPoolableGameObject components. Get calls Init on those
 * components and activates the object. Storable.Store routes back to the private Store method,
 * which deactivates the object, calls Deinit, unlinks it and pushes it onto the stack. StoreAll
 * and DestroyAll empty the whole in-use list in one pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Utility
{
    public class GameObjectsPool
    {
        private readonly GameObject _prefab;
        private readonly Transform _parent;
        /// <summary>
        /// Counts created instances and replaces "Clone" in their names, so the first copy of a
        /// prefab named Tile becomes "Tile(0)" instead of Unity's "Tile(Clone)".
        /// </summary>
        private int _idCounter;

        /// <summary>
        /// Last in, first out: the most recently returned instance is the next one Get hands out.
        /// </summary>
        private readonly Stack<Storable> _storedInstances;

        /// <summary>
        /// Head of the in-use list, or null when nothing is in use; new entries are linked in front
        /// of it.
        /// </summary>
        private Storable _inUseRef;
        private int _inUseCounter;

        public GameObjectsPool(GameObject prefab, Transform parent, int initialNumber = 0)
        {
            _storedInstances = new Stack<Storable>();

            _prefab = prefab.gameObject;
            _parent = parent;

            // Prebuilds initialNumber inactive instances, so the first Get calls do not need to
            // instantiate.
            for (var i = 0; i < initialNumber; i++)
            {
                var inst = UnityEngine.Object.Instantiate(_prefab);
                inst.transform.SetParent(_parent);
                inst.name = inst.name.Replace("Clone", _idCounter.ToString());
                inst.SetActive(false);

                var storable = inst.AddComponent<Storable>();
                storable.hideFlags = HideFlags.HideInInspector;

                storable.Pool = this;
                // The IPoolableGameObject lookup happens once, at creation; components added to
                // the object later are not seen unless this is called again.
                storable.UpdatePoolableGameObjectInterfaces();

                _storedInstances.Push(storable);
                _idCounter++;
            }
        }

        public int StoredInstancesCount
        {
            get
            {
                return _storedInstances.Count;
            }
        }

        public int UsedInstancesCount
        {
            get
            {
                return _inUseCounter;
            }
        }

        public IEnumerable<GameObject> StoredElements
        {
            get
            {
                // Wraps the live stack rather than a copy, so changing the pool while this is
                // enumerated breaks the Stack enumerator.
                return new StackToGameObjectEnumerable(_storedInstances);
            }
        }

        public IEnumerable<GameObject> InUseElements
        {
            get
            {
                // The enumerable captures the head at the moment of this call and then follows
                // Next links.
                return new ScorableChainToGameObjectEnumerable(_inUseRef);
            }
        }

        public GameObject Get()
        {
            GameObject returnObject;
            Storable returnStorable;

            if (_storedInstances.Count > 0)
            {
                returnStorable = _storedInstances.Pop();
                returnObject = returnStorable.gameObject;
            }
            else
            {
                returnObject = UnityEngine.Object.Instantiate(_prefab);
                returnObject.transform.SetParent(_parent);
                returnObject.name = returnObject.name.Replace("Clone", _idCounter.ToString());

                returnStorable = returnObject.AddComponent<Storable>();
                returnStorable.hideFlags = HideFlags.HideInInspector;

                returnStorable.Pool = this;
                returnStorable.UpdatePoolableGameObjectInterfaces();
                _idCounter++;
            }

            // The returned instance becomes the new head; the old head's Previous points back to
            // it.
            if (_inUseRef == null)
            {
                _inUseRef = returnStorable;
            }
            else
            {
                returnStorable.Next = _inUseRef;
                _inUseRef.Previous = returnStorable;
                _inUseRef = returnStorable;
            }

            _inUseCounter++;

            // Init runs before SetActive(true), so the poolable components are set up before the
            // object becomes active.
            for (var index = 0; index < returnStorable.PoolableGameObjects.Length; index++)
                returnStorable.PoolableGameObjects[index].Init(returnStorable);

            returnObject.SetActive(true);
            return returnObject;
        }

        /// <summary>
        /// Walks the list from the head, deactivating and deinitialising each object and pushing it
        /// onto the stack. Objects keep their current parent here, while Store moves them back
        /// under _parent.
        /// </summary>
        public void StoreAll()
        {
            while (_inUseRef != null)
            {
                _inUseRef.gameObject.SetActive(false);

                for (var index = 0; index < _inUseRef.PoolableGameObjects.Length; index++)
                    _inUseRef.PoolableGameObjects[index].Deinit();

                _storedInstances.Push(_inUseRef);

                // The object is pushed before the head advances, and the loop ends with _inUseRef
                // null.
                _inUseRef = _inUseRef.Next;
            }

            _inUseCounter = 0;
        }

        public void DestroyAll()
        {
            while (_inUseRef != null)
            {
                // Next is read before Destroy so the walk can continue past the object being
                // removed.
                var gameObject = _inUseRef.gameObject;
                _inUseRef = _inUseRef.Next;
                UnityEngine.Object.Destroy(gameObject);
            }

            _inUseCounter = 0;
            Exception exception = null;
            var errorNumber = 0;
            // Failures on stored objects are counted rather than stopping the loop; only the last
            // exception and the count are logged.
            foreach (var s in _storedInstances)
            {
                try
                {
                    UnityEngine.Object.Destroy(s.gameObject);
                }
                catch (Exception e)
                {
                    exception = e;
                    errorNumber++;
                }
            }
            _storedInstances.Clear();

            if (errorNumber > 0)
                Debug.LogError("name: " + _prefab.name + "\n" + exception + "\nnumber: " + errorNumber);
            _inUseRef = null;
        }

        /// <summary>
        /// Requires the Storable to be in the in-use list; a non-head entry always has a non-null
        /// Previous.
        /// </summary>
        private void Store(Storable storable)
        {
            storable.gameObject.SetActive(false);

            for (int i = 0; i < storable.PoolableGameObjects.Length; i++)
                storable.PoolableGameObjects[i].Deinit();

            storable.transform.SetParent(_parent);

            // Removing the head moves the head to the next entry and clears that entry's back
            // link.
            if (storable == _inUseRef)
            {
                _inUseRef = _inUseRef.Next;
                if (_inUseRef != null)
                    _inUseRef.Previous = null;
            }
            else
            {
                // For a list A, B, C, storing B sets A.Next to C and C.Previous to A.
                storable.Previous.Next = storable.Next;
                if (storable.Next != null)
                    storable.Next.Previous = storable.Previous;
            }

            _inUseCounter--;
            _storedInstances.Push(storable);
        }

        /// <summary>
        /// Hidden per-instance component that links instances into the in-use list and lets an
        /// object return itself to its pool through IStorable.
        /// </summary>
        private class Storable : MonoBehaviour, IStorable
        {
            [HideInInspector]
            public GameObjectsPool Pool;

            [HideInInspector]
            public Storable Next;

            [HideInInspector]
            public Storable Previous;

            [HideInInspector]
            public IPoolableGameObject[] PoolableGameObjects;

            /// <summary>
            /// Gathers every IPoolableGameObject on the same GameObject, which Get and Store then
            /// call in array order.
            /// </summary>
            public void UpdatePoolableGameObjectInterfaces()
            {
                PoolableGameObjects = gameObject.GetComponents<IPoolableGameObject>();
            }

            public void Store()
            {
                Pool.Store(this);
            }
        }

        private class ScorableChainToGameObjectEnumerable : IEnumerable<GameObject>
        {
            private readonly Storable _storable;

            public ScorableChainToGameObjectEnumerable(Storable storable)
            {
                _storable = storable;
            }

            public IEnumerator<GameObject> GetEnumerator()
            {
                return new ScorableChainToGameObjectEnumerator(_storable);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class ScorableChainToGameObjectEnumerator : IEnumerator<GameObject>
        {
            private Storable _storable;
            private Storable _current;

            public ScorableChainToGameObjectEnumerator(Storable storable)
            {
                _storable = storable;
            }

            public bool MoveNext()
            {
                // The first call yields the captured head, and later calls follow Next until null.
                _current = (_current == null) ? _storable : _current.Next;
                return _current != null;
            }

            public void Reset()
            {
                // With _current cleared, the next MoveNext starts again at the head.
                _current = null;
            }

            public GameObject Current
            {
                get
                {
                    // Reading Current before MoveNext or past the end hits a null _current; the
                    // NullReferenceException is logged and then rethrown.
                    GameObject result;
                    try
                    {
                        result = _current.gameObject;
                    }
                    catch (NullReferenceException exception)
                    {
                        Debug.LogError(exception);
                        throw;
                    }

                    return result;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            public void Dispose()
            {
                // Both references are cleared, so a disposed enumerator yields nothing further.
                _current = null;
                _storable = null;
            }
        }

        private class StackToGameObjectEnumerable : IEnumerable<GameObject>
        {
            private readonly Stack<Storable> _storables;

            public StackToGameObjectEnumerable(Stack<Storable> storable)
            {
                _storables = storable;
            }

            public IEnumerator<GameObject> GetEnumerator()
            {
                return new StackToGameObjectEnumerator(_storables.GetEnumerator());
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class StackToGameObjectEnumerator : IEnumerator<GameObject>
        {
            private readonly IEnumerator<Storable> _storablesEnumerator;

            public StackToGameObjectEnumerator(IEnumerator<Storable> storablesEnumerator)
            {
                _storablesEnumerator = storablesEnumerator;
            }

            public bool MoveNext()
            {
                return _storablesEnumerator.MoveNext();
            }

            public void Reset()
            {
                _storablesEnumerator.Reset();
            }

            public GameObject Current
            {
                get
                {
                    // Unity's overloaded == also treats a destroyed component as null, so a
                    // destroyed stored instance throws here.
                    if (_storablesEnumerator.Current == null)
                        throw new NullReferenceException();
                    return _storablesEnumerator.Current.gameObject;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            public void Dispose()
            {
                _storablesEnumerator.Dispose();
            }
        }
    }
}
