-- The procedures that the PayPal gateway plug-in calls.
USE Zallevia;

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
