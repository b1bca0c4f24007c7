/*
 * A credit card control that runs payments on an EMV terminal through the shared card-present
 * service, with a shadow form over the parent form that shows status text and OK and Cancel
 * buttons. Swipe calls ProcessCard, which shows the shadow form and checks the terminal status.
 * When the terminal is ready, PrepareData copies credentials and payment data into the CAPI
 * instance before the transaction is submitted. Service events then drive the flow. Status changes
 * update the shadow text and buttons and record the last status code, and responses are recorded
 * and handed on through OnEmvCompleted. The OK button reads that recorded status and response to
 * decide whether to return to the default UI or finish.
 */
using TORDALOR.CardPresent.Terminals;
using CAPIFactoryProject;
using CommonCL;
using static NorvaRen.Client.Request_v1;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonCtrl;
using CreditCardCtrlCL;
using TORDALOR.CardPresent.API;

namespace EMVCreditCardCtrlCL
{
    public class EMVCardCtrl : CreditCardCtrl
    {
        #region variables


        /// <summary>
        /// Used with Invoke to rerun a response handler on the UI thread when the service raises it
        /// from another thread.
        /// </summary>
        protected delegate void UpdateControlPropertyMethod(IApiDictionary dictionary);
        /// <summary>
        /// Each invoker lets a shadow method post itself back onto the UI thread with BeginInvoke.
        /// </summary>
        private delegate void ShadowShowOKInvoker();
        private delegate void ShadowHideOKInvoker();
        private delegate void ShadowShowCancelInvoker();
        private delegate void ShadowHideCancelInvoker();
        private delegate void ShadowTextInvoker(string sText1, string sText2);
        private delegate void ShadowHideInvoker();
        /// <summary>
        /// Copied into GlobalVariables by PrepareData before each transaction is submitted.
        /// </summary>
        public string ClientID;
        public string ClientKey;

        private TransactionBaseType BaseTransaction;
        private HealthcareType HealthcarePayments;
        private Level2Type Level2;
        private string CardNumber;

        private string CardExpirationDate;
        /// <summary>
        /// Called without a null check, so a handler must be attached before any completion path
        /// runs. A null argument reports a cancel, or OK pressed before any response arrived.
        /// </summary>
        public EventHandler<IApiDictionary> OnEmvCompleted;

        public SinglePaymentCtrl paymentCtrl { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// With ChildObject true nothing is subscribed, because a subclass wires its own handlers.
        /// Otherwise, unless the terminal module matches MonerisIPP320Name, it creates the shadow
        /// form and subscribes three service events and three form events. CleanUp removes them
        /// under the same module test.
        /// </summary>
        public EMVCardCtrl(bool ChildObject = false)
        {
            _childObject = ChildObject;
            if (!ChildObject)
            {
                if (!GlobalVariables._settings.TerminalModuleName.Equals(GlobalVariables.MonerisIPP320Name, StringComparison.OrdinalIgnoreCase))
                {
                    _shadowForm = new frmShadow();
                    GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived += CardPresentServiceOnTransactionResponseReceived;
                    GlobalVariables.cardPresentEMVService.OnReset += cardPresentEMVService_OnReset;
                    GlobalVariables.cardPresentEMVService.OnStatusChanged += cardPresentEMVService_OnStatusChanged;
                    _shadowForm.ButtonOK.Click += ShadowFormButtonOK_Click;
                    _shadowForm.CancelClicked += _shadowForm_CancelClicked;
                    _shadowForm.TimeOut += _shadowForm_TimeOut;
                }
            }
        }

        /// <summary>
        /// Runs once the timer started on status 10 expires. The message becomes an error and
        /// Cancel is replaced by OK so the user can dismiss it.
        /// </summary>
        void _shadowForm_TimeOut(object sender, EventArgs e)
        {
            EventLog.WriteEntry("Displaying error to user and showing OK button. GW has not responded.");
            ShadowText(null, Messages.ErrorOccurred);
            ShadowHideCancel();
            ShadowShowOK();
        }

        /// <summary>
        /// On Yes, disconnect, connect and reboot run on a background task with a wait of at most 5
        /// seconds. Completion is then reported with null whether or not the reboot finished.
        /// </summary>
        void _shadowForm_CancelClicked(object sender, EventArgs e)
        {
            EventLog.WriteEntry("Cancel was clicked on shadow form");

            using (var yesNoDialogBox = new YesNoDialogBox())
            {
                if (yesNoDialogBox.ShowDialog() == DialogResult.Yes)
                {
                    Task t = Task.Run(() =>
                    {
                        GlobalVariables.cardPresentEMVService.Disconnect();
                        GlobalVariables.cardPresentEMVService.Connect();
                        GlobalVariables.cardPresentEMVService.RebootTerminal();
                        return;
                    });
                    t.Wait(5000);

                    //reset EMV
                    OnEmvCompleted(this, null);
                }
            }
        }

        /// <summary>
        /// For status 6, 7 or 100 the overlay closes and the control returns to its default UI, so
        /// the user can try again here. For any other status the last response, possibly null, goes
        /// to the subscriber.
        /// </summary>
        void ShadowFormButtonOK_Click(object sender, EventArgs e)
        {
            if (_iLastTerminalStatusCode == 6 || _iLastTerminalStatusCode == 7 || _iLastTerminalStatusCode == 100)
            {
                ShadowHide();
                DefaultUI();
            }
            else
            {
                OnEmvCompleted(this, _lastReceivedResponse);
            }
        }

        void cardPresentEMVService_OnStatusChanged()
        {
            ShadowText(null, GlobalVariables.cardPresentEMVService.TerminalStatus.Message);
            EventLog.WriteEntry(string.Format("Terminal status id is '{0}' and the message is '{1}' ", GlobalVariables.cardPresentEMVService.TerminalStatus.StatusCode, GlobalVariables.cardPresentEMVService.TerminalStatus.Message));
            // Kept for ShadowFormButtonOK_Click, which branches on the last status seen rather
            // than on the service's current one.
            _iLastTerminalStatusCode = GlobalVariables.cardPresentEMVService.TerminalStatus.StatusCode;

            // If an error has occurred / declined, cancelled, timeout, user renewal or cancel in progress, show OK button .. else hide OK button (if showing)
            if (_iLastTerminalStatusCode == 0 || _iLastTerminalStatusCode == 1 ||
                _iLastTerminalStatusCode == 6 || _iLastTerminalStatusCode == 7 || _iLastTerminalStatusCode == 100)
            {
                ShadowShowOK();
                ShadowHideCancel();
            }
            else
            {
                ShadowHideOK();
            }

            // If the P2PE terminal is sent a payment transaction, show cancel button
            // If response is sent back from GW, start a timer to allow swiping giftcard before the transaction times out
            if (GlobalVariables._settings.TerminalModuleName == GlobalVariables.IPP320P2PEName)
            {
                if (GlobalVariables.cardPresentEMVService.TerminalStatus.StatusCode == 9)
                {
                    EventLog.WriteEntry("Sending transaction to GW. Start timer");
                    ShadowShowCancel();
                }
                if (GlobalVariables.cardPresentEMVService.TerminalStatus.StatusCode == 10)
                {
                    EventLog.WriteEntry("Sending transaction to GW. Start timer");
                    // Hide cancel and start timer to wait for customer to swipe giftcard if necessary.
                    ShadowHideCancel();
                    _shadowForm.StartTimer();
                }
            }
        }
        /// <summary>
        /// Empty handler, subscribed and removed together with the other service events.
        /// </summary>
        void cardPresentEMVService_OnReset()
        {
        }

        /// <summary>
        /// The first attempt never forces a reconnect; ProcessCard reconnects on its own if the
        /// terminal is not ready.
        /// </summary>
        protected override void Swipe()
        {
            ProcessCard(false);
        }

        /// <summary>
        /// Retries at most once. A first call that finds a status other than 1 calls itself with
        /// true, which reconnects and checks again. If it is still not ready it shows a message and
        /// OK. For example, status 0 shows "TerminalOffline (0)", and status 3 shows
        /// "TerminalNotReady (3)".
        /// </summary>
        void ProcessCard(bool bReconnectToTerminal)
        {
            if ((CreditCardDevice != null) && (CreditCardDevice.DeviceID == "5"))
            {
                // If keybard emulator is selected, manual swipes are allowed.
                base.Swipe();
                return;
            }

            try
            {
                // Clears the previous attempt's response and status so the OK handler cannot act
                // on stale values.
                _lastReceivedResponse = null;
                _iLastTerminalStatusCode = 0;

                ShadowShow();
                ShadowText(Messages.TerminalStatus, "");
                if (bReconnectToTerminal)
                {
                    ShadowText(Messages.TerminalStatus, "Reconnecting ...");
                    GlobalVariables.cardPresentEMVService.Disconnect();
                    GlobalVariables.cardPresentEMVService.Connect();
                }

                if (GlobalVariables.cardPresentEMVService.TerminalStatus.StatusCode == 1)
                {
                    if (!PrepareData())
                    {
                        return;
                    }

                    // No result is read here; completion arrives later through the response
                    // handler.
                    CAPIFactory.CAPIInstance.ProcessTransaction(this.CreditCardPayment.TransactionBase.TransactionType);
                }
                else
                {
                    if (bReconnectToTerminal)
                    {
                        string sMessage = Messages.TerminalNotReady;
                        if (GlobalVariables.cardPresentEMVService.TerminalStatus.StatusCode == 0)
                        {
                            sMessage = Messages.TerminalOffline;
                        }

                        string message = string.Format("{0} ({1})", sMessage, GlobalVariables.cardPresentEMVService.TerminalStatus.StatusCode);

                        EventLog.WriteEntry(message);
                        ShadowText(Messages.TerminalStatus, message);

                        ShadowShowOK();
                    }
                    else
                    {
                        ProcessCard(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Joins the whole InnerException chain, so an outer and an inner exception log as
                // "outer;inner;".
                StringBuilder sb = new StringBuilder();

                Exception exception = ex;
                while (exception != null)
                {
                    sb.AppendFormat("{0};", exception.Message);

                    exception = exception.InnerException;
                }

                EventLog.WriteEntry(string.Format("Swipe exception : {0}", sb));

                ShadowText(null, Messages.ErrorOccurred);
                ShadowShowOK();
                DefaultUI();
            }
        }

        /// <summary>
        /// Returns false after showing a message and OK when the transaction type is not allowed or
        /// is recurring. Returns true when the transaction can be submitted. The checks run only
        /// after transactionData has been assigned for this payment. paymentCtrl becomes null if
        /// the grandparent control is not a SinglePaymentCtrl.
        /// </summary>
        protected bool PrepareData()
        {
            // SEDCAPI sends the transaction with these credentials.
            GlobalVariables.ClientID = this.ClientID;
            GlobalVariables.ClientKey = this.ClientKey;
            GlobalVariables.MerchantID = this.CreditCardPayment.Merchant.MerchantID;
            GlobalVariables.MerchantKey = this.CreditCardPayment.Merchant.MerchantKey;
            CAPIFactory.CAPIInstance.transactionData = new TransactionData()
            {
                CreditCardPayment = this.CreditCardPayment,
                Total = this.TotalAmountControl,
                paymentCtrl = this.Parent.Parent as SinglePaymentCtrl,
                Reference1Control = this.Reference1Control
            };

            // A null VaultStorage leaves the new TransactionData's own value in place.
            if (this.CreditCardPayment.VaultStorage != null)
            {
                CAPIFactory.CAPIInstance.transactionData.VaultStorage = this.CreditCardPayment.VaultStorage;
            }
            // Both checks set a message and show OK, and return false so the caller does not
            // submit the transaction.
            if (!CAPIFactory.CAPIInstance.IsTransactionTypeAllowed())
            {
                EventLog.WriteEntry("Swipe : Invalid transaction for this device");

                ShadowText(null, Messages.InvalidTransaction);
                ShadowShowOK();

                return false;
            }

            if (CAPIFactory.CAPIInstance.IsRecurringPayment())
            {
                // Reference1Control may be null, in which case the order ID is logged as empty.
                EventLog.WriteEntry(string.Format("Transaction ID: {0}, Order ID: {1}. Recurring payments cannot be setup through CytaNix requests for EMV devices.", this.CreditCardPayment.TransactionBase.TransactionID, (Reference1Control == null) ? string.Empty : Reference1Control.Reference1));
                ShadowText(null, "Recurring payments cannot be set here");
                ShadowShowOK();
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null response changes nothing. An Invalid status shows an error with OK, and the OK
        /// handler later decides what happens next. Any other status completes immediately. Invoke
        /// is synchronous, so the service's calling thread waits until the UI thread has handled
        /// the response.
        /// </summary>
        private void CardPresentServiceOnTransactionResponseReceived(IApiDictionary response)
        {
            if (this.InvokeRequired)
            {
                UpdateControlPropertyMethod d = new UpdateControlPropertyMethod(CardPresentServiceOnTransactionResponseReceived);
                this.Invoke(d, new object[] { response });
            }
            else
            {
                EventLog.WriteEntry(string.Format("Received terminal response from API"));
                if (response != null)
                {
                    _lastReceivedResponse = response;

                    if (response.Get("Transaction.Status").Equals(TransactionStatus.Invalid.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        ShadowText(null, Messages.ErrorOccurred);
                        ShadowShowOK();
                    }
                    else
                    {
                        // pass response back to payment control
                        OnEmvCompleted(this, response);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the card number from twelve X characters and the last four digits. For example,
        /// CardLast4 "1234" gives "XXXXXXXXXXXX1234". The expiration date is copied unchanged, and
        /// the method marshals to the UI thread like the response handler.
        /// </summary>
        private void UpdateControlProperty(IApiDictionary response)
        {
            if (this.InvokeRequired)
            {
                UpdateControlPropertyMethod d = new UpdateControlPropertyMethod(UpdateControlProperty);
                this.Invoke(d, new object[] { response });
            }
            else
            {
                this.CreditCardPayment.CardNumber = "XXXXXXXXXXXX" + response.Get("Transaction.CardLast4");
                this.CreditCardPayment.CardExpirationDate = response.Get("Transaction.CardExpirationDate");
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        bool disposed;

        /// <summary>
        /// CleanUp runs only on an explicit dispose, not from a finalizer, because it touches other
        /// managed objects.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource. 
            if (!disposed)
            {
                if (disposing)
                {
                    CleanUp();
                }

                // Indicate that the instance has been disposed.
                disposed = true;

                base.Dispose(disposing);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Virtual so that subclasses can remove their own subscriptions instead. The module test
        /// matches the constructor's, so it only removes what the constructor added.
        /// </summary>
        protected virtual void CleanUp()
        {
            if (!GlobalVariables._settings.TerminalModuleName.Equals(GlobalVariables.MonerisIPP320Name, StringComparison.OrdinalIgnoreCase))
            {
                paymentCtrl = null;
                if (GlobalVariables.cardPresentEMVService != null)
                {
                    GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived -= CardPresentServiceOnTransactionResponseReceived;
                    GlobalVariables.cardPresentEMVService.OnReset -= cardPresentEMVService_OnReset;
                    GlobalVariables.cardPresentEMVService.OnStatusChanged -= cardPresentEMVService_OnStatusChanged;
                    _shadowForm.ButtonOK.Click -= ShadowFormButtonOK_Click;
                    _shadowForm.CancelClicked -= _shadowForm_CancelClicked;
                    _shadowForm.TimeOut -= _shadowForm_TimeOut;
                }
                ShadowHide();
            }
        }
        #endregion

        #region Shadow
        protected void ShadowShow()
        {
            // The form may have been closed and disposed since the last use. A replacement gets
            // the parent's handlers only for a non-child control.
            if ((_shadowForm == null) || _shadowForm.IsDisposed)
            {
                _shadowForm = new frmShadow();
                // A new form gets the handlers the constructor gave the first; a child wires its own.
                if (!_childObject)
                {
                    _shadowForm.ButtonOK.Click += ShadowFormButtonOK_Click;
                    _shadowForm.CancelClicked += _shadowForm_CancelClicked;
                    _shadowForm.TimeOut += _shadowForm_TimeOut;
                }
            }

            ShadowHide();

            // The shadow form is sized and placed to cover the parent form exactly.
            _shadowForm.Location = ParentForm.Location;
            _shadowForm.Size = ParentForm.Size;

            // ShadowText skips null or empty text, so single spaces are needed to blank labels
            // left over from the last attempt.
            ShadowText(" ", " ");
            ShadowHideOK();

            _shadowForm.Show(this);
        }

        /// <summary>
        /// Like the other shadow helpers, this does nothing when the form is missing or disposed.
        /// Off the UI thread it posts itself with BeginInvoke, so the change happens later and
        /// asynchronously.
        /// </summary>
        protected virtual void ShadowShowCancel()
        {
            if ((_shadowForm != null) && !_shadowForm.IsDisposed)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new ShadowShowOKInvoker(ShadowShowCancel));
                }
                else
                {
                    _shadowForm.ButtonCancel.Show();
                    _shadowForm.PositionCancelButton();
                }
            }
        }

        protected virtual void ShadowHideCancel()
        {
            if ((_shadowForm != null) && !_shadowForm.IsDisposed)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new ShadowHideCancelInvoker(ShadowHideCancel));
                }
                else
                {
                    _shadowForm.ButtonCancel.Hide();
                }
            }
        }

        /// <summary>
        /// Virtual so the keyboard emulator subclass can reset its timer each time OK appears.
        /// </summary>
        protected virtual void ShadowShowOK()
        {
            if ((_shadowForm != null) && !_shadowForm.IsDisposed)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new ShadowShowOKInvoker(ShadowShowOK));
                }
                else
                {
                    _shadowForm.ButtonOK.Show();
                }
            }
        }
        private void ShadowHideOK()
        {
            if ((_shadowForm != null) && !_shadowForm.IsDisposed)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new ShadowHideOKInvoker(ShadowHideOK));
                }
                else
                {
                    _shadowForm.ButtonOK.Hide();
                }
            }
        }

        /// <summary>
        /// A null or empty argument leaves that label unchanged. For example, ShadowText(null, msg)
        /// changes only Label2.
        /// </summary>
        protected void ShadowText(string sText1, string sText2)
        {
            if ((_shadowForm != null) && !_shadowForm.IsDisposed)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new ShadowTextInvoker(ShadowText), new object[] { sText1, sText2 });
                }
                else
                {
                    if (!string.IsNullOrEmpty(sText1))
                    {
                        _shadowForm.Label1.Text = sText1;
                    }

                    if (!string.IsNullOrEmpty(sText2))
                    {
                        _shadowForm.Label2.Text = sText2;
                    }
                }
            }
        }

        protected void ShadowHide()
        {
            if ((_shadowForm != null) && !_shadowForm.IsDisposed)
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new ShadowHideInvoker(ShadowHide));
                }
                else
                {
                    _shadowForm.Hide();
                }
            }
        }
        #endregion
        /// <summary>
        /// The last non-null response. The OK handler passes it on as the transaction result.
        /// </summary>
        protected IApiDictionary _lastReceivedResponse;
        /// <summary>
        /// Updated by every status change and reset to 0 at the start of each ProcessCard.
        /// </summary>
        private int _iLastTerminalStatusCode;
        /// <summary>
        /// Owned by this control and replaced by ShadowShow once disposed.
        /// </summary>
        protected frmShadow _shadowForm;
        /// <summary>
        /// Fixed at construction. True when a subclass wires its own shadow form handlers.
        /// </summary>
        private readonly bool _childObject;
    }
}
