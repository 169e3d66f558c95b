-- Stand-in for the host platform's database (MariaDB playing SQL Server): the entity list and the
-- host tables and views that the three parts read and write.
DROP DATABASE IF EXISTS Zallevia;
CREATE DATABASE Zallevia;
USE Zallevia;

-- The host's entity list: for each entity its table, view and database, the parent entity and key
-- field of a sub-type, and the class to create (empty: the generic entity).
CREATE TABLE Entities (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL UNIQUE,
  BaseTable VARCHAR(100) NOT NULL,
  BaseView VARCHAR(100) NOT NULL,
  BaseDatabase VARCHAR(100) NOT NULL DEFAULT 'Zallevia',
  ParentEntityID BIGINT NULL,
  ParentKeyField VARCHAR(100) NULL,
  ClassName VARCHAR(255) NULL,
  AssemblyName VARCHAR(100) NULL
);

INSERT INTO Entities (Name, BaseTable, BaseView) VALUES
  ('IntegrationSystem', 'IntegrationSystem', 'vwIntegrationSystem'),
  ('IntegrationLog', 'IntegrationLog', 'vwIntegrationLog'),
  ('IntegrationRecordMapping', 'IntegrationRecordMapping', 'vwIntegrationRecordMapping'),
  ('LearningManagementSystemInteractions', 'LearningManagementSystemInteractions', 'vwLearningManagementSystemInteractions'),
  ('Persons', 'Persons', 'vwPersons'),
  ('Products', 'Products', 'vwProducts'),
  ('Classes', 'Classes', 'vwClasses'),
  ('Orders', 'Orders', 'vwOrders'),
  ('Class Registrations', 'ClassRegistrations', 'vwClassRegistrations'),
  ('Meeting Registrations', 'OrderMeetingDetail', 'vwOrderMeetingDetail'),
  ('Education Units', 'EducationUnits', 'vwEducationUnits');
INSERT INTO Entities (Name, BaseTable, BaseView, ClassName, AssemblyName) VALUES
  ('Payments', 'Payments', 'vwPayments', 'Zallevia.Applications.OrderEntry.Payments.PaymentsEntity', 'Zallevia.Framework'),
  ('Companies', 'Companies', 'vwCompanies', 'Zallevia.Framework.BusinessLogic.GenericEntity.Generated.CompaniesClass', 'Zallevia.Framework');
INSERT INTO Entities (Name, BaseTable, BaseView) VALUES
  ('PaymentAuthorizations', 'PaymentAuthorizations', 'vwPaymentAuthorizations'),
  ('Currency Types', 'CurrencyTypes', 'vwCurrencyTypes'),
  ('MerchantAccounts', 'MerchantAccounts', 'vwMerchantAccounts'),
  ('Addresses', 'Addresses', 'vwAddresses'),
  ('Phone Numbers', 'PhoneNumbers', 'vwPhoneNumbers'),
  ('WebhookResponses', 'WebhookResponses', 'vwWebhookResponses'),
  ('Remote Payment Records', 'RemotePaymentRecords', 'vwRemotePaymentRecords');
UPDATE Entities SET ClassName = 'Zallevia.Applications.OrderEntry.OrdersEntity', AssemblyName = 'Zallevia.Framework' WHERE Name = 'Orders';
UPDATE Entities SET ClassName = 'Zallevia.Framework.BusinessLogic.GenericEntity.Generated.PersonsClass', AssemblyName = 'Zallevia.Framework' WHERE Name = 'Persons';
INSERT INTO Entities (Name, BaseTable, BaseView, ParentEntityID, ParentKeyField)
  SELECT 'PaymentLines', 'PaymentDetail', 'vwPaymentDetail', ID, 'PaymentID' FROM Entities WHERE Name = 'Payments';
-- Saved payment methods: the PayPal part's entity plug-ins are their classes.
INSERT INTO Entities (Name, BaseTable, BaseView, ParentEntityID, ParentKeyField, ClassName, AssemblyName)
  SELECT 'PersonSavedPaymentMethods', 'PersonSavedPaymentMethods', 'vwPersonSavedPaymentMethods', ID, 'PersonID', 'Zallevia.PayPal.EntityPlugins.PersonSPMs', 'Zallevia.PayPal'
    FROM Entities WHERE Name = 'Persons';
INSERT INTO Entities (Name, BaseTable, BaseView, ParentEntityID, ParentKeyField, ClassName, AssemblyName)
  SELECT 'CompanySavedPaymentMethods', 'CompanySavedPaymentMethods', 'vwCompanySavedPaymentMethods', ID, 'CompanyID', 'Zallevia.PayPal.EntityPlugins.CompanySPMs', 'Zallevia.PayPal'
    FROM Entities WHERE Name = 'Companies';
INSERT INTO Entities (Name, BaseTable, BaseView, ParentEntityID, ParentKeyField, ClassName, AssemblyName)
  SELECT 'OrderLines', 'OrderDetail', 'vwOrderDetail', ID, 'OrderID', 'Zallevia.Applications.OrderEntry.OrderLinesEntity', 'Zallevia.Framework' FROM Entities WHERE Name = 'Orders';
INSERT INTO Entities (Name, BaseTable, BaseView, ParentEntityID, ParentKeyField)
  SELECT 'ProductPrices', 'ProductPrices', 'vwProductPrices', ID, 'ProductID' FROM Entities WHERE Name = 'Products';

CREATE TABLE Persons (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  FirstName VARCHAR(100) NULL,
  LastName VARCHAR(100) NULL,
  Email1 VARCHAR(255) NULL,
  PhoneAreaCode VARCHAR(10) NULL,
  Phone VARCHAR(30) NULL,
  CompanyID BIGINT NULL,
  AddressID BIGINT NULL,
  BillingAddressID BIGINT NULL,
  HomeAddressID BIGINT NULL,
  PreferredBillingAddress VARCHAR(50) NULL,
  PreferredShippingAddress VARCHAR(50) NULL
);
CREATE VIEW vwPersons AS SELECT * FROM Persons;

CREATE TABLE Products (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  Description TEXT NULL,
  ProductType VARCHAR(50) NULL,
  DateAvailable DATETIME NULL,
  AvailableUntil DATETIME NULL
);
CREATE VIEW vwProducts AS SELECT * FROM Products;

CREATE TABLE ProductPrices (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  ProductID BIGINT NOT NULL,
  Name VARCHAR(100) NULL,
  Price DECIMAL(14,2) NOT NULL DEFAULT 0,
  IsDefault BOOLEAN NOT NULL DEFAULT FALSE
);
CREATE VIEW vwProductPrices AS SELECT * FROM ProductPrices;

CREATE TABLE Meetings (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  ProductID BIGINT NOT NULL,
  StartDate DATETIME NULL
);

CREATE TABLE Classes (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  ProductID BIGINT NULL,
  Name VARCHAR(255) NULL,
  StartDate DATETIME NULL
);
CREATE VIEW vwClasses AS SELECT * FROM Classes;

CREATE TABLE Orders (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  OrderTypeID INT NOT NULL DEFAULT 1,
  OrderDate DATETIME NULL,
  ShipTrackingNum VARCHAR(100) NULL,
  ShipToID BIGINT NULL,
  BillToID BIGINT NULL,
  BillToCompanyID BIGINT NULL,
  OriginalOrderID BIGINT NULL,
  PONumber VARCHAR(100) NULL,
  CurrencyTypeID BIGINT NULL,
  BillToAddrLine1 VARCHAR(255) NULL,
  BillToAddrLine2 VARCHAR(255) NULL,
  BillToCity VARCHAR(100) NULL,
  BillToState VARCHAR(100) NULL,
  BillToZipCode VARCHAR(20) NULL,
  BillToCountryCodeID BIGINT NULL,
  ShipToAddrLine1 VARCHAR(255) NULL,
  ShipToAddrLine2 VARCHAR(255) NULL,
  ShipToCity VARCHAR(100) NULL,
  ShipToState VARCHAR(100) NULL,
  ShipToZipCode VARCHAR(20) NULL,
  ShipToCountryCodeID BIGINT NULL,
  ShipToAddressID BIGINT NULL,
  BillToAddressID BIGINT NULL,
  SubTotal DECIMAL(14,2) NOT NULL DEFAULT 0,
  GrandTotal DECIMAL(14,2) NOT NULL DEFAULT 0
);
CREATE VIEW vwOrders AS SELECT * FROM Orders;

CREATE TABLE OrderDetail (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  OrderID BIGINT NOT NULL,
  ProductID BIGINT NOT NULL,
  Quantity DECIMAL(14,2) NOT NULL DEFAULT 1,
  Price DECIMAL(14,2) NOT NULL DEFAULT 0,
  Extended DECIMAL(14,2) NOT NULL DEFAULT 0,
  OriginalOrderDetailID BIGINT NULL
);
CREATE VIEW vwOrderDetail AS SELECT * FROM OrderDetail;

CREATE TABLE ClassRegistrations (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  ClassID BIGINT NULL,
  StudentID BIGINT NULL,
  OrderDetailID BIGINT NULL,
  Status VARCHAR(50) NULL,
  Score DECIMAL(10,2) NULL,
  DateCompleted DATETIME NULL
);
CREATE VIEW vwClassRegistrations AS SELECT * FROM ClassRegistrations;

CREATE TABLE OrderMeetingDetail (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  MeetingID BIGINT NULL,
  AttendeeID BIGINT NULL,
  OrderDetailID BIGINT NULL,
  StatusID INT NULL,
  Score DECIMAL(10,2) NULL,
  CompletionDate DATETIME NULL
);
CREATE VIEW vwOrderMeetingDetail AS SELECT * FROM OrderMeetingDetail;

CREATE TABLE EducationUnits (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  PersonID BIGINT NULL,
  Status VARCHAR(50) NULL,
  EducationUnits DECIMAL(10,2) NULL,
  Score DECIMAL(10,2) NULL,
  OrderMeetingDetailID BIGINT NULL,
  ClassRegistrationID BIGINT NULL,
  Source VARCHAR(50) NULL,
  ExternalSource VARCHAR(100) NULL,
  ExternalSourceDescription VARCHAR(255) NULL
);
CREATE VIEW vwEducationUnits AS SELECT * FROM EducationUnits;

CREATE TABLE Countries (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Country VARCHAR(100) NOT NULL,
  ISOCode CHAR(2) NOT NULL
);
CREATE VIEW vwCountries AS SELECT * FROM Countries;
INSERT INTO Countries (ID, Country, ISOCode) VALUES (1, 'United States', 'US'), (2, 'Canada', 'CA'), (3, 'United Kingdom', 'GB');

CREATE TABLE Addresses (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Line1 VARCHAR(255) NULL,
  Line2 VARCHAR(255) NULL,
  City VARCHAR(100) NULL,
  StateProvince VARCHAR(100) NULL,
  PostalCode VARCHAR(20) NULL,
  CountryCodeID BIGINT NULL
);
CREATE VIEW vwAddresses AS SELECT a.*, c.ISOCode AS CountryCode FROM Addresses a LEFT JOIN Countries c ON c.ID = a.CountryCodeID;

CREATE TABLE PhoneNumbers (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  AreaCode VARCHAR(10) NULL,
  Phone VARCHAR(30) NULL
);
CREATE VIEW vwPhoneNumbers AS SELECT * FROM PhoneNumbers;

CREATE TABLE Companies (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  MainEmail VARCHAR(255) NULL,
  MainPhoneID BIGINT NULL,
  AddressID BIGINT NULL,
  BillingAddressID BIGINT NULL,
  PreferredBillingAddress VARCHAR(50) NULL
);
CREATE VIEW vwCompanies AS SELECT * FROM Companies;

CREATE TABLE CurrencyTypes (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  TradingSymbol CHAR(3) NOT NULL
);
CREATE VIEW vwCurrencyTypes AS SELECT * FROM CurrencyTypes;
INSERT INTO CurrencyTypes (ID, Name, TradingSymbol) VALUES (1, 'US Dollar', 'USD');

CREATE TABLE CreditCardTypes (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL
);
CREATE VIEW vwCreditCardTypes AS SELECT * FROM CreditCardTypes;
INSERT INTO CreditCardTypes (ID, Name) VALUES (1, 'Visa'), (2, 'MasterCard'), (3, 'American Express'), (4, 'Discover'), (5, 'JCB');

-- A merchant account authorizes only (AuthOnly) or authorizes and captures (AuthCapture).
CREATE TABLE MerchantAccounts (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  AuthType VARCHAR(20) NOT NULL DEFAULT 'AuthOnly'
);
CREATE VIEW vwMerchantAccounts AS SELECT * FROM MerchantAccounts;

CREATE TABLE MerchantAccountAttributes (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  MerchantAccountID BIGINT NOT NULL,
  Attribute VARCHAR(100) NOT NULL,
  Value VARCHAR(255) NULL
);

-- TenderType is the payment screen's tender type of the payment type.
CREATE TABLE PaymentTypes (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  TenderType VARCHAR(20) NOT NULL DEFAULT 'VISA',
  CreditCardTypeID BIGINT NULL,
  CurrencyTypeID BIGINT NULL,
  MerchantAccountID BIGINT NULL
);
CREATE VIEW vwPaymentTypes AS SELECT * FROM PaymentTypes;

-- PaymentStatusID 6 is a card saved for later, without a charge.
CREATE TABLE Payments (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  PersonID BIGINT NULL,
  CompanyID BIGINT NULL,
  PaymentParty VARCHAR(20) NOT NULL DEFAULT 'Individual',
  PaymentTypeID BIGINT NULL,
  CurrencyTypeID BIGINT NULL,
  PaymentStatusID INT NOT NULL DEFAULT 1,
  PaymentAmount DECIMAL(14,2) NOT NULL DEFAULT 0,
  PaymentDate DATETIME NULL,
  DepositDate DATETIME NULL,
  EffectiveDate DATETIME NULL,
  Comments VARCHAR(255) NULL,
  CCAccountNumber VARCHAR(50) NULL,
  CCPartial VARCHAR(50) NULL,
  CCExpireDate DATETIME NULL,
  CCSecurityNumber VARCHAR(10) NULL,
  CCAuthCode VARCHAR(100) NULL,
  ReferenceTransactionNumber VARCHAR(100) NULL,
  ReferenceExpiration DATETIME NULL,
  RefundPayeeName VARCHAR(100) NULL,
  OriginalPaymentID BIGINT NULL
);
CREATE VIEW vwPayments AS SELECT p.*, pt.Name AS PaymentType FROM Payments p LEFT JOIN PaymentTypes pt ON pt.ID = p.PaymentTypeID;

CREATE TABLE PaymentDetail (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  PaymentID BIGINT NOT NULL,
  OrderID BIGINT NULL,
  OrderDetailID BIGINT NULL,
  Amount DECIMAL(14,2) NOT NULL DEFAULT 0
);
CREATE VIEW vwPaymentDetail AS SELECT * FROM PaymentDetail;

-- What the payment screen records of each gateway answer.
CREATE TABLE PaymentAuthorizations (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  PaymentID BIGINT NOT NULL,
  Sequence INT NOT NULL DEFAULT 1,
  AuthorizationType VARCHAR(20) NOT NULL,
  ProcessorRefNumber VARCHAR(100) NULL,
  ReferenceNumber VARCHAR(100) NULL,
  AuthCode VARCHAR(100) NULL,
  Amount DECIMAL(14,2) NOT NULL DEFAULT 0
);
CREATE VIEW vwPaymentAuthorizations AS SELECT * FROM PaymentAuthorizations;

CREATE TABLE PersonSavedPaymentMethods (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  PersonID BIGINT NOT NULL,
  Name VARCHAR(100) NULL,
  Description VARCHAR(255) NULL,
  CCAccountNumber VARCHAR(50) NULL,
  CCPartial VARCHAR(50) NULL,
  CCExpireDate DATETIME NULL,
  StartDate DATETIME NULL,
  EndDate DATETIME NULL,
  PaymentTypeID BIGINT NULL,
  ReferenceTransactionNumber VARCHAR(100) NULL,
  ReferenceExpiration DATETIME NULL
);
CREATE VIEW vwPersonSavedPaymentMethods AS SELECT * FROM PersonSavedPaymentMethods;

CREATE TABLE CompanySavedPaymentMethods LIKE PersonSavedPaymentMethods;
ALTER TABLE CompanySavedPaymentMethods CHANGE PersonID CompanyID BIGINT NOT NULL;
CREATE VIEW vwCompanySavedPaymentMethods AS SELECT * FROM CompanySavedPaymentMethods;

