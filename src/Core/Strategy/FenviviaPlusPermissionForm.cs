/*
 * A fixed, topmost prompt whose two buttons close it with DialogResult.Yes for login or
 * DialogResult.No for subscribe.
 */
using System.Windows.Forms;

namespace Core.Strategy
{
    public partial class FenviviaPlusPermissionForm : Form
    {
        /// <summary>
        /// 建構功能詢問
        /// </summary>
        public FenviviaPlusPermissionForm()
        {
            InitializeComponent();
        }
    }
}
