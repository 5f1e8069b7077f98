/*
 * Stand-in for the phone, a device these machines lack. A plain Mobile is a phone that is not
 * Android; AndroidMobile plays the phone's storage with a local folder, so a push copies the file
 * under that folder.
 */
using System;
using System.IO;

namespace MobileUtil2
{
    public class Mobile
    {
    }

    public class AndroidMobile : Mobile
    {
        string mStorageFolder;

        public AndroidMobile(string storageFolder)
        {
            mStorageFolder = storageFolder;
        }

        /// <summary>
        /// Copies localPath to remotePath on the phone; errorMsg stays null on success.
        /// </summary>
        public void pushMedia(string localPath, string remotePath, out string errorMsg)
        {
            errorMsg = null;
            try
            {
                string target = Path.Combine(mStorageFolder, remotePath.TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(localPath, target, true);
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
            }
        }
    }
}
