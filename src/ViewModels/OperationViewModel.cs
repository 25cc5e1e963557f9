/*
 * Holds a collection of page controls together with the row and column counts a grid uses to lay
 * them out. Either count raises a change notification when it actually changes. LoadDevices
 * empties the collection and then sizes the grid from how many pages it holds.
 */
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TELTAFEN.ViewModels
{
    public class OperationViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<UserControl> DevicePages { get; } = new ObservableCollection<UserControl>();

        private int _gridRows = 1;
        private int _gridColumns = 1;

        public int GridRows
        {
            get => _gridRows;
            // Notifies only on a real change, so assigning the same count is silent.
            set { if (_gridRows != value) { _gridRows = value; OnPropertyChanged(nameof(GridRows)); } }
        }

        public int GridColumns
        {
            get => _gridColumns;
            set { if (_gridColumns != value) { _gridColumns = value; OnPropertyChanged(nameof(GridColumns)); } }
        }

        public OperationViewModel()
        {

        }

        public void LoadDevices(List<String> devices)
        {
            // Clearing first means the sizing below counts only pages added in this call. One page
            // gives 1x1, two give 1x2 side by side, three or four share a 2x2 grid, and zero or
            // more than four fall back to 1x1.
            DevicePages.Clear();
            foreach (var device in devices)
            {
            }

            // Adjust grid based on device count
            if (DevicePages.Count == 1)
            {
                GridRows = 1;
                GridColumns = 1;
            }
            else if (DevicePages.Count == 2)
            {
                GridRows = 1;
                GridColumns = 2;
            }
            else if (DevicePages.Count == 3 || DevicePages.Count == 4)
            {
                GridRows = 2;
                GridColumns = 2;
            }
            else
            {
                GridRows = 1;
                GridColumns = 1;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
