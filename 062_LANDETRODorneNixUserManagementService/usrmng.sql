/* The rows the user-management service works with in usrmng.fdb: the DorneNix product, the company
   and its root hierarchy level, which holds every user and group the service adds. The ids are the
   constants of FMUserManagementService. install.sh runs this after 040's usrmng.sql. */
INSERT INTO TBPRODUCT (ID, NAME) VALUES ('{6F1C3A52-9B0E-4D8A-A5C7-2E4B8D01F3A9}', 'DorneNix');
INSERT INTO TBCOMPANY (ID, NAME, EMAIL) VALUES ('{0B7E2D94-3C51-4A6F-8E29-D5A1C7F40B63}', 'DorneNix', 'postmaster@localhost');
INSERT INTO TBHIERARCHY (ID, COMPANYID, PARENTID, NAME, HIERARCHYTYPE)
    VALUES ('{C4A9E1F7-5D28-4B03-9F6E-81B2A7D3C05E}', '{0B7E2D94-3C51-4A6F-8E29-D5A1C7F40B63}', NULL, 'DorneNix', 0);
