using System;
using System.IO;
using DeleteEveryone;
using Xunit;

namespace DeleteEveryone.Tests
{
    /// <summary>
    /// Runs each job of ClassEveryone as a caller would.
    /// </summary>
    public class ClassEveryoneTests
    {
        /// <summary>
        /// The class's doc promises false on any exception, a missing path among them.
        /// </summary>
        [Fact]
        public void EachJobReturnsFalseForMissingPath()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            ClassEveryone everyone = new ClassEveryone();

            Assert.False(everyone.DeleteAccessEveryone(missing));
            Assert.False(everyone.DeleteEveryoneWrite(missing));
            Assert.False(everyone.AddDirectoryUsersWrite(missing));
        }
    }
}
