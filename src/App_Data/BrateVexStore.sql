-- Store database: one per location, named by FenmedorApiConnectionInfo. Column order matters
-- where the code inserts without a column list (AuditWeb, ModulewiseHourlyData,
-- FenmedorQohApiAudit).
CREATE TABLE POSMAIN (Locationcode varchar(20) NOT NULL, businessdt datetime NOT NULL)
GO
CREATE TABLE AuditWeb (RequestType varchar(20), UserId varchar(50), BusinessDt datetime, LocalIp varchar(50),
    IspIp varchar(50), Particulars varchar(500), Flag int, EntryTime datetime)
GO
CREATE TABLE INISetting (INIHead varchar(50) NOT NULL, INIStr varchar(50) NOT NULL, INIValue varchar(200))
GO
CREATE TABLE users (userid varchar(50) NOT NULL PRIMARY KEY, password varchar(100) NOT NULL)
GO
CREATE TABLE UserDetails (userid varchar(50) NOT NULL PRIMARY KEY, Inactive bit NOT NULL DEFAULT 0,
    firsttimelogin bit NOT NULL DEFAULT 0, PWDNoOfAttmptCount int NOT NULL DEFAULT 0, PWDlockTime datetime)
GO
CREATE TABLE ModulewiseHourlyData (EntryTime datetime, ModuleCode int, DeviceName varchar(100), UserId varchar(50))
GO
-- Items and their stock movements, the latest of which dates the stock.
CREATE TABLE SkuMaster (SkuCode varchar(20) NOT NULL PRIMARY KEY, Qoh decimal(18, 3))
GO
CREATE TABLE grntran (GrnNo varchar(20), SkuCode varchar(20))
GO
CREATE TABLE grnMastLink (GrnNo varchar(20), GrnTime datetime)
GO
CREATE TABLE WriteoffTran (WriteOffNo varchar(20), SkuCode varchar(20))
GO
CREATE TABLE WriteOffMastLink (WriteOffNo varchar(20), WOTime datetime)
GO
CREATE TABLE LoctrinTran (TranInNo varchar(20), SkuCode varchar(20))
GO
CREATE TABLE LocTrInmastLink (TranInNo varchar(20), TITime datetime)
GO
CREATE TABLE GONTran (GonNo varchar(20), SkuCode varchar(20))
GO
CREATE TABLE GONMastLink (GonNo varchar(20), GONTime datetime)
GO
CREATE TABLE CurrentDayStock (SkuCode varchar(20))
GO
CREATE TABLE CurrentDayStockLink (SkuCode varchar(20), StockTime datetime)
GO
CREATE TABLE LocTrOutTran (TranOutNo varchar(20), SkuCode varchar(20))
GO
CREATE TABLE LocTrOutmastLink (TranOutNo varchar(20), TOTime datetime)
GO
CREATE TABLE FenmedorQohApiAudit (LocationCode varchar(20), SkuCount int, RequestDate varchar(50),
    EntryTime datetime, Status int, Message varchar(500))
GO
-- Orders: each pick of an order has a goods sub type and its crates by position and cart.
CREATE TABLE PICKORDERMAST (ORDERID varchar(50) NOT NULL, PICKID varchar(50) NOT NULL, SUBTYPE varchar(50))
GO
CREATE TABLE PICKCRATEINFO (ORDERID varchar(50) NOT NULL, PICKID varchar(50) NOT NULL, Positionid varchar(50),
    CRATECOUNT int, CartId varchar(50))
GO
CREATE PROCEDURE SP_OrderDeliveryCartInfo @OrderId varchar(50), @PickId varchar(50)
AS
BEGIN
    SELECT Positionid, CRATECOUNT, CartId FROM PICKCRATEINFO (NOLOCK)
    WHERE ORDERID = @OrderId AND PICKID = @PickId ORDER BY Positionid
END
GO
