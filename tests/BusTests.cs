/*
 * Checks, against one in-process bus shared by the class fixture, that SocketClient and ESBSocket
 * exchange text through it, that makeMessage builds one '|'-separated line, and that RPABHO joins
 * the bus when sited and leaves it when the browser quits. Messages come back on other threads, so
 * every receive is polled through Wait.
 */
using System;
using System.Threading;
using SHDocVw;
using Stubs;
using Xunit;
using ZalriVel;

public class BusTests : IClassFixture<BusTests.Running>
{
    public class Running : IDisposable
    {
        private readonly Bus bus = new Bus();
        public void Dispose() => bus.Dispose();
    }

    /// <summary>
    /// Polls up to 50 times, 100 ms apart, about five seconds in all, and returns the first
    /// non-null message, or null if time runs out.
    /// </summary>
    private static string Wait(Func<string> receive)
    {
        string message = null;
        for (int i = 0; i < 50 && (message = receive()) == null; i++)
            Thread.Sleep(100);
        return message;
    }

    [Fact]
    public void SocketClientAndESBSocketReachEachOtherThroughTheBus()
    {
        ESBSocket esb = ESBSocket.instance();
        esb.register();
        esb.beginReceiveMessage();
        SocketClient client = SocketClient.Instance();
        Assert.True(client.Start());
        // SendMessage returns the count sent, 5 for "hello", and -1 once the client is disposed.
        Assert.Equal(5, client.SendMessage("hello"));
        Assert.Equal("hello", Wait(esb.receiveMessage));
        string message = esb.makeMessage(7, "esb", "ie", "data", 4);
        Assert.Equal(message.Length, esb.sendMessage(message));
        Assert.Equal(message, Wait(client.ReceiveMessage));

        string pushed = null;
        client.RaiseMessage += m => pushed = m;
        client.IEStartReceiveMessage();
        esb.sendMessage("pushed");
        Assert.Equal("pushed", Wait(() => pushed));
        client.Dispose();
        Assert.Equal(-1, client.SendMessage("closed"));
        esb.unregister();
    }

    [Fact]
    public void MakeMessageIsOneLineWithTheDataLast()
    {
        // Splitting into at most six fields keeps the '|' inside the data "a|b" whole; the fourth
        // field is a millisecond timestamp and the fifth repeats the last argument, 3.
        string[] fields = new ESBSocket().makeMessage(3, "from", "to", "a|b", 3).Split(new[] { '|' }, 6);
        Assert.Equal(new[] { "3", "from", "to" }, new[] { fields[0], fields[1], fields[2] });
        DateTime.ParseExact(fields[3], "yyyy-MM-dd HH:mm:ss.fff", null);
        Assert.Equal(new[] { "3", "a|b" }, new[] { fields[4], fields[5] });
    }

    [Fact]
    public void RPABHOJoinsTheBusWhenSitedAndLeavesItOnQuit()
    {
        ESBSocket esb = ESBSocket.instance();
        esb.register();
        esb.beginReceiveMessage();
        RPABHO bho = new RPABHO();
        WebBrowserClass browser = new WebBrowserClass();
        bho.Setsite(browser);
        Assert.Equal(bho.Identity, Wait(esb.receiveMessage));
        bho.SendMessage("from ie");
        Assert.Equal("from ie", Wait(esb.receiveMessage));
        esb.sendMessage("to ie");
        Assert.Equal("to ie", Wait(bho.GetMessage));
        browser.Quit();
        Assert.Equal(-1, SocketClient.Instance().SendMessage("closed"));
        esb.unregister();
    }
}
