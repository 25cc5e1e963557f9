/*
 * Main window that opens test dialogs and feeds a live waveform chart. OnLoaded takes the chart's
 * model, configures one line on it and starts it, and the second test button then adds random
 * samples to that model.
 */
using System;
using System.Drawing;
using TELTAFEN.ObdeZo.Waveform;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace TELTAFEN.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Set only in OnLoaded, so BleTest2_ClickHandler reads it after the window has loaded.
    /// </summary>
    private WaveformUIModel model;
    System.Random random = new System.Random();

    public MainWindow()
    {
        InitializeComponent();
        btn_bletest.Click += BleTest_ClickHandler;
        btn_test2.Click += BleTest2_ClickHandler;
        btn_test3.Click += BleTest3_ClickHandler;
    }
    public async void BleTest_ClickHandler(object sender, RoutedEventArgs args)
    {
        ScanDevWondow window = new ScanDevWondow();
        await window.ShowDialog(this);
    }

    public async void BleTest2_ClickHandler(object sender, RoutedEventArgs args)
    {
       
        // NextDouble returns a value from 0 up to but not including 1, which is added as a
        // single-value point.
        float random_number = (float)random.NextDouble();
        
        WaveformUIModel ui_model = model;
        ui_model.AddPointOfTime([random_number]);
    }
    public async void BleTest3_ClickHandler(object sender, RoutedEventArgs args)
    {
        TestWindows window = new TestWindows();
        window.ShowDialog(this);
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        model = belmeza_wave.model;
        model.IsShowStatisticsInfo = true;
        model.IsShowLastValues = false;
        model.LineModels.Add(new LineModel("test1","V", Color.FromArgb(255, 141, 26), 1));
    
        model.InitTime();
        model.InitDM40();
        model.Start();
    }
}
