// Stand-in for the host platform's electronic payment framework: the base class of payment
// gateway plug-ins, its parameters and results, and the payment entity. Not the host's code: only
// the members that the parts call and that the example needs to play the payment screen.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zallevia.Framework.Application;
using Zallevia.Framework.BusinessLogic.GenericEntity;
using Zallevia.Framework.DataServices;

namespace Zallevia.Applications.OrderEntry.Payments
{
    public enum ElectronicPaymentResults { Success, Approved, Failed, Error, ValidationFailed }

    public enum TenderTypes { VISA, Amex, Other, Check, PurchasingCard, Cash }

    public enum MessageTypes { Error, ProcessorError }

    public enum CreditCardValidationTypes { DuplicateOrders }

    public enum AuthorizationTypes { AuthOnly, AuthCapture }

    public class ElectronicPaymentAuthorizationParams
    {
        public ZalleviaGenericEntityBase Payment { get; set; }
        public TenderTypes TenderType { get; set; }
        public AuthorizationTypes AuthorizationType { get; set; }
        public double AmountToAuthorize { get; set; }
        public bool IsCredit { get; set; }
        public bool UseCVV2 { get; set; }
        public bool UseReferenceTransactions { get; set; }
        public string OriginalProcessorRefNumber { get; set; } = string.Empty;
    }

    public class ElectronicPaymentCaptureParams
    {
        public string OriginalReferenceNumber { get; set; }
        public double NewCaptureAmount { get; set; }
        public TenderTypes TenderType { get; set; }
    }

    /// <summary>
    /// Base of a payment gateway plug-in. The payment screen configures it, calls GetAuthorization
    /// or CapturePayment, then reads the result, Message, ReferenceNumber and AuthCode.
    /// </summary>
    public abstract class ElectronicPaymentBase
    {
        protected Dictionary<string, string> m_MerchantValues = new Dictionary<string, string>();
        protected string m_iAuthCode = string.Empty;
        protected string m_sReferenceNumber = string.Empty;
        protected string m_sZalleviaReferenceNumber = string.Empty;

        public ZalleviaApplication Application { get; private set; }
        public string AuthCode => m_iAuthCode;
        public string ReferenceNumber => m_sReferenceNumber;
        public string ZalleviaReferenceNumber => m_sZalleviaReferenceNumber;
        public string Message { get; private set; } = string.Empty;

        public abstract string ComponentInfo { get; }
        public abstract string VoiceOverrideCode { get; }

        public virtual void Config(ZalleviaApplication ApplicationObject)
        {
            Application = ApplicationObject;
        }

        public abstract ElectronicPaymentResults GetAuthorization(ElectronicPaymentAuthorizationParams oAuthorizationParameters);

        public abstract ElectronicPaymentResults CapturePayment(ElectronicPaymentCaptureParams oCapParams, ref string sAuthCode, ref string sResultRefNum);

        public string GetMerchantConfigValue(string Key)
        {
            return m_MerchantValues.TryGetValue(Key, out string value) ? value : string.Empty;
        }

        protected void SetMessage(MessageTypes Type, string Message)
        {
            this.Message = Message;
        }

        /// <summary>
        /// Hands back the payment's card number; false when it is not 12 to 19 digits or the card
        /// has no expiration date.
        /// </summary>
        protected bool ValidateCreditCardData(PaymentsEntity Payment, CreditCardValidationTypes ValidationType, ref string CardNumber)
        {
            CardNumber = Payment.CCAccountNumber;
            string digits = CardNumber.Replace(" ", string.Empty);
            return digits.Length >= 12 && digits.Length <= 19 && digits.All(char.IsDigit) && Payment.CCExpireDate != DateTime.MinValue;
        }

        /// <summary>The bill-to address of the payment's order: one row, empty fields when it has none.</summary>
        protected DataTable GetPaymentOrderData(PaymentsEntity Payment)
        {
            DataAction data = new DataAction(Application.UserCredentials);
            return data.GetDataTableParametrized(@"SELECT o.ID AS OrderID, o.BillToAddrLine1, o.BillToAddrLine2, o.BillToCity, o.BillToState, o.BillToZipCode, c.ISOCode AS BillToCountryCode
                  FROM Payments p LEFT JOIN PaymentDetail pd ON pd.PaymentID = p.ID LEFT JOIN Orders o ON o.ID = pd.OrderID
                  LEFT JOIN Countries c ON c.ID = o.BillToCountryCodeID WHERE p.ID = @ID ORDER BY pd.ID LIMIT 1",
                CommandType.Text, data.GetDataParameter("@ID", Payment.RecordID));
        }
    }

    public class PaymentsEntity : ZalleviaGenericEntityBase
    {
        public enum BasePaymentTypes { Payment, Refund }

        public long PersonID { get => Value<long>("PersonID"); set => SetValue("PersonID", value); }
        public long CompanyID { get => Value<long>("CompanyID"); set => SetValue("CompanyID", value); }
        public string PaymentParty => Convert.ToString(GetValue("PaymentParty"));
        public long PaymentTypeID { get => Value<long>("PaymentTypeID"); set => SetValue("PaymentTypeID", value); }
        public long CurrencyTypeID { get => Value<long>("CurrencyTypeID"); set => SetValue("CurrencyTypeID", value); }
        public long PaymentStatusID => Value<long>("PaymentStatusID");
        public decimal PaymentAmount { get => Value<decimal>("PaymentAmount"); set => SetValue("PaymentAmount", value); }
        public DateTime PaymentDate { get => Value<DateTime>("PaymentDate"); set => SetValue("PaymentDate", value); }
        public DateTime DepositDate { get => Value<DateTime>("DepositDate"); set => SetValue("DepositDate", value); }
        public DateTime EffectiveDate { get => Value<DateTime>("EffectiveDate"); set => SetValue("EffectiveDate", value); }
        public string Comments { get => Convert.ToString(GetValue("Comments")); set => SetValue("Comments", value); }
        public string CCAccountNumber { get => Convert.ToString(GetValue("CCAccountNumber")); set => SetValue("CCAccountNumber", value); }
        public string CCPartial { get => Convert.ToString(GetValue("CCPartial")); set => SetValue("CCPartial", value); }
        public DateTime CCExpireDate { get => Value<DateTime>("CCExpireDate"); set => SetValue("CCExpireDate", value); }
        public string CCSecurityNumber => Convert.ToString(GetValue("CCSecurityNumber"));
        public string CCAuthCode { get => Convert.ToString(GetValue("CCAuthCode")); set => SetValue("CCAuthCode", value); }
        public string RefundPayeeName => Convert.ToString(GetValue("RefundPayeeName"));

        public ZalleviaSubTypeCollection PaymentLines => SubTypes["PaymentLines"];

        public BasePaymentTypes GetBasePaymentType()
        {
            return PaymentAmount < 0 ? BasePaymentTypes.Refund : BasePaymentTypes.Payment;
        }

        /// <summary>Applies an amount of the payment to an order, adding it to the payment's amount.</summary>
        public void AddPaymentLines(long OrderID, decimal Amount)
        {
            ZalleviaGenericEntityBase line = PaymentLines.Add();
            line.SetValue("OrderID", OrderID);
            line.SetValue("Amount", Amount);
            PaymentAmount += Amount;
        }
    }
}
