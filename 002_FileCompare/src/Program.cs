/*
 * Copies each top-level file from a source folder into a target folder, but only when the target
 * copy is missing or its bytes differ. Every file gets one console line reporting whether it was
 * copied or found identical.
 */
using System;
using System.IO;

namespace FileCompare
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Both a source and a target folder are needed; with fewer arguments it prints a
            // message and stops without copying anything.
            if (args.Length < 2)
            {
                Console.WriteLine("参数错误");
                return;
            }

            var pathFrom = args[0];
            var pathTo = args[1];
            // Lists top-level files only; subfolders are left out.
            var files = Directory.GetFiles(pathFrom, "*.*");


            foreach (var one in files)
            {
                // The source folder prefix is cut away and the rest is appended to the target,
                // e.g. "C:\a" and "C:\a\x.txt" with target "D:\b" gives "D:\b\x.txt".
                var to = pathTo + one.Replace(pathFrom, "");
                if (File.Exists(to))
                {
                    // 文件存在比较文件内容是否相同，
                    string fileOne;
                    // Each file is read whole into memory before the comparison.
                    using (var fs = new StreamReader(one, System.Text.Encoding.GetEncoding(28591), false))
                    {
                        fileOne = fs.ReadToEnd();
                        fs.Close();
                    }

                    string fileTwo;
                    using (var fs = new StreamReader(to, System.Text.Encoding.GetEncoding(28591), false))
                    {
                        fileTwo = fs.ReadToEnd();
                        fs.Close();
                    }

                    // Latin-1 without byte order mark detection turns each byte into one char,
                    // so the comparison is on the bytes themselves.
                    if (fileOne != fileTwo)
                    {
                        File.Copy(one, to, true);
                        Console.WriteLine("复制：{0},{1}", one, to);
                    }
                    else
                    {
                        Console.WriteLine("相同：{0},{1}", one, to);
                    }
                }
                else
                {
                    // The target folder is created first so copying into a new folder works.
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(one, to);
                    Console.WriteLine("复制：{0},{1}", one, to);
                }
            }
        }
    }
}
