-- Esquema del registro de identidades y del SP Zalnezo_Response (T-SQL, batches separados por GO)
CREATE TABLE Registro (
    IDNumber NVARCHAR(50) NOT NULL PRIMARY KEY,
    FirstName NVARCHAR(100),
    SurName NVARCHAR(100),
    Gender NVARCHAR(10),
    StreetAddress NVARCHAR(200),
    ZipCode NVARCHAR(20),
    DateOfBirth NVARCHAR(20)
)
GO
-- Devuelve el registro del IDNumber con 1 en cada dato que coincide y 0 en el que no; sin registro, sin fila
CREATE PROCEDURE Zalnezo_Response
    @FirstName NVARCHAR(100),
    @SurName NVARCHAR(100),
    @Gender NVARCHAR(10),
    @StreetAddress NVARCHAR(200),
    @ZipCode NVARCHAR(20),
    @DateOfBirth NVARCHAR(20),
    @IDNumber NVARCHAR(50)
AS
SELECT IDNumber,
    CASE WHEN FirstName = @FirstName THEN 1 ELSE 0 END AS FirstName,
    CASE WHEN SurName = @SurName THEN 1 ELSE 0 END AS SurName,
    CASE WHEN Gender = @Gender THEN 1 ELSE 0 END AS Gender,
    CASE WHEN StreetAddress = @StreetAddress THEN 1 ELSE 0 END AS StreetAddress,
    CASE WHEN ZipCode = @ZipCode THEN 1 ELSE 0 END AS ZipCode,
    CASE WHEN DateOfBirth = @DateOfBirth THEN 1 ELSE 0 END AS DateOfBirth
FROM Registro
WHERE IDNumber = @IDNumber
GO
