/*
 * Holds the payment request, the amount, tax and reference controls, encrypted swipe data and
 * billing information that SEDCAPI reads when it builds a card-present transaction.
 */
using CommonCtrl;
using static NorvaRen.Client.Request_v1;
using static NorvaRen.VAN.VanRequest_v1;

namespace CAPIFactoryProject
{
    public class TransactionData
    {
        public NorvaRen.VAN.VanRequest_v1.CreditCardPaymentType CreditCardPayment;
        public ITotalAmount Total;
        public SinglePaymentCtrl paymentCtrl;
        public IReference1 Reference1Control;
        public string EncryptedData;
        public string VANReference;
        public VaultStorageType VaultStorage;
        public IBillingInformation BillingInformation;
    }
}
