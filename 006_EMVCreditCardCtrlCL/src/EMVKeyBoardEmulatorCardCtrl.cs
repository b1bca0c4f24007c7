/*
 * A card control for a keyboard emulator reader. A capture screen reads the card data, and the
 * transaction is then submitted through the CAPI instance. The control is built as a child of
 * EMVCardCtrl, so the base class's terminal wiring is skipped and it subscribes its own response,
 * OK and CAPI-exception handlers, which its CleanUp removes. A Processor keeps chip-error state
 * across responses. When that state is set, pressing OK restarts capture with new instructions
 * instead of finishing. The optional UpdateTimer callback gets the customer timeout while the user
 * acts and the CAPI timeout while a submission is pending.
 */
using CAPIFactoryProject;
using KeyBoardEmulatorDeviceCL;
using TORDALOR.CardPresent.API;
using TORDALOR.CardPresent.Terminals;
using System;
using System.Text;

namespace EMVCreditCardCtrlCL
{
    public class EMVKeyBoardEmulatorCardCtrl : EMVCardCtrl
    {
        #region variabIes
        /// <summary>
        /// Holds the chip-error flag and card entry instructions between a response and the next OK
        /// click.
        /// </summary>
        Processor processor;
        /// <summary>
        /// Optional; every call site skips it when null.
        /// </summary>
        Action<long> UpdateTimer;
        #endregion variables
        #region Constructor
        /// <summary>
        /// Subscribes to the response event only if the service exists, but always subscribes to
        /// the OK button and the CAPI exception event.
        /// </summary>
        public EMVKeyBoardEmulatorCardCtrl(Action<long> UpdateTimer) : base(true)
        {
            _shadowForm = new CommonCtrl.frmShadow();
            if (CommonCL.GlobalVariables.cardPresentEMVService != null)
            {
                CommonCL.GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived += CardPresentServiceOnTransactionResponseReceived;
            }

            _shadowForm.ButtonOK.Click += ShadowFormButtonOK_Click;

            CAPIFactory.CAPIInstance.OnSEDCAPIException += SEDCAPIException;
            processor = new Processor();
            this.UpdateTimer = UpdateTimer;
        }

        /// <summary>
        /// Any submission exception ends the payment with a null result.
        /// </summary>
        void SEDCAPIException(object sender, EventArgs e)
        {
            EventLog.WriteEntry("Exception when transaction submitted");

            // pass response back to payment control
            OnEmvCompleted(this, null);
        }

        /// <summary>
        /// Return codes: 0 means data was captured and the caller should submit; 1 returns to the
        /// default UI; 2 shows a read error with OK; any other code logs and completes with null.
        /// The capture screen is placed over the parent form.
        /// </summary>
        private int GetKeyBoardEmulatorDeviceCardData(string Instructions)
        {
            DataReader reader = new DataReader(EventLog);
            int iCaptureDataResult = reader.CaptureData(Instructions, ParentForm.Location, ParentForm.Size);
            if (iCaptureDataResult == 1)
            {
                DefaultUI();
            }
            else if (iCaptureDataResult == 2)
            {
                // error swiping
                ShadowText(Messages.CardReadNotOK, null);
                ShadowShowOK();
            }
            // unexpected error occurred
            else if (iCaptureDataResult != 0)
            {
                EventLog.WriteEntry("Swipe screen return code is not 0.");
                OnEmvCompleted(this, null);
            }

            return iCaptureDataResult;
        }
        #endregion

        #region EMVCardCtrl Implementaion

        /// <summary>
        /// Unlike the base class, there is no terminal status check or reconnect; it validates and
        /// then opens the capture screen.
        /// </summary>
        protected override void Swipe()
        {
            try
            {
                _lastReceivedResponse = null;
                if (!PrepareData())
                {
                    return;
                }

                ProcessTransaction(Messages.CardReadInstructions);
            }
            catch (Exception ex)
            {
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
        /// After a chip error, capture restarts with the processor's instructions. Otherwise the
        /// last response, possibly null, is passed on.
        /// </summary>
        void ShadowFormButtonOK_Click(object sender, EventArgs e)
        {
            if (processor.ThereWasChipCardError)
            {
                ProcessTransaction(processor.CardEntryInstructions);
            }
            else
            {
                OnEmvCompleted(this, _lastReceivedResponse);
            }
        }

        /// <summary>
        /// The customer timeout applies while the capture screen is up. Only a result of 0 submits
        /// the transaction, switches to the CAPI timeout and shows "Processing".
        /// </summary>
        private void ProcessTransaction(string Instructions)
        {
            if (UpdateTimer != null)
            {
                UpdateTimer(Settings.Default.CustomerTimeout);
            }
            int result = GetKeyBoardEmulatorDeviceCardData(Instructions);
            if (result == 0)
            {
                // Submit CAPI transaction
                CAPIFactory.CAPIInstance.ProcessTransaction(this.CreditCardPayment.TransactionBase.TransactionType);

                if (UpdateTimer != null)
                {
                    UpdateTimer(Settings.Default.CAPITimeout);
                }
                // ShadowShow replaces a disposed form with a new one, which needs this control's OK handler.
                bool recreated = _shadowForm.IsDisposed;
                ShadowShow();
                if (recreated)
                {
                    _shadowForm.ButtonOK.Click += ShadowFormButtonOK_Click;
                }
                ShadowText(Messages.Processing, null);
            }
        }

        /// <summary>
        /// Every time OK appears, the timer goes back to the customer timeout, including when base
        /// class paths show it.
        /// </summary>
        protected override void ShadowShowOK()
        {
            if (UpdateTimer != null)
            {
                UpdateTimer(Settings.Default.CustomerTimeout);
            }
            base.ShadowShowOK();
        }

        /// <summary>
        /// Marshals to the UI thread like the base handler, then hands the response to
        /// ProcessResponse.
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
                ProcessResponse(response);
            }
        }

        /// <summary>
        /// Replaces the base cleanup entirely. It removes only this class's subscriptions and has
        /// no module name test.
        /// </summary>
        protected override void CleanUp()
        {
            paymentCtrl = null;
            if (CommonCL.GlobalVariables.cardPresentEMVService != null)
            {
                CommonCL.GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived -= CardPresentServiceOnTransactionResponseReceived;
            }
            _shadowForm.ButtonOK.Click -= ShadowFormButtonOK_Click;
            CAPIFactory.CAPIInstance.OnSEDCAPIException -= SEDCAPIException;

            // Hide form
            ShadowHide();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A null response is ignored. A non-empty FrontEndPrompt updates the processor's
        /// chip-error state and instructions and shows its messages with OK, which may restart
        /// capture. An Invalid status clears the chip-error flag so that OK finishes instead of
        /// retrying. Any other response completes through AddFallBackSwipe.
        /// </summary>
        private void ProcessResponse(IApiDictionary response)
        {
            if (response != null)
            {
                _lastReceivedResponse = response;
                if (!string.IsNullOrEmpty(response.Get("Transaction.FrontEndPrompt")))
                {
                    EventLog.WriteEntry("The emv error message from BAPI is :" + response.Get("Transaction.EMVErrorMessage"));
                    EventLog.WriteEntry("The FrontEndPrompt message from BAPI is :" + response.Get("Transaction.FrontEndPrompt"));

                    processor.BadChipOrEmptyCandidateList(response.Get("Transaction.EMVErrorMessage"));

                    processor.DetermineCardEntryInstructions(response.Get("Transaction.FrontEndPrompt"));

                    ShadowMessages shadowMessages = processor.ProcessFrontEndPrompt(response.Get("Transaction.FrontEndPrompt"));
                    ShadowText(shadowMessages.Text1, shadowMessages.Text2);
                    ShadowShowOK();
                }
                else
                {
                    if (response.Get("Transaction.Status").Equals(TransactionStatus.Invalid.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        processor.ThereWasChipCardError = false;
                        ShadowText(Messages.ErrorOccurred, null);
                        ShadowShowOK();
                    }
                    else
                    {
                        // pass response back to payment control
                        OnEmvCompleted(this, processor.AddFallBackSwipe(response));
                    }
                }
            }
        }


        #endregion
    }
}
