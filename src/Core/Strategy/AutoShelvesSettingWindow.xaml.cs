/*
 * A WPF dialog that edits one pair of shelving rules, an on-shelf rule and an off-shelf rule. It
 * is bound to itself as its DataContext. Each setter writes into OnRule, OffRule or a local field
 * and raises PropertyChanged. The display strings and cover visibilities are computed from those
 * values, and their ChangeDependOn attributes name the properties they are read from. The
 * constructor loads an optional source RulePair and labels the window for its usage. The submit
 * handler checks the input, and BuildRule copies the current values into a new RulePair.
 */
using ExtLib.PropertyChanged;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace Core.Strategy
{
    using static System.Convert;



    /// <summary>
    /// AutoShelvesSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AutoShelvesSettingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 來源規則
        /// </summary>
        public RulePair Source;

        /// <summary>
        /// Raised through InvokeExt by every setter in this class, even when the new value equals
        /// the old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 規則名稱
        /// </summary>
        public String RuleName
        {
            get => _ruleName;
            set
            {
                _ruleName = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(nameof(RuleName)));
            }
        }
        /// <summary>
        /// 選定的策略單位類別
        /// </summary>
        public EStrategyUnitType StrategyUnitType
        {
            get => _strategyUnitType;
            set
            {
                // The three StrategyType_* setters all end here. They ignore the bool they are
                // given, so assigning even false selects that unit.
                _strategyUnitType = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(nameof(StrategyUnitType)));
            }
        }

        /// <summary>
        /// (Flag狀態)是否為選定 點數 
        /// </summary>
        [ChangeDependOn(nameof(StrategyUnitType))]
        public Boolean StrategyType_Delta { get => StrategyUnitType == EStrategyUnitType.Delta; set => StrategyUnitType = EStrategyUnitType.Delta; }
        /// <summary>
        /// (Flag狀態)是否為選定 百分比 
        /// </summary>
        [ChangeDependOn(nameof(StrategyUnitType))]
        public Boolean StrategyType_Percentage { get => StrategyUnitType == EStrategyUnitType.Percentage; set => StrategyUnitType = EStrategyUnitType.Percentage; }
        /// <summary>
        /// (Flag狀態)是否為選定 絕對值 
        /// </summary>
        [ChangeDependOn(nameof(StrategyUnitType))]
        public Boolean StrategyType_Value { get => StrategyUnitType == EStrategyUnitType.Value; set => StrategyUnitType = EStrategyUnitType.Value; }
        /// <summary>
        /// 是否開啟盤後修正
        /// </summary>
        private Boolean _positionFix = false;
        /// <summary>
        /// Unlike the Enable, Value and Direction properties, this flag is not kept in OnRule or
        /// OffRule. LoadByActionRule and BuildRule copy it on its own.
        /// </summary>
        public Boolean PositionFix { get => _positionFix; set { _positionFix = value; PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(nameof(PositionFix))); } }

        /// <summary>
        /// 啟用時不需要的上架區塊coverUI
        /// </summary>
        [ChangeDependOn(nameof(EnableOnShelves))]
        public Visibility OnShelvesCoverVisiable => EnableOnShelves ? Visibility.Collapsed : Visibility.Visible;
        /// <summary>
        /// 啟用時不需要的下架區塊coverUI
        /// </summary>
        [ChangeDependOn(nameof(EnableOffShelves))]
        public Visibility OffShelvesCoverVisiable => EnableOffShelves ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// 啟用上架 
        /// </summary>
        public Boolean EnableOnShelves { get => OnRule.Enable; set { OnRule.Enable = value; PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(nameof(EnableOnShelves))); } }
        /// <summary>
        /// 上架值 
        /// </summary>
        public Double OnValue { get => OnRule.Value; set { OnRule.Value = value; PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(nameof(OnValue))); } }
        /// <summary>
        /// 上架方向 
        /// </summary>
        public EStrategyDirection OnShelveDirection { get => OnRule.Direction; set { OnRule.Direction = value; PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(nameof(OnShelveDirection))); } }
        /// <summary>
        /// 啟用下架
        /// </summary>
        public Boolean EnableOffShelves { get => OffRule.Enable; set { OffRule.Enable = value; PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(nameof(EnableOffShelves))); } }
        /// <summary>
        /// 下架值 
        /// </summary>
        public Double OffValue { get => OffRule.Value; set { OffRule.Value = value; PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(nameof(OffValue))); } }
        /// <summary>
        /// 下架方向
        /// </summary>
        public EStrategyDirection OffShelveDirection { get => OffRule.Direction; set { OffRule.Direction = value; PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs(nameof(OffShelveDirection))); } }

        /// <summary>
        /// 上架的規則內文
        /// </summary>
        [ChangeDependOn(nameof(StrategyUnitType))]
        [ChangeDependOn(nameof(EnableOnShelves))]
        [ChangeDependOn(nameof(OnValue))]
        [ChangeDependOn(nameof(OnShelveDirection))]
        [ChangeDependOn(nameof(EnableOffShelves))]
        [ChangeDependOn(nameof(OffValue))]
        [ChangeDependOn(nameof(OffShelveDirection))]
        public String OnShelveSimpleString => OnRule.FullDisplayString(StrategyUnitType, OffRule);
        /// <summary>
        /// 下架的規則內文
        /// </summary>
        [ChangeDependOn(nameof(StrategyUnitType))]
        [ChangeDependOn(nameof(EnableOnShelves))]
        [ChangeDependOn(nameof(OnValue))]
        [ChangeDependOn(nameof(OnShelveDirection))]
        [ChangeDependOn(nameof(EnableOffShelves))]
        [ChangeDependOn(nameof(OffValue))]
        [ChangeDependOn(nameof(OffShelveDirection))]
        public String OffShelveSimpleString => OffRule.FullDisplayString(StrategyUnitType,OnRule);

        /// <summary>
        /// Defaults used when no source is passed, so a new rule starts as "Rule" with Delta units.
        /// </summary>
        private String _ruleName = "Rule";
        private EStrategyUnitType _strategyUnitType = EStrategyUnitType.Delta;

        /// <summary>
        /// 上架規則
        /// </summary>
        public Rule OnRule { get; private set; } = new Rule();
        /// <summary>
        /// 下架規則
        /// </summary>
        public Rule OffRule { get; private set; } = new Rule();

        /// <summary>
        /// 建構一個上下架設定視窗
        /// </summary>
        /// <param name="source">來源的規則組</param>
        /// <param name="usageType">視窗的用途(新增/編輯/複製)</param>
        public AutoShelvesSettingWindow(RulePair source = null, EAutoShelvesSettingWindowUsageType usageType = EAutoShelvesSettingWindowUsageType.New)
        {
            // Must run first: named elements such as Submmit_Button are null until
            // InitializeComponent creates them.
            InitializeComponent();
            this.Source = source;
            // Binding to the window itself lets the XAML resolve paths like OnValue or RuleName
            // directly against these properties.
            DataContext = this;
            if (this.Source != null)
            {
                // The source is loaded after DataContext is set, so every setter's PropertyChanged
                // refreshes bindings that already exist. Source is stored in all three usages, New
                // included.
                LoadByActionRule(this.Source);
            }
            // An unlisted usage value falls to default and keeps whatever title and button text
            // the XAML declares.
            switch (usageType)
            {
                case EAutoShelvesSettingWindowUsageType.New:
                    this.Title = "新增 上下架規則";
                    this.Submmit_Button.Content = "新增規則";
                    break;
                case EAutoShelvesSettingWindowUsageType.Edit:
                    this.Title = "編輯 上下架規則";
                    this.Submmit_Button.Content = "儲存規則";
                    break;
                case EAutoShelvesSettingWindowUsageType.Copy:
                    this.Title = "複製 上下架規則";
                    this.Submmit_Button.Content = "複製規則";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies the source field by field through the public setters, so each value raises its
        /// own change notification. OnRule and OffRule are changed in place rather than replaced. A
        /// null source throws here, which is why the constructor checks first.
        /// </summary>
        public void LoadByActionRule(RulePair source)
        {
            this.EnableOffShelves = source.EnableOffShelves;
            this.EnableOnShelves = source.EnableOnShelves;
            this.OffValue = source.OffValue;
            this.OnValue = source.OnValue;
            this.RuleName = source.RuleName;
            this.OffShelveDirection = source.OffShelveDirection;
            this.OnShelveDirection = source.OnShelveDirection;
            this.StrategyUnitType = source.StrategyUnitType;
            this.PositionFix = source.PositionFix;
        }

        /// <summary>
        /// 建構當前輸入的規則
        /// </summary>
        public RulePair BuildRule()
        {
            // Returns a fresh RulePair and leaves Source untouched, so edits reach the source only
            // if the code that receives the result applies them.
            return new RulePair()
            {
                EnableOffShelves = this.EnableOffShelves,
                EnableOnShelves = this.EnableOnShelves,
                OffValue = this.OffValue,
                OnValue = this.OnValue,
                RuleName = this.RuleName,
                OffShelveDirection = this.OffShelveDirection,
                OnShelveDirection = this.OnShelveDirection,
                StrategyUnitType = this.StrategyUnitType,
                PositionFix = this.PositionFix
            };
        }

        /// <summary>
        /// The checks run in order: a FatalConflict between OnRule and OffRule under the current
        /// unit blocks saving first. Other conflict types pass through. Next, a name containing "|"
        /// is rejected. Only when both checks pass is DialogResult set to true, which closes a
        /// window shown with ShowDialog. After either message the window stays open for correction.
        /// </summary>
        private void Submmit_Button_Click(object sender, RoutedEventArgs e)
        {
            //確認是否有衝突
            if (OnRule.GetRuleRangeConflictType(this.OffRule, StrategyUnitType) == ERuleRangeConflictType.FatalConflict)
            {
                System.Windows.MessageBox.Show("設定衝突無法儲存，請修正");
            }
            else if (this.RuleName.Contains("|"))
            {
                System.Windows.MessageBox.Show("規則名稱具有不合規範的字元\"|\"");
            }
            else
            {
                this.DialogResult = true;
            }
        }
    }
}
