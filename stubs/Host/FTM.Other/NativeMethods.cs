// Stand-in for the host's FTM.NativeMethods / FTM.UnsafeNativeMethods: the web-browser host-UI structs and interfaces (plain, no COM needed here).
using System;

namespace FTM.NativeMethods
{
    public static class HResult
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
    }

    public enum Msgs
    {
        WM_CHAR = 0x0102,
    }

    [Flags]
    public enum DOCHOSTUIFLAG
    {
        SCROLL_NO = 0x8,
        NO3DOUTERBORDER = 0x200000,
        DISABLE_SCRIPT_INACTIVE = 0x10,
        FLAT_SCROLLBAR = 0x80,
        THEME = 0x40000,
        NOTHEME = 0x80000,
    }

    public struct POINT
    {
        public int x;
        public int y;
    }

    public struct MSG
    {
        public IntPtr hwnd;
        public int message;
        public IntPtr wParam;
        public IntPtr lParam;
        public int time;
        public int pt_x;
        public int pt_y;
    }

    public class COMRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// Unlike the Windows DOCHOSTUIINFO structure, this class has no pchHostCss or pchHostNS fields
    /// and no fixed layout, so it cannot be passed to a real browser control.
    /// </summary>
    public class DOCHOSTUIINFO
    {
        public int cbSize;
        public int dwFlags;
        public int dwDoubleClick;
    }
}

namespace FTM.UnsafeNativeMethods
{
    using FTM.NativeMethods;

    /// <summary>
    /// These interfaces are empty and have no COM import attributes, unlike the Windows OLE
    /// interfaces of the same names, which declare methods.
    /// </summary>
    public interface IOleInPlaceActiveObject { }
    public interface IOleCommandTarget { }
    public interface IOleInPlaceFrame { }
    public interface IOleInPlaceUIWindow { }
    public interface IOleDropTarget { }

    public interface IDocHostUIHandler
    {
        int ShowContextMenu(int dwID, POINT pt, object pcmdtReserved, object pdispReserved);
        int GetHostInfo(DOCHOSTUIINFO info);
        int ShowUI(int dwID, IOleInPlaceActiveObject activeObject, IOleCommandTarget commandTarget, IOleInPlaceFrame frame, IOleInPlaceUIWindow doc);
        int HideUI();
        int UpdateUI();
        int EnableModeless(bool fEnable);
        int OnDocWindowActivate(bool fActivate);
        int OnFrameWindowActivate(bool fActivate);
        int ResizeBorder(COMRECT rect, IOleInPlaceUIWindow doc, bool fFrameWindow);
        int TranslateAccelerator(ref MSG msg, ref Guid group, int nCmdID);
        int GetOptionKeyPath(string[] pbstrKey, int dw);
        int GetDropTarget(IOleDropTarget pDropTarget, out IOleDropTarget ppDropTarget);
        int GetExternal(out object ppDispatch);
        int TranslateUrl(int dwTranslate, string strURLIn, out string pstrURLOut);
        int FilterDataObject(System.Runtime.InteropServices.ComTypes.IDataObject pDO, out System.Runtime.InteropServices.ComTypes.IDataObject ppDORet);
    }
}

namespace FTM.UnsafeNativeMethods
{
    /// <summary>A browser document that accepts a host UI handler.</summary>
    public interface ICustomDoc
    {
        void SetUIHandler(IDocHostUIHandler handler);
    }

    public static class CustomDoc
    {
        /// <summary>Gives the document the handler it consults for menus, keys and host info.</summary>
        public static void SetUIHandler(ICustomDoc doc, object handler)
        {
            doc?.SetUIHandler(handler as IDocHostUIHandler);
        }
    }
}
