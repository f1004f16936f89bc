/*
 * Stores string-keyed values in a flat array of key/value slots and finds keys by linear scan with
 * a configurable StringComparison, which defaults to ordinal ignore-case. Removal nulls a slot's
 * key instead of shifting the slots. As a result, m_count tracks live entries while m_size marks
 * how many leading slots are in use, and InternalSet refills holes before appending and doubles
 * the array when it is full. Public mutators funnel into the Internal* routines and lock on
 * m_LockObj either always or only when LockModel is Write, depending on the member; reads scan
 * without locking. The key, value and pair enumerators and collections read the parent's fields
 * directly and skip null-key slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxleRio.Collections.Generic
{
    /// <summary>
    /// Struct-based analog of <see cref="Dictionary"/>.
    /// Supports case-insensitive key comparisons.
    /// </summary>
    /// <typeparam name="TValue">The type of dictionary values</typeparam>
    [Serializable]
    public sealed class NamedData<TValue> : IDictionary<string, TValue>
    {
        #region Serialization
        /// <summary>
        /// Number of leading slots in m_items that have held an entry and not been trimmed; lookups
        /// and enumeration only scan indices below it. Holes (null keys) may sit inside this range,
        /// so m_count &lt;= m_size &lt;= m_items.Length.
        /// </summary>
        private int m_size;
        /// <summary>
        /// The lock object is [NonSerialized], so it is recreated here after deserialization;
        /// without it the lock statements in the setter and the mutators would have no object to
        /// lock on.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_LockObj = new object();
        }
        #endregion

        #region Consts
        /// <summary>
        /// Computed once per closed generic type. For a value TValue, including Nullable&lt;T&gt;,
        /// a default or null value is stored as an ordinary entry; for a reference TValue,
        /// assigning null through the indexer removes the key.
        /// </summary>
        private static readonly bool TValueIsRefType = !typeof(TValue).IsValueType;
        #endregion

        #region Fields
        /// <summary>
        /// One slot of the backing array; a null Key marks the slot as empty, whether it was never
        /// used or was deleted.
        /// </summary>
        [Serializable]
        private struct Pair
        {
            public string Key;
            public TValue Value;

            public static readonly Pair Empty = new Pair();
        }

        private int m_count; // Excludes nulled (deleted) keys

        /// <summary>
        /// Backing slots, allocated lazily: the array stays null when the instance is built with
        /// capacity 0, until the first InternalSet allocates two slots.
        /// </summary>
        private Pair[] m_items;
        /// <summary>
        /// Only CollectionLockModel.Write is tested. With it, Add, AddRange, Remove and Clear take
        /// m_LockObj; with any other value they run unlocked.
        /// </summary>
        private CollectionLockModel lockModel;
        /// <summary>
        /// Used by every key comparison and fixed at construction, so stored keys are always
        /// matched under the same rule.
        /// </summary>
        private readonly StringComparison KeyComparison;

        /// <summary>
        /// Created on first access to Keys and then cached; after deserialization it is rebuilt
        /// lazily on the next access.
        /// </summary>
        [NonSerialized]
        private KeyCollection m_keys; // Provided readonly
        [NonSerialized]
        private ValueCollection m_values; // Provided readonly

        /// <summary>
        /// Shared lock for writers; the key and value collections also expose it as SyncRoot.
        /// </summary>
        [NonSerialized]
        private object m_LockObj = new object();

        #endregion

        #region Constructors/Destructor
        /// <summary>
        /// Defaults to OrdinalIgnoreCase, so "Name" and "NAME" address the same entry.
        /// </summary>
        public NamedData() : this(0, StringComparison.OrdinalIgnoreCase)
        { /* Nothing to do */ }
        public NamedData(StringComparison keyComparison) : this(0, keyComparison)
        { /* Nothing to do */ }
        public NamedData(int capacity) : this(capacity, StringComparison.OrdinalIgnoreCase)
        { /* Nothing to do */ }
        /// <summary>
        /// A capacity of zero or less leaves m_items null; the array is then created on the first
        /// add.
        /// </summary>
        public NamedData(int capacity, StringComparison keyComparison)
        {
            if (capacity > 0) m_items = new Pair[capacity];
            KeyComparison = keyComparison;
        }
        public NamedData(IDictionary<string, TValue> copyFrom, StringComparison keyComparison)
            : this(copyFrom.Count, copyFrom, keyComparison)
        { /* Nothing to do */ }
        /// <summary>
        /// copyFrom may be null here. The capacity is raised to copyFrom.Count so the copy fits
        /// without growing; if both are zero, nothing is allocated and nothing is copied.
        /// </summary>
        public NamedData(int capacity, IDictionary<string, TValue> copyFrom, StringComparison keyComparison)
        {
            KeyComparison = keyComparison;

            if (copyFrom != null && copyFrom.Count > capacity) capacity = copyFrom.Count;

            if (capacity > 0)
            {
                m_items = new Pair[capacity];
                // Entries go through InternalSet, so keys that collide under this instance's
                // comparison collapse into one entry holding the last value copied.
                if (copyFrom != null) InternalAddRange(copyFrom);
            }
        }
        #endregion

        #region IDictionary<TKey,TValue> Properties

        public CollectionLockModel LockModel
        {
            get { return lockModel; }
            set { lockModel = value; }
        }

        /// <summary>
        /// Gets the number of key/value pairs contained in the <see cref="NamedData{TValue}"/>.
        /// </summary>
        public int Count
        {
            get { return m_count; }
        }

        ICollection<string> IDictionary<string, TValue>.Keys
        {
            get { return this.Keys; }
        }
        ICollection<TValue> IDictionary<string, TValue>.Values
        {
            get { return this.Values; }
        }

        /// <summary>
        /// Returns the same cached KeyCollection each time. It is a live view over this instance's
        /// slots, not a snapshot.
        /// </summary>
        public KeyCollection Keys
        {
            get
            {
                if (m_keys == null) m_keys = new KeyCollection(this);
                return m_keys;
            }
        }
        public ValueCollection Values
        {
            get
            {
                if (m_values == null) m_values = new ValueCollection(this);
                return m_values;
            }
        }
        /// <summary>
        /// The getter returns default(TValue) for a null or missing key and on an empty instance,
        /// instead of throwing, so it cannot tell a missing key from a stored default; TryGetValue
        /// can.
        /// </summary>
        public TValue this[string name]
        {
            get
            {
                if (m_count <= 0 || name == null) return default(TValue);
                // Works on local copies of m_size and m_items and scans from the highest used slot
                // down. Empty slots never match, because Equals with a null string argument
                // returns false.
                int s = m_size;
                Pair[] items = m_items;
                for (int i = s - 1; i >= 0; i--)
                {
                    if (name.Equals(items[i].Key, KeyComparison)) return items[i].Value;
                }
                return default(TValue);
            }
            // Setting always takes the lock, whatever LockModel is, and adds or overwrites through
            // InternalSet. A null name is ignored.
            set
            {
                if (name == null) return;

                // For a reference TValue, assigning null deletes the entry: data["a"] = null
                // removes "a" and lowers Count by one.
                var removeKey = TValueIsRefType && value == null;

                lock (m_LockObj)
                {
                    if (removeKey) InternalRemove(name);
                    else InternalSet(name, value);
                }
            }
        }
        /// <summary>
        /// Positional access counts only live entries in slot order, so positions shift when
        /// earlier entries are removed.
        /// </summary>
        public KeyValuePair<string, TValue> this[int idx]
        {
            get
            {
                var count = m_count;
                var size = m_size;
                var items = m_items;

                if (idx < 0 || idx >= count)
                    throw new IndexOutOfRangeException();

                // When count equals size there are no holes, so the position is the slot index
                // directly.
                if (count == size) return new KeyValuePair<string, TValue>(items[idx].Key, items[idx].Value);

                // Otherwise the slots are walked while counting live ones. With slots [a, null,
                // c], size 3 and count 2, idx 1 skips the hole and returns c.
                var index = -1;

                for (var i = 0; i < size; i++)
                {
                    if (items[i].Key == null) continue;

                    index++;

                    if (index == idx) return new KeyValuePair<string, TValue>(items[i].Key, items[i].Value);
                }
                throw new IndexOutOfRangeException();
            }
        }
        #endregion

        #region IDictionary<TKey,TValue> Methods
        /// <summary>
        /// Unlike Dictionary.Add, this overwrites the value of an existing key instead of rejecting
        /// it, and it silently ignores a null key.
        /// </summary>
        public void Add(string key, TValue value)
        {
            if (lockModel == CollectionLockModel.Write)
            {
                lock (m_LockObj)
                {
                    InternalSet(key, value);
                }
            }
            else InternalSet(key, value);
        }
        /// <summary>
        /// The explicit interface version always locks, independent of LockModel.
        /// </summary>
        void ICollection<KeyValuePair<string, TValue>>.Add(KeyValuePair<string, TValue> item)
        {
            lock (m_LockObj)
            {
                InternalSet(item.Key, item.Value);
            }
        }
        /// <summary>
        /// When LockModel is Write, the lock covers the whole range, so other locked writers cannot
        /// interleave with it. A null collection makes InternalAddRange throw
        /// ArgumentNullException.
        /// </summary>
        public void AddRange(ICollection<KeyValuePair<string, TValue>> coll)
        {
            if (lockModel == CollectionLockModel.Write)
            {
                lock (m_LockObj)
                {
                    InternalAddRange(coll);
                }
            }
            else InternalAddRange(coll);
        }
        /// <summary>
        /// Linear scan under KeyComparison; no lock is taken.
        /// </summary>
        public bool ContainsKey(string name)
        {
            if (m_count <= 0 || name == null) return false;
            int s = m_size;
            Pair[] items = m_items;
            for (int i = s - 1; i >= 0; i--)
            {
                if (name.Equals(items[i].Key, KeyComparison)) return true;
            }
            return false;
        }
        /// <summary>
        /// Matches only when the key exists and its value equals item.Value under
        /// EqualityComparer&lt;TValue&gt;.Default.
        /// </summary>
        bool ICollection<KeyValuePair<string, TValue>>.Contains(KeyValuePair<string, TValue> item)
        {
            TValue value;
            return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }
        /// <summary>
        /// Returns false for a null name or a missing key. The removed slot becomes a hole that a
        /// later InternalSet can reuse.
        /// </summary>
        public bool Remove(string name)
        {
            if (name == null) return false;

            if (lockModel == CollectionLockModel.Write)
            {
                bool res;
                lock (m_LockObj)
                {
                    res = InternalRemove(name);
                }
                return res;
            }
            else return InternalRemove(name);
        }
        /// <summary>
        /// The Contains check and the removal run inside one lock, so no other locking writer can
        /// change the pair between the check and the removal.
        /// </summary>
        bool ICollection<KeyValuePair<string, TValue>>.Remove(KeyValuePair<string, TValue> item)
        {
            bool res;
            lock (m_LockObj)
            {
                res = ((ICollection<KeyValuePair<string, TValue>>)this).Contains(item) && InternalRemove(item.Key);
            }
            return res;
        }
        /// <summary>
        /// Removes all entries but keeps the current array, so the capacity is not released.
        /// </summary>
        public void Clear()
        {
            if (lockModel == CollectionLockModel.Write)
            {
                lock (m_LockObj)
                {
                    InternalClear();
                }
            }
            else InternalClear();
        }
        /// <summary>
        /// Uses the same downward scan as the indexer but reports whether the key was found, so a
        /// stored default value is distinguished from a missing key.
        /// </summary>
        public bool TryGetValue(string name, out TValue value)
        {
            if (m_count > 0 && name != null)
            {
                int s = m_size;
                Pair[] items = m_items;
                for (int i = s - 1; i >= 0; i--)
                {
                    if (name.Equals(items[i].Key, KeyComparison))
                    {
                        value = items[i].Value;
                        return true;
                    }
                }
            }
            value = default(TValue);
            return false;
        }
        #endregion

        #region Private routines (to work in lock scope)
        /// <summary>
        /// The caller decides locking: depending on the public entry point, this runs inside or
        /// outside m_LockObj.
        /// </summary>
        private void InternalAddRange(ICollection<KeyValuePair<string, TValue>> coll)
        {
            if (coll == null) throw new ArgumentNullException("coll");

            // A NamedData source is read from its raw slots, skipping holes, instead of through
            // its enumerator.
            NamedData<TValue> copyFrom = coll as NamedData<TValue>;
            if (copyFrom != null)
            {
                int size = copyFrom.m_size;
                Pair[] items = copyFrom.m_items;
                // The slots are walked from last to first, so into an empty target they are
                // appended in reverse: source slots [a, b, c] become target slots [c, b, a].
                for (int i = size - 1; i >= 0; i--)
                {
                    Pair p = items[i];
                    if (p.Key != null) InternalSet(p.Key, p.Value);
                }
            }
            else
            {
                // Any other source is copied through its own enumerator, in its own order.
                foreach (KeyValuePair<string, TValue> pair in coll)
                {
                    InternalSet(pair.Key, pair.Value);
                }
            }
        }
        /// <summary>
        /// Resets the counters first, then nulls every used slot, so the array no longer references
        /// the stored keys and values.
        /// </summary>
        private void InternalClear()
        {
            int s = m_size;
            Pair[] items = m_items;
            m_count = 0;
            m_size = 0;
            for (int i = s - 1; i >= 0; i--)
            {
                items[i].Key = null;
                items[i].Value = default(TValue);
            }
        }
        /// <summary>
        /// Callers ensure name is not null: Remove and the indexer check it, and the pair Remove
        /// only gets here after Contains has found the key.
        /// </summary>
        private bool InternalRemove(string name)
        {
            if (m_count <= 0) return false;
            for (int i = m_size - 1; i >= 0; i--)
            {
                if (name.Equals(m_items[i].Key, KeyComparison))
                {
                    // Only the topmost slot is trimmed. Removing c from [a, null, c] leaves size
                    // 2, with the hole at index 1 still inside the range.
                    if (i == m_size - 1) m_size--; // save re-checking on next pairs
                    // Clearing the value as well as the key drops the reference the slot held.
                    m_items[i].Key = null;
                    m_items[i].Value = default(TValue);
                    m_count--;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns false only for a null name. Otherwise it overwrites a matching key, refills a
        /// hole or appends, working on locals and writing m_items, m_size and m_count back at the
        /// end.
        /// </summary>
        private bool InternalSet(string name, TValue value)
        {
            if (name == null) return false;

            int s = m_size;
            int initialCount = m_count;
            Pair[] items = m_items;
            // The first insertion into an instance created without capacity starts with two slots.
            if (items == null)
            {
                items = new Pair[2];
            }
            int idxInd = -1; // Index of item with provided name
            int idxFree = -1; // Free item pos
            // Scanning down from the top, idxFree keeps the highest hole seen, but the loop stops
            // at the first key match, so a hole is used only when no live key matches anywhere in
            // the range.
            for (int i = s - 1; i >= 0; i--)
            {
                string key = items[i].Key;
                if (key == null)
                {
                    if (idxFree < 0) idxFree = i;
                    continue;
                }
                if (name.Equals(key, KeyComparison))
                {
                    idxInd = i;
                    break;
                }
            }

            // An existing key keeps its slot and its stored spelling and only the value changes.
            // With ignore-case comparison, setting "NAME" after "Name" leaves the key as "Name".
            if (idxInd >= 0) // Already stored
            {
                items[idxInd].Value = value;
            }
            else if (idxFree >= 0)
            {
                // Refilling a hole below m_size raises only the live count; m_size is unchanged.
                items[idxFree].Value = value;
                items[idxFree].Key = name;
                initialCount++;
            }
            else // New item add required
            {
                // When the array is full, its capacity doubles. For example, size 2 in a two-slot
                // array grows to four slots, both old pairs are copied, and the new pair goes into
                // index 2.
                if (s >= items.Length)
                {
                    Pair[] newItems = new Pair[s << 1];
                    Array.Copy(items, newItems, s);
                    items = newItems;
                }
                items[s].Value = value;
                items[s].Key = name;
                s++;
                initialCount++;
            }

            // The instance fields are written only after the slot has been filled.
            m_items = items;
            m_size = s;
            m_count = initialCount;

            return true;
        }
        #endregion

        #region Collections
        #region KeyCollection
        /// <summary>
        /// Read-only live view over the parent's keys. Its mutators throw NotSupportedException and
        /// Count reads the parent's m_count.
        /// </summary>
        [Serializable]
        public sealed class KeyCollection : ICollection<string>, System.Collections.ICollection
        {
            /// <summary>
            /// Enumerates keys in slot order and skips holes. It reads m_size and m_items on every
            /// step, so changes made during enumeration are picked up rather than reported as
            /// errors.
            /// </summary>
            [Serializable]
            public struct Enumerator : IEnumerator<string>, System.Collections.IEnumerator
            {
                private readonly NamedData<TValue> m_data;
                private int index;
                private string currentKey;

                internal Enumerator(NamedData<TValue> data)
                {
                    currentKey = null;
                    index = 0;
                    m_data = data;
                }

                public void Dispose()
                {
                }

                /// <summary>
                /// index is the next slot to inspect. On exhaustion it is set to int.MaxValue, so
                /// later MoveNext calls keep returning false and the non-generic Current throws.
                /// </summary>
                public bool MoveNext()
                {
                    while (index < m_data.m_size)
                    {
                        string key = m_data.m_items[index].Key;
                        if (key != null)
                        {
                            currentKey = key;
                            index++;
                            return true;
                        }
                        index++;
                    }
                    index = int.MaxValue;
                    currentKey = null;
                    return false;
                }

                /// <summary>
                /// Returns the cached key without checks: null before the first MoveNext and after
                /// the end.
                /// </summary>
                public string Current
                {
                    get
                    {
                        return currentKey;
                    }
                }

                object System.Collections.IEnumerator.Current
                {
                    get
                    {
                        // An index of 0 means MoveNext has not run yet; an index above m_size
                        // means the enumeration has ended.
                        if (index == 0 || (index >= m_data.m_size + 1)) throw new System.InvalidOperationException();
                        return currentKey;
                    }
                }

                void System.Collections.IEnumerator.Reset()
                {
                    index = 0;
                    currentKey = null;
                }
            }

            private readonly NamedData<TValue> m_data;

            public KeyCollection(NamedData<TValue> data)
            {
                m_data = data;
            }
            public int Count
            {
                get { return m_data.m_count; }
            }
            /// <summary>
            /// Requires room for m_count keys from index on. Keys are written in slot order, and
            /// the loop stops early if the array fills.
            /// </summary>
            public void CopyTo(string[] array, int index)
            {
                if (array == null) throw new ArgumentNullException();
                if (index < 0 || index > array.Length) throw new IndexOutOfRangeException();

                int count = m_data.m_count;
                int size = m_data.m_size;
                Pair[] items = m_data.m_items;
                if (array.Length - index < count) throw new IndexOutOfRangeException();

                for (int i = 0; i < size; i++)
                {
                    string key = items[i].Key;
                    if (key != null)
                    {
                        array[index++] = key;
                        if (index >= array.Length) break;
                    }
                }
            }
            public Enumerator GetEnumerator()
            {
                return new Enumerator(m_data);
            }

            void ICollection<string>.Add(string item)
            {
                throw new NotSupportedException("Key collection is readonly.");
            }

            void ICollection<string>.Clear()
            {
                throw new NotSupportedException("Key collection is readonly.");
            }

            /// <summary>
            /// Delegates to ContainsKey, so the parent's key comparison applies.
            /// </summary>
            bool ICollection<string>.Contains(string item)
            {
                return m_data.ContainsKey(item);
            }

            bool ICollection<string>.IsReadOnly
            {
                get { return true; }
            }

            bool ICollection<string>.Remove(string item)
            {
                throw new NotSupportedException("Key collection is readonly.");
            }

            IEnumerator<string> IEnumerable<string>.GetEnumerator()
            {
                return new Enumerator(m_data);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return new Enumerator(m_data);
            }

            /// <summary>
            /// Only string[] targets are accepted; any other array type throws.
            /// </summary>
            public void CopyTo(Array array, int index)
            {
                if (array is string[]) CopyTo((string[])array, index);
                else throw new NotImplementedException("The method or operation is not implemented.");
            }

            bool System.Collections.ICollection.IsSynchronized
            {
                get { return false; }
            }

            /// <summary>
            /// Returns the parent's lock object, so code that locks on SyncRoot excludes the
            /// parent's locking writers.
            /// </summary>
            object System.Collections.ICollection.SyncRoot
            {
                get { return m_data.m_LockObj; }
            }
        }
        #endregion

        #region ValuesCollection
        /// <summary>
        /// Read-only live view over the parent's values in slot order, built the same way as
        /// KeyCollection.
        /// </summary>
        [Serializable]
        public sealed class ValueCollection : ICollection<TValue>, System.Collections.ICollection
        {
            [Serializable]
            public struct Enumerator : IEnumerator<TValue>, System.Collections.IEnumerator
            {
                private readonly NamedData<TValue> m_data;
                private int index;
                private TValue currentValue;

                internal Enumerator(NamedData<TValue> data)
                {
                    currentValue = default(TValue);
                    index = 0;
                    m_data = data;
                }

                public void Dispose()
                {
                }

                /// <summary>
                /// Same slot walk as the key enumerator, yielding the value of each slot whose key
                /// is not null.
                /// </summary>
                public bool MoveNext()
                {
                    while (index < m_data.m_size)
                    {
                        string key = m_data.m_items[index].Key;
                        if (key != null)
                        {
                            currentValue = m_data.m_items[index].Value;
                            index++;
                            return true;
                        }
                        index++;
                    }
                    index = int.MaxValue;
                    currentValue = default(TValue);
                    return false;
                }

                public TValue Current
                {
                    get
                    {
                        return currentValue;
                    }
                }

                object System.Collections.IEnumerator.Current
                {
                    get
                    {
                        if (index == 0 || (index >= m_data.m_size + 1)) throw new System.InvalidOperationException();
                        return currentValue;
                    }
                }

                void System.Collections.IEnumerator.Reset()
                {
                    index = 0;
                    currentValue = default(TValue);
                }
            }

            private readonly NamedData<TValue> m_data;

            public ValueCollection(NamedData<TValue> data)
            {
                m_data = data;
            }
            public int Count
            {
                get { return m_data.m_count; }
            }
            /// <summary>
            /// Same space check and early stop as KeyCollection.CopyTo, but it writes values.
            /// </summary>
            public void CopyTo(TValue[] array, int index)
            {
                if (array == null) throw new ArgumentNullException();
                if (index < 0 || index > array.Length) throw new IndexOutOfRangeException();

                int count = m_data.m_count;
                int size = m_data.m_size;
                Pair[] items = m_data.m_items;
                if (array.Length - index < count) throw new IndexOutOfRangeException();

                for (int i = 0; i < size; i++)
                {
                    Pair item = items[i];
                    if (item.Key != null)
                    {
                        array[index++] = item.Value;
                        if (index >= array.Length) break;
                    }
                }
            }
            public Enumerator GetEnumerator()
            {
                return new Enumerator(m_data);
            }

            void ICollection<TValue>.Add(TValue item)
            {
                throw new NotSupportedException("Key collection is readonly.");
            }

            void ICollection<TValue>.Clear()
            {
                throw new NotSupportedException("Key collection is readonly.");
            }

            /// <summary>
            /// Searching by value is not supported, so this throws on every call.
            /// </summary>
            bool ICollection<TValue>.Contains(TValue item)
            {
                throw new NotSupportedException();
            }

            bool ICollection<TValue>.IsReadOnly
            {
                get { return true; }
            }

            bool ICollection<TValue>.Remove(TValue item)
            {
                throw new NotSupportedException("Key collection is readonly.");
            }

            IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
            {
                return new Enumerator(m_data);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return new Enumerator(m_data);
            }

            public void CopyTo(Array array, int index)
            {
                if (array is TValue[]) CopyTo((TValue[])array, index);
                else throw new NotImplementedException("The method or operation is not implemented.");
            }

            bool System.Collections.ICollection.IsSynchronized
            {
                get { return false; }
            }

            object System.Collections.ICollection.SyncRoot
            {
                get { return m_data.m_LockObj; }
            }
        }
        #endregion

        #region Enumerator
        /// <summary>
        /// Walks the parent's slots like the key and value enumerators do, but produces a
        /// KeyValuePair for each live slot.
        /// </summary>
        [Serializable]
        public struct Enumerator : IEnumerator<KeyValuePair<string, TValue>>, IDictionaryEnumerator
        {
            private readonly NamedData<TValue> m_data;
            private int index;
            private KeyValuePair<string, TValue> current;    // Get rid of box-unbox on get_Current

            internal Enumerator(NamedData<TValue> data)
            {
                index = 0;
                m_data = data;
                current = new KeyValuePair<string, TValue>();
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// A new KeyValuePair is built for each live slot, so Current holds the key and value
            /// as they were when MoveNext ran.
            /// </summary>
            public bool MoveNext()
            {
                while (index < m_data.m_size)
                {
                    string key = m_data.m_items[index].Key;
                    if (key != null)
                    {
                        current = new KeyValuePair<string, TValue>(key, m_data.m_items[index].Value);
                        index++;
                        return true;
                    }
                    index++;
                }
                index = int.MaxValue;
                current = new KeyValuePair<string, TValue>();
                return false;
            }

            public KeyValuePair<string, TValue> Current
            {
                get { return current; }
            }

            object IEnumerator.Current
            {
                get
                {
                    if (index == 0 || (index >= m_data.m_size + 1)) throw new System.InvalidOperationException();
                    return current;
                }
            }

            void IEnumerator.Reset()
            {
                index = 0;
                current = new KeyValuePair<string, TValue>();
            }

            /// <summary>
            /// The IDictionaryEnumerator members apply the same before-start and after-end checks
            /// as the non-generic Current.
            /// </summary>
            DictionaryEntry IDictionaryEnumerator.Entry
            {
                get
                {
                    if (index == 0 || (index >= m_data.m_size + 1)) throw new System.InvalidOperationException();
                    return new DictionaryEntry(current.Key, current.Value);
                }
            }

            object IDictionaryEnumerator.Key
            {
                get
                {
                    if (index == 0 || (index >= m_data.m_size + 1)) throw new System.InvalidOperationException();
                    return current.Key;
                }
            }

            object IDictionaryEnumerator.Value
            {
                get
                {
                    if (index == 0 || (index >= m_data.m_size + 1)) throw new System.InvalidOperationException();
                    return current.Value;
                }
            }
        }
        #endregion

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Properties and methods
        /// <summary>
        /// The dictionary itself is writable, even though its Keys and Values views are read-only.
        /// </summary>
        bool ICollection<KeyValuePair<string, TValue>>.IsReadOnly
        {
            get { return false; }
        }
        /// <summary>
        /// Same contract as the key and value CopyTo methods: there must be room for Count pairs
        /// from index on, and holes are skipped.
        /// </summary>
        void ICollection<KeyValuePair<string, TValue>>.CopyTo(KeyValuePair<string, TValue>[] array, int index)
        {
            if (array == null) throw new ArgumentNullException();
            if (index < 0 || index > array.Length) throw new IndexOutOfRangeException();

            int count = m_count;
            int size = m_size;
            Pair[] items = m_items;
            if (array.Length - index < count) throw new IndexOutOfRangeException();

            for (int i = 0; i < size; i++)
            {
                Pair item = items[i];
                if (item.Key != null)
                {
                    array[index++] = new KeyValuePair<string, TValue>(item.Key, item.Value);
                    if (index >= array.Length) break;
                }
            }
        }
        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Methods
        /// <summary>
        /// Both enumerator entry points return a boxed Enumerator positioned before the first slot.
        /// </summary>
        IEnumerator<KeyValuePair<string, TValue>> IEnumerable<KeyValuePair<string, TValue>>.GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }
        #endregion
    }
}
