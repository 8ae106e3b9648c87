-- Central database (connection string ecplapiconn): each location's store database.
CREATE TABLE FenmedorApiConnectionInfo (
    LocCode varchar(20) NOT NULL PRIMARY KEY,
    PrimaryConnection varchar(500),
    SecondaryConnection varchar(500),
    switchConnection int NOT NULL,
    InActive bit NOT NULL
)
GO
