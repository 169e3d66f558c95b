-- Demo data for the README's commands: load it after stubs/db.sh.
USE Zallevia;

INSERT INTO IntegrationSystem (ID, Name, IntegrationPassword) VALUES (1, 'Demo integration', 'demo-secret');
INSERT INTO IntegrationClassMapping (IntegrationSystemID, ClassName, ObjectName, AssemblyName)
  VALUES (1, 'Zallevia.Integrations.IntegrationSystemBase', 'IntegrationSystemBase', 'Zallevia.Integrations');
INSERT INTO IntegrationSystemAttributes (IntegrationSystemID, Name, Value) VALUES
  (1, 'URL', 'http://127.0.0.1:8085/'), (1, 'mappingEntitiesToProcess', 'Products');
INSERT INTO IntegrationLogTypes (IntegrationSystemID, Name) VALUES (1, 'ProductCreate'), (1, 'ProductUpdate');

-- CrowdWisdom LMS (integration system 2), served by the outside-services stand-in on port 8085.
INSERT INTO IntegrationSystem (ID, Name, IntegrationPassword) VALUES (2, 'CrowdWisdom LMS', 'cw-secret');
INSERT INTO IntegrationClassMapping (IntegrationSystemID, ClassName, ObjectName, AssemblyName)
  VALUES (2, 'Zallevia.LMS.Library.CrowdWisdomLMS', 'CrowdWisdomLMS', 'Zallevia.LMS');
INSERT INTO IntegrationSystemAttributes (IntegrationSystemID, Name, Value) VALUES
  (2, 'integrationType', 'LMS'), (2, 'mappingEntitiesToProcess', 'Products'),
  (2, 'errorListSP', 'spGetCrowdWisdomErrors'), (2, 'URL', 'http://127.0.0.1:8085/crowdwisdom'),
  (2, 'username', 'zallevia'), (2, 'systemId', 'ZAL-1'), (2, 'debugMode', 'true'), (2, 'useOrders', 'true'),
  (2, 'createEducationUnit', 'true'), (2, 'productTypeMappings', 'Online:Course, Bundle:Package'),
  (2, 'classStatusMappings', 'Passed:Completed, Failed:Failed, InProgress:'),
  (2, 'meetingStatusMappings', 'Passed:3, Failed:4'), (2, 'createEducationUnitStatus', 'Passed');
INSERT INTO IntegrationLogTypes (IntegrationSystemID, Name) VALUES
  (2, 'ProductCreate'), (2, 'ProductUpdate'), (2, 'Subscribe'), (2, 'Unsubscribe'), (2, 'Credit');

-- A learner, a course with its class and price, and a shipped order for it with its class registration.
INSERT INTO Persons (ID, FirstName, LastName, Email1) VALUES (1, 'Ada', 'Lovelace', 'ada@example.org');
INSERT INTO Products (ID, Name, Description, ProductType, DateAvailable) VALUES
  (1, 'Analytical Engines 101', 'An introduction to engines', 'Online', '2026-01-05');
INSERT INTO ProductPrices (ProductID, Name, Price, IsDefault) VALUES (1, 'Member', 90, FALSE), (1, 'Standard', 120, TRUE);
INSERT INTO Classes (ID, ProductID, Name) VALUES (1, 1, 'Analytical Engines 101 - spring');
INSERT INTO IntegrationRecordMapping (ID, IntegrationSystemID, LinkedEntityID, ZalleviaRecordID)
  SELECT 1, 2, ID, 1 FROM Entities WHERE Name = 'Products';
INSERT INTO Orders (ID, OrderTypeID, ShipToID, BillToID) VALUES (1, 1, 1, 1);
INSERT INTO OrderDetail (ID, OrderID, ProductID, Price, Extended) VALUES (1, 1, 1, 120, 120);
INSERT INTO ClassRegistrations (ID, ClassID, StudentID, OrderDetailID, Status) VALUES (1, 1, 1, 1, 'Registered');
-- Its cancellation.
INSERT INTO Orders (ID, OrderTypeID, ShipToID, BillToID, OriginalOrderID) VALUES (2, 2, 1, 1, 1);
INSERT INTO OrderDetail (ID, OrderID, ProductID, Quantity, OriginalOrderDetailID) VALUES (2, 2, 1, -1, 1);

-- FreeStone LMS (integration system 3), served by the outside-services stand-in on port 8085.
INSERT INTO IntegrationSystem (ID, Name, IntegrationPassword) VALUES (3, 'FreeStone LMS', 'fs-secret');
INSERT INTO IntegrationClassMapping (IntegrationSystemID, ClassName, ObjectName, AssemblyName)
  VALUES (3, 'Zallevia.LMS.Library.FreeStoneLMS', 'FreeStoneLMS', 'Zallevia.LMS');
INSERT INTO IntegrationSystemAttributes (IntegrationSystemID, Name, Value) VALUES
  (3, 'integrationType', 'LMS'), (3, 'mappingEntitiesToProcess', 'Products'),
  (3, 'URL', 'http://127.0.0.1:8085/freestone/'), (3, 'username', 'zallevia'),
  (3, 'spForProduct', 'spFreeStoneProduct'), (3, 'spForCourse', 'spFreeStoneCourse'), (3, 'spForCustomer', 'spFreeStoneCustomer'),
  (3, 'debugMode', 'true'), (3, 'createEducationUnit', 'true'), (3, 'mediumMappings', 'Online:2, Classroom:1'),
  (3, 'classStatusMappings', 'Passed:Completed, Failed:Failed'), (3, 'meetingStatusMappings', 'Passed:3, Failed:4'),
  (3, 'createEducationUnitStatus', 'Passed');
INSERT INTO IntegrationLogTypes (IntegrationSystemID, Name) VALUES
  (3, 'ProductCreate'), (3, 'ProductUpdate'), (3, 'Subscribe'), (3, 'Unsubscribe'), (3, 'Credit');
-- A second course, sold through FreeStone, and an order for it.
INSERT INTO Products (ID, Name, Description, ProductType, DateAvailable) VALUES
  (2, 'Difference Engines 201', 'Engines, continued', 'Online', '2026-02-02');
INSERT INTO ProductPrices (ProductID, Name, Price, IsDefault) VALUES (2, 'Standard', 150, TRUE);
INSERT INTO IntegrationRecordMapping (ID, IntegrationSystemID, LinkedEntityID, ZalleviaRecordID)
  SELECT 2, 3, ID, 2 FROM Entities WHERE Name = 'Products';
INSERT INTO Orders (ID, OrderTypeID, ShipToID, BillToID) VALUES (3, 1, 1, 1);
INSERT INTO OrderDetail (ID, OrderID, ProductID, Price, Extended) VALUES (3, 3, 2, 150, 150);
INSERT INTO ClassRegistrations (ID, ClassID, StudentID, OrderDetailID, Status) VALUES (2, NULL, 1, 3, 'Registered');
INSERT INTO Orders (ID, OrderTypeID, ShipToID, BillToID, OriginalOrderID) VALUES (4, 2, 1, 1, 3);
INSERT INTO OrderDetail (ID, OrderID, ProductID, Quantity, OriginalOrderDetailID) VALUES (4, 4, 2, -1, 3);

-- PayPal: merchant account 1 authorizes only, 2 authorizes and captures; both point at the
-- outside-services stand-in on port 8085.
INSERT INTO MerchantAccounts (ID, Name, AuthType) VALUES (1, 'PayPal (authorize)', 'AuthOnly'), (2, 'PayPal (capture)', 'AuthCapture');
INSERT INTO MerchantAccountAttributes (MerchantAccountID, Attribute, Value) VALUES
  (1, 'USERNAME', 'zallevia-client'), (1, 'PASSWORD', 'pp-secret'), (1, 'GATEWAYLOCATION', 'http://127.0.0.1:8085/paypal'), (1, 'ISLOGGING', 'false'),
  (2, 'USERNAME', 'zallevia-client'), (2, 'PASSWORD', 'pp-secret'), (2, 'GATEWAYLOCATION', 'http://127.0.0.1:8085/paypal'), (2, 'ISLOGGING', 'false');
INSERT INTO PaymentTypes (ID, Name, TenderType, CreditCardTypeID, CurrencyTypeID, MerchantAccountID) VALUES
  (1, 'Visa', 'VISA', 1, 1, 1), (2, 'MasterCard', 'VISA', 2, 1, 1), (3, 'Visa (capture)', 'VISA', 1, 1, 2), (4, 'Cash', 'Cash', NULL, 1, 1);
INSERT INTO Addresses (ID, Line1, City, StateProvince, PostalCode, CountryCodeID) VALUES (1, '12 St James Square', 'Boston', 'MA', '02116', 1);
UPDATE Persons SET HomeAddressID = 1, PreferredBillingAddress = 'Home Address', Phone = '555-0100', PhoneAreaCode = '617' WHERE ID = 1;
-- Order 5 (for product 1) is paid by card payment 1 (authorize), order 6 by payment 2 (capture).
INSERT INTO Orders (ID, OrderTypeID, ShipToID, BillToID, CurrencyTypeID, BillToAddrLine1, BillToCity, BillToState, BillToZipCode, BillToCountryCodeID)
  VALUES (5, 1, 1, 1, 1, '12 St James Square', 'Boston', 'MA', '02116', 1), (6, 1, 1, 1, 1, NULL, NULL, NULL, NULL, NULL);
INSERT INTO OrderDetail (ID, OrderID, ProductID, Price, Extended) VALUES (5, 5, 1, 120, 120), (6, 6, 1, 120, 120);
INSERT INTO Payments (ID, PersonID, PaymentTypeID, CurrencyTypeID, PaymentAmount, PaymentDate, CCAccountNumber, CCExpireDate, CCSecurityNumber)
  VALUES (1, 1, 1, 1, 120, NOW(), '4111111111111111', '2030-12-01', '123'), (2, 1, 3, 1, 120, NOW(), '4111111111111111', '2030-12-01', '123');
INSERT INTO PaymentDetail (PaymentID, OrderID, OrderDetailID, Amount) VALUES (1, 5, 5, 120), (2, 6, 6, 120);
-- Payment 3 saves a card for later (status 6); payment 4 charges it for order 7 through its vault
-- token; payment 5 credits order 8, the return of order 6.
INSERT INTO Payments (ID, PersonID, PaymentTypeID, CurrencyTypeID, PaymentStatusID, PaymentAmount, CCAccountNumber, CCExpireDate, CCSecurityNumber)
  VALUES (3, 1, 2, 1, 6, 1, '5555555555554444', '2031-06-01', '321');
INSERT INTO Orders (ID, OrderTypeID, ShipToID, BillToID, CurrencyTypeID) VALUES (7, 1, 1, 1, 1);
INSERT INTO OrderDetail (ID, OrderID, ProductID, Price, Extended) VALUES (7, 7, 2, 50, 50);
INSERT INTO Payments (ID, PersonID, PaymentTypeID, CurrencyTypeID, PaymentAmount, CCAccountNumber, CCExpireDate)
  VALUES (4, 1, 3, 1, 0, '-Ref Transaction-', '2031-06-01');
INSERT INTO PaymentDetail (PaymentID, OrderID, OrderDetailID, Amount) VALUES (4, 7, 7, 50);
INSERT INTO Orders (ID, OrderTypeID, ShipToID, BillToID, CurrencyTypeID, OriginalOrderID) VALUES (8, 2, 1, 1, 1, 6);
INSERT INTO OrderDetail (ID, OrderID, ProductID, Quantity, Price, Extended, OriginalOrderDetailID) VALUES (8, 8, 1, -1, 120, -120, 6);
INSERT INTO Payments (ID, PersonID, PaymentTypeID, CurrencyTypeID, PaymentAmount, CCAccountNumber, CCExpireDate)
  VALUES (5, 1, 1, 1, -120, '-Ref Transaction-', '2030-12-01');
INSERT INTO PaymentDetail (PaymentID, OrderID, OrderDetailID, Amount) VALUES (5, 8, 8, -120);
-- Payment 6 (card, AuthOnly merchant) pays order 9: authorized, left to expire, then captured.
INSERT INTO Orders (ID, OrderTypeID, ShipToID, BillToID, CurrencyTypeID) VALUES (9, 1, 1, 1, 1);
INSERT INTO OrderDetail (ID, OrderID, ProductID, Price, Extended) VALUES (9, 9, 1, 120, 120);
INSERT INTO Payments (ID, PersonID, PaymentTypeID, CurrencyTypeID, PaymentAmount, PaymentDate, CCAccountNumber, CCExpireDate, CCSecurityNumber)
  VALUES (6, 1, 1, 1, 120, NOW(), '4111111111111111', '2030-12-01', '123');
INSERT INTO PaymentDetail (PaymentID, OrderID, OrderDetailID, Amount) VALUES (6, 9, 9, 120);
