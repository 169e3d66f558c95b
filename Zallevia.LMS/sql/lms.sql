-- LMS interactions and the procedures that the LMS process components and connectors call.
USE Zallevia;

CREATE TABLE LearningManagementSystemInteractions (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  IntegrationLog BIGINT NULL,
  RecordMappingID BIGINT NULL,
  ProductID BIGINT NULL,
  PersonID BIGINT NULL,
  OrderID BIGINT NULL,
  OrderLineID BIGINT NULL,
  ClassRegistration BIGINT NULL,
  MeetingRegistration BIGINT NULL,
  EducationUnit BIGINT NULL,
  CompletionStatus VARCHAR(100) NULL,
  CompletionDate DATETIME NULL,
  Score DECIMAL(10,2) NULL,
  CreditValue DECIMAL(10,2) NULL,
  CreditType VARCHAR(100) NULL,
  DateGenerated DATETIME NULL
);
CREATE VIEW vwLearningManagementSystemInteractions AS SELECT * FROM LearningManagementSystemInteractions;

DELIMITER //
-- The lines of an order.
CREATE PROCEDURE spGetLMSOrderDetails(IN OrderID BIGINT)
BEGIN
  SELECT d.ID, d.OrderID, d.ProductID, d.Quantity, d.OriginalOrderDetailID FROM OrderDetail d WHERE d.OrderID = OrderID ORDER BY d.ID;
END //

-- The mappings of a record that belong to LMS integration systems (attribute integrationType LMS).
CREATE PROCEDURE spGetLMSIntegrationMappingsByEntityAndRecord(IN EntityID BIGINT, IN RecordID BIGINT)
BEGIN
  SELECT m.* FROM IntegrationRecordMapping m
   WHERE m.LinkedEntityID = EntityID AND m.ZalleviaRecordID = RecordID
     AND EXISTS (SELECT 1 FROM IntegrationSystemAttributes a
                  WHERE a.IntegrationSystemID = m.IntegrationSystemID AND a.Name = 'integrationType' AND a.Value = 'LMS')
   ORDER BY m.ID;
END //

CREATE PROCEDURE spGetMeetingIDFromProductID(IN ProductID BIGINT)
BEGIN
  SELECT m.ID FROM Meetings m WHERE m.ProductID = ProductID ORDER BY m.ID LIMIT 1;
END //

-- The interaction record written for an integration log of that system.
CREATE PROCEDURE spGetLinkedRecordByIntegrationLogID(IN IntegrationLogID BIGINT, IN IntegrationSystemID BIGINT)
BEGIN
  SELECT i.ID FROM LearningManagementSystemInteractions i JOIN IntegrationLog l ON l.ID = i.IntegrationLog
   WHERE i.IntegrationLog = IntegrationLogID AND l.IntegrationSystemID = IntegrationSystemID ORDER BY i.ID LIMIT 1;
END //

CREATE PROCEDURE spUpdateIntegrationRecordMapping(IN ID BIGINT, IN Skip BOOLEAN)
BEGIN
  UPDATE IntegrationRecordMapping m SET m.Skip = Skip WHERE m.ID = ID;
END //

-- What the LMS needs of an order line: the learner (the order's ship-to person), the product, the
-- line's mapping (else its product's) and the class or meeting registration the line made.
CREATE PROCEDURE spGetLMSInformationFromOrderLineID(IN OrderDetailID BIGINT)
BEGIN
  SELECT d.ID, d.OrderID, d.ProductID, o.ShipToID AS PersonID, p.Email1 AS PersonEmail,
         COALESCE((SELECT MIN(m.ID) FROM IntegrationRecordMapping m JOIN Entities e ON e.ID = m.LinkedEntityID
                    WHERE e.Name = 'OrderLines' AND m.ZalleviaRecordID = d.ID),
                  (SELECT MIN(m.ID) FROM IntegrationRecordMapping m JOIN Entities e ON e.ID = m.LinkedEntityID
                    WHERE e.Name = 'Products' AND m.ZalleviaRecordID = d.ProductID)) AS RecordMappingID,
         (SELECT MIN(c.ID) FROM ClassRegistrations c WHERE c.OrderDetailID = d.ID) AS ClassRegistration,
         (SELECT MIN(r.ID) FROM OrderMeetingDetail r WHERE r.OrderDetailID = d.ID) AS MeetingRegistration
    FROM OrderDetail d JOIN Orders o ON o.ID = d.OrderID LEFT JOIN Persons p ON p.ID = o.ShipToID
   WHERE d.ID = OrderDetailID;
END //

CREATE PROCEDURE spGetLMSOrderLineDetails(IN OrderLineID BIGINT)
BEGIN
  SELECT d.ID, d.OrderID, d.ProductID, d.Quantity, d.OriginalOrderDetailID FROM OrderDetail d WHERE d.ID = OrderLineID;
END //

-- The Education Unit that an earlier interaction of the same kind already holds: the same order
-- line with orders, else the same person and product.
CREATE PROCEDURE spCheckIfLMSRequestHasAlreadyBeenProcessed(IN LMSInteractionID BIGINT, IN UseOrders BOOLEAN, IN LogTypeID INT)
BEGIN
  SELECT prior.EducationUnit
    FROM LearningManagementSystemInteractions cur
    JOIN LearningManagementSystemInteractions prior ON prior.ID <> cur.ID AND prior.EducationUnit IS NOT NULL
         AND ((UseOrders AND prior.OrderLineID = cur.OrderLineID)
           OR (NOT UseOrders AND prior.PersonID = cur.PersonID AND prior.ProductID = cur.ProductID))
    JOIN IntegrationLog l ON l.ID = prior.IntegrationLog AND l.LogTypeID = LogTypeID
   WHERE cur.ID = LMSInteractionID
   ORDER BY prior.ID DESC LIMIT 1;
END //

-- The CrowdWisdom error list (attribute errorListSP): its error codes and their messages.
CREATE PROCEDURE spGetCrowdWisdomErrors()
BEGIN
  SELECT 'error.authentication' AS Name, 'The username, password or system ID was not accepted.' AS Value
  UNION ALL SELECT 'error.session', 'The session token is missing or has expired.'
  UNION ALL SELECT 'error.product.invalid', 'The product record has no id.'
  UNION ALL SELECT 'error.product.unknown', 'The product has not been published.'
  UNION ALL SELECT 'error.subscription.unknown', 'The customer has no subscription to the product.';
END //

-- FreeStone (attribute spForCourse): the seminar fields of a product.
CREATE PROCEDURE spFreeStoneCourse(IN ID BIGINT, IN `Create` BOOLEAN)
BEGIN
  SELECT p.Name AS name, p.Description AS description, DATE_FORMAT(p.DateAvailable, '%Y-%m-%d') AS start_date,
         DATE_FORMAT(p.AvailableUntil, '%Y-%m-%d') AS end_date
    FROM Products p WHERE p.ID = ID;
END //

-- FreeStone (attribute spForProduct): the product fields; medium_id is mapped by mediumMappings.
CREATE PROCEDURE spFreeStoneProduct(IN ID BIGINT)
BEGIN
  SELECT p.ID AS code, p.Name AS name, p.ProductType AS medium_id,
         (SELECT pp.Price FROM ProductPrices pp WHERE pp.ProductID = p.ID AND pp.IsDefault ORDER BY pp.ID DESC LIMIT 1) AS price
    FROM Products p WHERE p.ID = ID;
END //

-- FreeStone (attribute spForCustomer): the customer fields of a person; a new customer also gets its external_id.
CREATE PROCEDURE spFreeStoneCustomer(IN ID BIGINT, IN `Create` BOOLEAN)
BEGIN
  IF `Create` THEN
    SELECT p.ID AS external_id, p.FirstName AS first_name, p.LastName AS last_name, p.Email1 AS email FROM Persons p WHERE p.ID = ID;
  ELSE
    SELECT p.FirstName AS first_name, p.LastName AS last_name, p.Email1 AS email FROM Persons p WHERE p.ID = ID;
  END IF;
END //
DELIMITER ;
