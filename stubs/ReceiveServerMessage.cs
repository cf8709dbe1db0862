// Stand-in for the bus library's esb.net.lib.server.helper: only the delegate that the project uses.
namespace esb.net.lib.server.helper
{
    public delegate void ReceiveServerMessage(string message);
}
