/*
 * Runs FileCompare on a source and a target folder and checks the lines it prints and the files it
 * leaves behind.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class FileCompareTests
    {
        static readonly string Exe = Path.Combine(Run.ProgramDir("002_FileCompare"), "FileCompare.exe");

        [Fact]
        public void CopiesNewAndChangedFilesAndLeavesSameOnes()
        {
            string dir = Run.TempDir();
            // A trailing slash is added because the printed paths are expected as the folder
            // joined directly to the file name.
            string from = Path.Combine(dir, "from") + "/";
            string to = Path.Combine(dir, "to") + "/";
            Directory.CreateDirectory(from);
            Directory.CreateDirectory(to);
            File.WriteAllText(from + "new.txt", "new");
            File.WriteAllText(from + "changed.txt", "second");
            File.WriteAllText(to + "changed.txt", "first");
            File.WriteAllText(from + "same.txt", "same");
            File.WriteAllText(to + "same.txt", "same");
            // The target copy gets an old timestamp; keeping year 2001 shows that the matching
            // file was not copied even though the source is newer.
            File.SetLastWriteTimeUtc(to + "same.txt", new System.DateTime(2001, 1, 1));
            // An empty subfolder in the source must not make the program print an exception.
            Directory.CreateDirectory(from + "sub");

            string output = Run.Mono(Exe, "\"" + from + "\" \"" + to + "\"", dir);

            Assert.Contains("复制：" + from + "new.txt," + to + "new.txt", output);
            Assert.Contains("复制：" + from + "changed.txt," + to + "changed.txt", output);
            Assert.Contains("相同：" + from + "same.txt," + to + "same.txt", output);
            Assert.Equal("new", File.ReadAllText(to + "new.txt"));
            Assert.Equal("second", File.ReadAllText(to + "changed.txt"));
            Assert.Equal(2001, File.GetLastWriteTimeUtc(to + "same.txt").Year);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void FewerThanTwoArgumentsIsAnError()
        {
            string dir = Run.TempDir();
            // One folder argument alone produces the printed argument error.
            Assert.Contains("参数错误", Run.Mono(Exe, "\"" + dir + "\"", dir));
        }
    }
}
