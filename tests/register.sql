INSERT INTO Registro (IDNumber, FirstName, SurName, Gender, StreetAddress, ZipCode, DateOfBirth)
VALUES ('8001015009087', 'Ana', 'Molina', 'F', '12 Calle Mayor', '2001', '1980-01-01');
