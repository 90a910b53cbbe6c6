/*
 * Builds a fixed-size, topmost, centred dialog entirely in code that shows the job name and lets
 * the user pick a security level and type a hint. The level list comes from jobInfo.Secs, and the
 * first entry is selected when there is one. The OK and Cancel buttons carry DialogResult values,
 * so clicking either closes the modal dialog with that result. Enter and Esc trigger them through
 * AcceptButton and CancelButton. The caller reads Sec and Tip once the dialog has closed.
 */
using System;
using System.Windows.Forms;
using SafePrinter.Core.Models;

namespace SafePrinter.Client
{
    /// <summary>
    /// 选择作业密级并填写提示信息；确定返回DialogResult.OK，取消返回DialogResult.Cancel
    /// </summary>
    public class PrintJobForm : Form
    {
        private readonly ComboBox cmbSec = new ComboBox();
        private readonly TextBox txtTip = new TextBox();

        public PrintJobForm(JobInfoForForm jobInfo)
        {
            Text = "打印作业";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ClientSize = new System.Drawing.Size(360, 150);

            Label lblJobName = new Label { Text = "文件名称：" + jobInfo.JobName, Left = 12, Top = 12, Width = 336 };
            Label lblSec = new Label { Text = "密级：", Left = 12, Top = 44, Width = 60 };
            cmbSec.SetBounds(80, 40, 268, 24);
            cmbSec.DropDownStyle = ComboBoxStyle.DropDownList;
            // Secs is split on ';' and empty pieces are dropped, so "A;;B;" gives two items, A and
            // B.
            cmbSec.Items.AddRange(jobInfo.Secs.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            // With no items, nothing is selected and Sec returns an empty string.
            if (cmbSec.Items.Count > 0)
            {
                cmbSec.SelectedIndex = 0;
            }
            Label lblTip = new Label { Text = "提示：", Left = 12, Top = 78, Width = 60 };
            txtTip.SetBounds(80, 74, 268, 24);
            Button btnOK = new Button { Text = "确定", DialogResult = DialogResult.OK, Left = 192, Top = 112, Width = 75 };
            Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Left = 273, Top = 112, Width = 75 };
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblJobName, lblSec, cmbSec, lblTip, txtTip, btnOK, btnCancel });
        }

        /// <summary>
        /// 选择的密级
        /// </summary>
        public string Sec
        {
            // DropDownList blocks typing, so this is always the selected item's text, or empty
            // when nothing is selected.
            get { return cmbSec.Text; }
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Tip
        {
            get { return txtTip.Text; }
        }
    }
}
