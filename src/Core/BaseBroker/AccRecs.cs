/*
 * Holds an ordered, duplicate-free list of account records, with lookup by AccKey and a ';'-joined
 * persistent string. Records missing from the list are produced by the abstract CreateByAccKey.
 * AccRecs answers that from AccRec's shared registry, so its lists hold the same instances as the
 * rest of the program.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Core.BaseBroker
{
    public abstract class AccRecsBase<TRec> : IEnumerable<TRec> where TRec : IAccRec
    {
        protected List<TRec> Recs_ = new List<TRec>();

        protected abstract TRec CreateByAccKey(String accKey);

        public TRec[] ToArray()
        {
            return Recs_.ToArray();
        }

        public int Count
        {
            get { return Recs_.Count; }
        }

        public void Clear()
        {
            Recs_.Clear();
        }

        public void RemoveAt(int index)
        {
            Recs_.RemoveAt(index);
        }

        public bool Remove(TRec accRec)
        {
            return Recs_.Remove(accRec);
        }

        public bool Contains(TRec accRec)
        {
            return Recs_.Contains(accRec);
        }

        public IEnumerator<TRec> GetEnumerator()
        {
            return Recs_.GetEnumerator();
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return Recs_.GetEnumerator();
        }

        public TRec this[int index]
        {
            get { return Recs_[index]; }
        }

        /// <summary>
        /// Duplicates are judged by Equals through IndexOf; a repeat returns false and leaves the
        /// list unchanged.
        /// </summary>
        public bool Add(TRec acc)
        {
            if (Recs_.IndexOf(acc) >= 0) return false;
            Recs_.Add(acc);
            return true;
        }

        /// <summary>
        /// Returns the listed record for the key; otherwise creates one through CreateByAccKey,
        /// appends it and returns it.
        /// </summary>
        public TRec Fetch(string accKey)
        {
            TRec rec = GetAccRec(accKey);
            if (rec != null) return rec;
            Add(rec = CreateByAccKey(accKey));
            return rec;
        }

        /// <summary>
        /// Replaces the caller's object with the listed one of the same AccKey. A null argument or
        /// no match returns false and leaves the argument unchanged.
        /// </summary>
        public bool GetAccRec(ref TRec accRec)
        {
            if (accRec != null)
            {
                foreach (IAccRec rec in Recs_)
                {
                    if (rec.AccKey.CompareTo(accRec.AccKey) == 0)
                    {
                        accRec = (TRec)rec;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Linear scan that returns default, which is null for AccRec, when the key is absent.
        /// </summary>
        public TRec GetAccRec(string accKey)
        {
            foreach (TRec rec in Recs_)
            {
                if (rec.AccKey.CompareTo(accKey) == 0) return rec;
            }

            return default(TRec);
        }

        // 對應 AccRec.PersistentString
        public String PersistentString
        {
            get
            {
                string persistentStr = string.Empty;
                if (Recs_ != null)
                {
                    int index = -1;
                    foreach (TRec each in Recs_)
                    {
                        // The separator goes before every entry but the first, giving e.g.
                        // "3-0-1-1-A;1-0-2-1-B".
                        if ((++index) != 0) persistentStr += ";";
                        persistentStr += each.PersistentString;
                    }
                }
                return persistentStr;
            }
            set
            {
                SetPersistentString(value);
            }
        }

        public void SetPersistentString(string value)
        {
            // The list is cleared before parsing, so a null value throws after the old contents
            // are gone. An empty value yields no token and so an empty list.
            Clear();
            var tokens = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string token in tokens)
            {
                // For AccRecs each token goes through AccRec.FetchAccRec, which may merge its
                // market and name into the shared record. A repeated token is added only once.
                Add(CreateByAccKey(token));
            }
        }
    }

    public class AccRecs : AccRecsBase<AccRec>
    {

        /// <summary>
        /// The argument may be a full persistent string or a bare key; both forms resolve through
        /// the shared registry.
        /// </summary>
        protected override AccRec CreateByAccKey(String accKey)
        {
            return AccRec.FetchAccRec(accKey);
        }

    }
}
