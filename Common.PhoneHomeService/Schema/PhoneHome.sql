-- The phone home service's database: the three tables the entity classes map
-- (DataLayer/*Entity.cs under the names BusinessLogic/Models give them). Plain SQL, as SQLite
-- reads it; the context never creates or migrates it (its initializer is off).
CREATE TABLE tblInstanceTypes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    InstanceType TEXT NOT NULL,
    Description TEXT
);

CREATE TABLE tblPhoneHomeData (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    InstanceTypeId INTEGER NOT NULL,
    Id1 TEXT,
    Id2 TEXT,
    Id3 TEXT,
    Id4 TEXT,
    InstanceVersion TEXT,
    ClientIp TEXT,
    InstanceId TEXT,
    RawData TEXT,
    LastPhonedHome DATETIME NOT NULL,
    Updated DATETIME,
    NewRequest DATETIME,
    FirstPhoneHome DATETIME NOT NULL
);

CREATE TABLE tblUpdateInfo (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    InstanceTypeId INTEGER NOT NULL,
    UpdateTypeId INTEGER NOT NULL,
    Batch TEXT,
    Id1 TEXT,
    Id2 TEXT,
    Id3 TEXT,
    Id4 TEXT,
    CurrentVersion TEXT,
    UpdateVersion TEXT,
    FileUrl TEXT,
    Message TEXT,
    DateEntryAdded DATETIME NOT NULL,
    InstanceId TEXT
);
