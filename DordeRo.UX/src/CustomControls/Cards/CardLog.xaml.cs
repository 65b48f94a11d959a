/*
 * Exposes the log collections of a LogMessenger as six bindable properties for the card's XAML.
 * Initialize assigns each messenger collection to a property whose setter raises PropertyChanged,
 * so the bindings switch to the new collections. Entries added to those ObservableCollections
 * afterwards reach the view through the collections' own change notifications. The backing fields
 * start null, so the views show nothing until the properties are set.
 */
namespace DordeRo.UX.CustomControls.Cards
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows.Controls;

    using DordeRo.Domain.Data;
    using DordeRo.Domain.Helpers;
    using DordeRo.Domain.Inheritance;

    /// <summary>
    ///     Interaction logic for CardLog.xaml
    /// </summary>
    public partial class CardLog : UserControl, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Backing fields for the properties below. Each is replaced as a whole and is never filled
        /// here.
        /// </summary>
        private ObservableCollection<LogEntry> logBrokerView;

        private ObservableCollection<LogEntry> logDataUpdateView;

        private ObservableCollection<LogEntry> logErrorView;

        private ObservableCollection<LogEntry> logExecutionsView;

        private ObservableCollection<LogEntry> logInfoView;

        private ObservableCollection<LogEntry> logExecutionsFlow;

        #endregion

        #region Construction

        /// <summary>
        ///     Constructor
        /// </summary>
        public CardLog()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        public ObservableCollection<LogEntry> LogBrokerView
        {
            get
            {
                return this.logBrokerView;
            }
            set
            {
                this.logBrokerView = value;
                // The string must match the property name exactly, or bindings on LogBrokerView
                // will not update.
                this.NotifyPropertyChanged("LogBrokerView");
            }
        }

        public ObservableCollection<LogEntry> LogDataUpdateView
        {
            get
            {
                return this.logDataUpdateView;
            }
            set
            {
                this.logDataUpdateView = value;
                this.NotifyPropertyChanged("LogDataUpdateView");
            }
        }

        public ObservableCollection<LogEntry> LogErrorView
        {
            get
            {
                return this.logErrorView;
            }
            set
            {
                this.logErrorView = value;
                this.NotifyPropertyChanged("LogErrorView");
            }
        }

        public ObservableCollection<LogEntry> LogExecutionsView
        {
            get
            {
                return this.logExecutionsView;
            }
            set
            {
                this.logExecutionsView = value;
                this.NotifyPropertyChanged("LogExecutionsView");
            }
        }

        public ObservableCollection<LogEntry> LogInfoView
        {
            get
            {
                return this.logInfoView;
            }
            set
            {
                this.logInfoView = value;
                this.NotifyPropertyChanged("LogInfoView");
            }
        }

        public ObservableCollection<LogEntry> LogExecutionsFlow
        {
            get
            {
                return this.logExecutionsFlow;
            }
            set
            {
                this.logExecutionsFlow = value;
                this.NotifyPropertyChanged("LogExecutionsFlow");
            }
        }

        // Declare the event
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used only to reach the collections in Initialize. Setting it directly does not change
        /// any of the six views.
        /// </summary>
        public LogMessenger LogMessenger { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// A null messenger throws on first access. Three source names differ from their targets:
        /// LogErrors feeds LogErrorView, LogDataUpdates feeds LogDataUpdateView, and LogExecsFlow
        /// feeds LogExecutionsFlow.
        /// </summary>
        public void Initialize(LogMessenger log)
        {
            this.LogMessenger = log;

            this.LogInfoView = this.LogMessenger.LogInfo;
            this.LogBrokerView = this.LogMessenger.LogBroker;
            this.LogErrorView = this.LogMessenger.LogErrors;
            this.LogExecutionsView = this.LogMessenger.LogExecutions;
            this.LogDataUpdateView = this.LogMessenger.LogDataUpdates;
            this.LogExecutionsFlow = this.LogMessenger.LogExecsFlow;
        }

        public void Initialize(string messages)
        {
        }

        // Create the OnPropertyChanged method to raise the event
        private void NotifyPropertyChanged(string property)
        {
            // With no subscriber the event is null and nothing is raised. Otherwise every handler
            // receives the card as sender and the property name in the arguments.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
