using System;
using System.IO;
using log4net;

namespace Valvavel.Utils.Tools
{
    public class FileUtils
    {
        protected static ILog log = LogManager.GetLogger(typeof(FileUtils));

        /// <summary>
        /// Checks if two text files are the same 
        /// </summary>
        /// <param name="file1">First filename</param>
        /// <param name="file2">Second filename</param>
        /// <param name="skipNumLines">Lines to skip on text file, used to skip timestamps</param>
        /// <returns>True if files are the same</returns>
        public static bool TextFileCompare(string file1, string file2, int skipNumLines)
        {
            try
            {
                if (file1 == file2)
                {
                    return true;
                }
                if (!new FileInfo(file2).Exists)
                {
                    return false;
                }
                if (new FileInfo(file1).Length != new FileInfo(file2).Length)
                {
                    return false;
                }

                using (var reader1 = new StreamReader(file1))
                {
                    using (var reader2 = new StreamReader(file2))
                    {
                        while (!reader1.EndOfStream && !reader2.EndOfStream)
                        {
                            string rl1 = reader1.ReadLine();
                            string rl2 = reader2.ReadLine();
                            skipNumLines--;

                            if (skipNumLines <= 0)
                            {
                                if (!rl1.Equals(rl2))
                                {
                                    reader1.Close();
                                    reader2.Close();
                                    return false;
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                log.Warn("Failed to compare " + file1 + " and " + file2 + " with error: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Checks if two files are the same
        /// </summary>
        /// <param name="file1"></param>
        /// <param name="file2"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static bool FileCompare(string file1, string file2, int offset)
        {
            try
            {
                if (file1 == file2)
                {
                    return true;
                }
                using (var fs1 = new FileStream(file1, FileMode.Open))
                {
                    using (var fs2 = new FileStream(file2, FileMode.Open))
                    {
                        // ATTENTION: We need to do a complete readings since the files may have different creation date
                        int bytesRead1;
                        int bytesRead2;

                        if (fs1.Length != fs2.Length)
                        {
                            fs1.Close();
                            fs2.Close();
                            return false;
                        }
                        var b = new byte[offset];
                        fs1.Read(b, 0, offset);
                        fs2.Read(b, 0, offset);

                        do
                        {
                            bytesRead1 = fs1.ReadByte();
                            bytesRead2 = fs2.ReadByte();
                        } while ((bytesRead1 == bytesRead2) && (bytesRead1 != -1));

                        fs1.Close();
                        fs2.Close();

                        return ((bytesRead1 - bytesRead2) == 0);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to compare " + file1 + " and " + file2 + " with error: " + ex);
                return false;
            }
        }
    }
}
