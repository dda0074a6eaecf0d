// Stand-in for PresentationFramework, which Mono lacks: the MessageBoxResult enum alone,
// with the values of the Win32 dialog results.
namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }
}
