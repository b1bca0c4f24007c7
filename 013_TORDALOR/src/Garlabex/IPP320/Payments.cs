/*
 * Runs a card-terminal payment or refund through RBA_SDK by writing parameters with
 * RBA_API.SetParam and then sending the matching message with ProcessMessage. One shared Payments
 * instance holds the transaction type and amount, which callers set before calling the step
 * methods. Payment_STEP1 sends the type and converts the amount to hundredths. Payment_STEP2
 * forces the payment type and resends that converted amount. Refund_STEP1 fixes the type at 3 and
 * converts the amount itself.
 */
using RBA_SDK;
using TORDALOR.Garlabex.IPP320;

namespace TORDALOR.Garlabex.IPP320
{
    // Payments is a singleton object

    public class Payments
    {
        /// <summary>
        /// Marked volatile so the double-checked read in InstanceCreation sees a fully constructed
        /// instance.
        /// </summary>
        static volatile Payments payments;
        static object lockingObject = new object();
        public System.Collections.ArrayList AID=new System.Collections.ArrayList();

        Payments()
        {
            AID.Add("a0000000042203");
            AID.Add("a0000000980840");
            
        }

        /// <summary>
        /// The outer null test skips the lock once the instance exists. The inner test stops two
        /// threads that both passed the outer test from each constructing one.
        /// </summary>
        public static Payments InstanceCreation()
        {
            if (payments == null)
            {
                lock (lockingObject)
                {
                    if (payments == null)
                    {
                        payments = new Payments();
                    }
                }
            }

            return payments;
        }

        // Attributes ---------------------

        public int TransactionType { get; set; }
        public string TransactionAmount { get; set; }
        public string PaymentType { get; set; }

        // Transaction ---------------------

        internal void Payment_STEP1()
        {
            SetTransactionType();
            SetTransactionAmount(true);
        }

        internal void Payment_STEP2()
        {
            SetPaymentType();
            SetTransactionAmount(false);
        }

        internal void SetTransactionType()
        {
            try
            {
                ERROR_ID errorId;

                // Types 0 and 1 both send "01". For any other value, such as 2, no parameter is
                // set, but the service request is still sent.
                switch (TransactionType)
                {
                    case 0: errorId = RBA_API.SetParam(PARAMETER_ID.P14_IN_TRANS_TYPE, "01"); break;
                    case 1: errorId = RBA_API.SetParam(PARAMETER_ID.P14_IN_TRANS_TYPE, "01"); break;
                    case 3: errorId = RBA_API.SetParam(PARAMETER_ID.P14_IN_TRANS_TYPE, "03"); break;
                    case 4: errorId = RBA_API.SetParam(PARAMETER_ID.P14_IN_TRANS_TYPE, "02"); break;
                }

                errorId = RBA_API.ProcessMessage(MESSAGE_ID.M14_SERVICE_REQUEST);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        internal void SetTransactionAmount(bool convert)
        {
            if (convert)
            {
                // Here "12.5" becomes "1250" and "0.05" becomes "0005", parsed in the current
                // culture. A second call with true would scale again, so later steps pass false.
                TransactionAmount = (System.Convert.ToDecimal(TransactionAmount) * 100).ToString("0000");
            }

            try
            {
                ERROR_ID errorId = RBA_API.SetParam(PARAMETER_ID.P13_AMOUNT, TransactionAmount);
                errorId = RBA_API.ProcessMessage(MESSAGE_ID.M13_AMOUNT_CONFIRMATION);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        internal void SetPaymentType()
        {
            ERROR_ID errorId = RBA_API.SetParam(PARAMETER_ID.P08_IN_DEF_PAY_TYPE, "0");
            errorId = RBA_API.SetParam(PARAMETER_ID.P09_IN_CURR, "B");
            // The amount is sent as it stands, so an earlier step must already have converted it.
            errorId = RBA_API.SetParam(PARAMETER_ID.P10_IN_AMT, TransactionAmount);
            errorId = RBA_API.ProcessMessage(MESSAGE_ID.M04_FORCE_PAYMENT_TYPE);

            Device.LogInfo("P04_RES_FORCE_PAYMENT_TYPE" + RBA_API.GetParam(PARAMETER_ID.P11_OUT_FORCE_CHOISE), 0);
            Device.LogInfo("P04_RES_PAYMENT_TYPE" + RBA_API.GetParam(PARAMETER_ID.P12_OUT_SEND_PAYMENT_TYPE), 0);
            Device.LogInfo("P04_RES_AMOUNT" + RBA_API.GetParam(PARAMETER_ID.P13_OUT_SEND_AMOUNT), 0);
        }

        internal void Refund_STEP1()
        {
            TransactionType = 3;
            SetTransactionType();
            // The conversion happens here because SetPaymentType runs before
            // SetTransactionAmount(false).
            TransactionAmount = (System.Convert.ToDecimal(TransactionAmount) * 100).ToString("0000");
            SetPaymentType();
            SetTransactionAmount(false);
        }

        internal void Refund_STEP2()
        {
            SetPaymentType();
            SetTransactionAmount(false);
        }
    }
}
