/*
 * A transfer task: the file to move, its name and ID, and a status that callers and workers switch
 * atomically, so two workers can never claim the same task.
 */
using System.Threading;

namespace Tools
{
    public class NewTask
    {
        /// <summary>
        /// 迁移任务状态
        /// </summary>
        public enum MoveAllStatus
        {
            MoveStatus_MoveNotYetBegin = 0,
            MoveStatus_MovingNow = 1,
            MoveStatus_MoveSucceeded = 2,
            MoveStatus_MoveFailed = 3,
            MoveStatus_PauseMove = 4,
            MoveStatus_CancelMove = 5
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public string ErrorInfo { get; set; }

        int mMoveStatus = (int)MoveAllStatus.MoveStatus_MoveNotYetBegin;

        public MoveAllStatus MoveStatus
        {
            get { return (MoveAllStatus)Volatile.Read(ref mMoveStatus); }
        }

        /// <summary>
        /// 仅当当前状态为fromStatus时才切换为toStatus，返回是否切换成功
        /// </summary>
        public bool SetMoveStatus(MoveAllStatus fromStatus, MoveAllStatus toStatus)
        {
            return Interlocked.CompareExchange(ref mMoveStatus, (int)toStatus, (int)fromStatus) == (int)fromStatus;
        }

        public void SetMoveStatus(MoveAllStatus toStatus)
        {
            Volatile.Write(ref mMoveStatus, (int)toStatus);
        }

        public bool IsNotTargetMoveStatus(MoveAllStatus status)
        {
            return MoveStatus != status;
        }
    }
}
