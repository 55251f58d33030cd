/*
 * Main window of the program: it creates the BLLUpdate worker with the status text box and the
 * program folder, and the sync-now button sets that worker's m_LiJiTongBu flag.
 */
using System;
using System.Windows.Forms;

namespace ObneZo
{
    public partial class FrmMain : Form
    {
        private BLLUpdate bllUpdate = null;

        public FrmMain()
        {
            InitializeComponent();
            bllUpdate = new BLLUpdate(txtStatus, Application.StartupPath);
        }

        //立即同步
        private void btnLiJiTongBu_Click(object sender, EventArgs e)
        {
            bllUpdate.m_LiJiTongBu = true;
        }
    }
}
