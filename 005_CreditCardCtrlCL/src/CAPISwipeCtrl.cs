/*
 * A Windows Forms card-swipe control that runs a card-present transaction through the shared CAPI
 * instance and reports the outcome through OnCAPISwipeCompleted. The constructor subscribes to the
 * EMV service's response event and the CAPI exception event, and both handlers forward to
 * OnCAPISwipeCompleted. Swipe copies the payment's merchant credentials into globals and builds
 * the CAPI transaction data. It checks the transaction type and whether the payment is recurring,
 * captures device data and, on success, shows a shadow overlay and starts processing. The shadow
 * helpers re-post themselves to the UI thread with BeginInvoke, and Dispose removes the event
 * subscriptions.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CAPIFactoryProject;
using CommonCL;
using CommonCtrl;
using MessageFormCL;
using TORDALOR.CardPresent.API;
using static NorvaRen.Client.Request_v1;

namespace CreditCardCtrlCL
{
    /// <summary>
    /// Replaces the base control's Swipe with one that goes through the CAPI instance rather than
    /// processing the card itself.
    /// </summary>
    public class CAPISwipeCtrl : CreditCardCtrl
    {
        /// <summary>
        /// Raised with the service response when one arrives, and with a null response on every
        /// failure path that Swipe or the exception handler reports.
        /// </summary>
        public EventHandler<IApiDictionary> OnCAPISwipeCompleted = null;

        /// <summary>
        /// Overlay placed over the parent form while processing. It stays null when the constructor
        /// returns early, and ShadowShow recreates it if it is missing or disposed.
        /// </summary>
        protected frmShadow _shadowForm;
        private bool disposed = false;

        public CAPISwipeCtrl()
        {
            // Returning here skips creating the overlay and both subscriptions, so the control
            // then only has a disabled swipe button.
            if (CAPIFactory.CAPIInstance == null || CAPIFactory.CAPIInstance.DisableCAPISwipe)
            {
                DisableSwipeButton();
                return;
            }

            _shadowForm = new frmShadow();

            if (GlobalVariables.cardPresentEMVService != null)
            {
                // The service's event keeps a reference to this control, so CleanUp must remove
                // this handler when the control is disposed.
                GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived +=
                    CardPresentServiceOnTransactionResponseReceived;
            }
            if (CAPIFactory.CAPIInstance != null)
            {
                CAPIFactory.CAPIInstance.OnSEDCAPIException +=
                    SEDCAPIException;
            }
            
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            HideEditLink();
        }

        #region ShadowText
        /// <summary>
        /// A null or empty argument leaves that label unchanged, so ShadowText(text, null) updates
        /// only Label1.
        /// </summary>
        protected void ShadowText(string sText1, string sText2)
        {
            if ((_shadowForm != null) && !_shadowForm.IsDisposed)
            {
                if (this.InvokeRequired)
                {
                    // BeginInvoke is asynchronous, so an off-thread caller returns before the
                    // labels change.
                    this.BeginInvoke(new ShadowTextInvoker(ShadowText), new object[] { sText1, sText2 });
                    return;
                }

                if (!string.IsNullOrEmpty(sText1))
                    _shadowForm.Label1.Text = sText1;

                if(!string.IsNullOrEmpty(sText2))
                    _shadowForm.Label2.Text = sText2;
            }
        }
        #endregion

        #region ShadowHide
        protected void ShadowHide()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ShadowHideInvoker(ShadowHide));
                return;
            }

            if ((_shadowForm != null) && !_shadowForm.IsDisposed)
            {
                _shadowForm.Hide();
            }
        }
        #endregion

        #region ShadowShow
        /// <summary>
        /// This has no thread check of its own, so it must run on the UI thread, and it needs a
        /// non-null ParentForm.
        /// </summary>
        protected void ShadowShow()
        {
            if (_shadowForm == null || _shadowForm.IsDisposed)
            {
                _shadowForm = new frmShadow();
            }
            ShadowHide();

            // Copying the parent form's bounds makes the overlay cover it exactly.
            _shadowForm.Location = this.ParentForm.Location;
            _shadowForm.Size = this.ParentForm.Size;

            // Single spaces are passed because ShadowText ignores empty strings, and "" would
            // leave the previous text in place.
            ShadowText(" ", " "); // Clear the text
            ShadowHideOK();

            _shadowForm.Show(this);
        }

		private void ShadowHideOK()
		{
			if ((_shadowForm != null) && (!_shadowForm.IsDisposed))
			{
				if (this.InvokeRequired)
				{
					this.BeginInvoke(new ShadowHideOKInvoker(ShadowHideOK));
					return;
				}
				_shadowForm.ButtonOK.Hide();
			}
		}
		#endregion


		/// <summary>
		/// The EventArgs are not passed on; subscribers only see a null response.
		/// </summary>
		private void SEDCAPIException(object sender, EventArgs e)
        {
            EventLog.WriteEntry("Exception when transaction submitted");
            OnCAPISwipeCompleted(this, null);
        }

        private void CardPresentServiceOnTransactionResponseReceived(IApiDictionary response)
        {
            EventLog.WriteEntry("CAPI Response received in CAPI Swipe");
            OnCAPISwipeCompleted(this, response);
        }

        /// <summary>
        /// A non-zero capture result restores the UI and shows any device message, but it does not
        /// raise OnCAPISwipeCompleted.
        /// </summary>
        protected override void Swipe()
        {
            try
            {
                if (GlobalVariables.cardPresentEMVService != null)
                {                   
                    EventLog.WriteEntry("Calling CAPI Swipe");
                    // Sets the device's MerchantID property by name through reflection on its
                    // runtime type, so the device class must expose such a public property.
                    CallProperty("MerchantID", CreditCardDevice);
                    // SEDCAPI sends the transaction with the payment's merchant credentials.
                    GlobalVariables.MerchantID = CreditCardPayment.Merchant.MerchantID;
                    GlobalVariables.MerchantKey = CreditCardPayment.Merchant.MerchantKey;

                    // Transaction data is rebuilt on every swipe. paymentCtrl is null when the
                    // grandparent control is not a SinglePaymentCtrl.
                    CAPIFactory.CAPIInstance.transactionData = new TransactionData()
                    {
                        CreditCardPayment = CreditCardPayment,
                        Total = TotalAmountControl,
                        paymentCtrl = Parent.Parent as SinglePaymentCtrl,
                        Reference1Control = Reference1Control,
                        BillingInformation = BillingInformation
                    };

                    // VaultStorage is copied only when the payment has one; otherwise the new
                    // TransactionData keeps its default value.
                    if (CreditCardPayment.VaultStorage != null)
                    {
                        CAPIFactory.CAPIInstance.transactionData.VaultStorage = CreditCardPayment.VaultStorage;
                    }


                    //check if this transaction is allowed on this device
                    if (!CAPIFactory.CAPIInstance.IsTransactionTypeAllowed())
                    {
                        EventLog.WriteEntry("CAPI Swipe : Invalid transaction for this device");
                        OnCAPISwipeCompleted(this, null);
                        return;
                    }
                    else if (CAPIFactory.CAPIInstance.IsRecurringPayment())
                    {
                        EventLog.WriteEntry($"Transaction ID: {CreditCardPayment.TransactionBase.TransactionID}, Order ID: {(Reference1Control == null ? String.Empty : Reference1Control.Reference1)}. Recurring payments cannot be setup through FenrerixExchange requests for EMV devices.");
                        OnCAPISwipeCompleted(this, null);
                    }
                    else
                    {
                            // 0 means the capture succeeded; any other value goes to the default
                            // branch.
                            var iRetVal = CreditCardDevice.CaptureData("");

                        switch (iRetVal)
                        {
                            case 0:
                                ShadowShow();
                                ShadowText(GlobalMessages.Processing, null);

                                //Save masked card number to the payment object
                                MaskedCardNumber = "XXXXXXXXXXXXXXXX";

                                // For P2PE devices the zip code read by the device replaces the
                                // billing address zip. A blank or whitespace-only zip is skipped.
                                if (GlobalVariables.DeviceType.HasFlag(GlobalVariables.enumDeviceType.P2PE))
                                {
                                    var P2PEDevice = GetP2PEDevice();
                                    if (!string.IsNullOrWhiteSpace(P2PEDevice.Zipcode))
                                    {
                                        SetZipCode(P2PEDevice.Zipcode);
                                    }
                                }

                                // This call does not return the outcome. The result comes back
                                // through the two subscribed handlers, which raise
                                // OnCAPISwipeCompleted.
                                CAPIFactory.CAPIInstance.ProcessTransaction(CreditCardPayment.TransactionBase.TransactionType);

                                break;
                            default:
                                DefaultUI();
                                // TopMost and Activate bring the payment form back in front before
                                // the modal device message is shown.
                                ParentForm.TopMost = true;
                                ParentForm.Activate();
                                if (!String.IsNullOrEmpty(CreditCardDevice.Message))
                                {
                                    var msgForm = new frmMessage2 { Message = CreditCardDevice.Message };
                                    msgForm.ShowDialog();
                                    msgForm.Dispose();
                                }

                                break;
                        }
                    }
                }
                else
                {
                    EventLog.WriteEntry("global capi object is null");
                    OnCAPISwipeCompleted(this, null);
                }               
            }
            catch (System.Exception ex)
            {
                // Any exception, including the one GetP2PEDevice rethrows, is logged and reported
                // as a null response.
                EventLog.WriteEntry(ex.ToString());
                OnCAPISwipeCompleted(this, null);
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so a failed zip update does not stop the transaction
        /// from being processed.
        /// </summary>
        private void SetZipCode(string zipcode)
        {
            try
            {
                // The billing step's customer is read from its fields, so it is set back with the zip code.
                PersonType customer = CAPIFactory.CAPIInstance.transactionData.BillingInformation.Customer;
                customer.Address.ZipCode = zipcode;
                CAPIFactory.CAPIInstance.transactionData.BillingInformation.Customer = customer;
            }
            catch (System.Exception ex)
            {
                EventLog.WriteEntry("Unable to set zipcode");
                EventLog.WriteEntry(ex.ToString());
            }
        }

        private IP2PEDevice GetP2PEDevice()
        {
            IP2PEDevice P2PEDevice = null;
            try
            {
                // The cast throws InvalidCastException when the device does not implement
                // IP2PEDevice; the exception is logged and then rethrown to Swipe.
                P2PEDevice = (IP2PEDevice)CreditCardDevice;
            }
            catch (System.Exception ex)
            {
                EventLog.WriteEntry("Unable to get P2PEDevice from creditcard device object");
                EventLog.WriteEntry(ex.ToString());
                throw;
            }

            return P2PEDevice;
        }

        /// <summary>
        /// The property name comes from the caller, and the value assigned is always the current
        /// payment's merchant ID; the value read back is written to the console.
        /// </summary>
        private void CallProperty(string p, ICreditCardDevice CreditCardDevice)
        {
            EventLog.WriteEntry("Setting MID");
            PropertyInfo propertyInfo = CreditCardDevice.GetType().GetProperty(p);

            propertyInfo.SetValue(CreditCardDevice, CreditCardPayment.Merchant.MerchantID);

            if (propertyInfo == null)
            {
                Console.WriteLine("Property \"{0}\" not found, propertyInfo is null\r\npropertyInfo.GetValue(...) will result in a NullReferenceException", p);
                return;
            }
            Console.WriteLine(propertyInfo.GetValue(CreditCardDevice, null));

        }

        protected override void Dispose(bool disposing)
        {
            EventLog.WriteEntry("Disposing capi swipe ctrl");
            // The flag makes repeated Dispose calls do nothing after the first, apart from the log
            // entry.
            if (disposed)
                return;

            // Event handlers and the overlay are touched only on an explicit dispose, not from a
            // finalizer.
            if (disposing)
            {
                CleanUp();
            }
            disposed = true;

            // Call base class implementation.
            base.Dispose(disposing);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each global is checked for null because the constructor may have returned before
        /// subscribing, and removing a handler that was never added has no effect.
        /// </summary>
        private void CleanUp()
        {
            EventLog.WriteEntry("Cleanup of capi swipe ctrl");
            if (GlobalVariables.cardPresentEMVService != null)
            {
                GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived -= CardPresentServiceOnTransactionResponseReceived;
            }

            if (CAPIFactory.CAPIInstance != null)
            {
                CAPIFactory.CAPIInstance.OnSEDCAPIException -= SEDCAPIException;
            }

            ShadowHide();
        }

        /// <summary>
        /// Delegates that the shadow helpers pass to BeginInvoke to re-post themselves on the UI
        /// thread.
        /// </summary>
        private delegate void ShadowHideInvoker();
        private delegate void ShadowHideOKInvoker();
        private delegate void ShadowTextInvoker(string sText1, string sText2);
    }
}
