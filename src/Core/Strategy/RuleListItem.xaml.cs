/*
 * Displays one rule as a list row. Four string dependency properties each pass their new value to
 * a named child element through a static change callback, and the two shelve texts also show or
 * hide an icon. Three button handlers re-raise their clicks as Edit, Copy and Delete events, so
 * the code that hosts the row can act on it.
 */
using Core.Strategy.DependencyPropertyHelper;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Core.Strategy
{
    /// <summary>
    /// RuleListItem.xaml 的互動邏輯
    /// </summary>
    public partial class RuleListItem : UserControl
    {
        /// <summary>
        /// Each registration gives a property name, the string type, this owner type, an empty
        /// default and the static callback that updates the visuals.
        /// </summary>
        public static readonly DependencyProperty RuleName_DependencyProperty = DependencyPropertyBuilder.Build(nameof(RuleName), typeof(string), typeof(RuleListItem)
           , defaultValue: ""
           , propertyChangedCallback: OnRuleNameValueChanged
           );

        public static readonly DependencyProperty PositionFix_DependencyProperty = DependencyPropertyBuilder.Build(nameof(PositionFix), typeof(string), typeof(RuleListItem)
          , defaultValue: ""
          , propertyChangedCallback: OnPositionFixValueChanged
          );

        public static readonly DependencyProperty OnShelvesProperty = DependencyPropertyBuilder.Build(nameof(OnShelvesDisplay), typeof(string), typeof(RuleListItem)
            , defaultValue: ""
            , propertyChangedCallback: OnOnShelvesValueChanged
            );

        public static readonly DependencyProperty OffhelvesProperty = DependencyPropertyBuilder.Build(nameof(OffShelvesDisplay), typeof(string), typeof(RuleListItem)
           , defaultValue: ""
           , propertyChangedCallback: OnOffShelvesValueChanged
           );


        /// <summary>
        /// A static callback receives the changed instance as d. A null new value clears the label
        /// text.
        /// </summary>
        private static void OnRuleNameValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RuleListItem).RuleName_Label.Text = e.NewValue?.ToString();
        }

        public string RuleName
        {
            // The as cast yields null if the stored value is not a string.
            get => GetValue(RuleName_DependencyProperty) as string;
            set => SetValue(RuleName_DependencyProperty, value);
        }


        private static void OnPositionFixValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RuleListItem).isPositionFix.Content = e.NewValue?.ToString();
        }

        public string PositionFix
        {
            get => GetValue(PositionFix_DependencyProperty) as string;
            set => SetValue(PositionFix_DependencyProperty, value);
        }


        /// <summary>
        /// The label always shows the text as given. The icon is collapsed when the value is null,
        /// empty or only whitespace. For example, "  " gives a blank label and no icon, while
        /// "Daily" shows both.
        /// </summary>
        private static void OnOnShelvesValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RuleListItem ins = d as RuleListItem;
            ins.StartMethod_Label.Text = e.NewValue?.ToString();
            ins.OnShelvesIcon.Visibility = string.IsNullOrWhiteSpace(e.NewValue?.ToString()) ? Visibility.Collapsed : Visibility.Visible;
        }

        public string OnShelvesDisplay
        {
            get => GetValue(OnShelvesProperty) as string;
            set => SetValue(OnShelvesProperty, value);
        }


        /// <summary>
        /// Applies the same rule as the on-shelves callback to the stop label and the off-shelves
        /// icon.
        /// </summary>
        private static void OnOffShelvesValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RuleListItem ins = d as RuleListItem;
            ins.StopMethod_Label.Text = e.NewValue?.ToString();
            ins.OffShelvesIcon.Visibility = string.IsNullOrWhiteSpace(e.NewValue?.ToString()) ? Visibility.Collapsed : Visibility.Visible;
        }

        public string OffShelvesDisplay
        {
            get => GetValue(OffhelvesProperty) as string;
            set => SetValue(OffhelvesProperty, value);
        }

        public event EventHandler DeleteButtonClick;

        public event EventHandler EditButtonClick;

        public event EventHandler CopyButtonClick;

        /// <summary>
        /// The callbacks write to the named child elements, which exist only after
        /// InitializeComponent has run.
        /// </summary>
        public RuleListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes this control as the sender rather than the button, so subscribers can tell which
        /// row was clicked. Nothing is raised when no handler is attached.
        /// </summary>
        private void Edit_Button_Click(object sender, RoutedEventArgs e)
        {
            EditButtonClick?.Invoke(this, e);
        }

        private void Copy_Button_Click(object sender, RoutedEventArgs e)
        {
            CopyButtonClick?.Invoke(this, e);
        }

        private void Delete_Button_Click(object sender, RoutedEventArgs e)
        {
            DeleteButtonClick?.Invoke(this, e);
        }
    }
}
