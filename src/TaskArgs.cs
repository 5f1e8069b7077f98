/*
 * Base event data naming the task an event concerns, set only by the constructor.
 */
using System;
using Tools;

namespace InstallerManagerUtils
{
    /// <summary>
    /// 任务事件参数
    /// </summary>
    public class TaskArgs : EventArgs
    {
        public TaskArgs(NewTask task)
        {
            Task = task;
        }

        public NewTask Task { get; private set; }
    }
}
