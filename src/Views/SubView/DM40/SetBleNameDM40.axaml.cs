/*
 * Panel for changing a DM40's Bluetooth name: loading fills the text box from the shared
 * parameters object, confirming copies the text back and awaits the send command, and cancel or a
 * border press just hides it. Both properties must be set before the control loads.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia;
using System;
using Avalonia.Input;
using Avalonia.Threading;

namespace TELTAFEN
{
    public partial class SetBleNameDM40 : UserControl
    {
        public BELMEZAProtocol.DM40.ManageCMD_DM40 manageCMD { get; set; }
        public BELMEZAProtocol.DM40.ParametersDM40 parameters { get; set; }
        public SetBleNameDM40()
        {
            InitializeComponent();
        }


        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            inputEntry.Text = parameters.BleName;
        }


        private async void Button_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                parameters.BleName = inputEntry.Text;
                // Disabled during the await so a second click can't start another send; the
                // finally block re-enables it even when sending fails.
                this.IsEnabled = false;
                await manageCMD.SetBleName();
                parameters.BleName = string.Empty;
                this.IsVisible = false;
            }
            catch (Exception ex)
            {
                // The staged name is cleared on both paths; here the failure message is shown
                // after clearing it.
                parameters.BleName = string.Empty;
                await BELMEZAUtils.MessageBox.Show(this, Strings.Strings.Tip_SetFail + ex.Message);
            }
            finally
            {
                this.IsEnabled = true;
            }


        }

        private void Button_Click_1(object? sender, RoutedEventArgs e)
        {
            this.IsVisible = false;
        }

        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            this.IsVisible = false;
        }
    }
}
