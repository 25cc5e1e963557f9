/*
 * Overlays a message in one of three layouts: tip alone, title with tip, or title and tip with OK
 * and cancel buttons. Each Show overload posts to the UI thread and sets the visibility of all
 * four parts, so no earlier layout carries into the next. OK hides the view and then awaits the
 * caller's EnterAction, while cancel and border presses only hide it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TELTAFEN
{
    public partial class TipView : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Written only by the three-argument Show; the other overloads keep whatever value it last
        /// had.
        /// </summary>
        public int EventIndex { get; set; }
        // 定义一个无参数、有返回值的异步委托
        public Func<Task>? EnterAction;

        /// <summary>
        /// When no callback is assigned, this completes at once.
        /// </summary>
        private async Task OnEnterActionAsync()
        {
            if (EnterAction != null)
            {
                await EnterAction();
            }
        }

        public TipView()
        {
            InitializeComponent();
            // Binding to itself lets the XAML read this control's own properties.
            this.DataContext = this;
        }
        /// <summary>
        /// Hiding before the await closes the overlay even while a slow callback is still running.
        /// </summary>
        private async void Button_Click(object? sender, RoutedEventArgs e) // 明确声明为 async void
        {
            this.IsVisible = false;

            await OnEnterActionAsync();
        }
        private void Button_Click_1(object? sender, RoutedEventArgs e)
        {
            this.IsVisible = false;
        }
        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            this.IsVisible = false;
        }
        /// <summary>
        /// Tip-only layout: both buttons are hidden, so pressing the border is the way to close it.
        /// </summary>
        public void Show(string tip)
        {
            Dispatcher.UIThread.Post(() =>
            {
                lab_tip.Text = tip;
                lab_tip.IsVisible = true;
                btn_ok.IsVisible = false;
                btn_cacle.IsVisible = false;
                lab_title.IsVisible = false;
                this.IsVisible = true;
            });
        }
        public void Show(string title, string tip)
        {
            Dispatcher.UIThread.Post(() =>
            {
                lab_title.Text = title;
                lab_tip.Text = tip;
                lab_title.IsVisible = true;
                lab_tip.IsVisible = true;
                btn_ok.IsVisible = false;
                btn_cacle.IsVisible = false;
                this.IsVisible = true;
            });
        }
        /// <summary>
        /// EventIndex is set inside the posted action, so it changes on the UI thread after Show
        /// returns, not immediately.
        /// </summary>
        public void Show(string title, string tip,int index)
        {
            Dispatcher.UIThread.Post(() =>
            {
                lab_title.Text = title;
                lab_title.IsVisible = true;
                lab_tip.Text = tip;
                lab_tip.IsVisible = true;
                this.EventIndex = index;
                btn_ok.IsVisible = true;
                btn_cacle.IsVisible = true;
                this.IsVisible = true;
            });
        }
    }
}
