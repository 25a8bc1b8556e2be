/*
 * Collects the full paths of the files in one folder whose extension matches a FileType value; the
 * WFM reader calls it with a folder path.
 */
using BrileLix.Math.Common.Enums;

namespace BrileLix.Math.Common.Utility
{
    public class WaveFileUtil
    {
        /// <summary>
        /// 获取文件夹下的所有同类型文件的完整路径列表
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="fileType">文件类型</param>
        public static List<string> GetFileTotalPath(string filePath, FileType fileType)
        {
            List<string> fileTotalPath = new List<string>();
            // GetFiles searches only this folder, not its subfolders, and a folder that does not
            // exist throws.
            DirectoryInfo readDir = new DirectoryInfo(filePath);
            FileInfo[] dicFiles;
            switch (fileType)
            {
                case FileType.CSV:
                    dicFiles = readDir.GetFiles("*.csv");
                    break;
                case FileType.BIN:
                    dicFiles = readDir.GetFiles("*.bin");
                    break;
                case FileType.RAF:
                    dicFiles = readDir.GetFiles("*.raf");
                    break;
                case FileType.ARB:
                    dicFiles = readDir.GetFiles("*.arb");
                    break;
                case FileType.WFM:
                    dicFiles = readDir.GetFiles("*.wfm");
                    break;
                case FileType.TXT:
                    dicFiles = readDir.GetFiles("*.txt");
                    break;
                // Any other FileType value falls back to CSV files.
                default:
                    dicFiles = readDir.GetFiles("*.csv");
                    break;
            }
            // A folder with no matching file yields an empty list, never null.
            if (dicFiles.Count() > 0)
            {
                foreach (FileInfo dicFile in dicFiles)
                {
                    fileTotalPath.Add(dicFile.FullName);
                }
            }

            return fileTotalPath;
        }
    }
}
