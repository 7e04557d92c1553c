// Stand-in for mshtml (the IE DOM interop assembly, not served by any package registry here):
// only the interfaces and members the client names. Plain interfaces, so the code compiles;
// they are not the COM interfaces of IE's document.
namespace mshtml
{
    /// <summary>The browser's document, as the scripting helpers' Html() methods read it.</summary>
    public interface HTMLDocument
    {
        IHTMLElement documentElement { get; }
    }

    public interface IHTMLElement
    {
        string outerHTML { get; }
    }

    /// <summary>Type of the windows' _docEvent fields.</summary>
    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_oncontextmenuEventHandler oncontextmenu;
    }

    /// <summary>Handler of the document's oncontextmenu; returning false cancels the browser's menu.</summary>
    public delegate bool HTMLDocumentEvents2_oncontextmenuEventHandler(IHTMLEventObj pEvtObj);

    /// <summary>Parameter of the windows' _docEvent_oncontextmenu handlers.</summary>
    public interface IHTMLEventObj
    {
    }
}
