-- Schema of the msbe_cleanSQL database, as far as ClassDashboards reads it

CREATE TABLE tblServiceTask (
    lngServiceTaskID int NOT NULL PRIMARY KEY,
    dtmServiceTaskEndDate datetime NULL,
    ysnOpen bit NOT NULL,
    ysnRescheduled bit NOT NULL
);

CREATE TABLE tblServiceTaskTech (
    lngServiceTaskTechID int NOT NULL PRIMARY KEY,
    lngServiceTaskID int NOT NULL,
    strProviderID nvarchar(50) NOT NULL
);

CREATE TABLE tblServiceTaskLabour (
    lngServiceTaskTechID int NOT NULL,
    dtmStartDate datetime NULL,
    dblStartTime float NULL,
    dtmEndDate datetime NULL,
    dblEndTime float NULL
);

CREATE TABLE tblServiceTaskPartsUsed (
    lngTaskID int NOT NULL,
    dblAvgCost float NULL,
    dblQuantity float NULL
);

CREATE TABLE tblProviders (
    ProviderID nvarchar(50) NOT NULL PRIMARY KEY,
    ProviderName nvarchar(100) NOT NULL,
    Active bit NOT NULL
);
