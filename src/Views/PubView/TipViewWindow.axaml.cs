/*
 * Shows a dialog with a title and a message, optionally with confirm and cancel buttons, and
 * closes it with a boolean result. The Show overloads queue their control changes on the UI thread
 * and choose which parts are visible: a plain notice, a confirm/cancel prompt, or an OK-only
 * prompt. Confirming first awaits the optional EnterAction, then closes with true. Cancelling
 * closes with false, and a press on the border closes with no result.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;
using System.Threading.Tasks;

namespace TELTAFEN;

public partial class TipViewWindow : Window
{
    public TipViewWindow()
    {
        InitializeComponent();
    }
    public TipViewWindow(string title, string tip)
    {
        InitializeComponent();
        this.lab_title.Text = title;
        this.lab_tip.Text = tip;
    }
    /// <summary>
    /// Awaited before the window closes on confirm; if it throws, Result is not set and Close is
    /// skipped, so the window stays open.
    /// </summary>
    public Func<Task> EnterAction;
    public bool Result { get; private set; }
    public int EventIndex { get; set; }
    private async Task OnEnterActionAsync()
    {
        if (EnterAction != null)
        {
            await EnterAction();
        }
    }
    /// <summary>
    /// Result is only set to true after EnterAction completes.
    /// </summary>
    private async void Button_Click(object sender, RoutedEventArgs e)
    {
        await OnEnterActionAsync();
        Result = true;
        this.Close(Result);
    }
    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
        Result = false;
        this.Close(Result);
    }
    private void Border_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Closes without a result value, so Result keeps whatever it held before.
        this.Close();
    }

    /// <summary>
    /// With both buttons hidden, the border press is the only close handler here.
    /// </summary>
    public void Show(string tip)
    {
        // Post returns at once, so the text and visibility change only after the UI thread runs
        // the queued work.
        Dispatcher.UIThread.Post(() =>
        {
            this.lab_tip.Text = tip;
            this.lab_tip.IsVisible = true;
            this.btn_ok.IsVisible = false;
            this.btn_cacle.IsVisible = false;
            this.lab_title.IsVisible = false;
            this.IsVisible = true;
        });
    }
    public void Show(string title, string tip)
    {
        Dispatcher.UIThread.Post(() =>
        {
            this.lab_title.Text = title;
            this.lab_tip.Text = tip;
            this.lab_title.IsVisible = true;
            this.lab_tip.IsVisible = true;
            this.btn_ok.IsVisible = true;
            this.btn_cacle.IsVisible = true;
            this.IsVisible = true;
        });
    }
    /// <summary>
    /// Same as the two-argument Show, but it also stores index in EventIndex for the caller to read
    /// back.
    /// </summary>
    public void Show(string title, string tip, int index)
    {
        Dispatcher.UIThread.Post(() =>
        {
            this.lab_title.Text = title;
            this.lab_title.IsVisible = true;
            this.lab_tip.Text = tip;
            this.lab_tip.IsVisible = true;
            this.EventIndex = index;
            this.btn_ok.IsVisible = true;
            this.btn_cacle.IsVisible = true;
            this.IsVisible = true;
        });
    }
    public void ShowOK(string title, string tip)
    {
        Dispatcher.UIThread.Post(() =>
        {
            this.lab_title.Text = title;
            this.lab_tip.Text = tip;
            this.lab_tip.IsVisible = true;
            this.lab_title.IsVisible = true;
            this.btn_ok.IsVisible = true;
            // Only the confirm button shows, so this prompt cannot close with a false result.
            this.btn_cacle.IsVisible = false;
            this.IsVisible = true;
        });
    }
}
