/*
 * Names the browser engine choice: CEF (0), IE (1) or NONE (2).
 */
namespace FTM.Research.Views.SearchView
{
    public enum WebBrowserType
    {
        CEF = 0,
        IE = 1,
        NONE = 2
    }
}
