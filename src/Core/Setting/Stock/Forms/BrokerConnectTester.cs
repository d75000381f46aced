/*
 * Runs a connection test for one broker in a small window and lists the accounts the broker
 * reports as tradable. When the form loads, it creates a broker for the stored broker type,
 * subscribes to its connection-state and account-list events, then calls Init and Connect. The
 * broker callbacks are moved onto the UI thread, where they update a status label, a note box and
 * the account grid. A non-empty account list is passed on through OnAcctListBack. Closing the form
 * unsubscribes, disconnects and disposes the broker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.Setting.BrokerConnect;

namespace Core.Setting.Stock.Forms
{
    /// <summary>
    /// Runs one test connection with a BrokerConnectInformation. It reports the outcome and passes
    /// the tradable accounts to OnAcctListBack.
    /// </summary>
    public class BrokerConnectTester : Form
    {
        #region Private Var

        /// <summary>
        /// The caller's settings. They are read for the broker type, the broker name and the
        /// parameters passed to Connect.
        /// </summary>
        BrokerConnectInformation _connectInfo;
        /// <summary>
        /// Stays null until LoadBroker gets an instance, so FormClosing checks it before any
        /// cleanup.
        /// </summary>
        BaseBroker.BaseBroker _broker;
        /// <summary>
        /// Overwritten by every account-list callback, even with null, and read only by
        /// ReturnAcctList.
        /// </summary>
        AccRecs _loadedAccRecs;

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the settings. Nothing connects until the Load event, which
        /// InitializeComponent wires to BrokerConnectTester_Load.
        /// </summary>
        public BrokerConnectTester(BrokerConnectInformation info)
        {
            this._connectInfo = info;
            InitializeComponent();
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Raised with the loaded records as an array each time a non-empty account list arrives.
        /// With no subscriber, nothing is sent.
        /// </summary>
        internal event OnAcctListBack OnAcctListBack;

        #endregion

        #region Private Method
        private void LoadBroker()
        {
            // A null instance from CreateBrokerInstance leaves _broker null. The Init call in Load
            // then throws, and the test is shown as failed.
            _broker = null;
            var broker = Core.BaseBroker.BrokerManager.Manager
                .CreateBrokerInstance(this._connectInfo.Broker);

            if (broker != null)
            {
                _broker = broker;
                
                // Both handlers are removed again in FormClosing, so the broker keeps no reference
                // to the closed form.
                _broker.OnConnectionState += OnConnectionState;
                _broker.OnCanTradeAccList += OnCanTradeAccList;
            }
        }

        /// <summary>
        /// Broker callbacks can arrive off the UI thread. They are re-posted before any control is
        /// touched.
        /// </summary>
        private void OnConnectionState(StateFlag flag, string message)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke posts the call without waiting, so the broker's thread is not
                // blocked. The re-entered call runs on the UI thread, where InvokeRequired is
                // false.
                this.BeginInvoke((MethodInvoker)delegate ()
                {
                    this.OnConnectionState(flag, message);
                });
                return;
            }

            string stateText;
            switch (flag)
            {
                case StateFlag.Connecting:
                // Disconnecting shows the same in-progress text as Connecting.
                case StateFlag.Disconnecting:
                    stateText = "連線中...";
                    break;
                case StateFlag.Connected:
                case StateFlag.Success:
                    stateText = "恭喜! 您的連線測試成功!";
                    // On success, any earlier failure message is cleared from the note box.
                    this.tbNote.Text = "";
                    break;
                // Any other flag counts as failure, and the broker's message goes into the note
                // box.
                default:
                    stateText = "很抱歉! 您的連線測試失敗!";
                    this.tbNote.Text = message;
                    break;

            }

            this.SetlbConnectstateText(stateText);
        }

        private void OnCanTradeAccList(AccRecs accs, string errmsg)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate ()
                {
                    this.OnCanTradeAccList(accs, errmsg);
                });
                return;
            }

            // Each callback replaces the whole list. A null or empty result clears the grid, and
            // nothing is passed on.
            this.dgvSetAccount.Rows.Clear();
            this._loadedAccRecs = accs;
            if (accs?.Count > 0)
            {
                foreach (AccRec rec in accs.ToArray())
                {
                    DataGridViewRow newrow = new DataGridViewRow();
                    // Values fill the columns in order. The hidden SetDefaultAcc gets true and
                    // AvailableAccount gets the AccKey.
                    newrow.CreateCells(this.dgvSetAccount, true,  rec.AccKey);
                    if (newrow != null)
                    {
                        this.dgvSetAccount.Rows.Add(newrow);
                    }
                }

                // Reached only when accs holds at least one record. This means _loadedAccRecs is
                // non-null in ReturnAcctList.
                this.ReturnAcctList();
                // Restores and raises the window, so a list that arrives while the form is
                // minimized or covered is still seen.
                this.WindowState = FormWindowState.Normal;
                this.BringToFront();
            }
        }
        #endregion

        private delegate void SetTextCallback(string text);

        /// <summary>
        /// Checks InvokeRequired on the label but posts through the form. Load calls it on the UI
        /// thread, so there the text is set at once.
        /// </summary>
        private void SetlbConnectstateText(string text)
        {
            if (this.lbConnectstate.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetlbConnectstateText);
                this.BeginInvoke(d, new object[] { text });
            }
            else
            {
                this.lbConnectstate.Text = text;
            }
        }

        #region Native Method

        private void BrokerConnectTester_Load(object sender, EventArgs e)
        {
            try
            {
                // The label is set first, so an exception in LoadBroker, Init or Connect replaces
                // it with the failure text.
                this.SetlbConnectstateText("連線中...");
                this.LoadBroker();
                _broker.Init(this._connectInfo.BrokerName);
                // Later states and the account list arrive through the subscribed handlers. Only
                // exceptions thrown during this call reach the catch below.
                _broker.Connect(this._connectInfo.CloneConnectParam());
            }
            catch (Exception ex)
            {
                this.SetlbConnectstateText("很抱歉! 您的連線測試失敗!");
                // Set directly, because the Load handler already runs on the UI thread.
                this.tbNote.Text = ex.Message;
            }
        }

        private void ReturnAcctList()
        {
            this.OnAcctListBack?.Invoke(this._loadedAccRecs.ToArray());
        }

        private void BrokerConnectTester_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_broker != null)
            {
                // Handlers are detached before Disconnect. State changes raised while
                // disconnecting then no longer reach the closing form.
                _broker.OnConnectionState -= OnConnectionState;
                _broker.OnCanTradeAccList -= OnCanTradeAccList;
                // Disconnect runs before Dispose, so the connection is closed while the broker
                // object is still live.
                _broker.Disconnect();
                _broker.Dispose();
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which releases the broker.
            this.Close();
        }
        /// <summary>
        /// Disposes the designer container only for an explicit Dispose, then lets the Form base
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.tbNote = new System.Windows.Forms.TextBox();
            this.lbConnectstate = new System.Windows.Forms.Label();
            this.dgvSetAccount = new System.Windows.Forms.DataGridView();
            this.SetDefaultAcc = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.AvailableAccount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSetAccount)).BeginInit();
            this.SuspendLayout();
            // 
            // tbNote
            // 
            this.tbNote.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbNote.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbNote.Location = new System.Drawing.Point(9, 31);
            this.tbNote.Multiline = true;
            this.tbNote.Name = "tbNote";
            this.tbNote.ReadOnly = true;
            this.tbNote.Size = new System.Drawing.Size(355, 40);
            this.tbNote.TabIndex = 10;
            // 
            // lbConnectstate
            // 
            this.lbConnectstate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbConnectstate.AutoSize = true;
            this.lbConnectstate.Location = new System.Drawing.Point(9, 10);
            this.lbConnectstate.Name = "lbConnectstate";
            this.lbConnectstate.Size = new System.Drawing.Size(80, 12);
            this.lbConnectstate.TabIndex = 9;
            this.lbConnectstate.Text = "連線測試狀態:";
            // 
            // dgvSetAccount
            // 
            this.dgvSetAccount.AllowUserToAddRows = false;
            this.dgvSetAccount.AllowUserToDeleteRows = false;
            this.dgvSetAccount.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvSetAccount.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSetAccount.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SetDefaultAcc,
            this.AvailableAccount});
            this.dgvSetAccount.Location = new System.Drawing.Point(9, 71);
            this.dgvSetAccount.Name = "dgvSetAccount";
            this.dgvSetAccount.RowTemplate.Height = 24;
            this.dgvSetAccount.Size = new System.Drawing.Size(351, 150);
            this.dgvSetAccount.TabIndex = 6;
            // 
            // SetDefaultAcc
            // 
            this.SetDefaultAcc.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.SetDefaultAcc.HeaderText = "設為預設帳號";
            this.SetDefaultAcc.Name = "SetDefaultAcc";
            this.SetDefaultAcc.Visible = false;
            // 
            // AvailableAccount
            // 
            this.AvailableAccount.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.AvailableAccount.HeaderText = "可用帳號";
            this.AvailableAccount.Name = "AvailableAccount";
            this.AvailableAccount.Width = 308;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(146, 232);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "完成";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // BrokerConnectTester
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(373, 267);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.tbNote);
            this.Controls.Add(this.lbConnectstate);
            this.Controls.Add(this.dgvSetAccount);
            this.Name = "BrokerConnectTester";
            this.Text = "【證】Broker連線測試";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BrokerConnectTester_FormClosing);
            this.Load += new System.EventHandler(this.BrokerConnectTester_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSetAccount)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #endregion

        #region Components
        private IContainer components;

        private TextBox tbNote;
        private Label lbConnectstate;
        private DataGridView dgvSetAccount;
        private Button btnOK;
        /// <summary>
        /// This column is hidden, but each row added in OnCanTradeAccList still sets it to true.
        /// </summary>
        private DataGridViewCheckBoxColumn SetDefaultAcc;
        private DataGridViewTextBoxColumn AvailableAccount;

        #endregion
    }
}
