/*
 * Shows a short tip over the view, white for normal notices and red for errors, and hides it when
 * its border is pressed. Show, ShowErr and Hide post their changes through the UI dispatcher, so
 * code on any thread can call them.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace TELTAFEN
{
    public partial class TipInfo : UserControl
    {
        public TipInfo()
        {
            InitializeComponent();
        }

        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            this.IsVisible = false;
        }

        public void Hide()
        {
            // Posted actions run in call order, so a Hide called after Show ends with the tip
            // hidden.
            Dispatcher.UIThread.Post(() => { this.IsVisible = false; });
        }
        public void Show(string str)
        {
            Dispatcher.UIThread.Post(() =>
            {
                lab_tip.Text = str;
                this.IsVisible = true;
                lab_tip.Foreground = APPConstUtils.ColorHelper.WhiteBrush;
            });
        }
        public void ShowErr(string str)
        {
            Dispatcher.UIThread.Post(() => {
                lab_tip.Text = str;
                this.IsVisible = true;
                lab_tip.Foreground = APPConstUtils.ColorHelper.RedBrush;
            });
        }



    }
}
