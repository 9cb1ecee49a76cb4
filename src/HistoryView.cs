/*
 * Holds one history entry as two display strings, When and Text.
 */
namespace Sweepwise
{
    public class HistoryView
    {
        public string When { get; set; }
        public string Text { get; set; }
    }
}
