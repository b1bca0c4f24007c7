/*
 * A wizard step that lets the user pick one payment type from three radio buttons. Each
 * CheckedChanged handler records the matching PAYMENT_TYPE when its button becomes checked, and
 * PaymentType returns the last one recorded. The Load handler sets the captions from FieldNames
 * and enables each button from its Enabled flag, so those flags must be set before the control
 * loads.
 */
using System;
using System.Windows.Forms;

using CommonCL;
using NorvaRen;
using static NorvaRen.VAN.VanRequest_v1;

namespace CommonCtrl
{
	public partial class PaymentTypeCtrl : UserControl, IFocusControl, ISupportsValidation
	{
		public PaymentTypeCtrl()
		{
			InitializeComponent();
			GlobalVariables.Originators = null;
		}

		public override string Text
		{
			get { return WizardStepTitles.PaymentType; }
			set { base.Text = value; }
		}

		/// <summary>
		/// Holds the enum's default value until a button is checked.
		/// </summary>
		private PAYMENT_TYPE _paymentType;

		public bool Check21Enabled { get; set; }
		public bool CreditCardEnabled { get; set; }
		public bool AchEnabled { get; set; }

		/// <summary>
		/// Always returns true, so this step never blocks on validation.
		/// </summary>
		public bool IsValid()
		{
			return true;
		}

		public PAYMENT_TYPE PaymentType { get { return _paymentType; } }

		public void SetFormFieldFocus()
		{
			btnCreditCard.Focus();
		}

		private void btnCreditCard_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking a button also raises CheckedChanged, so only the newly checked button's
			// handler writes the value.
			if (btnCreditCard.Checked)
				_paymentType = PAYMENT_TYPE.CREDIT_CARD;
		}

		private void btnVirtualCheck_CheckedChanged(object sender, EventArgs e)
		{
			if (btnVirtualCheck.Checked)
				_paymentType = PAYMENT_TYPE.VIRTUAL_CHECK;
		}

		private void btnCheck21_CheckedChanged(object sender, EventArgs e)
		{
			if (btnCheck21.Checked)
				_paymentType = PAYMENT_TYPE.ACH_CHECK_21;
		}

		private void PaymentTypeCtrl_Load(object sender, EventArgs e)
		{
			lblInstructions.Text = FieldNames.SelectPaymentType;
			btnCheck21.Text = FieldNames.Check;
			btnVirtualCheck.Text = FieldNames.ACH;
			btnCreditCard.Text = FieldNames.CreditCard;

			btnCheck21.Enabled = Check21Enabled;
			btnCreditCard.Enabled = CreditCardEnabled;
			btnVirtualCheck.Enabled = AchEnabled;
		}
	}
}
