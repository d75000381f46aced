/*
 * Fixed-capacity ring buffer over an array with one spare slot. m_iBeg is the next read index and
 * m_iEnd the next write index; when they are equal the queue is empty. Enqueue refuses items when
 * the buffer is full instead of growing it. No member takes a lock.
 */
namespace KwayCollections
{
    /// <summary>
    /// 循環佇列實作
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CycleQueue<T>
    {
        private int m_iMax;
        private T[] m_Data;
        private int m_iBeg;
        private int m_iEnd;

        /// <summary>
        /// buffer 整個區塊會佔用到記憶體  目前初始化直接配置滿
        /// </summary>
        /// <param name="iMax"></param>
        public CycleQueue(int iMax)
        {
                    // Init sets m_Data to null so SetMaxCount allocates the array.
                    Init ();
            SetMaxCount(iMax);
        }

        private void Init ()
        {
            m_iMax = -1;
            m_Data = null;
            m_iBeg = -1;
            m_iEnd = -1;
        }

        public void SetMaxCount(int iMax)
        {
            // One slot always stays empty to tell full from empty: iMax 3 gives a 4-slot array and
            // m_iMax 4, which holds 3 items.
            m_iMax = iMax + 1;

            if (m_Data == null)
            {
                m_Data = new T[iMax + 1];
                m_iBeg = 0;
                m_iEnd = 0;
            }
        }

        /// <summary>
        /// 進入佇列
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool Enqueue(T obj)
        {
            // The queue is full when advancing the end would reach the beginning: with 4 slots,
            // beg 0 and end 3, NextIndex(3) is 0, so a fourth item is refused.
            if (m_iBeg == this.NextIndex(m_iEnd))
            {
                return false; // QUEUE IS FULL
            }

            m_Data[m_iEnd] = obj;
            m_iEnd = this.NextIndex(m_iEnd);
            return true;
        }

        /// <summary>
        /// 取出佇列
        /// </summary>
        /// <returns></returns>
        public T Dequeue()
        {
            // An empty queue returns default(T), which cannot be told apart from a stored default
            // value; check Count first.
            T obj = default(T);
            if (this.Count > 0)
            {
                obj = m_Data[m_iBeg];
                m_iBeg = this.NextIndex(m_iBeg);
            }
            return obj;
        }

        /// <summary>
        /// 數量
        /// </summary>
        public int Count
        {
            get 
            { 
                int iCnt = m_iEnd - m_iBeg;
                if (0 > iCnt)
                {
                    // Example: with 4 slots, beg 2 and end 1, the count is 1 - 2 = -1, plus 4,
                    // giving 3 items.
                    iCnt += m_iMax; // WRAPPED AROUND
                }
                return iCnt; 
            }
        }

        /// <summary>
        /// 清除佇列
        /// </summary>
        public void Clear()
        {
            m_iBeg = 0;
            m_iEnd = 0;
        }

        private int NextIndex(int iIDX)
        {
            if (iIDX == m_iMax - 1)
            { 
                return 0; // CIRCLE TO  BEGIN
            }

            return ++iIDX;
        }
    }

    /// <summary>
    /// CycleQueue
    /// </summary>
    public class CycleQueue : CycleQueue<object> 
    {
        public CycleQueue(int iMax):base(iMax)
        {
        }
    }
}
