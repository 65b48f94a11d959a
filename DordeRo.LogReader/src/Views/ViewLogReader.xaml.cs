/*
 * Lets a user browse log entries from SQLExpressService by log day, strategy, symbol and
 * time-of-day window. Initialize must run first, because it creates the Database that
 * PopulateFields and the selection handlers query. PopulateFields lists the days newest first and
 * selects the first. Choosing a date reloads the strategy and symbol lists for that day. The
 * get-logs button queries Logs and binds them to the list, choosing an entry shows its message,
 * and the refresh button restores the defaults and empties the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DordeRo.Domain.Helpers;
using DordeRo.LogReader.Data;
using DordeRo.LogReader.Helpers;

namespace DordeRo.LogReader.Views
{
    /// <summary>
    /// Interaction logic for ViewLogReader.xaml
    /// </summary>
    public partial class ViewLogReader : UserControl
    {
        public LogMessenger Log { get; set; }
        public SQLExpressService Database { get; set; }
        public List<DateTime> TradingDays { get; set; }
        public List<LogEntry> Logs { get; set; }
        public ViewLogReader()
        {
            InitializeComponent();
        }

        public void Initialize(LogMessenger log)
        {
            Log = log;
            Database = new SQLExpressService(Log);
            PopulateFields();

            // Only the time of day of these values is read when querying, so the calendar date
            // here does not matter: the default window is 00:00:00 to 23:59:59.
            TpHourFrom.SelectedTime = new DateTime(2018, 9, 13, 00, 00, 00, 000);
            TpHourTo.SelectedTime = new DateTime(2018, 9, 13, 23, 59, 59, 000);
        }

        public void PopulateFields()
        {
            TradingDays = Database.GetLogDays();
            List<string> logDayStrs = new List<string>();
            foreach (DateTime day in TradingDays)
            {
                logDayStrs.Add(day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            }

            // Newest day first, so index 0 selects the most recent log day. With no logged days
            // nothing is selected and there are no symbols to list.
            logDayStrs = logDayStrs.OrderByDescending(x => DateTime.ParseExact(x, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)).ToList();
            CbxDates.ItemsSource = logDayStrs;
            // In WPF this selection change also raises CbxDates_OnSelectionChanged, which loads
            // the strategies and symbols for the chosen day.
            CbxDates.SelectedIndex = 0;
            if (CbxDates.SelectedItem == null)
            {
                return;
            }

            var lst = Database.GetSymbols(DateTime.ParseExact(CbxDates.SelectedItem.ToString(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            // Sorted in place with the default comparer, so symbols appear in ascending order.
            lst.Sort();
            CbxSymbols.ItemsSource = lst;
            CbxSymbols.SelectedIndex = 0;
        }

        private void BtnGetLogs_OnClick(object sender, RoutedEventArgs e)
        {
            // Both combo boxes need a selected value, or ToString is called on null.
            string symbol = CbxSymbols.SelectedValue.ToString();
            string strategy = CbxStrategies.SelectedValue.ToString();
            DateTime date = DateTime.ParseExact(CbxDates.SelectedItem.ToString(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // Only TimeOfDay is passed on, so the window is applied within the chosen date, for
            // example 09:30 to 16:00.
            TimeSpan hrFrom = TpHourFrom.SelectedTime.Value.TimeOfDay;
            TimeSpan hrTo = TpHourTo.SelectedTime.Value.TimeOfDay;
            Logs = Database.GetLogs(symbol, strategy, date, hrFrom, hrTo);

            SetLogsDataSource();
            RefreshList();
        }

        private void BtnRefresh_OnClick(object sender, RoutedEventArgs e)
        {
            PopulateFields();
            // The same defaults as in Initialize are applied again here.
            TpHourFrom.SelectedTime = new DateTime(2018, 9, 13, 00, 00, 00, 000);
            TpHourTo.SelectedTime = new DateTime(2018, 9, 13, 23, 59, 59, 000);
            CbxStrategies.SelectedIndex = 0;
            CbxSymbols.SelectedIndex = 0;
            TbxLogMessage.Text = "";
            // Logs is null until the first query. Clearing the same list instance that is already
            // bound does not update the ListBox by itself, so the rebind and refresh below are
            // needed.
            Logs?.Clear();
            SetLogsDataSource();
        }

        private void SetLogsDataSource()
        {
            LBLogTimes.ItemsSource = Logs;
            RefreshList();
        }

        private void RefreshList()
        {

            // List<LogEntry> sends no change notifications, so the default view is refreshed by
            // hand to show its current contents. The ?. operator skips this when no view is
            // returned.
            ICollectionView view = CollectionViewSource.GetDefaultView(LBLogTimes.ItemsSource);
            view?.Refresh();
        }

        private void LBLogTimes_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the selection is cleared, the item is null and the previous message stays in the
            // text box.
            if (((ListBox)sender).SelectedItem is LogEntry item)
            {
                TbxLogMessage.Text = item.Message;
            }
        }

        private void CbxDates_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against a null selection, which occurs when the date list is empty or is
            // being replaced.
            if (CbxDates.SelectedItem == null)
            {
                return;
            }

            var date = DateTime.ParseExact(CbxDates.SelectedItem.ToString(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var strats = Database.GetStrategies(date);
            CbxStrategies.ItemsSource = strats;
            CbxStrategies.SelectedIndex = 0;
            var symbs = Database.GetSymbols(date);
            symbs.Sort();
            CbxSymbols.ItemsSource = symbs;
            CbxSymbols.SelectedIndex = 0;
        }
    }
}
