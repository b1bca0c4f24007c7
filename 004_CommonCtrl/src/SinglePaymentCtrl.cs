/*
 * Shows one payment's amounts and first reference field, keeps the total equal to subtotal plus
 * tax plus shipping, and copies the edited values back into the request objects it was given.
 * Callers hand in request objects through the TransactionBase, Level2, Level3 and UI setters;
 * those fill the fields, and UI removes or disables fields. OnLoad derives the subtotal from the
 * loaded total and then recalculates the total whenever subtotal, tax or shipping changes. IsValid
 * checks every field in both panels and requires a positive total; on success it reads the field
 * values back into the stored objects, which the getters then return.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using static NorvaRen.Client.Request_v1;

namespace CommonCtrl
{
	public partial class SinglePaymentCtrl : UserControl, ISupportsValidation, ITotalAmount, IFocusControl, IReference1
	{
		private PaymentType					_payment = null;
		private UITransactionBaseType		_ui = null;
		private TransactionBaseType			_transactionBase = null;
		private Level2Type					_level2 = null;
		private Level3Type					_level3 = null;

		/// <summary>
		/// Set by AddPaymentControl; SetFormFieldFocus forwards focus to it.
		/// </summary>
		private Control _paymentControl = null;
		/// <summary>
		/// Subtotal worked out in CalcSubtotal at load, used by amount_Leave when the subtotal
		/// field has been removed from the right panel.
		/// </summary>
		private double _subtotalBase = 0;

		public NorvaRen.Client.Request_v1.PaymentType Payment
		{
			set
			{
				this._payment = value;
			}
		}

		public NorvaRen.Client.Request_v1.UITransactionBaseType UI
		{
			set
			{
				this._ui = value;
				// A null UI leaves every field as the designer set it.
				if ( _ui == null )
				{
					return;
				}

				// If the TransactionBase setter already disabled the reference field, this copies
				// that into the UI settings so SetupLeftControl below keeps it disabled. It only
				// works if TransactionBase is set before UI.
				if (!ffReference1.Enabled)
				{
					_ui.Reference1.Enabled = ffReference1.Enabled;
				}

				SetupLeftControl("ffReference1", _ui.Reference1.Enabled, _ui.Reference1.Visible);
				SetupRightControl("ffTotal", false, true);
				// A hidden field is removed from its panel, so later lookups treat it as absent:
				// tax or shipping then count as 0, and a missing subtotal falls back to
				// _subtotalBase.
				SetupRightControl("ffSubtotal", _ui.Amount.Enabled, _ui.Amount.Visible);
				SetupRightControl("ffTax", _ui.TaxAmount.Enabled, _ui.TaxAmount.Visible);
				SetupRightControl("ffShipping", _ui.ShippingAmount.Enabled, _ui.ShippingAmount.Visible);
			}
		}

		public NorvaRen.Client.Request_v1.TransactionBaseType TransactionBase
		{
			get
			{
				double temp;
				
				// TryParse leaves temp at 0 when the text does not parse, so bad input becomes an
				// amount of 0.
				double.TryParse(ffGrandTotal.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out temp );
				_transactionBase.Amount = temp;

				double.TryParse(ffTax.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out temp);
				_transactionBase.Amount = temp;

				// Amount is assigned three times here; the last one wins, so Amount ends up as the
				// parsed grand total.
				double.TryParse(ffGrandTotal.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out temp);
				_transactionBase.Amount = temp;

				_transactionBase.Reference1 = ffReference1.Value;

				// Finds a field named ffAuthCode only if one sits directly in the left panel, such
				// as a control added through AddPaymentControl; otherwise AuthCode is left
				// unchanged.
				FormFieldCtrl	f = (FormFieldCtrl)GetLeftControl("ffAuthCode");
				if ( f != null )
				{
					_transactionBase.AuthCode = f.Value;
				}

				return _transactionBase;
			}
			set
			{
				_transactionBase = value;

				ffReference1.Value = _transactionBase.Reference1;

				// For transaction type "13" the reference field is shown read-only.
				if ( _transactionBase.TransactionType == "13" )
				{
					ffReference1.Enabled = false;
				}

				// Formats with two decimals in en-US style, e.g. 12.5 becomes "12.50", which the
				// invariant-culture parsing elsewhere reads back.
				ffGrandTotal.Value = _transactionBase.Amount.ToString("f2", new CultureInfo("en-US"));
			}
		}

		public NorvaRen.Client.Request_v1.Level2Type Level2
		{
			get
			{
				// With no Level2 object set, the tax field is not read and null is returned.
				if ( _level2 != null )
				{
					double	t = 0;
					double.TryParse(ffTax.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out t );

					_level2.TaxAmount = t;
				}					
				return _level2;
			}
			set
			{
				_level2 = value;
				if ( _level2 != null )
				{
					ffTax.Value = _level2.TaxAmount.ToString("f2", new CultureInfo("en-US"));
				}
			}
		}

		public NorvaRen.Client.Request_v1.Level3Type Level3
		{
			get
			{
                double t = 0;
				if ( _level3 != null )
				{
					// Tax is written into the nested Level2 only when one exists; shipping is
					// always copied while Level3 is set.
					if ( _level3.Level2 != null )
					{
						double.TryParse(ffTax.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out t );
						_level3.Level2.TaxAmount = t;
					}

					double.TryParse(ffShipping.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out t );
					_level3.ShippingAmount = t;			
				}
				return _level3;
			}
			set
			{
				_level3 = value;
				if ( _level3 != null && _level3.Level2 != null )
				{
					ffTax.Value = _level3.Level2.TaxAmount.ToString("f2", new CultureInfo("en-US"));
				}
				if ( _level3 != null )
				{
					ffShipping.Value = _level3.ShippingAmount.ToString("f2", new CultureInfo("en-US"));
				}
			}
		}

		#region ITotalAmount Members

		public string TotalAmount
		{
			get
			{
				return ffGrandTotal.Value;
			}
		}

		public string TaxAmount
		{
			get
			{
				return ffTax.Value;
			}
		}

		public string ShippingAmount
		{
			get
			{
				return ffShipping.Value;
			}
		}

		public string SubtotalAmount
		{
			get
			{
				return ffSubtotal.Value;
			}
		}

		public string Reference1
		{
			get
			{
				return ffReference1.Value;
			}
		}

		public Control Reference1Control
		{
			get
			{
				return GetLeftControl("ffReference1");
			}
		}

		#endregion

		public override string Text 
		{
			// Always returns the fixed step title; a value given to the setter goes to the base
			// control but is not returned here.
			get
			{
				return WizardStepTitles.PaymentInformation;
			}

			set
			{
				base.Text = value;
			}
		}

		public SinglePaymentCtrl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Attaches amount_Leave to both Leave and TextChanged on subtotal, tax and shipping, so
		/// the total is recalculated on every edit as well as when focus leaves.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			Control ctrl = GetRightControl("ffSubtotal");
			if ( ctrl != null )
			{
				ctrl.Leave				+= new EventHandler(amount_Leave);
				ctrl.TextChanged		+= new EventHandler(amount_Leave);
				((FormFieldCtrl)ctrl).ValidationErrorMessage		= ValidationMessages.InvalidSubtotal;
				((FormFieldCtrl)ctrl).Label						= FieldNames.Subtotal;
			}

			ctrl = GetRightControl("ffTax");
			if ( ctrl != null )
			{
				ctrl.Leave				+= new EventHandler(amount_Leave);
				ctrl.TextChanged		+= new EventHandler(amount_Leave);
				((FormFieldCtrl)ctrl).ValidationErrorMessage		= ValidationMessages.InvalidTax;
				((FormFieldCtrl)ctrl).Label						= FieldNames.Tax;
			}

			ctrl = GetRightControl("ffShipping");
			if ( ctrl != null )
			{
				ctrl.Leave				+= new EventHandler(amount_Leave);
				ctrl.TextChanged		+= new EventHandler(amount_Leave);
				((FormFieldCtrl)ctrl).ValidationErrorMessage		= ValidationMessages.InvalidShipping;
				((FormFieldCtrl)ctrl).Label						= FieldNames.Shipping;
			}

			ctrl = GetRightControl("ffGrandTotal");
			if ( ctrl != null )
			{
				((FormFieldCtrl)ctrl).ValidationErrorMessage		= ValidationMessages.InvalidTotal;
				((FormFieldCtrl)ctrl).Label						= FieldNames.Total;
			}

			ctrl = GetLeftControl("ffReference1");
			if ( ctrl != null )
			{
				((FormFieldCtrl)ctrl).ValidationErrorMessage = ValidationMessages.InvalidReference1;
				((FormFieldCtrl) ctrl).Label = FieldNames.Reference1;
			}

			// The subtotal is derived from the loaded total first, then the total is recalculated
			// from it, so both fields agree when the control appears.
			CalcSubtotal();
			amount_Leave(this, new EventArgs() );

			base.OnLoad(e);
		}

		/// <summary>
		/// Works backwards from the total: total 110, tax 8 and shipping 2 give subtotal 100, shown
		/// as "100.00" and kept in _subtotalBase.
		/// </summary>
		private void CalcSubtotal()
		{
			double	shipping = 0;
			double	tax = 0;
			double	grandTotal = 0;

			FormFieldCtrl	f = (FormFieldCtrl)GetRightControl("ffGrandTotal");
			if ( f != null )
			{
				double.TryParse(f.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out grandTotal);
			}

			f = (FormFieldCtrl)GetRightControl("ffTax");
			if ( f != null )
			{
				double.TryParse(f.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out tax);
			}

			f = (FormFieldCtrl)GetRightControl("ffShipping");
			if ( f != null )
			{
				double.TryParse(f.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out shipping);
			}

			_subtotalBase = grandTotal-(tax+shipping);

			f = (FormFieldCtrl)GetRightControl("ffSubtotal");
			if ( f != null )
			{
				CultureInfo _ci = new CultureInfo("en-US");
				f.Value = string.Format(_ci, "{0:f2}", grandTotal-(tax+shipping));
			}
		}

		/// <summary>
		/// Total is subtotal plus tax plus shipping: 100 + 8 + 2 shows "110.00". With the subtotal
		/// field removed, _subtotalBase stands in for it.
		/// </summary>
		private void amount_Leave(object sender, EventArgs e)
		{
			double	subTotal = 0;
			double	tax = 0;
			double	shipping = 0;

			FormFieldCtrl	f;

			f = (FormFieldCtrl) GetRightControl("ffSubtotal");
			if ( f != null )
			{
				double.TryParse(f.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out subTotal);
			}
			else 
			{
				f = (FormFieldCtrl) GetRightControl("ffGrandTotal");
				if ( f != null )
				{
					subTotal = _subtotalBase;
				}										
			}

			f = (FormFieldCtrl) GetRightControl("ffTax");
			if ( f != null )
			{
				double.TryParse(f.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out tax);
			}
			f = (FormFieldCtrl) GetRightControl("ffShipping");
			if ( f != null )
			{
				double.TryParse(f.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out shipping);
			}
			f = (FormFieldCtrl) GetRightControl("ffGrandTotal");
			if ( f != null )
			{
				CultureInfo _ci = new CultureInfo("en-US");
				f.Value = string.Format(_ci, "{0:f2}", (subTotal+tax+shipping) );
			}
		}

		#region ISupportsValidation Members

		/// <summary>
		/// Every validatable child of both panels is checked, even after an earlier one fails, so
		/// each field can show its own error.
		/// </summary>
		public bool IsValid()
		{
			bool			ret = true;
			FormFieldCtrl	f;

			for ( int i = 0; i < flowLayoutPanelLeft.Controls.Count; i++ )
			{
				if ( typeof(ISupportsValidation).IsAssignableFrom(flowLayoutPanelLeft.Controls[i].GetType()))
				{
					if ( ! ((ISupportsValidation)flowLayoutPanelLeft.Controls[i]).IsValid() )
					{
						ret = false;
					}
				}
			}

			for ( int i = 0; i < flowLayoutPanelRight.Controls.Count; i++ )
			{
				if ( typeof(ISupportsValidation).IsAssignableFrom(flowLayoutPanelRight.Controls[i].GetType()))
				{
					if ( ! ((ISupportsValidation)flowLayoutPanelRight.Controls[i]).IsValid() )
					{
						ret = false;
					}
				}
			}

			f = (FormFieldCtrl)GetRightControl("ffGrandTotal");
			if ( f != null )
			{
				// Clears any earlier error first, so a corrected total stops showing it.
				f.SetError(null);
				if ( f.Value.Length == 0 )
				{
					ret = false;
					f.SetError(f.ValidationErrorMessage);
				}
				else
				{
					double	amount = 0;
					double.TryParse(f.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out amount);
					// An unparsable total parses to 0 and so fails here, the same as a zero or
					// negative amount.
					if ( amount <= 0 )
					{
						f.SetError(f.ValidationErrorMessage);
						ret = false;
					}
				}
			}

			// Only a valid form copies field values into the stored objects. TransactionBase must
			// have been set by then, because its getter writes into that object.
			if ( ret )
			{
				_transactionBase	= TransactionBase;
				_level2				= Level2;
				_level3				= Level3;
			}

			return ret;
		}

		#endregion

		public void AddPaymentControl(Control ctrl)
		{
			// The control goes into the left panel, so IsValid also checks it and GetLeftControl
			// can find fields by name among the panel's direct children.
			this.flowLayoutPanelLeft.Controls.Add(ctrl);

			_paymentControl = ctrl;
		}
	
		/// <summary>
		/// Searches only the panel's direct children and returns the first control with that name,
		/// or null.
		/// </summary>
		private Control GetLeftControl(string name)
		{
			for ( int i = 0; i < this.flowLayoutPanelLeft.Controls.Count; i++ )
			{
				if ( this.flowLayoutPanelLeft.Controls[i].Name == name )
				{
					return this.flowLayoutPanelLeft.Controls[i];
				}
			}
			return null;
		}

		private Control GetRightControl(string name)
		{
			for ( int i = 0; i < this.flowLayoutPanelRight.Controls.Count; i++ )
			{
				if ( this.flowLayoutPanelRight.Controls[i].Name == name )
				{
					return this.flowLayoutPanelRight.Controls[i];
				}
			}
			return null;
		}

		private void SetupLeftControl(string name, bool enabled, bool visible)
		{
			Control ctrl = GetLeftControl(name);
			if ( ctrl == null )
			{
				return;
			}

			// A hidden field is removed, not just hidden, so it leaves the layout, the lookups and
			// IsValid. A field is only ever disabled here, never enabled again.
			if ( ! visible )
			{
				this.flowLayoutPanelLeft.Controls.Remove(ctrl);
			}
			if ( ! enabled )
			{
				ctrl.Enabled = false;
			}
		}

		private void SetupRightControl(string name, bool enabled, bool visible)
		{
			Control ctrl = GetRightControl(name);
			if ( ctrl == null )
			{
				return;
			}

			if ( ! visible )
			{
				this.flowLayoutPanelRight.Controls.Remove(ctrl);
			}
			if ( ! enabled )
			{
				ctrl.Enabled = false;
			}
		}

		#region IFocusControl Members

		public void SetFormFieldFocus()
		{
			// Needs AddPaymentControl to have been called first, since the type of _paymentControl
			// is read directly.
			if ( typeof(IFocusControl).IsAssignableFrom(_paymentControl.GetType()) )
			{
				((IFocusControl)_paymentControl).SetFormFieldFocus();
			}
		}

		#endregion
	}
}
