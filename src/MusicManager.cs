/*
 * Keeps one shared queue of music transfer tasks and copies each file onto an Android phone on a
 * single thread-pool worker. Start stamps a new start time and must follow SetMoblie. AddTask and
 * ResumeTask put tasks in the list and call startMoveMusic, which queues a worker only if none is
 * counted as running. The worker repeatedly claims the next task through getNextTask, pushes the
 * file, records success or failure on the task and raises the matching event. The worker exits
 * after a run of empty polls, or when Stop clears the flag. Workers also check the start time they
 * were queued with, so a worker from before a Stop and Start goes quiet.
 */
using System;
using System.Collections.Generic;
using Tools;
using MobileUtil2;
using Logger;
using System.Threading;

namespace InstallerManagerUtils
{
    /// <summary>
    /// Single instance, reached only through GetInstance. The task list and the worker count are
    /// each guarded by their own ReaderWriterObjectLocker.
    /// </summary>
    public class MusicManager : IMusicManager
    {
        #region IMusicManager 成员

        public event EventHandler<MusicTaskArgs> WaitingMove;
        public event EventHandler<MusicTaskArgs> Moving;
        public event EventHandler<MusicTaskArgs> MoveSucceeded;
        public event EventHandler<MusicTaskArgs> MoveFailed;
        public event EventHandler<MusicTaskArgs> PauseMove;
        public event EventHandler<MusicTaskArgs> CancelMove;

        /// <summary>
        /// Serializes the check-and-set of mIsWorking in Start and Stop, so two concurrent callers
        /// cannot both pass the guard. Workers and AddTask read the volatile flag without it.
        /// </summary>
        object mIsWorkingLock = new object();
        
        /// <summary>
        /// Every queued, running, paused or failed task, in insertion order. Task IDs are unique
        /// here, compared case-insensitively.
        /// </summary>
        List<NewTask> mAllTaskList = new List<NewTask>();
        ReaderWriterObjectLocker mAllTaskListLock = new ReaderWriterObjectLocker();

        /// <summary>
        /// Caps concurrent transfer workers; at 1, startMoveMusic's loop runs once and transfers
        /// are strictly sequential.
        /// </summary>
        const int MAX_MOVEING_THREAD_COUNT = 1;

        ReaderWriterObjectLocker mCurMoveingThreadCountLock = new ReaderWriterObjectLocker();

        /// <summary>
        /// 此值仅在迁移管理器中使用
        /// </summary>
        volatile bool mIsWorking = false;

        Mobile mMobile;
        /// <summary>
        /// 当前迁移线程数量
        /// </summary>
        int mCurMoveingThreadCount = 0;
        /// <summary>
        /// 迁移成功总数量
        /// </summary>
        int mMoveSucceededCount = 0;

        /// <summary>
        /// Generation stamp passed to each worker as its state. A worker only raises events and
        /// decrements the count while its stamp still equals this field.
        /// </summary>
        DateTime mCurStartTime;

        /// <summary>
        /// 默认构造函数，私有化，只允许通过GetInstance方式实例化
        /// </summary>
        private MusicManager()
        {
            mIsWorking = false;
        }

        /// <summary>
        /// 添加迁移任务
        /// </summary>
        /// <param name="musicTask"></param>
        public void AddTask(NewTask musicTask)
        {
            // Wraps the single task in a list so both overloads share the duplicate check and the
            // worker start.
            List<NewTask> taskList = new List<NewTask>();
            taskList.Add(musicTask);
            AddTask(taskList);
        }

        /// <summary>
        /// 添加迁移任务
        /// </summary>
        /// <param name="taskList"></param>
        public void AddTask(List<NewTask> taskList)
        {
            // Tasks given while the manager is stopped, or a null list, are dropped silently.
            // Start must run first.
            if (mIsWorking && taskList != null)
            {
                // The tasks are added on a pool thread, so the caller returns at once. A Stop
                // issued before this runs makes it do nothing.
                ThreadPool.QueueUserWorkItem((object state) =>
                {
                    if (mIsWorking)
                    {
                        foreach (var task in taskList)
                        {
                            NewTask newTask = null;
                            using (mAllTaskListLock.WriteLock())
                            {
                                newTask = mAllTaskList.Find((NewTask tmpTask) =>
                                {
                                    return task.ID.Equals(tmpTask.ID, StringComparison.InvariantCultureIgnoreCase);
                                });

                                // A task whose ID is already listed is not added again, so the
                                // existing entry and its status are kept.
                                if (newTask == null)
                                {
                                    mAllTaskList.Add(task);
                                }
                            }

                            if (newTask == null)
                            {
                                OnWaitingMove(task);
                            }
                            // The pause between tasks means a batch of 10 takes about half a
                            // second before startMoveMusic runs.
                            Thread.Sleep(50);
                        }

                        // A worker starts only after the whole batch is listed, and only if none
                        // is already counted.
                        startMoveMusic();
                    }
                });
            }
        }

        /// <summary>
        /// 暂停音乐迁移任务
        /// </summary>
        /// <param name="taskId"></param>
        public void PauseTask(string taskId)
        {
            bool isPaused = false;

            NewTask newTask = null;
            using (mAllTaskListLock.ReadLock())
            {
                newTask = mAllTaskList.Find((NewTask tmpTask) =>
                {
                    return taskId.Equals(tmpTask.ID, StringComparison.InvariantCultureIgnoreCase);
                });

                if (newTask != null)
                {
                    // The PauseMove event below depends only on this call's bool result.
                    isPaused = newTask.SetMoveStatus(NewTask.MoveAllStatus.MoveStatus_MoveNotYetBegin, NewTask.MoveAllStatus.MoveStatus_PauseMove);
                }
            }

            // The event is raised after the read lock is released, so handlers may call back into
            // the manager.
            if (isPaused)
            {
                OnPauseMove(newTask);
            }
        }

        /// <summary>
        /// 删除迁移任务
        /// </summary>
        /// <param name="taskId"></param>
        public bool RemoveTask(string taskId)
        {
            bool removed = false;
            NewTask task = null;
            using (mAllTaskListLock.WriteLock())
            {
                task = mAllTaskList.Find((NewTask tmpTask) =>
                {
                    return taskId.Equals(tmpTask.ID, StringComparison.InvariantCultureIgnoreCase);
                });

                // A task that is moving now is refused and false is returned. It stays in the list
                // and its transfer runs on.
                if (task != null&&task.IsNotTargetMoveStatus(NewTask.MoveAllStatus.MoveStatus_MovingNow))
                {
                    task.SetMoveStatus(NewTask.MoveAllStatus.MoveStatus_CancelMove);
                    // The removed task no longer counts in getMoveSucceededCount, so a later
                    // success lowers the reported total if it had succeeded.
                    mAllTaskList.Remove(task);
                    removed = true;
                }
            }

            if (removed)
            {
                OnCancelMove(task);
            }

            return removed;
        }

        /// <summary>
        /// 恢复迁移任务
        /// </summary>
        /// <param name="taskId"></param>
        public void ResumeTask(string taskId)
        {
            bool hadResume = false;
            NewTask newTask = null;
            using (mAllTaskListLock.ReadLock())
            {
                newTask = mAllTaskList.Find((NewTask tmpTask) =>
                {
                    return taskId.Equals(tmpTask.ID, StringComparison.InvariantCultureIgnoreCase);
                });

                if (newTask != null)
                {
                    // Tries the Failed switch first. Because of ||, the Paused switch is tried
                    // only when that returns false.
                    hadResume =newTask.SetMoveStatus(NewTask.MoveAllStatus.MoveStatus_MoveFailed, NewTask.MoveAllStatus.MoveStatus_MoveNotYetBegin)
                              || newTask.SetMoveStatus(NewTask.MoveAllStatus.MoveStatus_PauseMove, NewTask.MoveAllStatus.MoveStatus_MoveNotYetBegin);
                }
            }

            if (hadResume)
            {
                OnWaitingMove(newTask);
                // Wakes a worker in case the previous one ended after its empty polls.
                startMoveMusic();
            }
        }
        #endregion

        public static IMusicManager GetInstance()
        {
            // Double-checked locking: the unlocked test skips the lock once the instance exists,
            // and the locked test stops two threads both creating one.
            if (sMusicManager == null)
            {
                lock (sMusicManagerLock)
                {
                    if (sMusicManager == null)
                    {
                        sMusicManager = new MusicManager();
                    }
                }
            }

            return sMusicManager;
        }

        /// <summary>
        /// Claims work under the write lock. It walks the list in order and takes the first task
        /// for which the NotYetBegin to MovingNow switch returns true. Two workers therefore cannot
        /// take the same task, and a null result means nothing is waiting.
        /// </summary>
        private NewTask getNextTask()
        {
            NewTask returnTask = null;
            using (mAllTaskListLock.WriteLock())
            {
                foreach (var task in mAllTaskList)
                {
                    bool isSet = task.SetMoveStatus(NewTask.MoveAllStatus.MoveStatus_MoveNotYetBegin, NewTask.MoveAllStatus.MoveStatus_MovingNow);
                        if (isSet)
                        {
                            returnTask = task;
                            break;
                        }
                }
            }

            return returnTask;
        }

        /// <summary>
        /// Each raiser checks for subscribers, then passes the task with the last success total.
        /// That total is only refreshed when a transfer succeeds.
        /// </summary>
        protected void OnWaitingMove(NewTask task)
        {
            if (WaitingMove != null)
            {
                WaitingMove(this, new MusicTaskArgs(task, mMoveSucceededCount));
            }
        }
        protected void OnMoving(NewTask task)
        {
            if (Moving != null)
            {
                Moving(this, new MusicTaskArgs(task, mMoveSucceededCount));
            }
        }
        protected void OnMoveSucceeded(NewTask task)
        {
            if (MoveSucceeded != null)
            {
                MoveSucceeded(this, new MusicTaskArgs(task, mMoveSucceededCount));
            }
        }
        protected void OnMoveFailed(NewTask task)
        {
            if (MoveFailed != null)
            {
                MoveFailed(this, new MusicTaskArgs(task, mMoveSucceededCount));
            }
        }
        protected void OnPauseMove(NewTask task)
        {
            if (PauseMove != null)
            {
                PauseMove(this, new MusicTaskArgs(task, mMoveSucceededCount));
            }
        }
        protected void OnCancelMove(NewTask task)
        {
            if (CancelMove != null)
            {
                CancelMove(this, new MusicTaskArgs(task, mMoveSucceededCount));
            }
        }

        /// <summary>
        /// The count check and increment share one write lock, so concurrent calls from AddTask and
        /// ResumeTask queue at most MAX_MOVEING_THREAD_COUNT workers.
        /// </summary>
        private void startMoveMusic()
        {
            for (int i = 1; i <= MAX_MOVEING_THREAD_COUNT; i++)
            {
                using (mCurMoveingThreadCountLock.WriteLock())
                {
                    if (mCurMoveingThreadCount >= MAX_MOVEING_THREAD_COUNT)
                    {
                        break;
                    }

                    ThreadPool.QueueUserWorkItem(moveMusic, mCurStartTime);
                    // Counted before the worker runs, so a second call made now sees the limit
                    // reached.
                    mCurMoveingThreadCount++;
                }
            }
        }

        #region 管理器控制函数
        /// <summary>
        /// 启动程序管理器
        /// </summary>
        public void Start()
        {
            // SetMoblie must come first. Otherwise Start throws and the manager stays stopped.
            if (mMobile == null)
            {
                throw new Exception("必须先调用SetMoblie(Mobile mobile)方法，设置手机对象！");
            }

            lock (mIsWorkingLock)
            {
                if (mIsWorking)
                {
                    return;
                }

                mIsWorking = true;
            }

            // The count is reset without its lock. A worker from before still runs, but it will
            // not decrement, because its stamp differs from the new one set below.
            mCurMoveingThreadCount = 0;
            mMoveSucceededCount = 0;

            // The new stamp makes any worker queued before a Stop see a different generation. Such
            // a worker stops at its next loop check and raises no further events.
            mCurStartTime = DateTime.Now;
        }

        /// <summary>
        /// 停止程序管理器
        /// </summary>
        public void Stop()
        {
            lock (mIsWorkingLock)
            {
                if (!mIsWorking)
                {
                    return;
                }

                mIsWorking = false;
            }
            // Clearing drops all tasks. A transfer already inside pushMedia still finishes, and
            // its events still fire, because the stamp is unchanged.
            using (mAllTaskListLock.WriteLock())
            {
                mAllTaskList.Clear();
            }
        }
        #endregion

        #region 迁移音乐相关
        /// <summary>
        /// Worker loop run on a pool thread. Its state must be the boxed DateTime stamp passed by
        /// startMoveMusic.
        /// </summary>
        private void moveMusic(object state)
        {
            Logger.Logger.GetLogger(this).Debug("转移音乐线程开始" +System.Threading.Thread.CurrentThread.ManagedThreadId);
            DateTime curStartTime = (DateTime)state;

            ///若拿不到任务的次数
            int maxGetAppTimes = 5;

            // Counts consecutive empty polls. It is reset to 0 whenever a task is found.
            int noAppTimes = 0;

            // Ends when the manager stops or when Start has issued a new generation since this
            // worker was queued.
            while (mIsWorking && curStartTime == mCurStartTime)
            {
                NewTask task = getNextTask();

                if (task == null)
                {
                    noAppTimes++;
                    // Empty polls 1 to 5 each sleep 200 ms, and the 6th breaks. A worker
                    // idles about one second before ending.
                    if (noAppTimes > maxGetAppTimes)// 若连续超过次数
                    {
                        break;// 则结束线程
                    }

                    Thread.Sleep(200);
                    continue;
                }
                else
                {
                    Logger.Logger.GetLogger(this).Debug("拿到移动音乐任务，音乐名为“"+task.Name+"”");
                    noAppTimes = 0;
                    // Skips the Moving event if a restart happened while the task was being
                    // claimed.
                    if (curStartTime == mCurStartTime)
                    {
                        OnMoving(task);
                    }

                    string errorMsg = null;
                    moveMusicToMoble(task.FilePath, out errorMsg);

                    #region 处理迁移结果
                    // A transfer finished under an old generation leaves its task status untouched
                    // and raises nothing.
                    if (curStartTime == mCurStartTime)
                    {
                        if (string.IsNullOrEmpty(errorMsg))
                        {
                            task.SetMoveStatus(NewTask.MoveAllStatus.MoveStatus_MoveSucceeded);
                            // Recounted from the list rather than incremented, so the total
                            // reflects the tasks currently listed.
                            mMoveSucceededCount = getMoveSucceededCount();
                            OnMoveSucceeded(task);
                        }
                        else
                        {
                            task.SetMoveStatus(NewTask.MoveAllStatus.MoveStatus_MoveFailed);
                            task.ErrorInfo = errorMsg;
                            Logger.Logger.GetLogger(this).Error("传送音乐到手机失败："+errorMsg);
                            OnMoveFailed(task);
                        }
                    }
                    #endregion
                }
            }

            // Only the current generation decrements. Start has already zeroed the count for the
            // new one, and a decrement here would let a second worker start.
            if (curStartTime == mCurStartTime)
            {
                using (mCurMoveingThreadCountLock.WriteLock())
                {
                    mCurMoveingThreadCount--;
                }

                // A task listed after the last empty poll found this worker still counted, so
                // startMoveMusic queued none for it.
                bool hasWaitingTask;
                using (mAllTaskListLock.ReadLock())
                {
                    hasWaitingTask = mAllTaskList.Exists((NewTask tmpTask) =>
                    {
                        return tmpTask.MoveStatus == NewTask.MoveAllStatus.MoveStatus_MoveNotYetBegin;
                    });
                }

                if (mIsWorking && hasWaitingTask)
                {
                    startMoveMusic();
                }
            }
            Logger.Logger.GetLogger(this).Debug("转移音乐线程结束" + System.Threading.Thread.CurrentThread.ManagedThreadId);
        }

        private void moveMusicToMoble(string filePath, out string errorMsg)
        {
            errorMsg = null;
            // Reads mMobile once, so a concurrent SetMoblie cannot change the phone partway
            // through the call.
            Mobile curMobile = mMobile;
            if (curMobile != null)
            {
                AndroidMobile mobile = curMobile as AndroidMobile;
                if (mobile != null)
                {
                    string fileName = System.IO.Path.GetFileName(filePath);
                    // The file keeps its local name, since GetFileName drops the local directory.
                    // A null or empty errorMsg afterwards is what moveMusic treats as success.
                    mobile.pushMedia(filePath, mAndroidMusicPath + "/" + fileName, out errorMsg);
                }
                else
                {
                    errorMsg = "出错:非安卓机子！";
                    return;
                }
            }
            else
            {
                errorMsg = "手机对象为NULL";
            }
             
        }

        /// <summary>
        /// Scans under a read lock and counts tasks in MoveSucceeded status. The result is 0 for an
        /// empty list.
        /// </summary>
        private int getMoveSucceededCount()
        {
            int moveSucceededCount = 0;
            using (mAllTaskListLock.ReadLock())
            {
                foreach (var task in mAllTaskList)
                {
                    if (task.MoveStatus == NewTask.MoveAllStatus.MoveStatus_MoveSucceeded)
                    {
                        moveSucceededCount++;
                    }
                }
            }

            return moveSucceededCount;
        }
        #endregion

        #region IMusicManager 成员
        #region 设置手机

        /// <summary>
        /// Also sets the destination folder used by moveMusicToMoble. It must be called before
        /// Start and before any task runs.
        /// </summary>
        public void SetMoblie(Mobile mobile)
        {
            mMobile = mobile;

            mAndroidMusicPath = "/sdcard/VelrinixMusic/";
        }

        #endregion

        #endregion


        /// <summary>
        /// 安卓机子的音乐路径
        /// </summary>
        string mAndroidMusicPath;

        static MusicManager sMusicManager = null;
        static object sMusicManagerLock = new object();
    }
}
