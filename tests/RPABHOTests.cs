/*
 * Drives RPABHO against the stub browser and page.xml: registry registration, siting and unsiting,
 * the element picker, XPath lookup, screenshots, and a SocketClient with no bus. xUnit builds a
 * new instance for each test, so every test gets a fresh helper sited on a browser that has
 * already loaded the page, and Dispose unsites it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Win32;
using mshtml;
using SHDocVw;
using Xunit;
using ZalriVel;

public class RPABHOTests : IDisposable
{
    private readonly RPABHO bho = new RPABHO();
    private readonly WebBrowserClass browser = new WebBrowserClass();
    private HTMLDocument Document => (HTMLDocument)browser.Document;

    public RPABHOTests()
    {
        bho.Setsite(browser);
        browser.Navigate("page.xml");
    }

    public void Dispose() => bho.Setsite(null);

    [Fact]
    public void RegistrationCreatesTheKeyAndUnregistrationDeletesIt()
    {
        // The key path is BHOKEYNAME, then the helper's CLSID in braces; the test reads it back
        // from HKLM.
        string key = RPABHO.BHOKEYNAME + "\\" + typeof(RPABHO).GUID.ToString("B");
        RPABHO.RegisterBHO(typeof(RPABHO));
        using (RegistryKey created = Registry.LocalMachine.OpenSubKey(key))
            Assert.Equal(1, created.GetValue("NoExplorer"));
        RPABHO.UnregisterBHO(typeof(RPABHO));
        Assert.Null(Registry.LocalMachine.OpenSubKey(key));
    }

    [Fact]
    public void SitedObjectFollowsTheBrowserUntilReleased()
    {
        Assert.True(bho.getIEStatus());
        Guid iUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        Assert.Equal(0, bho.Getsite(ref iUnknown, out IntPtr site));
        Assert.NotEqual(IntPtr.Zero, site);
        IHTMLElement body = bho.getElementByXpath("/html/body");
        Assert.Same(Document.documentElement, body.parentElement);
        // While the helper is sited, lookups see the document from the latest Navigate; once it is
        // unsited, they keep returning elements of the old one.
        browser.Navigate("page.xml");
        Assert.Same(Document.documentElement, bho.getElementByXpath("/html/body").parentElement);

        bho.Setsite(null);
        Assert.False(bho.getIEStatus());
        body = bho.getElementByXpath("/html/body");
        browser.Navigate("page.xml");
        Assert.Same(body, bho.getElementByXpath("/html/body"));
        bho.Setsite(browser);
    }

    [Fact]
    public void PickerMarksTheElementUnderTheMouseAndGivesItsPathAndBox()
    {
        // MoveMouse takes client points and ignores these offsets; they can only affect the X and
        // Y that are reported below.
        bho.SetToolBarHeight(100);
        bho.SetToolBarWidth(8);
        bho.ScrollHeight = 30;
        IHTMLElement div2 = bho.getElementByXpath("/html[1]/body[1]/div[2]");
        bho.StartPicker();
        Document.MoveMouse(30, 150);
        Assert.Same(div2, bho.ActiveElement);
        Document.MoveMouse(80, 50);
        IHTMLElement p = bho.ActiveElement;
        // Only the element now under the mouse carries the red outline; moving on took it off
        // div2.
        Assert.Equal("2px solid red", p.style.getAttribute("outline"));
        Assert.Null(div2.style.getAttribute("outline"));

        // StopPicker returns the last element hovered, clears its outline and fills XPath and the
        // box; later moves no longer change ActiveElement.
        Assert.Same(p, bho.StopPicker());
        Assert.Null(p.style.getAttribute("outline"));
        Assert.Equal("/html[1]/body[1]/div[1]/p[1]", bho.XPath);
        Assert.Same(p, bho.getElementByXpath(bho.XPath));
        Assert.Equal(new[] { 38f, 100f, 200f, 30f }, new[] { bho.X, bho.Y, bho.Width, bho.Height });
        Document.MoveMouse(30, 150);
        Assert.Same(p, bho.ActiveElement);
    }

    [Fact]
    public void PickerFollowsTheMouseIntoAnIframe()
    {
        bho.StartPicker();
        // (410, 80) lands on an iframe, so the inner document gets the point less the iframe's
        // offsets; XPath then starts at the inner html element.
        Document.MoveMouse(410, 80);
        IHTMLElement div = bho.StopPicker();
        Assert.Equal("DIV", div.tagName);
        Assert.NotSame(Document, div.document);
        Assert.Equal("/html[1]/body[1]/div[1]", bho.XPath);
        Assert.Equal(new[] { 50f, 50f, 100f, 40f }, new[] { bho.X, bho.Y, bho.Width, bho.Height });
        Assert.False(bho.FramesRecursion(null));
    }

    [Fact]
    public void XPathWithoutAPlaceMeansTheFirstAndAStepThatFindsNothingGivesNull()
    {
        Assert.Equal(140, bho.getElementByXpath("/html[1]/body[1]/div[2]").offsetTop);
        Assert.Same(bho.getElementByXpath("/html[1]/body[1]/div[1]/p[1]"), bho.getElementByXpath("/html/body/div/p"));
        Assert.Null(bho.getElementByXpath("/html[1]/body[1]/div[3]"));
        Assert.Null(bho.getElementByXpath("/body[1]"));
    }

    [Fact]
    public void GetImageIsAPngOfTheAskedRectangle()
    {
        // The arguments are corners, so the PNG is 110 - 10 by 70 - 20, which is 100 by 50.
        using (Image image = Image.FromStream(new MemoryStream(Convert.FromBase64String(bho.GetImage(10, 20, 110, 70)))))
        {
            Assert.Equal(new Size(100, 50), image.Size);
            Assert.Equal(ImageFormat.Png, image.RawFormat);
        }
    }

    [Fact]
    public void SocketClientStartIsFalseWithNoBus() => Assert.False(new SocketClient().Start());
}
