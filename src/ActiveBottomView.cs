/*
 * Lists the panes the bottom view can show, plus None when no pane is shown.
 */
namespace FTM.Research
{
    internal enum ActiveBottomView
    {
        Notes,
        Media,
        Facts,
        None,
    }
}
