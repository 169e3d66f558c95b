-- The PayPal part's webhook and remote payment records, and the procedures that the gateway
-- plug-in calls.
USE Zallevia;

-- Webhook notifications as received: WebhookProcessorPC sets Type, Completed and Log.
CREATE TABLE WebhookResponses (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  System VARCHAR(100) NULL,
  RawData LONGTEXT NULL,
  Headers LONGTEXT NULL,
  Type VARCHAR(100) NULL,
  Completed BOOLEAN NOT NULL DEFAULT FALSE,
  Log TEXT NULL
);
CREATE VIEW vwWebhookResponses AS SELECT * FROM WebhookResponses;

-- Payments made on a web page: RawRequest holds the answer of paypalcreateorder; RemotePaymentProcessorPC
-- takes Pending records to Completed or Error.
CREATE TABLE RemotePaymentRecords (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  RawRequest LONGTEXT NULL,
  RawResponse LONGTEXT NULL,
  EntityIDRequestedPayment BIGINT NULL,
  EntityRecordIDRequestedPayment VARCHAR(255) NULL,
  MerchantAccountID BIGINT NULL,
  IsSaveForFutureUseChecked BOOLEAN NOT NULL DEFAULT FALSE,
  PaymentStatus VARCHAR(20) NOT NULL DEFAULT 'Pending',
  PaymentTypeIDUsed BIGINT NULL,
  RequestedAmount DECIMAL(14,2) NULL,
  ErrorInfo TEXT NULL
);
CREATE VIEW vwRemotePaymentRecords AS SELECT * FROM RemotePaymentRecords;

DELIMITER //
-- The merchant account's attributes (USERNAME, PASSWORD, GATEWAYLOCATION, ISLOGGING, ...).
CREATE PROCEDURE spGetRelatedMerchantAccountAttribute(IN MerchantID INT)
BEGIN
  SELECT a.Attribute, a.Value FROM MerchantAccountAttributes a WHERE a.MerchantAccountID = MerchantID ORDER BY a.ID;
END //

-- The order whose PO number is the PayPal order ID, and the merchant account's payment types.
CREATE PROCEDURE spGetOrderIdByPONumber(IN PONumber VARCHAR(100), IN MerchantID INT)
BEGIN
  SELECT o.ID, o.BillToID, o.BillToCompanyID, o.CurrencyTypeID FROM Orders o WHERE o.PONumber = PONumber ORDER BY o.ID DESC LIMIT 1;
  SELECT pt.ID, pt.Name AS PaymentTypeName, cct.Name AS CCName, pt.CurrencyTypeID
    FROM PaymentTypes pt LEFT JOIN CreditCardTypes cct ON cct.ID = pt.CreditCardTypeID
   WHERE pt.MerchantAccountID = MerchantID ORDER BY pt.ID;
END //
DELIMITER ;
