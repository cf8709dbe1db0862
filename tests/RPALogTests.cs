/*
 * Checks that RPALog.WriteLog appends a line of a 23-character timestamp, the title and the
 * message to LogFile; the assembly attribute turns off parallel test runs across the whole
 * assembly.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZalriVel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RPALogTests
{
    [Fact]
    public void WriteLogAppendsALineWithTimeTitleAndMessage()
    {
        string msg = Guid.NewGuid().ToString();
        RPALog.WriteLog("title", msg);
        RPALog.WriteLog("title", "next");
        string[] lines = File.ReadAllLines(RPALog.LogFile);
        // The second-to-last line is the one tested, because "next" was written after it.
        string line = lines[lines.Length - 2];
        Assert.EndsWith(" title " + msg, line);
        Assert.True(DateTime.Now - DateTime.Parse(line.Substring(0, 23)) < TimeSpan.FromMinutes(1));
    }
}
