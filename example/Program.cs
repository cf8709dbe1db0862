// The start: does Internet Explorer's part (and regasm's) for RPABHO, with the stand-ins in stubs/,
// and prints what the robot would read. Usage: example.exe PAGE.xml X Y
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using mshtml;
using SHDocVw;
using Stubs;
using ZalriVel;

static class Program
{
    static void Main(string[] args)
    {
        // Disposing the in-process bus at the end of this block closes its WebSocket and TCP
        // endpoints and every TCP client still connected.
        using (new Bus())
        {
            // Registration writes a key under HKLM; its path is printed on the next line as the
            // key name, then the CLSID in braces.
            RPABHO.RegisterBHO(typeof(RPABHO));
            Console.WriteLine($@"Registered: HKLM\{RPABHO.BHOKEYNAME}\{typeof(RPABHO).GUID:B}");
            ESBSocket esb = ESBSocket.instance();
            esb.register();
            esb.beginReceiveMessage();
            RPABHO bho = new RPABHO();
            WebBrowserClass browser = new WebBrowserClass();
            // Siting comes before Navigate so that the helper object is attached when the page
            // loads; per BusTests, siting also sends the helper's Identity over the bus.
            bho.Setsite(browser);
            // args[0] is the path of an XML page file; the SHDocVw stub loads it synchronously, so
            // the document is ready when Navigate returns.
            browser.Navigate(args[0]);
            Console.WriteLine($"Identity: {bho.Identity}, IE ready: {bho.getIEStatus()}");

            // Between StartPicker and StopPicker, each mouse move marks the element under the
            // pointer; MoveMouse raises the page's mousemove at the given client point.
            bho.StartPicker();
            ((HTMLDocument)browser.Document).MoveMouse(int.Parse(args[1]), int.Parse(args[2]));
            IHTMLElement picked = bho.StopPicker();
            if (picked == null)
            {
                Console.WriteLine("No element at that point.");
                return;
            }
            Console.WriteLine($"Picked: {picked.tagName}, XPath: {bho.XPath}");
            Console.WriteLine($"X: {bho.X}, Y: {bho.Y}, Width: {bho.Width}, Height: {bho.Height}");
            Console.WriteLine($"Found again by XPath: {bho.getElementByXpath(bho.XPath) == picked}");
            // GetImage takes two corners, not a size, so X + Width and Y + Height give the far
            // corner; it returns a base64 PNG.
            string image = bho.GetImage((int)bho.X, (int)bho.Y, (int)(bho.X + bho.Width), (int)(bho.Y + bho.Height));
            using (Bitmap bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(image))))
                Console.WriteLine($"Image: {bitmap.Width}x{bitmap.Height}");

            bho.SendMessage("picked " + bho.XPath);
            esb.sendMessage(esb.makeMessage(1, "ESB", bho.Identity, "hello", 5));
            // The pause lets the bus relay both sends before the loop drains the queue;
            // receiveMessage gives null once nothing is waiting.
            Thread.Sleep(500);
            for (string message; (message = esb.receiveMessage()) != null;)
                Console.WriteLine($"ESBSocket received: {message}");
            Console.WriteLine($"RPABHO received: {bho.GetMessage()}");
            browser.Quit();
            // Per BusTests, Quit makes the helper leave the bus; unsiting then releases the
            // browser.
            bho.Setsite(null);
        }
    }
}
