/*
 * Declares the contract for a manager that installs app packages onto a connected phone. Events
 * report each stage of a task: waiting, installing, verifying, succeeded, silently succeeded,
 * failed, paused, cancelled or flagged as illegal. Further events cover silent install results and
 * the moment before Stop. Task operations mirror the music manager, except that ResumeTask takes a
 * task object and AddTaskByExternalApp hands back a task through an out parameter. Setters supply
 * the phone, the client mode, the install location and the package names to skip.
 */
using System;
using System.Collections.Generic;
using MobileUtil2;
using Tools;
using OrderUtils;
using AdbUtils;
using DataProvider.Response;

namespace InstallerManagerUtils
{
    /// <summary>
    /// Handlers receive TaskArgs for per-task events, while BeforeStop uses plain EventArgs and
    /// SilentOrderResult has its own argument type.
    /// </summary>
    public interface IInstallerManager
    {
        #region 事件
        /// <summary>
        /// 安装等待
        /// </summary>
        event EventHandler<TaskArgs> InstallWaiting;
        /// <summary>
        /// 正在安装
        /// </summary>
        event EventHandler<TaskArgs> Installing;
        /// <summary>
        /// 安装失败
        /// </summary>
        event EventHandler<TaskArgs> InstallFailed;
        /// <summary>
        /// 安装成功
        /// </summary>
        event EventHandler<TaskArgs> InstallSucceeded;
        /// <summary>
        /// 静默安装成功
        /// </summary>
        event EventHandler<TaskArgs> SilentInstallSucceeded;

        /// <summary>
        /// 暂停安装
        /// </summary>
        event EventHandler<TaskArgs> InstallPaused;

        /// <summary>
        /// 取消安装
        /// </summary>
        event EventHandler<TaskArgs> InstallCancel;
        /// <summary>
        /// 校验中
        /// </summary>
        event EventHandler<TaskArgs> InstallVerifying;

        /// <summary>
        /// 将要执行Stop命令
        /// </summary>
        event EventHandler BeforeStop;

        /// <summary>
        /// 静默安装返回的结果：成功还是失败
        /// </summary>
        event EventHandler<UpdatedOrderResultEventArgs> SilentOrderResult;

        /// <summary>
        /// 异常任务
        /// </summary>
        event EventHandler<TaskArgs> GeneralIllegalTask;
        #endregion
        /// <summary>
        /// 获得正在安装队列
        /// </summary>
        /// <returns></returns>
        List<NewTask> GetAllTask();
        /// <summary>
        /// 设置静默安装成功的包名
        /// </summary>
        /// <param name="packageId"></param>
        void AddPackageId(string packageId);
        /// <summary>
        /// 设置过滤掉的包名
        /// </summary>
        ///<param name="str"></param>
        void SetInstalledString(string str);
        /// <summary>
        /// 设置手机
        /// </summary>
        /// <param name="mobile"></param>
        void SetMobile(Mobile mobile);
        /// <summary>
        /// 设置应用客户端类别模式 
        /// 1 前端客户端(正常客户端)
        /// 2 RD客户端
        /// </summary>
        /// <param name="clientTypeMode"></param>
        void Init(ClientTypeMode clientTypeMode);
        /// <summary>
        /// 添加安装任务
        /// </summary>
        /// <param name="appTask"></param>
        void AddTask(NewTask appTask);
        /// <summary>
        /// 添加通过外部应用（除服务应用、客户端）的任务
        /// </summary>
        /// <param name="task"></param>
        void AddTaskByExternalApp(NewTask task, out NewTask resultTask);
        /// <summary>
        /// 添加安装任务
        /// </summary>
        /// <param name="appTasks"></param>
        void AddTask(List<NewTask> appTasks);
        /// <summary>
        /// 删除安装任务
        /// </summary>
        /// <param name="taskId"></param>
        bool RemoveTask(string taskId);
        /// <summary>
        /// 暂停安装任务
        /// </summary>
        /// <param name="taskId"></param>
        void PauseTask(string taskId);
        /// <summary>
        /// 恢复（开始）安装任务
        /// </summary>
        /// <param name="task"></param>
        void ResumeTask(NewTask task);

        /// <summary>
        /// 清楚所有通用型任务
        /// </summary>
        void ClearAllGeneralTask();

        /// <summary>
        /// 启动安装管理器
        /// </summary>
        void Start();
        /// <summary>
        /// 停止安装管理器
        /// </summary>
        void Stop();


        /// <summary>
        /// Chooses where packages are installed, given as an ApkInstallLocationMode value.
        /// </summary>
        void SetApkInstallLocation(ApkInstallLocationMode apkInstallLocation);
        /// <summary>
        /// Both readable and writable, so callers can reset or preset the success total as well as
        /// read it.
        /// </summary>
        int InstallSucceededCount { get; set; }

        /// <summary>
        /// 获取或设置用于上传的手机号
        /// </summary>
        string CustomPhoneNumber { get; set; }
    }
}
