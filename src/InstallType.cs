/*
 * Defines InstallType, telling apart an install needing confirmation on the phone from a silent
 * install with no prompt.
 */
using MobileUtil2;
using Logger;
using OrderUtils;
using Tools;
using AdbUtils;
using DataProvider.Response;

namespace InstallerManagerUtils
{
    public enum InstallType
    {        
        /// <summary>
        /// 一般性安装应用，就是安装应用程序的时候手机上会有确认按钮，需要进行诸如点击安装的操作
        /// </summary>
        General = 0,
        /// <summary>
        /// 静默安装，应用程序安装没有手机提示
        /// </summary>
        Silent = 1
    }
}
