/*
 * A four-way radio selector bound to the SelectedDirection dependency property, which defaults to
 * Less. R1 to R4 map to Less, LessOrEqual, LargeOrEqual and Large. Checking a button sets the
 * property, and a property change re-checks the matching button, so the selection stays in step
 * whether it comes from a click or from a binding.
 */
using Core.Strategy.DependencyPropertyHelper;
using System.Windows;
using System.Windows.Controls;

namespace Core.Strategy
{
    /// <summary>
    /// PointDirectionSelectButton.xaml 的互動邏輯
    /// </summary>
    public partial class PointDirectionSelectButton : UserControl
    {
        /// <summary>
        /// 選取值改變的回呼
        /// </summary>
        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // R1 to R4 are null until InitializeComponent runs, so a button not yet created is
            // skipped.
            var instance = d as PointDirectionSelectButton;
            if (e.NewValue is EStrategyDirection value)
            {

                if (instance.R1 != null) instance.R1.IsChecked = (value == EStrategyDirection.Less);
                if (instance.R2 != null) instance.R2.IsChecked = (value == EStrategyDirection.LessOrEqual);
                if (instance.R3 != null) instance.R3.IsChecked = (value == EStrategyDirection.LargeOrEqual);
                if (instance.R4 != null) instance.R4.IsChecked = (value == EStrategyDirection.Large);
                // The property already holds this value, and WPF does not re-raise the callback
                // for an unchanged value. Checking a button here re-enters an R*_Checked handler
                // that assigns the same value, so the loop stops.
                instance.SelectedDirection = value;
            }
        }

        public EStrategyDirection SelectedDirection { get => ((EStrategyDirection)(this.GetValue(SelectedDirectionProperty) is null ? EStrategyDirection.Less : this.GetValue(SelectedDirectionProperty))); set => SetValue(SelectedDirectionProperty, value); }

        public static readonly DependencyProperty SelectedDirectionProperty = DependencyPropertyBuilder.Build(nameof(SelectedDirection), typeof(EStrategyDirection), typeof(PointDirectionSelectButton), EStrategyDirection.Less, OnSelectedChanged);

        /// <summary>
        /// 建構一個方向選項按鈕
        /// </summary>
        public PointDirectionSelectButton()
        {            
            InitializeComponent();
            // Checking R1 fires R1_Checked, which sets Less and matches the registered default.
            R1.IsChecked = true;
        }

        #region R按鈕的處理事件
        private void R1_Checked(object sender, RoutedEventArgs e) => SelectedDirection = EStrategyDirection.Less;

        private void R2_Checked(object sender, RoutedEventArgs e) => SelectedDirection = EStrategyDirection.LessOrEqual;

        private void R3_Checked(object sender, RoutedEventArgs e) => SelectedDirection = EStrategyDirection.LargeOrEqual;

        private void R4_Checked(object sender, RoutedEventArgs e) => SelectedDirection = EStrategyDirection.Large;
        #endregion
    }
}
