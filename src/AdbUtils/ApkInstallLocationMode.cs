/*
 * Three app install-location choices with fixed integer values zero to two.
 */
namespace AdbUtils
{
    /// <summary>
    /// 应用安装位置
    /// </summary>
    public enum ApkInstallLocationMode
    {
        Auto = 0,
        Internal = 1,
        External = 2
    }
}
