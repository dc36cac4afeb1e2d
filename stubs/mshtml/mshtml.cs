// Stand-in for Microsoft's mshtml interop assembly, which Internet Explorer brings and no
// registry here serves: only the types that GetWebSiteThumb uses, so that it builds.
namespace mshtml
{
    public interface IHTMLElement
    {
    }

    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
    }

    public struct _RemotableHandle
    {
    }
}
