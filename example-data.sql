-- Example data for the README's start. Passwords are stored as Password.Encrypt gives them:
-- circ123 for every staff account below except nopass.
INSERT INTO Staff (Username, Password, WebCircAccess, NVTGC) VALUES ('desk', 'xJES/lI1mQsu+cSNaaMRVC9yn5VYCoG/eulcabp9yqQ=', 'Yes', 'ILL');
INSERT INTO Staff (Username, Password, WebCircAccess, NVTGC) VALUES ('global', 'xJES/lI1mQsu+cSNaaMRVC9yn5VYCoG/eulcabp9yqQ=', 'Yes', 'ALL');
INSERT INTO Staff (Username, Password, WebCircAccess, NVTGC) VALUES ('lawdesk', 'xJES/lI1mQsu+cSNaaMRVC9yn5VYCoG/eulcabp9yqQ=', 'Yes', 'LAW');
INSERT INTO Staff (Username, Password, WebCircAccess, NVTGC) VALUES ('noaccess', 'xJES/lI1mQsu+cSNaaMRVC9yn5VYCoG/eulcabp9yqQ=', 'No', 'ILL');
INSERT INTO Staff (Username, Password, WebCircAccess, NVTGC) VALUES ('nopass', '', 'Yes', 'ILL');

INSERT INTO DeliveryLocations (Symbol, Value) VALUES ('ILL', 'Main Library Circulation Desk');
INSERT INTO DeliveryLocations (Symbol, Value) VALUES ('LAW', 'Law Library Desk');
INSERT INTO SiteLocations (Location, ParentSite) VALUES ('LAWB', 'LAW');
INSERT INTO Customization (CustKey, NVTGC, Value) VALUES ('AutomaticRenewals', '', 'Yes');
INSERT INTO Customization (CustKey, NVTGC, Value) VALUES ('BorrowingRenewalDays', '', '21');
INSERT INTO Customization (CustKey, NVTGC, Value) VALUES ('AutomaticRenewals', 'ILL', 'Yes');
INSERT INTO Customization (CustKey, NVTGC, Value) VALUES ('AutomaticRenewals', 'LAW', 'No');

INSERT INTO Users (Username, LastName, FirstName, SSN, Status, EMailAddress, Phone, Department, NVTGC, Cleared) VALUES ('jsmith', 'Smith', 'Jane', '1001', 'Faculty', 'jsmith@example.edu', '555-0101', 'History', 'ILL', 'Yes');
INSERT INTO Users (Username, LastName, FirstName, SSN, Status, EMailAddress, Phone, Department, NVTGC, Cleared) VALUES ('bjones', 'Jones', 'Bob', '1002', 'Graduate', 'bjones@example.edu', '555-0102', 'Chemistry', 'ILL', 'B');
INSERT INTO Users (Username, LastName, FirstName, SSN, Status, EMailAddress, Phone, Department, NVTGC, Cleared) VALUES ('cnew', 'Newman', 'Carol', '1003', 'Undergraduate', 'cnew@example.edu', '555-0103', 'History', 'ILL', 'New');
INSERT INTO Users (Username, LastName, FirstName, SSN, Status, EMailAddress, Phone, Department, NVTGC, Cleared) VALUES ('dgone', 'Gone', 'Dan', '1004', 'Staff', 'dgone@example.edu', '555-0104', 'History', 'ILL', 'DIS');

INSERT INTO Transactions (TransactionNumber, Username, RequestType, ProcessType, LoanTitle, LoanAuthor, ILLNumber, SystemID, TransactionStatus, Pieces) VALUES (1001, 'jsmith', 'Loan', 'Borrowing', 'A History of Rome', 'Gibbon, Edward', 'ILL-5001', 'OCLC', 'Awaiting Customer Contact', 1);
INSERT INTO Transactions (TransactionNumber, Username, RequestType, ProcessType, PhotoJournalTitle, PhotoArticleTitle, PhotoArticleAuthor, ISSN, ILLNumber, SystemID, TransactionStatus, Pieces) VALUES (1002, 'jsmith', 'Article', 'Borrowing', 'Journal of Roman Studies', 'Roads of the Empire', 'Hart, Ann', '0075-4358', 'ILL-5002', 'OCLC', 'Customer Notified via E-Mail', 1);
INSERT INTO Transactions (TransactionNumber, Username, RequestType, ProcessType, LoanTitle, LoanAuthor, ILLNumber, SystemID, TransactionStatus, DueDate, RenewalsAllowed, RenewalsBegin, RenewalsEnd, Pieces) VALUES (1003, 'jsmith', 'Loan', 'Borrowing', 'The Roman Army', 'Keppie, Lawrence', 'ILL-5003', 'OCLC', 'Checked Out to Customer', '2026-12-31', 'Yes', '2020-01-01', '2099-12-31', 1);
INSERT INTO Transactions (TransactionNumber, Username, RequestType, ProcessType, LoanTitle, LoanAuthor, ILLNumber, SystemID, TransactionStatus, DueDate, RenewalsAllowed, RenewalsBegin, RenewalsEnd, Pieces) VALUES (1004, 'jsmith', 'Loan', 'Borrowing', 'Atlas of the Roman World', 'Cornell, Tim', 'ILL-5004', 'OCLC', 'Checked Out to Customer', '2026-12-31', 'No', '2020-01-01', '2099-12-31', 3);
INSERT INTO Transactions (TransactionNumber, Username, RequestType, ProcessType, LoanTitle, LoanAuthor, ILLNumber, SystemID, TransactionStatus, Pieces) VALUES (1005, 'bjones', 'Loan', 'Borrowing', 'Organic Chemistry', 'Clayden, Jonathan', 'ILL-5005', 'OCLC', 'Awaiting Customer Contact', 1);
INSERT INTO Transactions (TransactionNumber, Username, RequestType, ProcessType, LoanTitle, LoanAuthor, ILLNumber, SystemID, TransactionStatus, Pieces) VALUES (1006, 'cnew', 'Loan', 'Borrowing', 'Medieval Europe', 'Wickham, Chris', 'ILL-5006', 'OCLC', 'Request Finished', 1);
INSERT INTO Transactions (TransactionNumber, Username, RequestType, ProcessType, LoanTitle, LoanAuthor, ILLNumber, SystemID, TransactionStatus, Pieces) VALUES (1007, 'lawpat', 'Loan', 'Borrowing', 'Contract Law', 'Atiyah, Patrick', 'ILL-5007', 'OCLC', 'Awaiting Customer Contact', 1);

-- Shared-server mode: two sites, each a schema with its own Users table.
CREATE SCHEMA ILL;
CREATE TABLE ILL.Users (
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
INSERT INTO ILL.Users SELECT * FROM Users;

CREATE SCHEMA LAW;
CREATE TABLE LAW.Users (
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
INSERT INTO LAW.Users (Username, LastName, FirstName, SSN, Status, EMailAddress, Phone, Department, NVTGC, Cleared) VALUES ('lawpat', 'Lawson', 'Pat', '2001', 'Faculty', 'lawpat@example.edu', '555-0201', 'Law', 'LAWB', 'Yes');
