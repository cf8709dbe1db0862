/*
 * Handler shape for a flagged byte block, sender passed first.
 */
namespace ZalriVel
{
    public delegate void SendBytesEvent(object sender, uint flag, byte[] data);
}
