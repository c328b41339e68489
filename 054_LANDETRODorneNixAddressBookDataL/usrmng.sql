/* The personal and shared address book tables of the user-management database (usrmng.fdb) as the
   address book data layer's SQL uses them. install.sh runs this after 040's usrmng.sql. */
/* OBJECTID is the owner's directory id. */
CREATE TABLE TBADDRESSBOOKPERSONAL (
    ID VARCHAR(255) NOT NULL PRIMARY KEY,
    OBJECTID VARCHAR(255) NOT NULL,
    FIRSTNAME VARCHAR(255),
    LASTNAME VARCHAR(255),
    COMPANY VARCHAR(255),
    DEPARTMENT VARCHAR(255),
    PHONE VARCHAR(255),
    FAX VARCHAR(255),
    EMAIL VARCHAR(255),
    MOBILE VARCHAR(255));

/* CREATORID is the directory id of the user who added the contact; every user sees every row. */
CREATE TABLE TBADDRESSBOOKSHARED (
    ID VARCHAR(255) NOT NULL PRIMARY KEY,
    CREATORID VARCHAR(255) NOT NULL,
    FIRSTNAME VARCHAR(255),
    LASTNAME VARCHAR(255),
    COMPANY VARCHAR(255),
    DEPARTMENT VARCHAR(255),
    PHONE VARCHAR(255),
    FAX VARCHAR(255),
    EMAIL VARCHAR(255),
    MOBILE VARCHAR(255));

/* The product connects with its own user name (embedded Firebird checks no password, but SQL rights). */
GRANT ALL ON TBADDRESSBOOKPERSONAL TO PUBLIC;
GRANT ALL ON TBADDRESSBOOKSHARED TO PUBLIC;
