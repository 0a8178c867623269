/*
 * Checks the encrypted debug dump. A logged exception must land in the day's dump file and decrypt
 * back to readable text. Kernel.StartDiagnostics must report and remove another process's session
 * marker while writing its own. DumpCrypto.DecryptFile must stop at a block whose length runs past
 * the data and reject input without the magic bytes.
 */
using System.Text;
using vBot.Core.Dump;
using Xunit;

namespace vBot.Tests.Components;

public class DumpTests
{
    [Fact]
    public void Crash_WritesEncryptedDump_ThatDumpCryptoReadsBack()
    {
        var marker = "crash-" + Guid.NewGuid().ToString("N");

        vBot.Core.Log.Exception(new InvalidOperationException(marker));
        // Flush puts the crash entry on disk before the file is read.
        vBot.Core.Log.Flush();

        // The dump sits in a Logs folder beside the test binaries and is named after the local
        // date.
        var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", $"debug-{DateTime.Now:yyyy-MM-dd}.dump");
        Assert.True(DumpCrypto.IsDumpFile(File.ReadAllBytes(file)));
        var text = DumpCrypto.DecryptFile(file);
        Assert.Contains("[FATAL CRASH]", text);
        Assert.Contains("System.InvalidOperationException: " + marker, text);
    }

    [Fact]
    public void Start_ReportsALeftoverSessionMarker_AndClearRemovesItsOwn()
    {
        var logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        Directory.CreateDirectory(logs);
        // This is a marker for a process id other than this one, the kind a run leaves when it
        // doesn't clear its marker.
        var stale = Path.Combine(logs, "session_999999.marker");
        File.WriteAllText(stale, $"pid=999999\nstarted_at_utc={DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}\n");
        var own = Path.Combine(logs, $"session_{System.Diagnostics.Process.GetCurrentProcess().Id}.marker");

        vBot.Core.Kernel.StartDiagnostics();

        Assert.False(File.Exists(stale));
        Assert.True(File.Exists(own));
        Assert.Contains("Detected pid: 999999", DumpCrypto.DecryptFile(Path.Combine(logs, $"debug-{DateTime.Now:yyyy-MM-dd}.dump")));
        // Clear removes only the marker this process wrote.
        ExitReasonSentinel.Clear();
        Assert.False(File.Exists(own));
    }

    [Fact]
    public void DecryptFile_StopsAtTruncatedBlock_AndRefusesOtherFiles()
    {
        // The stream layout is four magic bytes, then each block as a four-byte length followed by
        // that many bytes.
        var block = DumpCrypto.EncryptBlock(Encoding.UTF8.GetBytes("first"));
        var stream = new MemoryStream();
        stream.Write(DumpCrypto.MAGIC_BYTES, 0, 4);
        // The first block's length is right; the second claims 10 more bytes than follow, so
        // decryption ends after "first".
        foreach (var len in new[] { block.Length, block.Length + 10 })
        {
            stream.Write(BitConverter.GetBytes((uint)len), 0, 4);
            stream.Write(block, 0, block.Length);
        }
        stream.Position = 0;

        Assert.Equal("first", DumpCrypto.DecryptFile(stream));
        // Text that lacks the magic bytes throws InvalidDataException.
        Assert.Throws<InvalidDataException>(() => DumpCrypto.DecryptFile(new MemoryStream(Encoding.ASCII.GetBytes("plain text"))));
    }
}
