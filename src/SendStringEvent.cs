/*
 * Handler shape for a flagged string, sender passed first.
 */
namespace ZalriVel
{
    public delegate void SendStringEvent(object sender, uint flag, string str);
}
