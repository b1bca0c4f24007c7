using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using CommonCL.Models;

namespace CommonCtrl
{
    /// <summary>
    /// The step of a multi-payment request: one row per payment (reference, amount, account);
    /// double-clicking a row asks the host, through <see cref="OnEditPayment"/>, to enter or
    /// edit it. Payments already taken on a terminal can no longer be edited.
    /// </summary>
    public class MultiPaymentCtrl : UserControl
    {
        /// <summary>
        /// The payment to enter or edit and its row.
        /// </summary>
        public class EditPaymentEventArgs : EventArgs
        {
            public Payment Payment { get; set; }

            public int Index { get; set; }
        }

        public delegate void EditPaymentHandler(object sender, EditPaymentEventArgs a);

        private readonly ListView _list = new ListView();
        private Payment[] _payments = new Payment[0];

        /// <summary>
        /// Raised when a row is double-clicked, unless its payment was taken on a terminal.
        /// </summary>
        public event EditPaymentHandler OnEditPayment;

        /// <summary>
        /// An empty list.
        /// </summary>
        public MultiPaymentCtrl()
        {
            EMVSwipedPayments = new List<Guid>();
            Size = new System.Drawing.Size(620, 231);
            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.FullRowSelect = true;
            _list.MultiSelect = false;
            _list.Columns.Add(FieldNames.Reference1, 200);
            _list.Columns.Add(FieldNames.Total, 120, HorizontalAlignment.Right);
            _list.Columns.Add(FieldNames.Account, 260);
            _list.DoubleClick += list_DoubleClick;
            Controls.Add(_list);
        }

        /// <summary>
        /// The Ids of the payments taken on a terminal.
        /// </summary>
        public List<Guid> EMVSwipedPayments { get; private set; }

        /// <summary>
        /// The payments listed.
        /// </summary>
        public Payment[] Payments
        {
            get { return _payments; }
            set
            {
                _payments = value ?? new Payment[0];
                FillList();
            }
        }

        public override string Text
        {
            get { return WizardStepTitles.Payments; }
            set { base.Text = value; }
        }

        /// <summary>
        /// Lists the payments again, then redraws.
        /// </summary>
        public override void Refresh()
        {
            FillList();
            base.Refresh();
        }

        private void FillList()
        {
            _list.Items.Clear();
            foreach (Payment payment in _payments)
            {
                NorvaRen.Client.Request_v1.PaymentType entered = (NorvaRen.Client.Request_v1.PaymentType)payment.ServerCreditCardPaymentRequest
                    ?? payment.ServerVirtualCheckPaymentRequest ?? payment.ClientPaymentRequest;
                string account = payment.ServerCreditCardPaymentRequest != null
                    ? Last4(payment.ServerCreditCardPaymentRequest.CardNumber)
                    : payment.ServerVirtualCheckPaymentRequest != null ? Last4(payment.ServerVirtualCheckPaymentRequest.AccountNumber) : "";
                ListViewItem item = new ListViewItem(entered.TransactionBase.Reference1 ?? "");
                item.SubItems.Add(entered.TransactionBase.Amount.ToString("f2", CultureInfo.CurrentCulture));
                item.SubItems.Add(account);
                _list.Items.Add(item);
            }
        }

        private static string Last4(string number)
        {
            return number == null || number.Length < 4 ? number ?? "" : "XXXX" + number.Substring(number.Length - 4);
        }

        private void list_DoubleClick(object sender, EventArgs e)
        {
            if (_list.SelectedIndices.Count == 0)
            {
                return;
            }
            int index = _list.SelectedIndices[0];
            if (!EMVSwipedPayments.Contains(_payments[index].Id))
            {
                OnEditPayment?.Invoke(this, new EditPaymentEventArgs { Payment = _payments[index], Index = index });
            }
        }
    }
}
