// Stand-in for HandyControl's LoadingCircle: the window only places it, hidden, and never shows it,
// so it draws nothing.
using System.Windows.Controls;

namespace HandyControl.Controls
{
    public class LoadingCircle : Control
    {
    }
}
