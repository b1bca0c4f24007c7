/*
 * Wraps the card-present service. Initialize sets it up and logs failures instead of throwing.
 * ProcessTransaction applies merchant credentials from the globals, builds an ApiDictionary from
 * the transactionData field and dispatches on the transaction code to the matching base operation.
 * Each builder helper adds its keys through AddToDictionary, where the first value written for a
 * key wins. Failures are logged and reported through OnSEDCAPIException. IsTransactionTypeAllowed
 * and IsRecurringPayment test the same transactionData.
 */
using CAPIFactoryProject;
using CommonCL;
using CommonCtrl;
using TORDALOR.CardPresent.API;
using static NorvaRen.Client.Request_v1;
using System;
using System.Linq;
using static CommonCL.GlobalVariables;

namespace CAPIFactoryProject_CAPI
{
    public class SEDCAPI : CardPresentService
    {

        /// <summary>
        /// Must be set before CreateCAPITransaction or the checks run; apart from
        /// LogTransactionData no reader tests it for null, and CreditCardPayment.TransactionBase is
        /// dereferenced throughout.
        /// </summary>
        public TransactionData transactionData;
        /// <summary>
        /// Within this class it changes only through DisableSwipeButton; a failed Initialize sets
        /// it on the factory's shared instance.
        /// </summary>
        public Boolean DisableCAPISwipe = false;
        /// <summary>
        /// Raised with this as sender and null arguments for an unknown transaction code, for any
        /// exception during processing, and from HandleExceptionsFromCAPI.
        /// </summary>
        public EventHandler OnSEDCAPIException;
        /// <summary>
        /// Given at construction; CAPIFactory passes the log it holds when it first creates the
        /// instance.
        /// </summary>
        IEventLog Log;

        public SEDCAPI(IEventLog log)
        {

            Log = log;

        }


        public void DisableSwipeButton(Boolean flag)
        {
            DisableCAPISwipe = flag;
        }

        public void Initialize(IApiDictionary emvCredentials, IApiDictionary CAPISettings, IApiDictionary TerminalSettings)
        {
            try
            {
                base.Initialize(emvCredentials, CAPISettings, TerminalSettings);
                // Assigned only after base initialization returns, so a throw leaves
                // cardPresentEMVService unchanged.
                cardPresentEMVService = this;
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers cannot learn from this method
                // whether setup worked.
                string innerException = GetLoaderException(ex);
                if (Log != null)
                {
                    Log.WriteEntry(string.Format("{0} - {1}", innerException, ex.Message));
                }
                //Disable the swipe button on exceptions
                if (CAPIFactory.CAPIInstance != null)
                {
                    // This disables swipe on the factory's instance, which may not be this object;
                    // reading CAPIInstance creates an instance if none exists yet.
                    CAPIFactory.CAPIInstance.DisableSwipeButton(true);
                }

            }
        }

        /// <summary>
        /// Returns the first loader exception's text only when ex is exactly
        /// ReflectionTypeLoadException, since a subclass fails the GetType test; otherwise it
        /// returns empty, so a plain exception with message "X" is logged as " - X".
        /// </summary>
        private string GetLoaderException(Exception ex)
        {
            string trueException = "";
            if (ex.GetType() == typeof(System.Reflection.ReflectionTypeLoadException))
            {
                System.Reflection.ReflectionTypeLoadException exception = ex as System.Reflection.ReflectionTypeLoadException;
                if ((exception.LoaderExceptions != null) && (exception.LoaderExceptions.Length > 0) && (exception.LoaderExceptions[0] != null))
                {
                    trueException = exception.LoaderExceptions[0].ToString();
                }
            }
            return trueException;
        }

        public void ProcessTransaction(string TransactionType)
        {
            try
            {
                Log.WriteEntry("Processing transaction : " + TransactionType);
                // Credentials are reapplied from the globals on every call, so a change to them
                // takes effect on the next transaction.
                SetCredentials(GlobalVariables.ClientID, GlobalVariables.ClientKey, GlobalVariables.MerchantID, GlobalVariables.MerchantKey);
                // Codes map to operations: "12" pre-authorization, "11" sale, "17" refund, "15"
                // force, "13" pre-auth completion. The dictionary is built inside each case, so an
                // unknown code builds nothing.
                switch (TransactionType)
                {
                    case "12": 
                        
                        PreAuthorization(CreateCAPITransaction());
                        break;
                    case "11": 

                        Sale(CreateCAPITransaction());
                        break;
                    case "17": 

                        Refund(CreateCAPITransaction());
                        break;
                    case "15": 

                        Force(CreateCAPITransaction());
                        break;
                    case "13": 

                        PreAuthorizationCompletion(CreateCAPITransaction());
                        break;
                    default:

                        Log.WriteEntry("Invalid Transaction Type" + TransactionType);
                        OnSEDCAPIException.Invoke(this, null);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building the dictionary or from the base call are logged and
                // turned into the event rather than propagated.
                Log.WriteEntry(ex.ToString());
                OnSEDCAPIException.Invoke(this, null);

            }


        }
        
        /// <summary>
        /// Logs every non-null inner exception of a faulted task. It then raises OnSEDCAPIException
        /// in every case, including when the task did not fault or is null.
        /// </summary>
        private void HandleExceptionsFromCAPI(System.Threading.Tasks.Task task)
        {

            if (task != null && task.Exception !=null)
            {

                foreach (var exception in task.Exception.InnerExceptions)
                {

                    if (exception != null)
                    {
                        Log.WriteEntry("Exception from CAPI");
                        Log.WriteEntry(exception.ToString());
                    }
                }
            }

            OnSEDCAPIException.Invoke(this, null);

        }
        
        /// <summary>
        /// Helper order matters because AddToDictionary keeps the first value for a key: a key set
        /// by GetBasicData cannot be replaced by a later helper. SourceID is added last, from
        /// settings.
        /// </summary>
        public IApiDictionary CreateCAPITransaction()
        {


            Log.WriteEntry("Creating CAPI transaction");
            LogTransactionData();
            var Transaction = new ApiDictionary();
            GetBasicData(Transaction);
            GetAddressData(Transaction);
            SetUpSwipeData(Transaction);
            SetUpTokenData(Transaction);
            GetLevelIIdData(Transaction);
            GetForceData(Transaction);
            GetPreauthCompletionData(Transaction);
            AddToDictionary(Transaction, "Transaction.SourceID", SourceIDProcessor.GetSourceID());
            return Transaction;
        }

        private void GetPreauthCompletionData(IApiDictionary transactionDataDictionary)
        {
            // The reference comes from TransactionBase.VANReference, not from the
            // transactionData.VANReference field.
            if (transactionData.CreditCardPayment.TransactionBase.TransactionType == "13")
            {
                AddToDictionary(transactionDataDictionary, "Transaction.Reference", transactionData.CreditCardPayment.TransactionBase.VANReference);
            }
        }

        private void LogTransactionData()
        {
            if (transactionData != null)
            {
                Log.WriteEntry("Logging transaction data");
                // Reference1 falls back to an empty string when no reference control is attached.
                Log.WriteEntry(string.Format("Transaction ID: {0}, Reference1 : {1}", transactionData.CreditCardPayment.TransactionBase.TransactionID,
                                (transactionData.Reference1Control == null) ? string.Empty : transactionData.Reference1Control.Reference1));
            }
          
        }

        private void AddToDictionary(IApiDictionary d,string key, string value)
        {
            // Duplicate keys are logged and ignored, so the first value stays; adding
            // Transaction.Amount "5.00" and then "9.00" leaves "5.00".
            if(!d.ContainsKey(key))
            {
                d.Add(key, value);
            }
            else
            {
                Log.WriteEntry(key + " is already in the dictionary");
            }
               
        }

        private void SetUpTokenData(IApiDictionary d)
        {
            //Add Tokenization
            if (transactionData.CreditCardPayment.VaultStorage != null)
            {
                // Both vault keys come from CreditCardPayment.VaultStorage, not the
                // transactionData.VaultStorage field; Service is written as its ToString() text.
                AddToDictionary(d, "Transaction.Vault.VaultOperation", transactionData.CreditCardPayment.VaultStorage.Service.ToString());
                AddToDictionary(d, "Transaction.Vault.Token", transactionData.CreditCardPayment.VaultStorage.GUID);
            }
        }
        
        private  void SetUpSwipeData(IApiDictionary d)
        {

            // No swipe key is added for null or empty encrypted data.
            if (!string.IsNullOrEmpty(transactionData.EncryptedData))
            {
                Log.WriteEntry("Getting swipe data");
                AddToDictionary(d, "Transaction.EncryptedSwipeData", transactionData.EncryptedData);
            }
        }

        private void GetForceData(IApiDictionary transactionDataDictionary)
        {
            // Approval code, card number and expiry are sent only for code "15".
            if (transactionData.CreditCardPayment.TransactionBase.TransactionType == "15")
            {
                Log.WriteEntry("Getting Force data");

                AddToDictionary(transactionDataDictionary, "Transaction.ApprovalCode", transactionData.CreditCardPayment.TransactionBase.AuthCode);
                AddToDictionary(transactionDataDictionary, "Transaction.CardNumber", transactionData.CreditCardPayment.CardNumber);
                AddToDictionary(transactionDataDictionary, "Transaction.CardExpirationDate", transactionData.CreditCardPayment.CardExpirationDate);
            }
        }

        private void GetBasicData(IApiDictionary d)
        {
            Log.WriteEntry("Getting basic data");
            // A missing total or payment control yields "0.00" rather than a null value; a missing
            // reference control gives an empty order number.
            AddToDictionary(d, "Transaction.Amount", transactionData.Total == null ? "0.00" : transactionData.Total.TotalAmount);
            AddToDictionary(d, "Transaction.TaxAmount", transactionData.paymentCtrl == null ? "0.00" : transactionData.paymentCtrl.TaxAmount);
            AddToDictionary(d, "Transaction.TipAmount", transactionData.paymentCtrl == null ? "0.00" : transactionData.paymentCtrl.ShippingAmount);
            AddToDictionary(d, "Transaction.OrderNumber", (transactionData.Reference1Control== null) ? string.Empty : transactionData.Reference1Control.Reference1);
            AddToDictionary(d, "Transaction.Id",  transactionData.CreditCardPayment.TransactionBase.TransactionID);

        }

        //Adding new address perperites in card present service for common core
        private void GetAddressData(IApiDictionary transactionDataDictionary)
        {
            

            // Billing keys are added only when DeviceType includes the V400 flag; other device
            // types send none.
            if ((CommonCL.GlobalVariables.DeviceType).HasFlag(CommonCL.GlobalVariables.enumDeviceType.V400))
            {
                Log.WriteEntry("Getting address data");
                try
                {

                    // Name and street join two parts with a space, so FirstName "Jo" with a null
                    // LastName gives "Jo ". A null anywhere in the chain throws and is caught
                    // below, and keys already added stay; a null Address leaves only
                    // Transaction.Billing.Name.
                    AddToDictionary(transactionDataDictionary,"Transaction.Billing.Name",string.Format("{0} {1}", transactionData.BillingInformation.Customer.Name.FirstName, transactionData.BillingInformation.Customer.Name.LastName));
                    AddToDictionary(transactionDataDictionary, "Transaction.Billing.Street" , string.Format("{0} {1}", transactionData.BillingInformation.Customer.Address.AddressLine1, transactionData.BillingInformation.Customer.Address.AddressLine2));
                    AddToDictionary(transactionDataDictionary, "Transaction.Billing.City" , transactionData.BillingInformation.Customer.Address.City);
                    AddToDictionary(transactionDataDictionary, "Transaction.Billing.Zipcode" , transactionData.BillingInformation.Customer.Address.ZipCode);
                    AddToDictionary(transactionDataDictionary, "Transaction.Billing.State" , transactionData.BillingInformation.Customer.Address.State);
                    AddToDictionary(transactionDataDictionary, "Transaction.Billing.Country", transactionData.BillingInformation.Customer.Address.Country);
                }
                catch (Exception ex)
                { 
                    Log.WriteEntry("Exception getting billing data");
                    Log.WriteEntry(ex.ToString());
                }
            }
            
        }

        private void GetLevelIIdData(IApiDictionary d)
        {
            if (transactionData.CreditCardPayment.Level2!=null)
            {
                Log.WriteEntry("Getting level II data");
                // Only the customer number is taken from Level2.
                AddToDictionary(d, "Transaction.Level2.CustomerNumber", transactionData.CreditCardPayment.Level2.CustomerNumber);
            }
        }

        private void GetHealthCareData(IApiDictionary d)
        {
            // When Healthcare is present, adds the clinic, dental, healthcare, prescription and
            // vision amounts plus the IIAS verification value.
            if (transactionData.CreditCardPayment.Healthcare != null)
            {
                Log.WriteEntry("Getting healthcare data");
                AddToDictionary(d, "Transaction.Healthcare.ClinicAmount", transactionData.CreditCardPayment.Healthcare.ClinicAmount.ToString() ?? "0.00");
                AddToDictionary(d, "Transaction.Healthcare.DentalAmount", transactionData.CreditCardPayment.Healthcare.DentalAmount.ToString() ?? "0.00");
                AddToDictionary(d, "Transaction.Healthcare.IIAS", transactionData.CreditCardPayment.Healthcare.IIASVerification);
                AddToDictionary(d, "Transaction.Healthcare.HealthcareAmount", transactionData.CreditCardPayment.Healthcare.HealthcareAmount.ToString() ?? "0.00");
                AddToDictionary(d, "Transaction.Healthcare.PrescriptionAmount", transactionData.CreditCardPayment.Healthcare.PerscriptionAmount.ToString() ?? "0.00");
                AddToDictionary(d, "Transaction.Healthcare.VisionAmount", transactionData.CreditCardPayment.Healthcare.VisionAmount.ToString() ?? "0.00");

            }
        }
       

        public Boolean IsTransactionTypeAllowed()
        {

            // Starts as allowed and can only be switched off. SemiIntegrated true, code "13", no
            // vault gives allowed; the same with a vault set gives blocked. SemiIntegrated false
            // with code "15" gives blocked, and code "16" is blocked in either mode.
            bool AllowedTransaction = true;
            //Check if the transaction Type is Void, or Pre-Auth Completion or Force when not semi-integrated; if it is do not send it to CAPI
            if ((transactionData.CreditCardPayment.TransactionBase.TransactionType == "16")||(!CommonCL.GlobalVariables.SemiIntegrated && (transactionData.CreditCardPayment.TransactionBase.TransactionType == "13" || transactionData.CreditCardPayment.TransactionBase.TransactionType == "15")))
            {
               AllowedTransaction = false;
            }

            // In semi-integrated mode any vault storage on the payment blocks the transaction,
            // whatever its code.
            if(CommonCL.GlobalVariables.SemiIntegrated && transactionData.CreditCardPayment.VaultStorage!=null)
            {
                AllowedTransaction = false;
            }

            return AllowedTransaction;
        }
        
        public bool IsRecurringPayment()
        {
            // True exactly when a Recurring block is present; its contents are not inspected.
            if(transactionData.CreditCardPayment.Recurring!=null)
            {
                return true;
            }
            return false;
        }
    }
}
