/*
 * Keeps a thread-safe list of masked numbers, each with an expiry, ordered by expiry with the
 * latest first. Add prunes expired entries, replaces an entry with the same value and mask, and
 * inserts in order; Match tests a number against live entries. Because of the ordering, every
 * expired entry sits at the tail, which lets Add and Match stop at the first one.
 */
using System;

namespace ElroZa
{
    public class TimeoutInt64Collection
    {
        private const int DefaultCollectionSize = 10;
        /// <summary>
        /// Grows by ten slots whenever full; slots at or past _count are ignored.
        /// </summary>
        private TimeoutInt64[] _tmint = new TimeoutInt64[DefaultCollectionSize];
        private int _count = 0;

        public int Count
        {
            get
            {
                int ri;
                lock (this)
                {
                    ri = _count;
                }
                return (ri);
            }
        }

        /// <summary>
        /// The instance itself, which every member locks on.
        /// </summary>
        public object SyncRoot
        {
            get { return this; }
        }

        public TimeoutInt64[] ContainedElements
        {
            get
            {
                TimeoutInt64[] a;
                lock (this)
                {
                    // Returns a copy in expiry order; entries that expired since the last Add are
                    // still included.
                    a = new TimeoutInt64[_count];
                    for (int i = 0; i < _count; i++)
                    {
                        a[i] = _tmint[i];
                    }
                }
                return (a);
            }
        }

        public void Add(TimeoutInt64 ts)
        {
            int i,ipos;
            lock (this)
            {
                // Drop old on the way through.
                for (i = 0; i < _count; i++)
                {
                    // Entries are sorted latest first, so the first expired one and all after it
                    // are expired; shortening the count drops them.
                    if (_tmint[i].timeout <= System.DateTime.Now)
                    {
                        _count = i; // Just clip off the end...
                        break;
                    }
                }

                // Remove any duplicates!
                for (i = 0; i < _count; i++)
                {
                    if (_tmint[i].val == ts.val && _tmint[i].mask == ts.mask)
                    {
                        Remove(i);
                        break;
                    }
                }

                // An item already expired is not stored, though a duplicate of it was removed
                // above.
                if (ts.timeout > System.DateTime.Now)
                {
                    // Checked before insertion because MakeRoom writes to slot _count.
                    if (_count >= _tmint.Length)
                        ExtendArray();

                    ipos = _count; // Assume tail insert position.
                    for (i = 0; i < _count; i++)
                    {
                        // Inserts before the first entry that expires sooner; with equal expiry
                        // the new item goes after the existing ones.
                        if (ts.timeout > _tmint[i].timeout)
                        {
                            MakeRoom(i);
                            ipos = i;
                            break;
                        }
                    }

                    _tmint[ipos] = ts;

                    _count++;
                }
            }
        }

        private void MakeRoom(int pos)
        {
            for (int i = _count; i > pos; i--)
            {
                _tmint[i] = _tmint[i - 1];
            }
            return;
        }
        private void ExtendArray()
        {
            TimeoutInt64[] a = new TimeoutInt64[DefaultCollectionSize + _tmint.Length];

            _tmint.CopyTo(a, 0);
            _tmint = a;

            return;
        }
        private void Remove(int pos)
        {
            // Shifts later entries left by one to close the gap; callers already hold the lock.
            for (int i = pos; i < _count - 1; i++)
            {
                _tmint[i] = _tmint[i + 1];
            }
            _count--;
        }
        public void Remove(long val, long mask)
        {
            lock (this)
            {
                for (int i = 0; i < _count; i++)
                {
                    if (_tmint[i].val == val && _tmint[i].mask == mask)
                    {
                        Remove(i);
                        break;
                    }
                }
            }
        }

        public void Clear()
        {
            lock (this)
            {
                _count = 0;
            }
        }

        public bool Match(long val)
        {
            bool bMatch = false;

            lock (this)
            {
                for (int i = 0; i < _count; i++)
                {
                    if (_tmint[i].timeout <= System.DateTime.Now)
                    {
                        break;
                    }
                    // Only bits set in the stored mask are compared, e.g. mask 0xFF00 with value
                    // 0x1234 matches input 0x12AB since both give 0x1200.
                    if ((_tmint[i].mask & _tmint[i].val) == (_tmint[i].mask & val))
                    {
                        bMatch = true;
                        break;
                    }
                }
            }
            return (bMatch);
        }

    }
}
