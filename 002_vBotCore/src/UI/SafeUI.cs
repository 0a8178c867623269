/*
 * Runs a delegate on a control's owning thread through the blocking Control.Invoke when
 * InvokeRequired is true, otherwise directly; the generic form returns the delegate's result.
 */
using vBot.Core.Theming;

namespace vBot.Core.UI;

public static class SafeUI
{
    public static void Invoke(Control control, Action action)
    {
        if (control.InvokeRequired)
        {
            control.Invoke(action);
        }
        else
        {
            action();
        }
    }

    public static T Invoke<T>(Control control, Func<T> func)
    {
        if (control.InvokeRequired)
        {
            return (T)control.Invoke(func);
        }
        else
        {
            return func();
        }
    }
}
