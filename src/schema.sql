-- The table that the server's default SQL writes each logon and log-off to.
CREATE TABLE IF NOT EXISTS clientlog (
	uniquehash VARCHAR(64) NOT NULL PRIMARY KEY,
	username VARCHAR(255),
	hostname VARCHAR(255),
	ip VARCHAR(45),
	loggedin DATETIME,
	loggedout DATETIME NULL,
	state VARCHAR(16)
);
