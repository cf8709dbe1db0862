// Stand-in for Internet Explorer's renderer, the mshtml interop: a plain DOM loaded from a small XML
// page whose elements carry their box (left, top, width, height, relative to the parent) as attributes;
// an <iframe> holds an <html> of its own. Only the members that the project calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace mshtml
{
    public delegate void HTMLDocumentEvents2_onmousemoveEventHandler(IHTMLEventObj pEvtObj);

    public interface IHTMLElement
    {
        string tagName { get; }
        IHTMLElement parentElement { get; }
        object children { get; }
        int offsetLeft { get; }
        int offsetTop { get; }
        int offsetWidth { get; }
        int offsetHeight { get; }
        IHTMLElement offsetParent { get; }
        HTMLStyle style { get; }
        object document { get; }
    }

    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }
        object item(object name = null, object index = null);
    }

    public interface IHTMLIFrameElement
    {
    }

    public class IHTMLEventObj
    {
        public int clientX { get; set; }
        public int clientY { get; set; }
        public IHTMLElement srcElement { get; set; }
    }

    public class HTMLWindow
    {
        public IHTMLEventObj @event { get; set; }
        public HTMLDocument document { get; set; }
    }

    public class HTMLStyle
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1) => values[strAttributeName] = AttributeValue;
        public object getAttribute(string strAttributeName, int lFlags = 0) => values.TryGetValue(strAttributeName, out var v) ? v : null;
        public bool removeAttribute(string strAttributeName, int lFlags = 1) => values.Remove(strAttributeName);
    }

    public class HTMLElementCollection : List<IHTMLElement>, IHTMLElementCollection
    {
        public int length => Count;
        /// <summary>
        /// Only an int index works here; a string name throws InvalidCastException, unlike mshtml,
        /// where item also finds elements by name or id.
        /// </summary>
        public object item(object name = null, object index = null) => this[(int)name];
    }

    public class HTMLElement : IHTMLElement
    {
        public string tagName { get; set; }
        public IHTMLElement parentElement { get; set; }
        public HTMLElementCollection Children { get; } = new HTMLElementCollection();
        public object children => Children;
        public int offsetLeft { get; set; }
        public int offsetTop { get; set; }
        public int offsetWidth { get; set; }
        public int offsetHeight { get; set; }
        /// <summary>
        /// Always the parent here, unlike IE, where offsetParent is the nearest positioned ancestor
        /// or the body.
        /// </summary>
        public IHTMLElement offsetParent => parentElement;
        public HTMLStyle style { get; } = new HTMLStyle();
        public object document { get; set; }
    }

    public class HTMLIFrameElement : HTMLElement, IHTMLIFrameElement
    {
        public HTMLWindow contentWindow { get; set; }
    }

    public class HTMLDocument
    {
        public IHTMLElement documentElement { get; private set; }
        public HTMLWindow parentWindow { get; } = new HTMLWindow();
        public IHTMLElementCollection all { get; } = new HTMLElementCollection();
        public event HTMLDocumentEvents2_onmousemoveEventHandler onmousemove;

        public static HTMLDocument Load(XElement html)
        {
            var doc = new HTMLDocument();
            doc.parentWindow.document = doc;
            doc.documentElement = doc.Build(html, null);
            return doc;
        }

        private HTMLElement Build(XElement x, HTMLElement parent)
        {
            var e = x.Name == "iframe"
                ? new HTMLIFrameElement { contentWindow = Load(x.Elements().First()).parentWindow }
                : new HTMLElement();
            e.tagName = x.Name.LocalName.ToUpper();
            e.parentElement = parent;
            e.document = this;
            e.offsetLeft = (int?)x.Attribute("left") ?? 0;
            e.offsetTop = (int?)x.Attribute("top") ?? 0;
            e.offsetWidth = (int?)x.Attribute("width") ?? 0;
            e.offsetHeight = (int?)x.Attribute("height") ?? 0;
            ((HTMLElementCollection)all).Add(e);
            if (!(e is HTMLIFrameElement))
                foreach (var c in x.Elements())
                    e.Children.Add(Build(c, e));
            return e;
        }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            var found = new HTMLElementCollection();
            found.AddRange(((HTMLElementCollection)all).Where(e => e.tagName == v.ToUpper()));
            return found;
        }

        /// <summary>The innermost element whose box holds the client point; later siblings lie on top.</summary>
        public IHTMLElement elementFromPoint(int x, int y) => Hit((HTMLElement)documentElement, x, y);

        private static HTMLElement Hit(HTMLElement e, int x, int y)
        {
            x -= e.offsetLeft;
            y -= e.offsetTop;
            // Children are searched only inside their parent's box, so a child lying outside it is
            // never hit, unlike IE, which does not clip hit testing this way.
            if (x < 0 || y < 0 || x >= e.offsetWidth || y >= e.offsetHeight)
                return null;
            foreach (HTMLElement c in Enumerable.Reverse(e.Children))
                if (Hit(c, x, y) is HTMLElement h)
                    return h;
            return e;
        }

        /// <summary>Moves the mouse to a client point, as the user does: over an iframe, the frame's document gets it.</summary>
        public void MoveMouse(int x, int y)
        {
            var e = elementFromPoint(x, y);
            if (e is HTMLIFrameElement frame)
            {
                for (var p = e; p != null; p = p.offsetParent)
                {
                    x -= p.offsetLeft;
                    y -= p.offsetTop;
                }
                frame.contentWindow.document.MoveMouse(x, y);
                return;
            }
            if (e == null)
                return;
            parentWindow.@event = new IHTMLEventObj { clientX = x, clientY = y, srcElement = e };
            onmousemove?.Invoke(parentWindow.@event);
        }
    }
}
