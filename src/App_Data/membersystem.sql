-- The membersystem database: the tables and columns that DAO's SQL reads and writes. DAO's INSERTs
-- give no column list and leave out the identity Id, so each identity Id is the last column.
CREATE TABLE Member (
    Name varchar(100) NOT NULL,
    Email varchar(100) NOT NULL,
    Birthday date NOT NULL,
    Phone varchar(20) NOT NULL,
    Address varchar(100) NOT NULL,
    City varchar(50) NOT NULL,
    ZipCode varchar(4) NOT NULL,
    MemberType varchar(20) NOT NULL,
    ApprovedBy varchar(100),
    Created timestamp NOT NULL,
    Role varchar(50),
    Id serial PRIMARY KEY
);

CREATE TABLE Subscibtion (
    MemberId int NOT NULL,
    Date timestamp NOT NULL,
    Id serial PRIMARY KEY
);

CREATE TABLE Invoice (
    SubscibtionId int NOT NULL,
    Paid char(1) NOT NULL,
    Price float NOT NULL,
    Id serial PRIMARY KEY
);

CREATE TABLE City (
    ZipCode int PRIMARY KEY,
    City varchar(50) NOT NULL
);

CREATE TABLE Type (
    MemberType varchar(20) PRIMARY KEY,
    Price float NOT NULL
);

CREATE TABLE InvoiceInfo (
    Id int PRIMARY KEY,
    RegNr varchar(4),
    KontoNr varchar(20),
    Address varchar(100),
    ZipCode varchar(4),
    City varchar(50),
    Phone varchar(20),
    BankName varchar(50),
    Message varchar(500)
);

CREATE TABLE VerificationCode (
    Email varchar(100) NOT NULL,
    Code varchar(50) NOT NULL,
    Id serial PRIMARY KEY
);

INSERT INTO City VALUES (1000, 'København K'), (2100, 'København Ø'), (5000, 'Odense C'), (8000, 'Aarhus C'), (9000, 'Aalborg');
INSERT INTO Type VALUES ('Medlem', 300), ('Bestyrelse', 150);
INSERT INTO InvoiceInfo VALUES (0, '1234', '0012345678', 'Klubvej 19', '8000', 'Aarhus C', '12345678', 'Klubbanken',
    'Beløbet bedes indbetalt inden 14 dage. Skriv medlems nr. og faktura nummer ved indbetalingen.');
INSERT INTO Member VALUES ('Bente Bestyrelse', 'bestyrelse@k19svenner.example', '1970-01-01', '12345678', 'Klubvej 19', 'Aarhus C', '8000',
    'Bestyrelse', 'bestyrelse@k19svenner.example', now(), 'Formand');
