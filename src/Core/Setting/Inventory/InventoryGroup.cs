/*
 * Keeps the positions in a dictionary keyed by InventoryState.Key, with every read and write done
 * under _lock. OnInventoryCollectionChanged is raised only after the lock is released, for adds,
 * key changes and removals. A position that another one replaces is reported among the removes,
 * and Changed filters out the null that stands for "nothing replaced".
 */
using System.Collections.Generic;
using System.Linq;
using Core.BaseBroker;

namespace Core.Setting.Inventory
{
    /// <summary>
    /// 庫存部位, keyed by InventoryState.Key. OnInventoryCollectionChanged tells of the positions
    /// added and removed (not of quantity changes).
    /// </summary>
    public class InventoryGroup
    {
        public delegate void InventoryCollectionChangedEvent(InventoryState[] adds, InventoryState[] removes);
        public event InventoryCollectionChangedEvent OnInventoryCollectionChanged;

        private object _lock = new object();
        private Dictionary<string, InventoryState> _states = new Dictionary<string, InventoryState>();

        public InventoryState[] InventoryList
        {
            // Returns an array copied under the lock, so callers can enumerate it while other
            // threads change the dictionary.
            get { lock (_lock) return _states.Values.ToArray(); }
        }

        public InventoryState GetInventoryState(string accKey, string symbolCode, InventoryKind kind)
        {
            InventoryState state;
            // Builds the key the same way InventoryState.Key does, so the lookup matches a stored
            // position. The result is null when none is stored.
            lock (_lock) _states.TryGetValue(InventoryState.MakeKey(accKey, symbolCode, kind), out state);
            return state;
        }

        public void AddInventory(InventoryState state)
        {
            InventoryState old;
            lock (_lock)
            {
                // A position already under this key is replaced and reported as removed. When the
                // key is new, old stays null and Changed drops it.
                _states.TryGetValue(state.Key, out old);
                _states[state.Key] = state;
            }
            Changed(new[] { state }, old);
        }

        /// <summary>
        /// Moves the position to another account, symbol or kind; a position already under the new
        /// key is replaced.
        /// </summary>
        public void ChangeInventoryKey(InventoryState state, AccRec acct, Symbol symbol, InventoryKind kind)
        {
            InventoryState old;
            lock (_lock)
            {
                // The entry must be removed before the account, symbol or kind changes. Key is
                // computed from them, so afterwards the old entry could no longer be found.
                _states.Remove(state.Key);
                state.Account = acct;
                state.Symbol = symbol;
                state.Kind = kind;
                // A different position already under the new key is displaced, and it goes to the
                // event's removes.
                _states.TryGetValue(state.Key, out old);
                _states[state.Key] = state;
            }
            Changed(new[] { state }, old);
        }

        /// <summary>
        /// 清除數量為 0 的部位.
        /// </summary>
        public void ClearQty0()
        {
            Remove(o => o.RealQuantity == 0);
        }

        public void Clear()
        {
            Remove(o => true);
        }

        private void Remove(System.Func<InventoryState, bool> match)
        {
            InventoryState[] removes;
            lock (_lock)
            {
                // ToArray collects the matches before anything is removed, because removing while
                // enumerating Values would throw.
                removes = _states.Values.Where(match).ToArray();
                foreach (var state in removes) _states.Remove(state.Key);
            }
            // No event is raised when nothing matched. Every match is reported in one event.
            if (removes.Length > 0) Changed(new InventoryState[0], removes);
        }

        private void Changed(InventoryState[] adds, params InventoryState[] removes)
        {
            // Drops the null that AddInventory and ChangeInventoryKey pass when no entry was
            // replaced.
            OnInventoryCollectionChanged?.Invoke(adds, removes.Where(o => o != null).ToArray());
        }
    }
}
