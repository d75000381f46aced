/*
 * Single-consumer work queue. Enqueue adds an item under a lock on the queue and pulses it. One
 * background thread, started in the constructor, waits on that same monitor, dequeues items in
 * FIFO order and runs the job outside the lock. Jobs therefore never run concurrently, and a slow
 * job does not block Enqueue.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace KwayCollections
{
    /// <summary>
    /// 自動工作佇列: 放入的項目由自己的背景執行緒依序交給建構時指定的工作處理，
    /// Enqueue 不會等待工作完成
    /// </summary>
    public class AutoJobQueue<T> : IDisposable
    {
        private readonly Action<T> _job;
        private readonly Queue<T> _queue = new Queue<T>();
        private bool _disposed;

        /// <param name="job">處理每個項目的工作</param>
        public AutoJobQueue(Action<T> job)
        {
            _job = job;
            var worker = new Thread(Work);
            worker.IsBackground = true;
            worker.Name = "AutoJobQueue<" + typeof(T).Name + ">";
            worker.Start();
        }

        /// <summary>
        /// 放入一個項目；Dispose 之後放入的項目會被忽略
        /// </summary>
        public void Enqueue(T item)
        {
            lock (_queue)
            {
                if (_disposed)
                    return;
                _queue.Enqueue(item);
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// 停止背景執行緒: 正在處理的項目做完後結束，尚未處理的項目丟棄
        /// </summary>
        public void Dispose()
        {
            lock (_queue)
            {
                _disposed = true;
                _queue.Clear();
                // PulseAll wakes a worker that is waiting on an empty queue, so it can see
                // _disposed and return.
                Monitor.PulseAll(_queue);
            }
        }

        private void Work()
        {
            while (true)
            {
                T item;
                lock (_queue)
                {
                    // The condition is re-checked after every wake, because Dispose pulses when
                    // the queue is empty.
                    while (_queue.Count == 0 && !_disposed)
                        Monitor.Wait(_queue);
                    // _disposed is checked before dequeuing, so the thread exits after its current
                    // job even if items remain.
                    if (_disposed)
                        return;
                    item = _queue.Dequeue();
                }

                try
                {
                    _job(item);
                }
                catch (Exception)
                {
                    // 例外在此吞掉，單一項目失敗不影響後續項目
                }
            }
        }
    }
}
