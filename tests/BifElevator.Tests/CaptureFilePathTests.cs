using System;
using System.IO;
using belreren.Extensions;
using Xunit;

namespace BifElevator.Tests
{
    public class CaptureFilePathTests
    {
        // Recordings and snapshots go to a new file named prefix_<time>.extension in the set folder, made when missing.
        [Fact]
        public void CaptureFileIsANewFileInTheFolderItCreates()
        {
            var folder = Path.Combine(Path.GetTempPath(), "bif-capture-" + Guid.NewGuid().ToString("N"), "Recordings");
            try
            {
                var path = folder.GetCaptureFilePath("Record", "ts");

                Assert.True(Directory.Exists(folder));
                Assert.Equal(folder, Path.GetDirectoryName(path));
                Assert.Matches(@"^Record_\d+\.ts$", Path.GetFileName(path));
                Assert.False(File.Exists(path));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
