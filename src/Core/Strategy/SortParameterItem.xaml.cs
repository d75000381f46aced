/*
 * A user control for one sort entry: a column label, an ascending/descending radio pair and
 * delete, up and down buttons. Three dependency properties hold the label and the two check flags.
 * Their change callbacks copy each new value into the matching named child control. The radio
 * Checked handlers write both flags, which keeps them opposite. Button clicks are re-raised as
 * public events for the owning list to handle.
 */
namespace Core.Strategy
{
    using Core.Strategy.DependencyPropertyHelper;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class SortParameterItem : UserControl
    {
        /// <summary>
        /// Makes the Loaded handler apply the stored flag only once, even if Loaded fires again.
        /// </summary>
        private bool loadedOnce = false;

        public SortParameterItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Default is an empty string; the callback writes the new value to Data.Content, and a
        /// null value gives null content.
        /// </summary>
        public static readonly DependencyProperty ColumnName_DependencyProperty = DependencyPropertyBuilder.Build("ColumnName", typeof(String), typeof(SortParameterItem), "", new PropertyChangedCallback(OnColumnNameValueChanged));
        private static void OnColumnNameValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SortParameterItem).Data.Content = (e.NewValue?.ToString());
        }
        /// <summary>
        /// 說明
        /// </summary>
        public String ColumnName
        {
            get
            {
                return GetValue(ColumnName_DependencyProperty) as string;
            }
            set
            {
                SetValue(ColumnName_DependencyProperty, value);
            }
        }

        /// <summary>
        /// The callback runs only when the value changes, so the default true never reaches
        /// Ascending_RadioButton this way; the Loaded handler covers that case.
        /// </summary>
        public static readonly DependencyProperty AscendingIsCheck_DependencyProperty = DependencyPropertyBuilder.Build("AscendingIsCheck", typeof(bool), typeof(SortParameterItem), true, new PropertyChangedCallback(OnAscendingIsCheckValueChanged));
        private static void OnAscendingIsCheckValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SortParameterItem).Ascending_RadioButton.IsChecked = (bool)e.NewValue;
        }
        /// <summary>
        /// 說明
        /// </summary>
        public bool AscendingIsCheck
        {
            get
            {
                return (bool)GetValue(AscendingIsCheck_DependencyProperty);
            }
            set
            {
                SetValue(AscendingIsCheck_DependencyProperty, value);
            }
        }

        /// <summary>
        /// Default false, the opposite of AscendingIsCheck, so a new entry reads as ascending.
        /// </summary>
        public static readonly DependencyProperty DescendingIsCheck_DependencyProperty = DependencyPropertyBuilder.Build("DescendingIsCheck", typeof(bool), typeof(SortParameterItem), false, new PropertyChangedCallback(OnDescendingIsCheckValueChanged));
        private static void OnDescendingIsCheckValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SortParameterItem).Descending_RadioButton.IsChecked = (bool)e.NewValue;
        }
        /// <summary>
        /// 說明
        /// </summary>
        public bool DescendingIsCheck
        {
            get
            {
                return (bool)GetValue(DescendingIsCheck_DependencyProperty);
            }
            set
            {
                SetValue(DescendingIsCheck_DependencyProperty, value);
            }
        }


        public event EventHandler DeleteButtonClick;
        private void Delete_Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender passed on is the inner button, not this control, so handlers needing the
            // entry must walk up from it.
            DeleteButtonClick?.Invoke(sender, e);
        }

        public event EventHandler DownButtonClick;
        private void Down_Button_Click(object sender, RoutedEventArgs e)
        {
            DownButtonClick?.Invoke(sender, e);
        }

        public event EventHandler UpButtonClick;
        private void Up_Button_Click(object sender, RoutedEventArgs e)
        {
            UpButtonClick?.Invoke(sender, e);
        }

        private void Ascending_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Each set fires its change callback; for example, checking Ascending sets
            // DescendingIsCheck false, which unchecks Descending_RadioButton.
            this.AscendingIsCheck = true;
            this.DescendingIsCheck = false;
        }

        private void Descending_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.AscendingIsCheck = false;
            this.DescendingIsCheck = true;
        }

        private void Ascending_RadioButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Pushes AscendingIsCheck into the radio button on first load, because an unchanged
            // default never fired its callback.
            if (loadedOnce == false)
            {
                Ascending_RadioButton.IsChecked = this.AscendingIsCheck;
            }
            loadedOnce = true;
        }
    }
}
