/*
 * Shows modal notice dialogs built on TipViewWindow.
 */
using TELTAFEN.APPConstUtils;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace TELTAFEN.BELMEZAUtils;

public static class MessageBox
{
    public static async Task Show(Window owner, string message)
    {
        var tipWindow = new TipViewWindow();
        tipWindow.ShowOK("提示", message);
        await tipWindow.ShowDialog(owner);
    }

    public static async Task Show(UserControl control, string message)
    {
        // The owner is the window at the control's visual root.
        var owner = control.GetVisualRoot() as Window;
        var tipWindow = new TipViewWindow();
        tipWindow.ShowOK("提示", message);
        await tipWindow.ShowDialog(owner!);
    }

    /// <summary>
    /// Owned by the main window, it returns the dialog's bool result.
    /// </summary>
    public static async Task<bool> ShowDialog(string title, string tip)
    {
        return await new TipViewWindow(title, tip).ShowDialog<bool>(APPStaticFun.GetMainWindows());
    }
}
