namespace FTM.Research.Views.SearchView
{
    /// <summary>
    /// Browser engines and hosts a search view can use, plus NONE.
    /// </summary>
    public enum WebBrowserType
    {
        CefWinForm,
        CefWpf,
        IE,
        EdgeWinForm,
        EdgeWPF,
        NONE
    }
}
