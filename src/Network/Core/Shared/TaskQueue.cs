/*
 * Runs tasks that any thread may enqueue, in bounded batches, each time processTasks is called.
 * The lock is held only while tasks move from _threadTasks into _toExecuteTasks, and the tasks run
 * outside it. A running task can therefore enqueue more work without deadlock, and that work waits
 * for the next call. stop makes processTasks abandon the current batch and skip all later calls.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Network.Core.Shared;

namespace Network.Core.Shared
{
    public class TaskQueue
    {
        private const int EXEC_QUEUE_CAPACITY = 1000;
        private volatile bool _shouldStop = false;
        readonly object _lock = new object();
        private List<ThreadTask> _toExecuteTasks = new List<ThreadTask>(EXEC_QUEUE_CAPACITY);
        private Queue<ThreadTask> _threadTasks = new Queue<ThreadTask>(EXEC_QUEUE_CAPACITY);
        private int _tasksPerQuant = EXEC_QUEUE_CAPACITY;
        /// <summary>
        /// tps caps how many tasks one processTasks call runs, replacing the default of
        /// EXEC_QUEUE_CAPACITY.
        /// </summary>
        public TaskQueue(int tps) { this._tasksPerQuant = tps; }
        static readonly Logger _log = Logger.get(typeof(TaskQueue));
        public int tasksInQueue
        {
            // Counts both queued tasks and the batch currently being run.
            get { return this._threadTasks.Count + this._toExecuteTasks.Count; }
        }
        internal void setTasksPerQuant(int tasksPerQuant)
        {
            this._tasksPerQuant = tasksPerQuant;
        }
        public void enqueueTask(ThreadTask task)
        {
            lock (this._lock)
            {
                this._threadTasks.Enqueue(task);
            }
        }
        static void swapQueues(ref List<ThreadTask> lhs, ref List<ThreadTask> rhs)
        {
            var tmp = lhs;
            lhs = rhs;
            rhs = tmp;
        }
        public void stop() { this._shouldStop = true; }
        public void clear()
        {
            lock (this._lock)
            {
                this._threadTasks.Clear();
                this._toExecuteTasks.Clear();
            }
        }
        public void processTasks()
        {
            if (this._shouldStop)
            {
                return;
            }
            lock (this._lock)
            {
                _log.Assert(0 == _toExecuteTasks.Count, "_toExecuteTasks must be cleared");
                // With tps 2 and five queued tasks, this call runs two and leaves three for later
                // calls.
                var tasksToExecute = Math.Min(this._tasksPerQuant, this._threadTasks.Count);
                for (int i = 0; i < tasksToExecute; ++i)
                {
                    this._toExecuteTasks.Add(this._threadTasks.Dequeue());
                }
            }
            foreach (var task in this._toExecuteTasks)
            {
                if (!this._shouldStop)
                {
                    // An exception from one task is logged, and the batch continues with the next
                    // task.
                    try
                    {
                        task.Invoke();
                    }
                    catch (Exception x)
                    {
                        _log.ErrorA("Task execution exception.", x);
                    }
                }
                else
                {
                    break;
                }
            }
            // Emptying the batch here keeps the assertion at the top true on the next call.
            this._toExecuteTasks.Clear();
        }
        public void dumpState(ref System.Text.StringBuilder builder)
        {
            builder.AppendLine("-------------TaskQueue state begin-----------");
            builder.AppendFormat("_toExecuteTasks.Count: {0}", this._toExecuteTasks.Count).AppendLine();
            builder.AppendFormat("_threadTasks.Count: {0}", this._threadTasks.Count).AppendLine();
            builder.AppendLine("-------------TaskQueue state end-----------");
        }
    }
}
