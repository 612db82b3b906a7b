using System;
using System.IO;
using Mono.Unix;
using Xunit;

namespace DeleteEveryone.Tests
{
    /// <summary>
    /// Runs each method on paths made in a temporary folder; off Windows the mode after a call
    /// shows what it did (Everyone in the "other" bits, BUILTIN\Users in the "group" bits).
    /// </summary>
    public class ClassEveryoneTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly ClassEveryone everyone = new ClassEveryone();

        /// <summary>
        /// Makes the temporary folder.
        /// </summary>
        public ClassEveryoneTests()
        {
            System.IO.Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Removes the temporary folder and all that a test made in it.
        /// </summary>
        public void Dispose()
        {
            System.IO.Directory.Delete(folder, true);
        }

        /// <summary>
        /// The class's doc promises false on any exception, a missing path among them.
        /// </summary>
        [Fact]
        public void EachMethodReturnsFalseForMissingPath()
        {
            string missing = Path.Combine(folder, "missing");

            Assert.False(everyone.DeleteAccessEveryone(missing));
            Assert.False(everyone.DeleteEveryoneWrite(missing));
            Assert.False(everyone.AddDirectoryUsersWrite(missing));
        }

        /// <summary>
        /// Every right of Everyone goes; those of the owner and Users stay.
        /// </summary>
        [Fact]
        public void DeleteAccessEveryoneTakesAllOfEveryonesRights()
        {
            string path = Make("folder", true, "777");

            Assert.True(everyone.DeleteAccessEveryone(path));
            Assert.Equal("770", Mode(path));
        }

        /// <summary>
        /// Only Write goes and Read stays; where Write was all Everyone had, no rule is left.
        /// </summary>
        [Fact]
        public void DeleteEveryoneWriteKeepsEveryonesOtherRights()
        {
            string path = Make("file", false, "666");
            string writeOnly = Make("writeOnly", false, "662");

            Assert.True(everyone.DeleteEveryoneWrite(path));
            Assert.Equal("664", Mode(path));
            Assert.True(everyone.DeleteEveryoneWrite(writeOnly));
            Assert.Equal("660", Mode(writeOnly));
        }

        /// <summary>
        /// Write is added to the rule that Users has; where Users has none, nothing is added.
        /// </summary>
        [Fact]
        public void AddDirectoryUsersWriteOnlyWhereUsersHasARule()
        {
            string path = Make("folder", true, "755");
            string withoutUsers = Make("private", true, "705");

            Assert.True(everyone.AddDirectoryUsersWrite(path));
            Assert.Equal("775", Mode(path));
            Assert.False(everyone.AddDirectoryUsersWrite(withoutUsers));
            Assert.Equal("705", Mode(withoutUsers));
        }

        private string Make(string name, bool isFolder, string octalMode)
        {
            string path = Path.Combine(folder, name);
            if (isFolder)
            {
                System.IO.Directory.CreateDirectory(path);
            }
            else
            {
                File.WriteAllText(path, "");
            }
            UnixFileSystemInfo.GetFileSystemEntry(path).FileAccessPermissions = (FileAccessPermissions)Convert.ToInt32(octalMode, 8);
            return path;
        }

        private static string Mode(string path)
        {
            return Convert.ToString((int)UnixFileSystemInfo.GetFileSystemEntry(path).FileAccessPermissions, 8);
        }
    }
}
