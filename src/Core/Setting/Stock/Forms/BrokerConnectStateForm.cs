/*
 * Shows the broker connection states of one BaseSetting in a grid, one StateModel row per
 * BrokerKey, and lets the user disconnect a broker from its row. New states arrive through the
 * setting's BrokerConnectStateList OnStateChange event and are posted to the UI thread before a
 * row is added; each row then follows its own BrokerConnectState and copies its fields when it
 * changes. Any row property change refreshes which Disconnect buttons are enabled. A 5-second
 * timer drops rows whose broker is no longer enabled in the setting. The row list _dgvList is
 * shared by these handlers and is guarded by _refreshLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.Setting.BrokerConnect;
using ExtLib.PropertyChanged;
using WinFormExtLib.DataGridViewExt;

namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// Lists the broker connections of one setting, one row per BrokerKey. The user's close only
    /// hides it, so its rows last as long as the instance.
    /// </summary>
    public class BrokerConnectStateForm : Form
    {
        public BrokerConnectStateForm(BaseSetting setting)
        {
            // InitializeComponent must run first because InitializeStateForm binds the columns it
            // creates.
            InitializeComponent();
            this.CreateControl();
            // Creating a Graphics forces the window handle to exist, so BeginInvoke from other
            // threads has a handle to post to before the form is shown.
            this.CreateGraphics().Dispose();

            _setting = setting;
            _connectStateList = _setting.BrokerConnectStateList;
            // Subscribing before LoadBrokerData means a state that arrives during the load is not
            // lost, and UpdateStateModel's key check keeps it from being added twice.
            _connectStateList.OnStateChange += StateList_OnStateChange;
            
            InitializeStateForm();
            LoadBrokerData();

            //Refresh connect state.
            try
            {
                if (_recheckTimer != null)
                {
                    _recheckTimer.Stop();
                    _recheckTimer.Dispose();
                }
            }
            catch { }

            // A Windows Forms timer raises Tick on the UI thread, so CheckEnableBroker runs there
            // every 5000 ms.
            _recheckTimer = new System.Windows.Forms.Timer();
            _recheckTimer.Interval = 5 * 1000;
            _recheckTimer.Tick += CheckEnableBroker;
            _recheckTimer.Start();
        }

        //將未enable的broker刪除
        private void CheckEnableBroker(object sender, EventArgs e)
        {
            string[] screenBrokerKeys;
            lock (_refreshLock)
            {
                // Snapshot of the keys on screen, taken under the lock so no handler changes the
                // list mid-read.
                screenBrokerKeys = _dgvList.Select(s => s.BrokerKey).ToArray();
            }

            // Example: rows A, B, C on screen and only A and C enabled gives removeBrokerKeys =
            // {B}, so only row B goes.
            var enableBrokerKeys = _setting.BrokerConnectInformations
                            .Where(o => o.Enable)
                            .Select(o => o.BrokerKey).ToArray();

            //移除還在連線中，但是需要被移除的broekr
            var removeBrokerKeys = screenBrokerKeys.Except(enableBrokerKeys);

            StateModel[] stateModelSource;
            lock (_refreshLock)
            {
                // Looping over a copy lets RemoveFromScreen change _dgvList without breaking the
                // enumeration.
                stateModelSource = _dgvList.ToArray();
            }

            foreach (var stateModel in stateModelSource)
            {
                if (removeBrokerKeys.Contains(stateModel.BrokerKey))
                {
                    lock (_refreshLock)
                    {
                        RemoveFromScreen(stateModel);
                    }
                }
            }
        }

        /// <summary>
        /// Only adds rows; a row that already exists updates itself through its own subscription,
        /// so a repeated state for the same BrokerKey is ignored.
        /// </summary>
        private void UpdateStateModel(BrokerConnectState state)
        {
            lock (_refreshLock)
            {
                if (!_dgvList.Any(o => o.BrokerKey == state.BrokerKey))
                {
                    StateModel newItem = new StateModel(this, state);
                    AddToScreen(newItem);
                }
            }
        }

        //這兩個reference沒事不能打開!
        private void AddToScreen(StateModel model)
        {
            // Removing the handler first keeps a single subscription even if the same model is
            // added again.
            model.PropertyChanged -= OnStateItemChange;
            model.PropertyChanged += OnStateItemChange;

            // The BindingList shows the new row through _source.
            _dgvList.Add(model);
        }

        //這兩個reference沒事不能打開!
        private void RemoveFromScreen(StateModel model)
        {
            // Removing a model that is not in the list does nothing. A removed model stops
            // following its state and refreshing the rows.
            if (_dgvList.Contains(model))
            {
                _dgvList.Remove(model);
                model.PropertyChanged -= OnStateItemChange;
                model.Detach();
            }
        }

        /// <summary>
        /// With AutoGenerateColumns off, only the designer's four columns appear; three are bound
        /// by name to StateModel properties, and the Disconnect column has no bound property.
        /// </summary>
        private void InitializeStateForm()
        {
            dgvConnectState.AllowUserToAddRows = false;
            dgvConnectState.AutoGenerateColumns = false;
            dgvConnectState.DataSource = _source;

            lock (_refreshLock)
            {
                _source.DataSource = _dgvList;
            }
            
            csBroker.DataPropertyName = "BrokerName";
            csID.DataPropertyName = "ConnectID";
            csState.DataPropertyName = "State";
        }

        private void LoadBrokerData()
        {
            foreach (var item in _connectStateList)
            {
                this.UpdateStateModel(item.Value);
            }
        }

        private void BrokerConnectStateForm_Load(object sender, EventArgs e)
        {
            // Sets the button enablement for rows added in the constructor, before any change
            // event has fired.
            this.UpdateCellStatus();
        }

        /// <summary>
        /// The event may be raised off the UI thread; BeginInvoke posts the work and returns
        /// without waiting.
        /// </summary>
        private void StateList_OnStateChange(BrokerConnectState state)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate ()
                {
                    this.UpdateStateModel(state);
                });
            }
            else
            {
                this.UpdateStateModel(state);
            }
        }

        /// <summary>
        /// A change on any single row refreshes the buttons of every row.
        /// </summary>
        private void OnStateItemChange(object sender, PropertyChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)this.UpdateCellStatus);
            }
            else
            {
                this.UpdateCellStatus();
            }
        }

        private void dgvConnectState_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // A click on the column header comes with row index -1.
            if (e.ColumnIndex == this.csDisconnect.Index && e.RowIndex >= 0)
            {
                DataGridViewRow row = this.dgvConnectState.Rows[e.RowIndex];
                StateModel model;

                lock (_refreshLock)
                {
                    model = row.DataBoundItem as StateModel;
                }
                    
                // Only rows in Connecting, Connected or Success pass EnableDisconnectBtn; the
                // setting gets a one-key array.
                if (model != null && model.EnableDisconnectBtn)
                {
                    this._setting.DisconnectBroker(new string[] { model.BrokerKey });
                }
            }
        }

        //理由是不希望使用者關掉, 因為Dispear等於把資訊丟掉, 所以用hide接著show.
        private void BrokerConnectStateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the user's close keeps the form and its rows for the next Show; an
            // application exit or a shutdown closes it.
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            this.Visible = false;
        }

        /// <summary>
        /// Re-posts itself to the UI thread when called from another thread, then walks every grid
        /// row.
        /// </summary>
        private void UpdateCellStatus()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(UpdateCellStatus));
                return;
            }

            lock (_refreshLock)
            {
                foreach (DataGridViewRow row in dgvConnectState.Rows)
                {
                    StateModel model = row.DataBoundItem as StateModel;
                    if (model != null)
                    {
                        (row.Cells[this.csDisconnect.Index] as DataGridViewDisableButtonCell).Enabled = model.EnableDisconnectBtn;
                        dgvConnectState.NotifyCurrentCellDirty(true);
                        dgvConnectState.NotifyCurrentCellDirty(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for Connecting or Success and false for every other flag.
        /// </summary>
        private bool CanUserDisconnect(StateFlag flag)
        {
            if (flag == StateFlag.Connecting || flag == StateFlag.Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Row view model copying one BrokerConnectState into bindable properties; it stays
        /// subscribed to that state until Detach.
        /// </summary>
        private class StateModel : AViewModelBase
        {
            #region Constructor

            private System.Windows.Forms.Control _parent;
            private BrokerConnectState _stateObj;
            private StateFlag _flag;

            public StateModel(System.Windows.Forms.Control parent, BrokerConnectState state)
            {
                this._parent = parent;
                this._stateObj = state;
                // Subscribes before copying, so a change raised during construction still reaches
                // SetParam.
                this._stateObj.OnBrokerConnectStateChanged += OnBrokerConnectStateChanged;
                this.SetParam(state);
            }

            /// <summary>
            /// Runs on the parent's UI thread, posting itself there if needed, and copies all five
            /// fields under _lock; each setter raises its own change notification.
            /// </summary>
            private void SetParam(BrokerConnectState state)
            {
                //匿名函數 無法使用base, ref, out parameter => 因此變數都抓到方法裡面.
                if (_parent?.InvokeRequired ?? false)
                {
                    _parent.BeginInvoke((MethodInvoker)delegate ()
                    {
                        this.SetParam(state);
                    });
                }
                else
                {
                    // _lock is per model and only serialises these five assignments.
                    lock (_lock)
                    {
                        this.BrokerKey = state.BrokerKey;
                        this.BrokerName = state.BrokerName;
                        this.ConnectID = state.ConnectID;
                        this.State = state.State;
                        this.Flag = state.ConnectStateFlag;
                    }
                }
            }

            #endregion

            #region Member Variables

            private object _lock = new object();

            private string _brokerKey = "";
            private string _brokerName = "";
            private string _connectID = "";
            private string _state = "";

            #endregion

            #region Property
            public string BrokerKey
            {
                get { return this._brokerKey; }
                set
                {
                    this._brokerKey = value;
                    this.OnPropertyChanged("BrokerKey");
                }
            }

            public string BrokerName
            {
                get { return this._brokerName; }
                set
                {
                    this._brokerName = value;
                    this.OnPropertyChanged("BrokerName");
                }
            }

            public string ConnectID
            {
                get { return this._connectID; }
                set
                {
                    this._connectID = value;
                    this.OnPropertyChanged("ConnectID");
                }
            }

            public string State
            {
                get { return this._state; }
                set
                {
                    this._state = value;
                    this.OnPropertyChanged("State");
                }
            }

            public StateFlag Flag
            {
                get { return this._flag; }
                set
                {
                    this._flag = value;
                    this.OnPropertyChangedExt("Flag");
                }
            }

            /// <summary>
            /// True for Connecting, Connected or Success, read from _flag; for example Connected
            /// gives true and any other flag gives false.
            /// </summary>
            [ChangeDependOn("Flag")]
            public bool EnableDisconnectBtn
            {
                get
                {
                    if (_flag == StateFlag.Connecting || _flag == StateFlag.Connected || _flag == StateFlag.Success)
                    {
                        return true;
                    }

                    return false;
                }
            }

            #endregion

            /// <summary>
            /// All fields, Flag included, are read again from state rather than from the flag
            /// argument.
            /// </summary>
            private void OnBrokerConnectStateChanged(BrokerConnectState state, StateFlag flag)
            {
                this.SetParam(state);
            }

            /// <summary>
            /// Called by RemoveFromScreen so a removed row no longer receives state changes.
            /// </summary>
            public void Detach()
            {
                this._stateObj.OnBrokerConnectStateChanged -= OnBrokerConnectStateChanged;
            }
        }

        #region Private Method

        //流程: AP --> 選擇Broker --> control panel觸發 --> call Setting BrokerConnectStateList觸發 --> call StateForm新增元件
        private System.ComponentModel.BindingList<StateModel> _dgvList = new BindingList<StateModel>();
        /// <summary>
        /// Sits between the grid and _dgvList; the grid's DataSource is this BindingSource.
        /// </summary>
        private BindingSource _source = new BindingSource();
        private BrokerConnectStateList _connectStateList;
        private BaseSetting _setting;
        private System.Windows.Forms.Timer _recheckTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Guards _dgvList and the grid rows across the timer, state and click handlers.
        /// </summary>
        private object _refreshLock = new object();

        ///Handle連線狀態的搜集及切換, 每個Setting 會有一個狀態Form, 只負責顯示目前正在連線中的狀況, 連線後可以觸發disconect來切斷連線.
        ///UI -> Setting(Connection切換) -> (StateForm連線中狀態Table) -> back to 連線中的狀態畫面 
        ///    -> Disconnect Button -> Setting (目前開啟的Sub AP) -> Close All Sub AP 
        ///    -> Setting Disconnect Broker 
        
        #endregion

        #region Native Method

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The recheck timer is owned by the form and stops with it.
                _recheckTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dgvConnectState = new System.Windows.Forms.DataGridView();
            this.csBroker = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.csID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.csState = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.csDisconnect = new WinFormExtLib.DataGridViewExt.DataGridViewDisableButtonColumn();
            this.dataGridViewDisableButtonColumn1 = new WinFormExtLib.DataGridViewExt.DataGridViewDisableButtonColumn();
            this.dataFeedConn_Label = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvConnectState)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvConnectState
            // 
            this.dgvConnectState.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvConnectState.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.csBroker,
            this.csID,
            this.csState,
            this.csDisconnect});
            this.dgvConnectState.Location = new System.Drawing.Point(0, 0);
            this.dgvConnectState.Name = "dgvConnectState";
            this.dgvConnectState.RowTemplate.Height = 24;
            this.dgvConnectState.Size = new System.Drawing.Size(904, 314);
            this.dgvConnectState.TabIndex = 0;
            this.dgvConnectState.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvConnectState_CellContentClick);
            // 
            // csBroker
            // 
            this.csBroker.FillWeight = 150F;
            this.csBroker.HeaderText = "下單機名稱";
            this.csBroker.Name = "csBroker";
            this.csBroker.ReadOnly = true;
            this.csBroker.Width = 150;
            // 
            // csID
            // 
            this.csID.FillWeight = 150F;
            this.csID.HeaderText = "連線帳號";
            this.csID.Name = "csID";
            this.csID.ReadOnly = true;
            this.csID.Width = 150;
            // 
            // csState
            // 
            this.csState.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.csState.HeaderText = "連線狀態";
            this.csState.Name = "csState";
            this.csState.ReadOnly = true;
            // 
            // csDisconnect
            // 
            this.csDisconnect.HeaderText = "切斷連線";
            this.csDisconnect.Name = "csDisconnect";
            this.csDisconnect.ReadOnly = true;
            this.csDisconnect.Text = "切斷連線";
            this.csDisconnect.UseColumnTextForButtonValue = true;
            // 
            // dataGridViewDisableButtonColumn1
            // 
            this.dataGridViewDisableButtonColumn1.HeaderText = "切斷連線";
            this.dataGridViewDisableButtonColumn1.Name = "dataGridViewDisableButtonColumn1";
            this.dataGridViewDisableButtonColumn1.ReadOnly = true;
            this.dataGridViewDisableButtonColumn1.Text = "切斷連線";
            this.dataGridViewDisableButtonColumn1.UseColumnTextForButtonValue = true;
            // 
            // dataFeedConn_Label
            // 
            this.dataFeedConn_Label.AutoSize = true;
            this.dataFeedConn_Label.Location = new System.Drawing.Point(12, 325);
            this.dataFeedConn_Label.Name = "dataFeedConn_Label";
            this.dataFeedConn_Label.Size = new System.Drawing.Size(89, 12);
            this.dataFeedConn_Label.TabIndex = 2;
            this.dataFeedConn_Label.Text = "數據源連線狀態";
            // 
            // BrokerConnectStateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(904, 346);
            this.Controls.Add(this.dataFeedConn_Label);
            this.Controls.Add(this.dgvConnectState);
            this.Name = "BrokerConnectStateForm";
            this.Text = "【證】Broker連線狀態";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BrokerConnectStateForm_FormClosing);
            this.Load += new System.EventHandler(this.BrokerConnectStateForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvConnectState)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private IContainer components;
        private DataGridView dgvConnectState;
        private DataGridViewTextBoxColumn csBroker;
        private DataGridViewTextBoxColumn csID;
        private DataGridViewTextBoxColumn csState;
        private DataGridViewDisableButtonColumn dataGridViewDisableButtonColumn1;
        /// <summary>
        /// Its cells are DataGridViewDisableButtonCell, which UpdateCellStatus enables or disables
        /// per row.
        /// </summary>
        private DataGridViewDisableButtonColumn csDisconnect;
        private Label dataFeedConn_Label;

        #endregion
    }
}
