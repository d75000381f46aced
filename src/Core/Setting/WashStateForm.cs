/*
 * Lists wash-price orders from BaseSetting.WashParamModels in a ListView, one row per order ID,
 * and keeps the list current from the setting's events. Reload rebuilds the columns and rows and
 * then subscribes to the add/remove and price events; closing unsubscribes, so updates run only
 * between a Reload and the next close. Each change is queued onto the UI thread with BeginInvoke
 * and done under _formLock. Rows are found by their Name, which is the order ID as text, and the
 * market price cell by its sub-item name.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Core.Setting
{
    public partial class WashStateForm : Form
    {
        /// <summary>
        /// Each key is both a column's name and its header text; COLUMNS_KEY_MARKETPRICE also names
        /// the sub-item that OnTick rewrites.
        /// </summary>
        const string COLUMNS_KEY_ORDERID = "OrderId";
        const string COLUMNS_KEY_SYMBOL = "主圖代號";
        const string COLUMNS_KEY_PTYPE = "委託單別";
        const string COLUMNS_KEY_BS = "委買委賣";
        const string COLUMNS_KEY_QTY = "委託數量";
        const string COLUMNS_KEY_RANGE = "洗價範圍";
        const string COLUMNS_KEY_WASHPRICE = "觸發方式";
        const string COLUMNS_KEY_MARKETPRICE = "目前市價";

        BaseSetting _setting;

        /// <summary>
        /// One sorter for the form's lifetime, so the last sort column and order carry over between
        /// header clicks.
        /// </summary>
        ListViewColumnSorter _listViewSorter;
        /// <summary>
        /// Serializes the queued row updates, Load, Reload and sorting.
        /// </summary>
        private object _formLock = new object();

        public WashStateForm(BaseSetting setting, string Title)
        {
            InitializeComponent();
            _setting = setting;

            // Forcing the window handle here lets Reload and the event handlers call BeginInvoke
            // before the form is first shown; BeginInvoke throws while no handle exists.
            this.CreateControl(); //產生CreateControl()
            this.CreateGraphics().Dispose(); //產生CreateGraphics()
            _listViewSorter = new ListViewColumnSorter();

            this.Text = Title;
        }

        public void Reload()
        {
            // The work is only queued, so Reload returns before the rows are filled.
            this.BeginInvoke(new System.Action(()=>
            {
                lock(_formLock)
                {
                    RebuildDataSurface();

                    // Rows are added in dictionary order, skipping entries marked Hide.
                    foreach (KeyValuePair<int, WashParamViewModel> item in _setting.WashParamModels)
                    {
                        if (!item.Value.Hide)
                        {
                            WashState_ListView.Items.Add(GenerateListViewItem(item.Key, item.Value));
                        }
                    }

                    // Handlers are attached after the rows are built, and the updates they queue
                    // run behind this work on the UI thread.
                    _setting.OnWashParamChanged += OnWashParamChanged;
                    _setting.OnWashPriceRecieve += OnTick;
                }
            }));
        }

        private void OnTick(int orderID, double price)
        {
            this.BeginInvoke(new System.Action<int, double>((id, p) =>
            {
                try
                {
                    lock (_formLock)
                    {
                        // Prices for order IDs with no row are dropped, and any exception in the
                        // update is swallowed.
                        if (WashState_ListView.Items.ContainsKey(orderID.ToString()))
                        {
                            WashState_ListView.Items[orderID.ToString()].SubItems[COLUMNS_KEY_MARKETPRICE].Text = price.ToString();
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }), new object[] { orderID, price });

         
        }
        private void RebuildDataSurface()
        {
            WashState_ListView.Columns.Clear();
            // Details view is needed for the columns and sub-items to show.
            WashState_ListView.View = View.Details;
            WashState_ListView.GridLines = false;
            WashState_ListView.LabelEdit = false;
            WashState_ListView.FullRowSelect = true;

            // Column order must match the sub-item order in GenerateListViewItem, where
            // COLUMNS_KEY_MARKETPRICE comes before COLUMNS_KEY_WASHPRICE and COLUMNS_KEY_RANGE.
            WashState_ListView.Columns.Add(COLUMNS_KEY_ORDERID, COLUMNS_KEY_ORDERID);
            WashState_ListView.Columns.Add(COLUMNS_KEY_SYMBOL, COLUMNS_KEY_SYMBOL);
            WashState_ListView.Columns.Add(COLUMNS_KEY_PTYPE, COLUMNS_KEY_PTYPE);
            WashState_ListView.Columns.Add(COLUMNS_KEY_BS, COLUMNS_KEY_BS);
            WashState_ListView.Columns.Add(COLUMNS_KEY_QTY, COLUMNS_KEY_QTY);
            WashState_ListView.Columns.Add(COLUMNS_KEY_MARKETPRICE, COLUMNS_KEY_MARKETPRICE);
            WashState_ListView.Columns.Add(COLUMNS_KEY_WASHPRICE, COLUMNS_KEY_WASHPRICE);
            WashState_ListView.Columns.Add(COLUMNS_KEY_RANGE, COLUMNS_KEY_RANGE);

            // Widths need the columns added above, since they are looked up by key.
            ResetWashlistViewColumnSize();
            WashState_ListView.Items.Clear();
        }

        private void OnWashParamChanged(bool add, int orderID, WashParamViewModel data)
        {
            // Hidden entries are dropped before an add is queued; removals are always queued.
            if (add && data != null && data.Hide) { return; }

            this.BeginInvoke((new System.Action<bool, int, WashParamViewModel>((isAdd, id, param) =>
            {
                lock (_formLock)
                {
                    if (isAdd)
                    {
                        WashState_ListView.Items.Add(GenerateListViewItem(id, param));
                    }
                    else
                    {
                        // Removing an ID with no row is ignored.
                        if (WashState_ListView.Items.ContainsKey(id.ToString()))
                        {
                            WashState_ListView.Items[id.ToString()].Remove();
                        }
                    }
                }
            })), new object[] { add, orderID, data });
        }

        private ListViewItem GenerateListViewItem(int orderID, WashParamViewModel data)
        {
            // The key becomes the row's Name, which later lookups rely on, so a mismatch with
            // data.OrderID throws here.
            if (orderID != data.OrderID)
            {
                throw new System.Exception("帶入資料不符規定，orderID:" + orderID.ToString() + "不等於data的OrderID" + data.OrderID.ToString());
            }

            // Text and Name are both the order ID; the collection initializer adds the symbol as
            // the second cell.
            var item = new ListViewItem(orderID.ToString()) { Name = orderID.ToString(), SubItems = { data.Symbol.ToString() } };
            item.SubItems.Add(data.PType.ToString());
            item.SubItems.Add(data.BuySell == BaseBroker.BuySell.Buy ? "買" : "賣");
            item.SubItems.Add(data.Qty.ToString());

            // Placeholder until the first price arrives; the name set here is what OnTick looks
            // up.
            item.SubItems.Add("等待報價").Name = COLUMNS_KEY_MARKETPRICE;
            item.SubItems.Add(data.WashPriceDisplay);

            // WashRange is a fraction shown as a percentage, so 0.05 gives "5%"; exactly 0 shows a
            // fixed label instead.
            item.SubItems.Add((data.WashRange == 0.0d) ? "不檢查" : (data.WashRange * 100.0d).ToString() + "%");
           
            return item;
        }

        private void WashStateForm_Resize(object sender, System.EventArgs e)
        {
            try
            {
                // Resize can fire before RebuildDataSurface has added the columns, when the key
                // lookups find nothing; the catch ignores that.
                ResetWashlistViewColumnSize();
            }
            catch { }
        }

        private void ResetWashlistViewColumnSize()
        {
            // Column shares are 10, 14, 14, 10, 10, 14, 14 and 14 percent, adding up to 100 of the
            // list width.
            WashState_ListView.Columns[COLUMNS_KEY_ORDERID].Width = GetWidthByStar(WashState_ListView.Width, 10);
            WashState_ListView.Columns[COLUMNS_KEY_SYMBOL].Width = GetWidthByStar(WashState_ListView.Width, 14);
            WashState_ListView.Columns[COLUMNS_KEY_PTYPE].Width = GetWidthByStar(WashState_ListView.Width, 14);
            WashState_ListView.Columns[COLUMNS_KEY_BS].Width = GetWidthByStar(WashState_ListView.Width, 10);
            WashState_ListView.Columns[COLUMNS_KEY_QTY].Width = GetWidthByStar(WashState_ListView.Width, 10);
            
            WashState_ListView.Columns[COLUMNS_KEY_MARKETPRICE].Width = GetWidthByStar(WashState_ListView.Width, 14);
            WashState_ListView.Columns[COLUMNS_KEY_WASHPRICE].Width = GetWidthByStar(WashState_ListView.Width, 14);
            
            WashState_ListView.Columns[COLUMNS_KEY_RANGE].Width = GetWidthByStar(WashState_ListView.Width, 14);
        }
        private int GetWidthByStar(int src, int star)
        {
            // Truncates: at a width of 760, a share of 14 gives 106.4, so 106, and all eight
            // columns total 758.
            return (int)((src / 100.0D) * star);
        }

        /// <summary>
        /// The first click on a column sorts it ascending, and another click on the same column
        /// flips the order.
        /// </summary>
        private void WashListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            try
            {
                // The sorter is set only for the Sort call and cleared afterwards, since a
                // ListView with a sorter set also re-sorts each time a row is added.
                lock (_formLock)
                {
                    // Set the ListViewItemSorter property to a new ListViewItemComparer
                    // object. Setting this property immediately sorts the
                    // ListView using the ListViewItemComparer object.
                    WashState_ListView.ListViewItemSorter = _listViewSorter;

                    // Determine if clicked column is already the column that is being sorted.
                    if (e.Column == _listViewSorter.SortColumn)
                    {
                        // Reverse the current sort direction for this column.
                        if (_listViewSorter.Order == SortOrder.Ascending)
                        {
                            _listViewSorter.Order = SortOrder.Descending;
                        }
                        else
                        {
                            _listViewSorter.Order = SortOrder.Ascending;
                        }
                    }
                    else
                    {
                        // Set the column number that is to be sorted; default to ascending.
                        _listViewSorter.SortColumn = e.Column;
                        _listViewSorter.Order = SortOrder.Ascending;
                    }

                    // Perform the sort with these new sort options.
                    WashState_ListView.Sort();

                    // 重製排序時，清空Sorter
                    WashState_ListView.ListViewItemSorter = null;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Cancels the user's close and only hides the form, so StockSetting keeps reusing the same
        /// instance; an application exit or a shutdown closes it. Unsubscribing stops updates
        /// until the next Reload.
        /// </summary>
        private void WashStateForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Handlers are removed for every close reason, before the check below.
            _setting.OnWashParamChanged -= OnWashParamChanged;
            _setting.OnWashPriceRecieve -= OnTick;
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            this.Visible = false;
        }
        private void WashStateForm_Load(object sender, System.EventArgs e)
        {
            lock (_formLock)
            {
                // Builds the empty columns so a form shown without Reload still has its layout.
                RebuildDataSurface();
            }
        }
    }
}
