CREATE TABLE Packages (UpdId int NOT NULL PRIMARY KEY, Dt date NULL, Command nvarchar(max) NULL, Description nvarchar(max) NULL);
