/*
 * Window that lists orders in a grid. Orders are kept in an FTSDictionary keyed by OrderID. Add,
 * Modify and Delete change that store on the window's dispatcher, then raise PropertyChanged for
 * OrderDatas. OrderDatas is rebuilt on every read, filtered by the combo box selection and sorted
 * newest first by OrderGenerateTime, so bindings receive a fresh collection rather than
 * incremental updates. The reset button empties the store and invokes OnReset, the handler passed
 * to the constructor, to load the orders again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using KwayCollections;

namespace Core.UI
{
    /// <summary>
    /// 委託單視窗
    /// </summary>
    public partial class OrderShowWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 重設事件
        /// </summary>
        public delegate void OnResetEventHandler();

        /// <inheritdoc cref="OnResetEventHandler"/>
        public OnResetEventHandler OnReset = null;

        /// <summary>
        /// Keyed by OrderID, so an order's id decides which entry Modify and Delete touch.
        /// </summary>
        private FTSDictionary<int, OrderShowViewItem> _orderDatas = new FTSDictionary<int, OrderShowViewItem>(10000, true);

        private EViewFilter OrderDatasFilterType = EViewFilter.All;

        public ICollection<OrderShowViewItem> OrderDatas
        {
            get
            {
                List<OrderShowViewItem> filterOrder;

                switch (OrderDatasFilterType)
                {
                    // 未成交
                    case EViewFilter.Incomplete:
                        // Incomplete excludes the filled, new, rejected, replaced and canceled
                        // states, so it keeps every other state.
                        filterOrder = _orderDatas.Values
                            .Where(p => p.State != MCOrderInterface.MasterOrderState.MasterFilled &&
                                        p.State != MCOrderInterface.MasterOrderState.MasterNew &&
                                        p.State != MCOrderInterface.MasterOrderState.MasterRejected &&
                                        p.State != MCOrderInterface.MasterOrderState.MasterReplaced &&
                                        p.State != MCOrderInterface.MasterOrderState.MasterCanceled)
                            .ToList();
                        break;
                    // 成交
                    case EViewFilter.Complete:
                        filterOrder = _orderDatas.Values
                            .Where(p => p.State == MCOrderInterface.MasterOrderState.MasterFilled)
                            .Reverse()//全成交排序序尾倒轉
                            .ToList();
                        break;
                    // 取消
                    case EViewFilter.Canceled:
                        filterOrder = _orderDatas.Values.Where(p => p.State == MCOrderInterface.MasterOrderState.MasterRejected ||
                                                p.State == MCOrderInterface.MasterOrderState.MasterCanceled)
                            .ToList();
                        break;
                    default:
                        filterOrder = _orderDatas.Values.ToList();
                        break;
                }

                // A new collection is built on every read. Orders whose time string does not parse
                // get DateTime.MinValue and sort to the bottom.
                return new ObservableCollection<OrderShowViewItem>(filterOrder.OrderByDescending(x => x.OrderGenerateTime));
            }
        }
     

        /// <summary>
        /// 建構式
        /// </summary>
        /// <param name="handler">傳入重設事件</param>
        public OrderShowWindow(OnResetEventHandler handler)
        {
            InitializeComponent();
            // The window is its own DataContext, so XAML bindings find OrderDatas here.
            DataContext = this;
            OnReset += handler;
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="data"></param>
        public void Add(OrderShowViewItem[] data)
        {
            // Invoke runs synchronously, so a caller on another thread waits until the store is
            // updated and the notification is raised.
            Dispatcher?.Invoke(() =>
            {
                foreach (var item in data)
                {
                    _orderDatas.Add(item.OrderID, item);
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrderDatas)));
            });
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="data"></param>
        public void Modify(OrderShowViewItem[] data)
        {
            Dispatcher?.Invoke(() =>
            {
                foreach (var item in data)
                {
                    if (_orderDatas.ContainsKey(item.OrderID))
                    {
                        // Replacement is a remove followed by an add, and happens only for ids
                        // already present; unknown ids are ignored rather than inserted.
                        _orderDatas.Remove(item.OrderID);
                        _orderDatas.Add(item.OrderID, item);
                    }
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrderDatas)));
            });
        }

        /// <summary>
        /// 刪除
        /// </summary>
        /// <param name="orderIDs"></param>
        public void Delete(int[] orderIDs)
        {
            Dispatcher?.Invoke(() =>
            {
                foreach (var orderID in orderIDs)
                {
                    if (_orderDatas.ContainsKey(orderID))
                    {
                        _orderDatas.Remove(orderID);
                    }
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrderDatas)));
            });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // No PropertyChanged is raised here, so the grid keeps its old rows until the next
            // OrderDatas notification, such as one from an Add made while OnReset runs.
            _orderDatas.Clear();
            OnReset?.Invoke();//重新讀取全部委託單
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is cast straight to EViewFilter, so the combo items must follow the
            // order All, Incomplete, Complete, Canceled. An index of -1, meaning no selection,
            // matches no case and shows all orders.
            OrderDatasFilterType = (EViewFilter)(sender as ComboBox).SelectedIndex;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OrderDatas)));
        }

        private void DataGrid_AddingNewItem(object sender, AddingNewItemEventArgs e)
        {
        }

        /// <inheritdoc cref="INotifyPropertyChanged.PropertyChanged"/>
        public event PropertyChangedEventHandler PropertyChanged;

        enum EViewFilter
        {
            All,
            Incomplete,
            Complete,
            Canceled
        }
    }
}
