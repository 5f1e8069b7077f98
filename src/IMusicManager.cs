/*
 * Declares what a music transfer manager offers callers. It raises six task events, manages tasks
 * by ID, and has Start, Stop and SetMoblie to set which phone receives the files.
 */
using System;
using MobileUtil2;
using Tools;

namespace InstallerManagerUtils
{
    /// <summary>
    /// Implemented by MusicManager. Only the single-task AddTask is part of this contract, so
    /// callers holding the interface add tasks one at a time.
    /// </summary>
    public interface IMusicManager
    {
        #region 事件
        /// <summary>
        /// 等待转移等待
        /// </summary>
        event EventHandler<MusicTaskArgs> WaitingMove;
        /// <summary>
        /// 正在转移应用任务
        /// </summary>
        event EventHandler<MusicTaskArgs> Moving;
        /// <summary>
        /// 转移应用成功任务
        /// </summary>
        event EventHandler<MusicTaskArgs> MoveSucceeded;
        /// <summary>
        /// 转移任务失败
        /// </summary>
        event EventHandler<MusicTaskArgs> MoveFailed;
        /// <summary>
        /// 暂停转移应用任务
        /// </summary>
        event EventHandler<MusicTaskArgs> PauseMove;
        /// <summary>
        /// 取消应用任务
        /// </summary>
        event EventHandler<MusicTaskArgs> CancelMove;
        #endregion

        /// <summary>
        /// 添加音乐转移任务
        /// </summary>
        /// <param name="musicTask"></param>
        void AddTask(NewTask musicTask);

        /// <summary>
        /// 删除音乐转移任务
        /// </summary>
        /// <param name="taskId"></param>
        bool RemoveTask(string taskId);
        /// <summary>
        /// 暂停音乐转移任务
        /// </summary>
        /// <param name="taskId"></param>
        void PauseTask(string taskId);
        /// <summary>
        /// 恢复音乐转移任务
        /// </summary>
        /// <param name="taskId"></param>
        void ResumeTask(string taskId);

        /// <summary>
        /// 启动迁移管理器
        /// </summary>
        void Start();
        /// <summary>
        /// 停止迁移管理器
        /// </summary>
        void Stop();

        /// <summary>
        /// 设置手机对象
        /// </summary>
        /// <param name="mobile"></param>
        void SetMoblie(Mobile mobile);
    }
}
