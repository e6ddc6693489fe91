/*
 * Static helpers for setup: they build paths under the current user's roaming application-data
 * folder and create the needed subfolder on the way, overwrite text files, normalise a download
 * file name, report a drive's free space in mebibytes, and test whether a file can be opened
 * exclusively. CreatUserRoleFilePath relies on CreateFileDirectoryIfNeed, which starts from
 * GetRootFolder. The other helpers stand alone and share no state.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Management;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace RecoverySetup.Until
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// 创建下载文件夹  隔
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string CreatUserRoleFilePath(string fileName,string directoryName)
        {
            // The folder is created before the file name is checked, so an empty name still leaves
            // the directory in place and then yields an empty string.
            string userRoleFileDir = CreateFileDirectoryIfNeed(directoryName);

            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }

            return Path.Combine(userRoleFileDir,  fileName);
        }



        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            string directoryPath = GetRootFolder();
            // A null or empty directory name means the root application-data folder itself is
            // used.
            if (!string.IsNullOrEmpty(directoryName))
            {
                directoryPath = Path.Combine(directoryPath, directoryName);
            }

            // CreateDirectory does nothing when the folder already exists. If creation fails, the
            // intended path is still returned, so the result does not tell success from failure.
            try
            {
                Directory.CreateDirectory(directoryPath);
                return directoryPath;
            }
            catch (Exception)
            {
                return directoryPath;
            }
        }


        /// <summary>
        /// 获取根目录
        /// </summary>
        /// <returns></returns>
        public static string GetRootFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }


        /// <summary>
        /// 写入修改文本文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="txtContent"></param>
        public static void TxtFileOverwrite(string filePath,string txtContent)
        {
            // FileMode.Create truncates an existing file, so the whole content is replaced rather
            // than appended. The text is encoded with Encoding.Default.
            FileStream fileStream = new FileStream(filePath, System.IO.FileMode.Create);
            //获得字节数组
            byte[] data = System.Text.Encoding.Default.GetBytes(txtContent);
            //开始写入
            fileStream.Write(data, 0, data.Length);
            // 清空缓冲区、关闭流
            fileStream.Flush();
            fileStream.Close();
        }



        /// <summary>
        /// 获取下载文件名
        /// </summary>
        /// <param name="downExeName"></param>
        /// <returns></returns>
        public static string GetDownExeName(string downExeName)
        {
            try
            {
                // Spaces are removed and full-width parentheses turned into ASCII ones, then every
                // parenthesised group holding no further opening bracket is stripped. For example,
                // "Setup Tool（x64）.exe" becomes "SetupTool(x64).exe" and then "SetupTool.exe".
                string str = Regex.Replace(downExeName.Replace(" ", "").Replace("（", "(").Replace("）", ")"), @"\([^\(]*\)", "");
                return str;
            }
            catch (Exception)
            {
                // Reached when the input is null, so null is handed back unchanged.
                return downExeName;
            }
        }



        #region 判断磁盘空间 4M =4.42
        /// <summary>
        /// 获取磁盘剩余空间
        /// </summary>
        /// <param name="str_HardDiskName"></param>
        /// <returns></returns>
        public static long GetHardDiskFreeSpace(string str_HardDiskName)
        {
            long totalLong = 0;
            // The caller passes only the drive letter, e.g. "C", which becomes "C:\" to compare
            // with DriveInfo.Name; the string comparison is case-sensitive.
            str_HardDiskName = str_HardDiskName + ":\\";
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
            {
                if (drive.Name == str_HardDiskName)
                {
                    // Integer division gives whole mebibytes, truncating any remainder:
                    // 5,368,709,120 free bytes yields 5120. A letter that matches no drive leaves
                    // the result at 0.
                    totalLong = drive.TotalFreeSpace / (1024 * 1024);
                }
            }
            return totalLong;
        }
        #endregion



        #region
        /// <summary>
        /// Reports whether the file can be opened with FileShare.None. A missing file or folder
        /// counts as not occupied, and any other failure, such as access being denied, counts as
        /// occupied.
        /// </summary>
        public static bool IsOccupied(string filePath)
        {
            FileStream fileStream = null;
            try
            {
                // 打开文件
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);

                // 文件未被占用
                return false;
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                // 文件不存在，未被占用
                return false;
            }
            catch
            {
                // 文件已被占用
                return true;
            }
            finally
            {
                // 关闭文件流
                if (fileStream != null)
                {
                    // The probe handle is released so the check itself does not leave the file
                    // locked.
                    fileStream.Close();
                }
            }
        }

        #endregion

    }
}
