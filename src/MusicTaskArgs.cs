/*
 * Transfer-task event data that also carries the running count of successful moves, fixed at
 * construction.
 */
using Tools;

namespace InstallerManagerUtils
{
    /// <summary>
    /// 音乐迁移任务事件参数，附带迁移成功总数量
    /// </summary>
    public class MusicTaskArgs : TaskArgs
    {
        public MusicTaskArgs(NewTask task, int moveCount)
            : base(task)
        {
            MoveSucceededCount = moveCount;
        }

        public int MoveSucceededCount { get; private set; }
    }
}
