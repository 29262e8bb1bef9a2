/*
 * Checks how TormeRa.VDO3XML2File writes text to a temporary file across successive calls.
 */
using System.IO;
using Xunit;

namespace ZALNEZO.Tests
{
    public class VDO3XML2FileTests
    {
        [Fact]
        public void AppendsAndOverwrites()
        {
            string path = Path.GetTempFileName();
            TormeRa ws = new TormeRa();

            ws.VDO3XML2File(path, "uno");
            ws.VDO3XML2File(path, "dos");
            Assert.Equal(new[] { "uno", "dos" }, File.ReadAllLines(path));

            // Passing true as the third argument replaces the earlier lines, so only the new text
            // remains.
            ws.VDO3XML2File(path, "tres", true);
            Assert.Equal(new[] { "tres" }, File.ReadAllLines(path));
            File.Delete(path);
        }
    }
}
