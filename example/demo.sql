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
