/* The reporting database FM_REPORTING.FDB holds the archive schema (FB_archiving_create.sql, run
   first): the faxes and messages without their files, and the report procedures, which search
   and reports read. Its own version table is the one the schema upgrade checks
   (Reporting.Firebird.Schema in 010's Archiving.Schema.xml). */
CREATE TABLE FM_REPORTING_VERSION (
    DB_VERSION INTEGER NOT NULL);

INSERT INTO FM_REPORTING_VERSION (DB_VERSION) VALUES (3);

GRANT ALL ON FM_REPORTING_VERSION TO PUBLIC;

COMMIT;
