/*
 * Keeps a thread-safe list of strings, each with an expiry, ordered with the latest expiry first.
 * Add clears out expired entries, replaces an entry holding the same string, and inserts the new
 * one in order; Remove, Match and FullMatch lowercase and trim their input before comparing.
 * Stored strings are compared as they are, so they only match such input if already held in that
 * form.
 */
using System;

namespace ElroZa
{
    public class TimeoutStringCollection
    {
        private const int DefaultCollectionSize = 10;
        /// <summary>
        /// Grows by ten slots when full; only the first _count slots are live.
        /// </summary>
        private TimeoutString[] _tmstr = new TimeoutString[DefaultCollectionSize];
        private int _count = 0;

        public int Count
        {
            get
            {
                lock (this)
                {
                    return _count;
                }
            }
        }

        /// <summary>
        /// The instance itself, which every member locks on.
        /// </summary>
        public object SyncRoot
        {
            get { return this; }
        }

        public TimeoutString[] ContainedElements
        {
            get
            {
                TimeoutString[] a = null;
                lock (this)
                {
                    // A copy in expiry order, which may include entries expired since the last
                    // Add.
                    a = new TimeoutString[_count];
                    for (int i = 0; i < _count; i++)
                    {
                        a[i] = _tmstr[i];
                    }
                }
                return a;
            }
        }
        
        public void Add(TimeoutString ts)
        {
            int i,ipos;
            lock (this)
            {
                // Drop old on the way through.
                for (i = 0; i < _count; i++)
                {
                    // Sorting by expiry puts every expired entry after the first one found, so
                    // cutting the count here drops them all.
                    if (_tmstr[i].timeout <= System.DateTime.Now)
                    {
                        _count = i; // Just clip off the end...
                        break;
                    }
                }

                // Remove any duplicates!
                for (i = 0; i < _count; i++)
                {
                    // Exact, case-sensitive comparison with no trimming, unlike Remove and Match.
                    if (_tmstr[i].str == ts.str)
                    {
                        Remove(i);
                        break;
                    }
                }

                // An already expired item is not stored, though an equal string was still removed
                // above.
                if (ts.timeout > System.DateTime.Now)
                {
                    // Needed before MakeRoom, which writes one slot past the last live entry.
                    if (_count >= _tmstr.Length)
                    {
                        ExtendArray();
                    }

                    ipos = _count; // Assume tail insert position.
                    for (i = 0; i < _count; i++)
                    {
                        // Finds the first entry expiring sooner; for example, with expiries 5, 3
                        // and 1 minutes ahead, a new 4-minute item lands at index 1.
                        if (ts.timeout > _tmstr[i].timeout)
                        {
                            MakeRoom(i);
                            ipos = i;
                            break;
                        }
                    }

                    _tmstr[ipos] = ts;

                    _count++;
                }
            }
        }

        private void MakeRoom(int pos)
        {
            for (int i = _count; i > pos; i--)
            {
                _tmstr[i] = _tmstr[i - 1];
            }
            
            return;
        }
        
        private void ExtendArray()
        {
            TimeoutString[] a = new TimeoutString[DefaultCollectionSize + _tmstr.Length];

            _tmstr.CopyTo(a, 0);
            _tmstr = a;

            return;
        }
        
        private void Remove(int pos)
        {
            // Shifts later entries left over the removed slot; callers hold the lock.
            for (int i = pos; i < _count - 1; i++)
            {
                _tmstr[i] = _tmstr[i + 1];
            }
            _count--;
        }

        public void Remove(String val)
        {
            String rval;
            int i;

            lock (this)
            {
                // A null argument throws here; the lock statement releases the lock as the
                // exception leaves.
                rval = val.ToLower().Trim();

                for (i = 0; i < _count; i++)
                {
                    if (_tmstr[i].str == rval)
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


        public bool Match(String val)
        {
            bool bMatch = false;
            String rval;
            int i;

            lock (this)
            {
                rval = val.ToLower().Trim();

                for (i = 0; i < _count; i++)
                {
                    // Stops at the first expired entry, since all later ones are expired too.
                    if (_tmstr[i].timeout <= System.DateTime.Now)
                    {
                        break;
                    }
                    if (rval == _tmstr[i].str)
                    {
                        bMatch = true;
                        break;
                    }
                }
            }
            return (bMatch);
        }

        /// <summary>
        /// Performs the same steps as Match.
        /// </summary>
        public bool FullMatch(String val)
        {
            bool bMatch = false;
            String rval;
            int i;

            lock (this)
            {
                rval = val.ToLower().Trim();

                for (i = 0; i < _count; i++)
                {
                    if (_tmstr[i].timeout <= System.DateTime.Now)
                    {
                        break;
                    }
                    if (rval == _tmstr[i].str)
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
