/*
 * Shows a popup picker with five options for which lines of a waveform chart are visible. The
 * control creates its view model and registers itself as the host, so the view model can hide it.
 * Choosing an option marks that option's brush orange and the rest white, switches the three chart
 * lines on or off, and then closes the picker. Option 4 is preselected in the constructor, before
 * any model exists, so that first call changes only the highlight.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using TELTAFEN.ObdeZo.Waveform;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace TELTAFEN
{
    public partial class ChartTypeViewSelect : UserControl
    {
        private  ChartTypeViewSelectViewModel viewModel;

        public WaveformUIModel Model
        {
            set
            {
                // Setting the model does not reapply the current option, so the lines change only
                // on the next pick.
                viewModel.model = value;
            }
        }
        public ChartTypeViewSelect()
        {
            InitializeComponent();
            viewModel = new ChartTypeViewSelectViewModel();
            viewModel.HostControl = this;
            this.DataContext = viewModel;
        }

        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Pressing the border closes the picker and leaves the current option as it was.
            IsVisible = false;
        }
    }

    public class ChartTypeViewSelectViewModel: INotifyPropertyChanged
    {
        public UserControl HostControl { get; set; }
        private IBrush _vbg = Brushes.Orange;
        public IBrush vbg
        {
            get { return _vbg; }
            set { _vbg = value; OnPropertyChanged(nameof(vbg)); }
        }
        private IBrush _cbg = Brushes.White;
        public IBrush cbg
        {
            get { return _cbg; }
            set { _cbg = value; OnPropertyChanged(nameof(cbg)); }
        }

        private IBrush _pbg = Brushes.White;
        public IBrush pbg
        {
            get { return _pbg; }
            set { _pbg = value; OnPropertyChanged(nameof(pbg)); }
        }
        private IBrush _vcbg = Brushes.White;
        public IBrush vcbg
        {
            get { return _vcbg; }
            set { _vcbg = value; OnPropertyChanged(nameof(vcbg)); }
        }

        private IBrush _vcpbg = Brushes.White;
        public IBrush vcpbg
        {
            get { return _vcpbg; }
            set { _vcpbg = value; OnPropertyChanged(nameof(vcpbg)); }
        }
        public ICommand CloseCommand { get; }
        public ICommand SelectOptionCommand { get; }

        public WaveformUIModel model;

        public ChartTypeViewSelectViewModel()
        {
            CloseCommand = new RelayCommand<object>(_ => OnClose());
            SelectOptionCommand = new RelayCommand<object>(OnSelectOption);
            SetSelected(4);
        }

        private void OnClose()
        {
        }

       
        private void OnSelectOption(object? param)
        {
            int idx = 0;
            // A string parameter such as "3" becomes 3. A boxed int is used directly. Any other
            // value, including null or unparsable text, falls back to 0.
            if (param is string s && int.TryParse(s, out var i))
                idx = i;
            else if (param is int ii)
                idx = ii;

            SetSelected(idx);
            // This relies on the control's constructor having set HostControl first.
            HostControl.IsVisible = false;
        }

        private void SetSelected(int idx)
        {
            // An index from 0 to 4 turns exactly one brush orange; any other index leaves all five
            // white.
            vbg = idx == 0 ? Brushes.Orange : Brushes.White;
            cbg = idx == 1 ? Brushes.Orange : Brushes.White;
            pbg = idx == 2 ? Brushes.Orange : Brushes.White;
            vcbg = idx == 3 ? Brushes.Orange : Brushes.White;
            vcpbg = idx == 4 ? Brushes.Orange : Brushes.White;

            // With no model, only the highlight is updated.
            if (model == null)
                return;
            // 根据选项重新显示组合
            model.SetLineShow(0, idx == 0 || idx == 3 || idx == 4);
            model.SetLineShow(1, idx == 1 || idx == 3 || idx == 4);
            model.SetLineShow(2, idx == 2 || idx == 4);
        }


        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
