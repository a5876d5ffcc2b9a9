/*
 * Shows the lines of the logger service's log file on a page, reading them once when the nested
 * view model is created and again each time RefreshCommand runs.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Haulier.Services.Interface;
using Microsoft.Maui.Controls;

namespace Haulier.Layouts;

public partial class LogView : ContentPage
{
    public LogView()
    {
        InitializeComponent();
        BindingContext = new LogViewViewModel();
    }

    // ViewModel inner class
    private class LogViewViewModel: BindableObject
    {
        public ObservableCollection<string> Logs { get; set; } = new();
        public ICommand RefreshCommand { get; }

        public LogViewViewModel()
        {
            RefreshCommand = new Command(LoadLogs); // Command for refreshing logs
            LoadLogs(); // Load logs initially
        }

        private void LoadLogs()
        {
            string? logFilePath = App.GetService<ILoggerService>().GetLogFilePath();
            // With no path or no file, the previous Logs stay unchanged, so a refresh never clears
            // the list.
            if (logFilePath == null) return;
            if (File.Exists(logFilePath))
            {
                var logLines  = File.ReadLines(logFilePath).ToList();
                var logsCollection = new ObservableCollection<string>();
                foreach (var line in logLines)
                {
                    logsCollection.Add(line);
                }

                // The whole collection is swapped rather than filled in place, so the property
                // change below is what makes bindings show the new lines.
                Logs = logsCollection;
                OnPropertyChanged(nameof(Logs));
            }
        }
    }
}
