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
UPDATE Entities SET ClassName = 'Zallevia.Applications.OrderEntry.OrdersEntity', AssemblyName = 'Zallevia.Framework' WHERE Name = 'Orders';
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
