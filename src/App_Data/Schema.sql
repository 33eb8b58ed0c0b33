-- The tables and columns that the site's pages and the shared library read and write.
-- On a shared server each site is a schema holding its own Users table like the one below;
-- those schemas come with an install's data.

CREATE TABLE Staff (
    Username nvarchar(50) NOT NULL PRIMARY KEY,
    Password nvarchar(100) NULL,
    WebCircAccess nvarchar(10) NULL,
    NVTGC nvarchar(20) NULL
);

CREATE TABLE Users (
    Username nvarchar(50) NOT NULL PRIMARY KEY,
    LastName nvarchar(40) NULL,
    FirstName nvarchar(40) NULL,
    SSN nvarchar(20) NULL,
    Status nvarchar(15) NULL,
    EMailAddress nvarchar(50) NULL,
    Phone nvarchar(15) NULL,
    Department nvarchar(255) NULL,
    NVTGC nvarchar(20) NULL,
    Cleared nvarchar(3) NULL
);

CREATE TABLE Transactions (
    TransactionNumber int NOT NULL PRIMARY KEY,
    Username nvarchar(50) NOT NULL,
    RequestType nvarchar(10) NULL,
    ProcessType nvarchar(20) NULL,
    LoanTitle nvarchar(255) NULL,
    LoanAuthor nvarchar(100) NULL,
    PhotoJournalTitle nvarchar(255) NULL,
    PhotoArticleTitle nvarchar(255) NULL,
    PhotoArticleAuthor nvarchar(100) NULL,
    ISSN nvarchar(20) NULL,
    ILLNumber nvarchar(32) NULL,
    SystemID nvarchar(20) NULL,
    TransactionStatus nvarchar(50) NULL,
    DueDate datetime NULL,
    RenewalsAllowed nvarchar(3) NULL,
    RenewalsBegin datetime NULL,
    RenewalsEnd datetime NULL,
    Pieces int NULL
);

CREATE TABLE Tracking (
    TransactionNumber int NOT NULL,
    ChangedTo nvarchar(50) NOT NULL,
    ChangedBy nvarchar(50) NULL,
    DateTime datetime NOT NULL
);

CREATE TABLE EspUpdates (
    TransactionNumber int NOT NULL,
    ProcessType nvarchar(20) NULL,
    SystemID nvarchar(20) NULL,
    ILLNumber nvarchar(32) NULL,
    Action nvarchar(20) NOT NULL,
    DateTime datetime NOT NULL
);

CREATE TABLE DeliveryLocations (
    Symbol nvarchar(20) NOT NULL PRIMARY KEY,
    Value nvarchar(100) NULL
);

-- NVTGC is empty for the install's keys and the site code for one site's keys.
CREATE TABLE Customization (
    CustKey nvarchar(50) NOT NULL,
    NVTGC nvarchar(20) NOT NULL DEFAULT '',
    Value nvarchar(255) NULL
);

-- Branch locations of a shared server and the parent site each belongs to.
CREATE TABLE SiteLocations (
    Location nvarchar(20) NOT NULL PRIMARY KEY,
    ParentSite nvarchar(20) NOT NULL
);
