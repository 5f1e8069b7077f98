/*
 * Event data holding just a success flag, set once by the constructor since its setter is private.
 */
using System;

namespace OrderUtils
{
    /// <summary>
    /// 静默安装订单的结果
    /// </summary>
    public class UpdatedOrderResultEventArgs : EventArgs
    {
        public UpdatedOrderResultEventArgs(bool isSucceeded)
        {
            IsSucceeded = isSucceeded;
        }

        public bool IsSucceeded { get; private set; }
    }
}
