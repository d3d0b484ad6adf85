/*
 * Backs a day-by-day programme table for one channel. Callers fill EpgData with lists of rows
 * keyed by day name, and clicking one of the four day buttons sets SelectedEpgData, which looks up
 * that day's list and passes it into TimeTableSource for display. The four day flags are set so
 * that one is on and the others off, and their setters write straight to the toggle controls
 * instead of raising change notifications. Most other state is held in plain properties that raise
 * PropertyChanged, and a double-click on a row or the cancel button raises a bubbling routed
 * event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using libmpv.Collections;
using belreren.Extensions;
using belreren.M3U.Xtream.Entities;

namespace belreren.Controls.Epg
{
    /// <summary>
    /// TimeTableView.xaml etkileşim mantığı
    /// </summary>
    public partial class TimeTableView : UserControl,INotifyPropertyChanged
    {
        public TimeTableView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Starts as an empty dictionary so lookups work before any data is assigned; its keys are
        /// the day names the click handlers use: Yesterday, Today, AfterYesterday and OldYesterday.
        /// </summary>
        private Dictionary<string,List<MagEpgDataTableItem>> _epgData = new Dictionary<string, List<MagEpgDataTableItem>>();
        /// <summary>
        /// The current day key; ClearInfo writes this field directly so that it skips the lookup
        /// done by the SelectedEpgData setter.
        /// </summary>
        private string _selectedEpgData;

        
        /// <summary>
        /// All four visibility fields start Collapsed, so the logo and the extra days stay hidden
        /// until a caller shows them.
        /// </summary>
        private Visibility _logoVisibility = Visibility.Collapsed;
        private Visibility _yesterdayVisibility = Visibility.Collapsed;
        private Visibility _afterYesterdayVisibility = Visibility.Collapsed;
        private Visibility _oldYesterdayVisibility = Visibility.Collapsed;
        
        //toggle button
        private bool _isCheckedYesterday;
        /// <summary>
        /// These flags mirror the day buttons, and the property setters below keep the flags and
        /// the controls in step.
        /// </summary>
        private bool _isCheckedToday;
        private bool _isAfterYesterday;
        private bool _isOldYesterday;
        private ObservableCollectionEx<MagEpgDataTableItem> _timeTableSource;
        private MagEpgDataTableItem _selectedMagEpgItem;
        private string _afterYesterdayName;
        private string _oldYesterdayName;
        private string _epgChannelName;


        public static readonly DependencyProperty TimeTableFontSizeProperty =
            DependencyProperty.Register(@"TimeTableFontSize", typeof(double), typeof(TimeTableView),
                new PropertyMetadata(18.0));
        

        //Event

        
        public static readonly RoutedEvent CancelTimeTableClickEvent = EventManager.RegisterRoutedEvent(@"CancelTimeTableClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeTableView));
        
        public static readonly RoutedEvent TimeTableSelectedItemEvent = EventManager.RegisterRoutedEvent(@"TimeTableSelectedItem",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeTableView));

        /// <summary>
        /// The setter neither raises PropertyChanged nor refreshes TimeTableSource, so new data
        /// reaches the table only when SelectedEpgData is set again; after null is assigned, every
        /// day lookup does nothing.
        /// </summary>
        public Dictionary<string,List<MagEpgDataTableItem>> EpgData
        {
            get { return _epgData; }
            set
            {
                _epgData = value;
            }
        }
        /// <summary>
        /// Raises PropertyChanged because the collection reference can be replaced, for example
        /// when SelectedEpgData creates it on first use.
        /// </summary>
        public ObservableCollectionEx<MagEpgDataTableItem> TimeTableSource
        {
            get { return _timeTableSource; }
            set
            {
                _timeTableSource = value; 
                RaisePropertyChanged(nameof(TimeTableSource));
            }
        }

        /// <summary>
        /// Holds the row that the double-click handler sends; nothing in this class sets it, so it
        /// has to be assigned from outside before a double-click has any effect.
        /// </summary>
        public MagEpgDataTableItem SelectedMagEpgItem
        {
            get { return _selectedMagEpgItem; }
            set
            {
                _selectedMagEpgItem = value; 
                RaisePropertyChanged(nameof(SelectedMagEpgItem));
            }
        }

        public Visibility LogoVisibility
        {
            get => _logoVisibility;
            set
            {
                _logoVisibility = value;
                RaisePropertyChanged(nameof(LogoVisibility));
            }
        }

        public Visibility YesterdayVisibility
        {
            get => _yesterdayVisibility;
            set
            {
                _yesterdayVisibility = value;
                RaisePropertyChanged(nameof(YesterdayVisibility));
            }
        }

        public Visibility AfterYesterdayVisibility
        {
            get => _afterYesterdayVisibility;
            set
            {
                _afterYesterdayVisibility = value;
                RaisePropertyChanged(nameof(AfterYesterdayVisibility));
            }
        }

        public Visibility OldYesterdayVisibility
        {
            get => _oldYesterdayVisibility;
            set
            {
                _oldYesterdayVisibility = value;
                RaisePropertyChanged(nameof(OldYesterdayVisibility));
            }
        }

        public string AfterYesterdayName
        {
            get => _afterYesterdayName;
            set
            {
                this._afterYesterdayName = value;
                RaisePropertyChanged(nameof(AfterYesterdayName));
            }
        }

        public string OldYesterdayName
        {
            get => _oldYesterdayName;
            set
            {
                _oldYesterdayName = value;
                RaisePropertyChanged(nameof(OldYesterdayName));
            }
        }

        public string EpgChannelName
        {
            get => _epgChannelName;
            set
            {
                this._epgChannelName = value;
                RaisePropertyChanged(nameof(EpgChannelName));
            }
        }

        /// <summary>
        /// On a hit, the day's list goes into TimeTableSource through ReplaceRange. On a miss, the
        /// key is stored but the table keeps its previous rows; for example, if EpgData holds only
        /// Today, setting Yesterday still leaves the Today rows on screen.
        /// </summary>
        public string SelectedEpgData
        {
            get => _selectedEpgData;
            set
            {
                _selectedEpgData = value;
                // When EpgData is non-null, a null key makes Dictionary.TryGetValue throw
                // ArgumentNullException, so the value must be a string.
                if (EpgData != null && EpgData.TryGetValue(_selectedEpgData, out var source))
                {
                    // The collection is created through the property so PropertyChanged fires and
                    // a bound list switches to the new collection before rows are added.
                    if (TimeTableSource == null)
                    {
                        this.TimeTableSource = new ObservableCollectionEx<MagEpgDataTableItem>();
                    }
                    this.TimeTableSource.ReplaceRange(source);
                }
            }
        }

        /// <summary>
        /// Setting true turns the other three flags and controls off; setting false turns the other
        /// three on, so IsCheckedYesterday = false leaves Today, AfterYesterday and OldYesterday
        /// all checked, and the three setters below behave the same way.
        /// </summary>
        public bool IsCheckedYesterday
        {
            set
            {
                _isCheckedYesterday = value;
                _isCheckedToday = !_isCheckedYesterday;
                _isAfterYesterday = !_isCheckedYesterday;
                _isOldYesterday = !_isCheckedYesterday;
                // The controls are updated here directly, because this setter raises no
                // PropertyChanged that a binding could follow.
                ToggleYesterday.IsChecked = _isCheckedYesterday;
                ToggleToday.IsChecked = !_isCheckedYesterday;
                ToggleAfterYesterday.IsChecked = !_isCheckedYesterday;
                ToggleOldYesterday.IsChecked = !_isCheckedYesterday;
            }
            get => _isCheckedYesterday;
        }

        /// <summary>
        /// Same pattern with Today as the one flag on; the writes come in a different order, but
        /// the end state does not depend on that order.
        /// </summary>
        public bool IsCheckedToday
        {
            set
            {
                _isCheckedToday = value;
                _isAfterYesterday = !_isCheckedToday;
                _isCheckedYesterday = !_isCheckedToday;
                _isOldYesterday = !_isCheckedToday;
                
                ToggleToday.IsChecked = _isCheckedToday;
                ToggleYesterday.IsChecked = !_isCheckedToday;
                ToggleAfterYesterday.IsChecked = !_isCheckedToday;
                ToggleOldYesterday.IsChecked = !_isCheckedToday;
            }
            get => _isCheckedToday;
        }

        public bool IsAfterYesterday
        {
            set
            {
                _isAfterYesterday = value;
                _isCheckedToday = !_isAfterYesterday;
                _isCheckedYesterday = !_isAfterYesterday;
                _isOldYesterday = !_isAfterYesterday;
                ToggleAfterYesterday.IsChecked = _isAfterYesterday;
                ToggleToday.IsChecked = !_isAfterYesterday;
                ToggleYesterday.IsChecked = !_isAfterYesterday;
                ToggleOldYesterday.IsChecked = !_isAfterYesterday;
                
            } 
            get => _isAfterYesterday;
        }

        public bool IsOldYesterday
        {
            set
            {
                _isOldYesterday = value;
                _isCheckedToday = !_isOldYesterday;
                _isCheckedYesterday = !_isOldYesterday;
                _isAfterYesterday = !_isOldYesterday;
                ToggleOldYesterday.IsChecked = _isOldYesterday;
                ToggleAfterYesterday.IsChecked = !_isOldYesterday;
                ToggleToday.IsChecked = !_isOldYesterday;
                ToggleYesterday.IsChecked = !_isOldYesterday;
                
            } 
            get => _isOldYesterday;
        }

        /// <summary>
        /// Unlike the other state here, this is a dependency property, so styles and bindings can
        /// set it; the default is 18.0.
        /// </summary>
        public double TimeTableFontSize
        {
            get => (double) GetValue(TimeTableFontSizeProperty);
            set => SetValue(TimeTableFontSizeProperty, value);
        }
        
        #region Event handlers
        public event RoutedEventHandler CancelTimeTableClick
        {
            add => AddHandler(CancelTimeTableClickEvent, value);
            remove => RemoveHandler(CancelTimeTableClickEvent, value);
        }
        /// <summary>
        /// Raised on double-click with the selected row as the event source rather than this view,
        /// so a handler reads the row from the event args.
        /// </summary>
        public event RoutedEventHandler TimeTableSelectedItem
        {
            add => AddHandler(TimeTableSelectedItemEvent, value);
            remove => RemoveHandler(TimeTableSelectedItemEvent, value);
        }
        
        #endregion

        #region Implement INotifyPropertyChanged

        /// <summary>
        /// Listeners get only a property name, and the day flags, EpgData and SelectedEpgData never
        /// raise this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a subclass can intercept notifications; the null-conditional call skips
        /// raising when nothing has subscribed.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>Empties the table: no days, no rows, no selection.</summary>
        public void ClearInfo()
        {
            // The null-conditional calls tolerate a null EpgData or TimeTableSource, and clearing
            // in place keeps existing references pointing at the same objects.
            EpgData?.Clear();
            TimeTableSource?.Clear();
            // Written to the field rather than the property so no lookup runs with an empty key;
            // LogoVisibility and the four day flags are left unchanged.
            _selectedEpgData = string.Empty;
            YesterdayVisibility = Visibility.Collapsed;
            AfterYesterdayVisibility = Visibility.Collapsed;
            OldYesterdayVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Does nothing while SelectedMagEpgItem is null, so no event is raised without a selected
        /// row.
        /// </summary>
        private void EpgTimeTableItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var source = SelectedMagEpgItem;
            if (source != null)
            { 
                RaiseEvent(new RoutedEventArgs(TimeTableSelectedItemEvent,source));
            }
            
        }
        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelTimeTableClickEvent,this));
            
        }

        /// <summary>
        /// The guard makes a click on the active day do nothing. The key is set before the flag, so
        /// the rows load first and the buttons update after; if the key is missing from EpgData,
        /// the buttons still switch while the old rows stay.
        /// </summary>
        private void ToggleYesterday_OnClick(object sender, RoutedEventArgs e)
        {
            if(!IsCheckedYesterday)
            {
                this.SelectedEpgData = "Yesterday";
                this.IsCheckedYesterday = true;
            }
        }

        /// <summary>
        /// Same sequence as the Yesterday handler, using the Today key.
        /// </summary>
        private void ToggleToday_OnClick(object sender, RoutedEventArgs e)
        {
            if (!IsCheckedToday)
            {
                this.SelectedEpgData = "Today";
                this.IsCheckedToday = true;
            }
        }

        /// <summary>
        /// Same sequence as the Yesterday handler, using the AfterYesterday key.
        /// </summary>
        private void ToggleAfterYesterday_OnClick(object sender, RoutedEventArgs e)
        {
            if (!this.IsAfterYesterday)
            {
                this.SelectedEpgData = "AfterYesterday";
                this.IsAfterYesterday = true;
            }
        }

        /// <summary>
        /// Same sequence as the Yesterday handler, using the OldYesterday key.
        /// </summary>
        private void ToggleOldYesterday_OnClick(object sender, RoutedEventArgs e)
        {
            if (!this.IsOldYesterday)
            {
                this.SelectedEpgData = "OldYesterday";
                this.IsOldYesterday = true;
            }
        }
    }
}
