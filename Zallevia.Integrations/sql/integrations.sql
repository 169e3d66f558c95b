-- Integration systems, their classes, attributes and log types, the integration log and the record
-- mappings, with the procedures that Utilities/Helpers.cs calls.
USE Zallevia;

CREATE TABLE IntegrationSystem (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  IntegrationPassword VARCHAR(255) NULL
);
CREATE VIEW vwIntegrationSystem AS SELECT * FROM IntegrationSystem;

CREATE TABLE IntegrationSystemAttributes (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  IntegrationSystemID BIGINT NOT NULL,
  Name VARCHAR(100) NOT NULL,
  Value TEXT NULL
);

-- The class that Helpers.GetIntegrationSystem creates for a system.
CREATE TABLE IntegrationClassMapping (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  IntegrationSystemID BIGINT NOT NULL,
  ClassName VARCHAR(255) NOT NULL,
  ObjectName VARCHAR(255) NULL,
  AssemblyName VARCHAR(255) NOT NULL
);

CREATE TABLE IntegrationLogTypes (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  IntegrationSystemID BIGINT NOT NULL,
  Name VARCHAR(100) NOT NULL
);

CREATE TABLE IntegrationLogTypeAttributes (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  IntegrationLogTypeID INT NOT NULL,
  Name VARCHAR(100) NOT NULL,
  Value TEXT NULL
);

-- A log is Sent unless its writer sets a status: a received payload has nothing left to send.
CREATE TABLE IntegrationLog (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  IntegrationSystemID BIGINT NOT NULL,
  LogTypeID INT NULL,
  LinkedEntityID BIGINT NULL,
  LinkedEntityRecordID BIGINT NULL,
  RecordMappingID BIGINT NULL,
  Status VARCHAR(50) NULL DEFAULT 'Sent',
  Request LONGTEXT NULL,
  Response LONGTEXT NULL,
  DateGenerated DATETIME NULL,
  DateSent DATETIME NULL,
  DateResponseReceived DATETIME NULL
);
CREATE VIEW vwIntegrationLog AS
  SELECT l.*, t.Name AS LogType FROM IntegrationLog l LEFT JOIN IntegrationLogTypes t ON t.ID = l.LogTypeID;

CREATE TABLE IntegrationLogDataAttributes (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  IntegrationLogID BIGINT NOT NULL,
  Name VARCHAR(100) NOT NULL,
  Value TEXT NULL
);

CREATE TABLE IntegrationRecordMapping (
  ID BIGINT AUTO_INCREMENT PRIMARY KEY,
  IntegrationSystemID BIGINT NOT NULL,
  LinkedEntityID BIGINT NOT NULL,
  ZalleviaRecordID BIGINT NOT NULL,
  IntegrationRecordID VARCHAR(255) NULL,
  DateUpdated DATETIME NULL,
  Skip BOOLEAN NOT NULL DEFAULT FALSE
);
CREATE VIEW vwIntegrationRecordMapping AS SELECT * FROM IntegrationRecordMapping;

DELIMITER //
CREATE PROCEDURE spGetIntegrationMappingIDBySystemEntityAndZalleviaRecord(IN IntegrationSystemID BIGINT, IN EntityID BIGINT, IN RecordID BIGINT)
BEGIN
  SELECT m.ID FROM IntegrationRecordMapping m
   WHERE m.IntegrationSystemID = IntegrationSystemID AND m.LinkedEntityID = EntityID AND m.ZalleviaRecordID = RecordID
   ORDER BY m.ID LIMIT 1;
END //

CREATE PROCEDURE spGetIntegrationMappingIDBySystemEntityAndIntegrationRecord(IN IntegrationSystemID BIGINT, IN EntityID BIGINT, IN RecordID VARCHAR(255))
BEGIN
  SELECT m.ID FROM IntegrationRecordMapping m
   WHERE m.IntegrationSystemID = IntegrationSystemID AND m.LinkedEntityID = EntityID AND m.IntegrationRecordID = RecordID
   ORDER BY m.ID LIMIT 1;
END //

CREATE PROCEDURE spGetIntegrationMappingsByEntityAndRecord(IN EntityID BIGINT, IN RecordID BIGINT)
BEGIN
  SELECT m.* FROM IntegrationRecordMapping m WHERE m.LinkedEntityID = EntityID AND m.ZalleviaRecordID = RecordID ORDER BY m.ID;
END //

CREATE PROCEDURE spGetIntegrationMappingsByEntityAndIntegrationRecord(IN EntityID BIGINT, IN RecordID VARCHAR(255))
BEGIN
  SELECT m.* FROM IntegrationRecordMapping m WHERE m.LinkedEntityID = EntityID AND m.IntegrationRecordID = RecordID ORDER BY m.ID;
END //

CREATE PROCEDURE spGetIntegrationSystemData(IN IntegrationSystemID BIGINT)
BEGIN
  SELECT s.ID, s.Name, c.ClassName, c.ObjectName, c.AssemblyName
    FROM IntegrationSystem s JOIN IntegrationClassMapping c ON c.IntegrationSystemID = s.ID
   WHERE s.ID = IntegrationSystemID ORDER BY c.ID LIMIT 1;
END //

CREATE PROCEDURE spGetIntegrationLogTypeAttributesByIntegrationSystemID(IN IntegrationSystemID BIGINT)
BEGIN
  SELECT t.ID AS IntegrationLogTypeID, t.Name AS LogType, a.Name, a.Value
    FROM IntegrationLogTypes t JOIN IntegrationLogTypeAttributes a ON a.IntegrationLogTypeID = t.ID
   WHERE t.IntegrationSystemID = IntegrationSystemID ORDER BY t.ID, a.ID;
END //

CREATE PROCEDURE spGetIntegrationLogTypeID(IN IntegrationSystemID BIGINT, IN Type VARCHAR(100))
BEGIN
  SELECT t.ID FROM IntegrationLogTypes t WHERE t.IntegrationSystemID = IntegrationSystemID AND t.Name = Type ORDER BY t.ID LIMIT 1;
END //

CREATE PROCEDURE spGetIntegrationLogTypes(IN IntegrationSystemID BIGINT)
BEGIN
  SELECT t.ID, t.Name FROM IntegrationLogTypes t WHERE t.IntegrationSystemID = IntegrationSystemID ORDER BY t.ID;
END //

-- By ID, or by the system's name when the ID is -1.
CREATE PROCEDURE spGetIntegrationSystemAttributes(IN IntegrationSystemID BIGINT, IN IntegrationSystemName VARCHAR(100))
BEGIN
  SELECT a.Name, a.Value FROM IntegrationSystemAttributes a JOIN IntegrationSystem s ON s.ID = a.IntegrationSystemID
   WHERE (IntegrationSystemID <> -1 AND s.ID = IntegrationSystemID) OR (IntegrationSystemID = -1 AND s.Name = IntegrationSystemName)
   ORDER BY a.ID;
END //

CREATE PROCEDURE spGetIntegrationLogDataAttributes(IN IntegrationLogID BIGINT)
BEGIN
  SELECT a.Name, a.Value FROM IntegrationLogDataAttributes a WHERE a.IntegrationLogID = IntegrationLogID ORDER BY a.ID;
END //
DELIMITER ;
