/*
 * Stores and reads a permission model in either SQL Server or Firebird through the common ADO.NET
 * base classes. The model has companies, hierarchy levels linked as parent/child trees, objects
 * placed on levels, products, roles with per-product allow masks, role assignments, and per-object
 * allow/deny masks. Init must run first: it records the database kind and connection string that
 * getConnection uses to open a fresh connection for each public call. Each write runs its
 * statements in its own transaction on one reused DbCommand; failures are logged and returned as
 * empty strings, false, null, empty lists or zero instead of being thrown. Effective permissions
 * are 64-bit masks: allow bits from a level and its ancestors, from roles and optionally from
 * groups are ORed together, then the object's own denied bits are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.Data.Common;
using LANDETRO.Common.Logging;

namespace LANDETRO.Common.UserManagement
{
    /// <summary>
    /// Keeps no connection open between calls; its only state is the database kind and connection
    /// string set by Init, plus the logger, so each call opens and disposes its own connection.
    /// </summary>
    public class UserManagement
    {
        /// <summary>
        /// Shared logger for every method; failures are reported here and then swallowed, so the
        /// log is the only place where the cause of a false, null or empty result shows up.
        /// </summary>
        protected ILogger _log = LogManager.GetLogger("UserManagement.DB");

        /// <summary>
        /// Table names of the schema; the batched group query inserts OBJECTPERMISSIONTABLE with
        /// string.Format, while the other statements spell table names inline.
        /// </summary>
        protected const string COMPANYTABLE = "TBCOMPANY";
        protected const string HIERARCHYTABLE = "TBHIERARCHY";
        protected const string PRODUCTTABLE = "TBPRODUCT";
        protected const string ROLESTABLE = "TBROLES";
        protected const string ROLEPERMISSIONSTABLE = "TBROLEPERMISSION";
        protected const string OBJECTSTABLE = "TBOBJECTS";
        protected const string ROLESLISTTABLE = "TBROLESLIST";
        protected const string OBJECTPERMISSIONTABLE = "TBOBJECTPERMISSION";

        /// <summary>
        /// Set only by Init; until then the connection string is null, opening fails and
        /// getConnection returns null, so the data methods return their empty results.
        /// </summary>
        private DatabaseType _dbType;
        private string _connectionString;

        /// <summary>
        /// Builds a new provider connection on every call and opens it; the caller owns the
        /// returned connection and disposes it with using. On any exception, such as a bad
        /// connection string or an unreachable server, the error is logged and null is returned,
        /// which the data methods test for before use.
        /// </summary>
        protected DbConnection getConnection()
        {
            try
            {
                DbConnection conn = null;
                if (conn == null || string.IsNullOrEmpty(conn.ConnectionString))
                {
                    // Any kind other than SQL opens an FbConnection; Init admits only SQL and
                    // Firebird, so after a successful Init these are the two cases.
                    if (_dbType == DatabaseType.SQL)
                        conn = new System.Data.SqlClient.SqlConnection(_connectionString);
                    else
                        conn = new FbConnection(_connectionString);
                }
                conn.Open();
                return conn;
            }
            catch (Exception err)
            {
                _log.ErrorFormat("Connection:: Failed opening DB Connection, error: {0}", err.Message);
                return null;
            }
        }

        /// <summary>
        /// Provider-specific suffix for an INSERT text that makes it return the generated key: SQL
        /// Server gets a second statement selecting SCOPE_IDENTITY(), Firebird gets a RETURNING ID
        /// clause. The inserts in this class create GUID keys in code and build their texts without
        /// this suffix.
        /// </summary>
        protected string Identity
        {
            get
            {
                if (_dbType == DatabaseType.SQL)
                    return "; SELECT SCOPE_IDENTITY()";
                else
                    return " RETURNING ID";
            }
        }

        /// <summary>
        /// Accepts only Firebird and SQL; any other kind returns false and leaves the earlier
        /// settings as they were. Otherwise the settings are stored before the test, so they stay
        /// in place even when the connection check fails, and later calls will try them again.
        /// </summary>
        public bool Init(DatabaseType dbType, string dbConnectionString)
        {
            if (dbType != DatabaseType.Firebird && dbType != DatabaseType.SQL)
                return false;

            _dbType = dbType;
            _connectionString = dbConnectionString;
            return TestConnection();
        }

        /// <summary>
        /// Opens a connection and disposes it straight away. When opening fails, getConnection
        /// returns null, reading State then throws, and the catch turns that into false, so the
        /// result is true only for a connection that reached the Open state.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                using (DbConnection conn = getConnection())
                {
                    return conn.State == ConnectionState.Open;
                }
            }
            catch (Exception err)
            {
                _log.ErrorFormat("TestConnection Opening failed with: {0}", err.Message);
                return false;
            }
        }

        /// <summary>
        /// Inserts a product under a newly generated GUID string and returns that id. It returns an
        /// empty string when the product or its name is missing, when no connection can be opened,
        /// or when the insert fails.
        /// </summary>
        public string CreateProduct(Product product)
        {
            if (product == null)
                return string.Empty;

            if (string.IsNullOrEmpty(product.Name))
                return string.Empty;

            // getConnection returns null instead of throwing, so a null here ends the call with
            // the same empty result as invalid input.
            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return string.Empty;

                // Each write method in this class follows this pattern: the transaction covers
                // every statement of the call, a failure rolls them all back together, the finally
                // disposes the transaction and the using block disposes the connection.
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO TBPRODUCT (ID,  NAME) VALUES (@ID, @NAME)";
                        command.Transaction = tran;
                        // A new id always replaces any Id the caller set, and it is written onto
                        // the caller's object, which is how it reaches the return value.
                        product.Id = System.Guid.NewGuid().ToString();

                        AddDbCommandParameter(command, "@ID", product.Id);
                        AddDbCommandParameter(command, "@NAME", product.Name);

                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully added product '{0}'", product.Name);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Add product '{0}' failed, exception: {1}", product.Name, err.Message);
                    tran.Rollback();
                    return String.Empty;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return product.Id;
        }

        /// <summary>
        /// Removes a product together with the permission rows that name it by PRODUCTID, in one
        /// transaction, so all three deletes take effect or none does. It returns true even when no
        /// row matched the id.
        /// </summary>
        public bool DeleteProduct(string productId)
        {
            if (string.IsNullOrEmpty(productId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        // delete the product's object permissions
                        command.CommandText = "DELETE FROM TBOBJECTPERMISSION WHERE PRODUCTID=@PRODUCTID";
                        // Dependent permission rows go first, so the product row is removed last,
                        // after nothing in the two permission tables points at it.
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@PRODUCTID", productId);
                        command.ExecuteNonQuery();

                        // delete role permissions
                        command.CommandText = "DELETE FROM TBROLEPERMISSION WHERE PRODUCTID=@PRODUCTID";
                        // The command text has changed, but the @PRODUCTID parameter added above
                        // is still on the command and binds here too.
                        command.ExecuteNonQuery();

                        // delete product
                        command.CommandText = "DELETE FROM TBPRODUCT WHERE ID = @ID";
                        // The parameters are cleared because the last statement names its
                        // parameter @ID, not @PRODUCTID.
                        command.Parameters.Clear();
                        AddDbCommandParameter(command, "@ID", productId);
                        command.ExecuteNonQuery();

                        _log.InfoFormat("Successfully deleted product '{0}'", productId);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Delete product '{0}' failed, exception: {1}", productId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Name and email are both required; if either is empty the method returns an empty string
        /// before touching the database. The id is generated as in CreateProduct, and this insert
        /// does not supply CREATIONDATE, which GetCompany later reads.
        /// </summary>
        public string CreateCompany(Company company)
        {
            if (company == null)
                return string.Empty;

            if (string.IsNullOrEmpty(company.Name))
                return string.Empty;

            if (string.IsNullOrEmpty(company.Email))
                return string.Empty;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return string.Empty;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO TBCOMPANY (ID, NAME, EMAIL) VALUES (@ID, @name, @email)";
                        command.Transaction = tran;
                        company.Id = System.Guid.NewGuid().ToString();
                        AddDbCommandParameter(command, "@ID", company.Id);
                        AddDbCommandParameter(command, "@name", company.Name);
                        AddDbCommandParameter(command, "@email", company.Email);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully added company '{0}'", company.Name);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Add Company '{0}' failed, exception: {1}", company.Name, err.Message);
                    tran.Rollback();
                    return string.Empty;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return company.Id;
        }

        /// <summary>
        /// Requires Id, Name and Email and overwrites both columns of the row with that id. It
        /// returns true whenever the statement runs without error, including when no row has the
        /// id.
        /// </summary>
        public bool UpdateCompany(Company company)
        {
            if (company == null)
                return false;

            if (string.IsNullOrEmpty(company.Name))
                return false;

            if (string.IsNullOrEmpty(company.Email))
                return false;

            if (string.IsNullOrEmpty(company.Id))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = @"UPDATE TBCOMPANY SET NAME = @name , EMAIL = @email WHERE ID =@id";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@name", company.Name);
                        AddDbCommandParameter(command, "@email", company.Email);
                        AddDbCommandParameter(command, "@id", company.Id);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully updated company with company ID '{0}'", company.Id);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Update Company '{0}' failed, exception: {1}", company.Name, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes only the TBCOMPANY row; this method does not touch hierarchy levels that carry
        /// this COMPANYID.
        /// </summary>
        public bool DeleteCompany(string companyId)
        {
            if (string.IsNullOrEmpty(companyId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM TBCOMPANY WHERE ID = @ID";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@ID", companyId);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully deleted company '{0}'", companyId);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Delete Company '{0}' failed, exception: {1}", companyId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();

                }
            }
            return true;
        }

        /// <summary>
        /// Returns null for an empty id, a missing connection, no matching row (logged as a
        /// warning) or any read error, so a null result does not say which of these happened.
        /// CREATIONDATE is read with GetDateTime, so a NULL in that column throws and also yields
        /// null.
        /// </summary>
        public Company GetCompany(string companyId)
        {
            Company company = null;

            if (string.IsNullOrEmpty(companyId))
                return null;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return null;

                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "SELECT NAME, EMAIL, CREATIONDATE FROM TBCOMPANY WHERE ID = @ID ";
                        AddDbCommandParameter(command, "@ID", companyId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            // Only the first row is read; the filter is on ID, so at most one row
                            // is expected.
                            if (reader.Read())
                            {
                                company = new Company();
                                // The id comes from the argument and not from the result set,
                                // because the SELECT does not return the ID column.
                                company.Id = companyId;
                                company.Name = reader.GetString(0);
                                company.Email = reader.GetString(1);
                                company.CreationDate = reader.GetDateTime(2);
                            }
                            else
                                _log.WarnFormat("Could not fetch company '{0}'", companyId);
                        }
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Get Company '{0}' failed, exception: {1}", companyId, err.Message);
                    return null;
                }
            }
            return company;
        }

        /// <summary>
        /// Adds one level of a company's tree under a new GUID. CompanyId is required; Name is not
        /// checked here, unlike in UpdateHierarchy. An empty ParentId makes the new level a root,
        /// which GetObjectsByCompany later finds with PARENTID IS NULL.
        /// </summary>
        public string CreateHierarchy(Hierarchy hierarchy)
        {
            if (hierarchy == null)
                return string.Empty;

            if (string.IsNullOrEmpty(hierarchy.CompanyId))
                return string.Empty;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return string.Empty;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO TBHIERARCHY (ID, COMPANYID, PARENTID, NAME, HIERARCHYTYPE) VALUES (@ID, @COMPANYID, @PARENTID, @NAME, @HIERARCHYTYPE)";
                        command.Transaction = tran;
                        hierarchy.Id = System.Guid.NewGuid().ToString();
                        AddDbCommandParameter(command, "@ID", hierarchy.Id);
                        AddDbCommandParameter(command, "@COMPANYID", hierarchy.CompanyId);
                        // Empty and null ParentId both become SQL NULL through
                        // AddDbCommandParameter. A stored empty string would not match PARENTID IS
                        // NULL, and the level would not be found as a root.
                        AddDbCommandParameter(command, "@PARENTID", string.IsNullOrEmpty(hierarchy.ParentId) ? null : hierarchy.ParentId);
                        AddDbCommandParameter(command, "@NAME", hierarchy.Name);
                        // The enum is stored as its integer value, and GetHierarchy casts that
                        // integer back to HierarchyType.
                        AddDbCommandParameter(command, "@HIERARCHYTYPE", (int)hierarchy.Type);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully added Hierarchy level '{0}'", hierarchy.Name);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Add Hierarchy '{0}' failed, exception: {1}", hierarchy.Name, err.Message);
                    tran.Rollback();
                    return string.Empty;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return hierarchy.Id;
        }

        /// <summary>
        /// Rewrites company, parent, name and type of an existing level. Because the parent can
        /// change, a level can be moved within its tree; the recursive walks in this class need the
        /// PARENTID links to stay free of cycles.
        /// </summary>
        public bool UpdateHierarchy(Hierarchy hierarchy)
        {
            if (hierarchy == null)
                return false;

            if (string.IsNullOrEmpty(hierarchy.Id))
                return false;

            if (string.IsNullOrEmpty(hierarchy.CompanyId))
                return false;

            if (string.IsNullOrEmpty(hierarchy.Name))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "UPDATE TBHIERARCHY SET COMPANYID = @COMPANYID , PARENTID = @PARENTID, NAME = @NAME, HIERARCHYTYPE = @HIERARCHYTYPE WHERE ID = @ID";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@COMPANYID", hierarchy.CompanyId);
                        // As in create, an empty ParentId is stored as NULL, so a root level stays
                        // a root.
                        AddDbCommandParameter(command, "@PARENTID", string.IsNullOrEmpty(hierarchy.ParentId) ? null : hierarchy.ParentId);
                        AddDbCommandParameter(command, "@NAME", hierarchy.Name);
                        AddDbCommandParameter(command, "@HIERARCHYTYPE", (int)hierarchy.Type);
                        AddDbCommandParameter(command, "@ID", hierarchy.Id);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully updated hierarchy with ID '{0}'", hierarchy.Id);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Update hierarchy '{0}' failed, exception: {1}", hierarchy.Id, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes only the level's own row; child levels, objects placed on the level and role
        /// assignments to it are not touched by this statement.
        /// </summary>
        public bool DeleteHierarchy(string hierarchyId)
        {
            if (string.IsNullOrEmpty(hierarchyId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM TBHIERARCHY WHERE ID = @ID";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@ID", hierarchyId);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully deleted Hierarchy '{0}'", hierarchyId);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Delete Hierarchy '{0}' failed, exception: {1}", hierarchyId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Reads one level by id and follows the same null rules as GetCompany: no row, no
        /// connection or any read error all give null.
        /// </summary>
        public Hierarchy GetHierarchy(string hierarchyId)
        {
            Hierarchy hierarchy = null;

            if (string.IsNullOrEmpty(hierarchyId))
                return null;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return null;

                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "SELECT COMPANYID, PARENTID, NAME, BLOCKED, HIERARCHYTYPE FROM TBHIERARCHY WHERE ID = @ID ";
                        AddDbCommandParameter(command, "@ID", hierarchyId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                hierarchy = new Hierarchy();
                                hierarchy.Id = hierarchyId;
                                hierarchy.CompanyId = reader.GetString(0);
                                // A NULL PARENTID, as stored for a root, gives a null ParentId.
                                hierarchy.ParentId = reader.IsDBNull(1) ? null : reader.GetString(1);
                                hierarchy.Name = reader.GetString(2);
                                // Type comes from column 4 of the SELECT list, HIERARCHYTYPE,
                                // counting from zero.
                                hierarchy.Type = (HierarchyType)reader.GetInt32(4);
                            }
                            else
                                _log.WarnFormat("Could not fetch hierarchy '{0}'", hierarchyId);
                        }
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Get hierarchy '{0}' failed, exception: {1}", hierarchyId, err.Message);
                    return null;
                }
            }
            return hierarchy;
        }

        /// <summary>
        /// Unlike the other create methods, the caller supplies the object's Id and it is required,
        /// as is HierarchyId. The method returns that same id on success; any insert error rolls
        /// back and returns an empty string.
        /// </summary>
        public string CreateObject(ObjectEntry objectEntry)
        {
            if (objectEntry == null)
                return string.Empty;

            if (string.IsNullOrEmpty(objectEntry.Id))
                return string.Empty;

            if (string.IsNullOrEmpty(objectEntry.HierarchyId))
                return string.Empty;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return string.Empty;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO TBOBJECTS (ID,  HIERARCHYID, OBJECTTYPE) VALUES (@ID, @HIERARCHYID, @OBJECTTYPE )";
                        command.Transaction = tran;
                        if (string.IsNullOrEmpty(objectEntry.Id))
                            objectEntry.Id = System.Guid.NewGuid().ToString();
                        AddDbCommandParameter(command, "@ID", objectEntry.Id);
                        AddDbCommandParameter(command, "@HIERARCHYID", objectEntry.HierarchyId);
                        // ObjectType is stored as an int; GetObject, TraverseHierarchyObjects and
                        // GetRoleObjects cast it back to the enum.
                        AddDbCommandParameter(command, "@OBJECTTYPE", (int)objectEntry.ObjectType);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully added object '{0}'", objectEntry.Id);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Add object '{0}' failed, exception: {1}", objectEntry.Id, err.Message);
                    tran.Rollback();
                    return string.Empty;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return objectEntry.Id;
        }

        /// <summary>
        /// Moves an object to another level, changes its type, or both; the id itself is the key
        /// and cannot change. It returns true even if no row has the id.
        /// </summary>
        public bool UpdateObject(ObjectEntry objectEntry)
        {
            if (objectEntry == null)
                return false;

            if (string.IsNullOrEmpty(objectEntry.Id))
                return false;

            if (string.IsNullOrEmpty(objectEntry.HierarchyId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "UPDATE TBOBJECTS SET HIERARCHYID = @HIERARCHYID, OBJECTTYPE = @OBJECTTYPE WHERE ID =@id";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@HIERARCHYID", objectEntry.HierarchyId);
                        AddDbCommandParameter(command, "@OBJECTTYPE", (int)objectEntry.ObjectType);
                        AddDbCommandParameter(command, "@id", objectEntry.Id);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully updated object '{0}'", objectEntry.Id);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Update object '{0}' failed, exception: {1}", objectEntry.Id, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the TBOBJECTS row only; role assignments and object permission rows that name
        /// this id are left as they are by this method.
        /// </summary>
        public bool DeleteObject(string objectId)
        {
            if (string.IsNullOrEmpty(objectId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM TBOBJECTS WHERE ID = @ID";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@ID", objectId);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully deleted object '{0}'", objectId);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Delete object '{0}' failed, exception: {1}", objectId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the level and type of one object, fills the entry's Id from the argument, and
        /// returns null when no row matches or the read fails.
        /// </summary>
        public ObjectEntry GetObject(string objectId)
        {
            ObjectEntry objectEntry = null;

            if (string.IsNullOrEmpty(objectId))
                return null;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return null;

                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "SELECT HIERARCHYID, OBJECTTYPE FROM TBOBJECTS WHERE ID = @ID ";
                        AddDbCommandParameter(command, "@ID", objectId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                objectEntry = new ObjectEntry();
                                objectEntry.Id = objectId;
                                objectEntry.HierarchyId = reader.GetString(0);
                                objectEntry.ObjectType = (ObjectType)reader.GetInt32(1);
                            }
                            else
                                _log.WarnFormat("Could not fetch object '{0}'", objectId);
                        }
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Get object '{0}' failed, exception: {1}", objectId, err.Message);
                    return null;
                }
            }
            return objectEntry;
        }

        /// <summary>
        /// Collects every object placed anywhere in the company's trees. It finds the root levels,
        /// those with no parent, and walks each one downward with TraverseHierarchyObjects,
        /// appending to one list. An empty id, a missing connection or any error returns an empty
        /// list, and a list filled partly before an error is discarded.
        /// </summary>
        public List<ObjectEntry> GetObjectsByCompany(string companyId)
        {
            List<ObjectEntry> objectList = new List<ObjectEntry>();

            if (string.IsNullOrEmpty(companyId))
                return new List<ObjectEntry>();

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return new List<ObjectEntry>();

                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        // get root level hierarchies
                        command.CommandText = "SELECT ID FROM TBHIERARCHY WHERE COMPANYID=@COMPANYID AND PARENTID IS NULL ";
                        AddDbCommandParameter(command, "@COMPANYID", companyId);
                        List<string> rootHierarchies = new List<string>();
                        // The root ids are read into a list first because this reader must be
                        // closed before the same command runs the per-level queries.
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                rootHierarchies.Add(reader.GetString(0));
                            }

                        }
                        // More than one root is logged as an error but not rejected; the loop
                        // below still walks every root, so objects under all of them are returned.
                        if (rootHierarchies.Count > 1)
                            _log.ErrorFormat("GetObjectByCompany:: there are {0} root hierarchies for company {1}. A company should only have 1 root hierarchy", rootHierarchies.Count,companyId);
                        // traverse the tree of hierarchies and get all the objects that belong in each
                        foreach (string hierarcyId in rootHierarchies)
                            TraverseHierarchyObjects(command, hierarcyId, objectList);
                        _log.InfoFormat("GetObjectByCompany returned {0} objects for company {1}", objectList.Count,companyId);
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("GetObjectByCompany:: Get objects for company '{0}' failed, exception: {1}", companyId, err.Message);
                    return new List<ObjectEntry>();
                }
            }
            return objectList;
        }

        /// <summary>
        /// Returns the objects on the given level and on every level below it. It uses the same
        /// walk as GetObjectsByCompany but starts from any level instead of the roots. The level is
        /// not checked to exist; an unknown id simply yields an empty list.
        /// </summary>
        public List<ObjectEntry> GetObjectsByHierarchy(string hierarchyId)
        {
            List<ObjectEntry> objectList = new List<ObjectEntry>();

            if (string.IsNullOrEmpty(hierarchyId))
            {
                _log.Fatal("GetObjectByHierarchy:: hierarcyId is null!");
                return new List<ObjectEntry>();
            }

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return new List<ObjectEntry>();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        // traverse the tree of hierarchies and get all the objects that belong in each
                       TraverseHierarchyObjects(command,hierarchyId, objectList);
                       _log.InfoFormat("GetObjectByHierarchy returned {0} objects for Hierarchy {1}", objectList.Count, hierarchyId);
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("GetObjectByHierarchy:: Get objects for hierarchy'{0}' failed, exception: {1}", hierarchyId, err.Message);
                    return new List<ObjectEntry>();
                }
            }
            return objectList;
        }

        /// <summary>
        /// Depth-first walk: it appends the level's own objects, then recurses into each child
        /// level. For a root R holding r1, its child A holding a1 and A's child B holding b1, the
        /// list order is r1, a1, b1. Entries carry only Id and ObjectType. It reuses the caller's
        /// command, replacing text and parameters at each step, and ends only if the PARENTID links
        /// form a tree.
        /// </summary>
        protected void TraverseHierarchyObjects(DbCommand command, string hierarcyId, List<ObjectEntry> objectList)
        {
            // fetch all object by using the hierarchy id
            command.CommandText = "SELECT ID, OBJECTTYPE FROM TBOBJECTS WHERE HIERARCHYID=@HIERARCHYID ";
            // Clearing is required because the command arrives still carrying parameters from the
            // caller or from the previous level.
            command.Parameters.Clear();
            AddDbCommandParameter(command, "@HIERARCHYID", hierarcyId);
            using (DbDataReader objectReader = command.ExecuteReader())
            {
                while (objectReader.Read())
                {
                    ObjectEntry objectEntry = new ObjectEntry();
                    objectEntry.Id = objectReader.GetString(0);
                    objectEntry.ObjectType = (ObjectType)objectReader.GetInt32(1);
                    objectList.Add(objectEntry);
                }
            }
            // get child hierarchies
            command.CommandText = "SELECT ID FROM TBHIERARCHY WHERE PARENTID=@PARENTID ";
            command.Parameters.Clear();
            AddDbCommandParameter(command, "@PARENTID", hierarcyId);
            // Child ids are buffered before recursing, because the recursive call needs the
            // command while this reader would otherwise still be open on it.
            List<string> childHierarchies = new List<string>();
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    childHierarchies.Add(reader.GetString(0));
                }

            }
            // traverse child hierarchies
            foreach (string childHId in childHierarchies)
                TraverseHierarchyObjects(command, childHId, objectList);
        }

        /// <summary>
        /// Inserts the role and one TBROLEPERMISSION row for each entry in Permissions, each row
        /// with its own GUID, all inside one transaction; a failure in any permission insert also
        /// undoes the role. A null Permissions list makes the foreach throw, which takes the same
        /// rollback path and returns an empty string.
        /// </summary>
        public string CreateRole(Role role)
        {
            if (role == null)
                return string.Empty;

            if (string.IsNullOrEmpty(role.Name))
                return string.Empty;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return string.Empty;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO TBROLES (ID,  NAME) VALUES (@ID, @NAME)";
                        command.Transaction = tran;
                        role.Id = System.Guid.NewGuid().ToString();
                        AddDbCommandParameter(command, "@ID", role.Id);
                        AddDbCommandParameter(command, "@NAME", role.Name);
                        command.ExecuteNonQuery();
                        // The @ID and @NAME parameters of the role insert are still on the command
                        // here; each loop pass clears them before adding its own four.
                        command.CommandText = "INSERT INTO TBROLEPERMISSION (ID, ROLEID, PRODUCTID, ALLOWPERMISSION) VALUES (@ID, @ROLEID, @PRODUCTID, @ALLOWPERMISSION)";
                        foreach (RolePermissions permission in role.Permissions)
                        {
                            command.Parameters.Clear();
                            AddDbCommandParameter(command, "@ID", System.Guid.NewGuid().ToString());
                            AddDbCommandParameter(command, "@ROLEID", role.Id);
                            AddDbCommandParameter(command, "@PRODUCTID", permission.ProductId);
                            // AllowedPermissions is the product's allow mask; GetRole reads it
                            // back with GetInt64, so it is handled as a 64-bit integer.
                            AddDbCommandParameter(command, "@ALLOWPERMISSION", permission.AllowedPermissions);
                            command.ExecuteNonQuery();
                            _log.InfoFormat("Added role permission for product {0} to role {1}", permission.ProductId, role.Id);
                        }
                        _log.InfoFormat("Successfully added role '{0}'", role.Name);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Add role '{0}' failed, exception: {1}", role.Name, err.Message);
                    tran.Rollback();
                    return String.Empty;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return role.Id;
        }

        /// <summary>
        /// Renames the role. Only when Permissions has at least one entry does it replace the
        /// role's whole set of product permissions, deleting every row for the role and inserting
        /// the given ones. A null or empty list leaves the stored permissions unchanged, so this
        /// method cannot clear them all.
        /// </summary>
        public bool UpdateRole(Role role)
        {
            if (role == null)
                return false;

            if (string.IsNullOrEmpty(role.Id))
                return false;

            if (string.IsNullOrEmpty(role.Name))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "UPDATE TBROLES SET NAME = @NAME WHERE ID = @ID";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@NAME", role.Name);
                        AddDbCommandParameter(command, "@ID", role.Id);
                        command.ExecuteNonQuery();

                        if (role.Permissions != null && role.Permissions.Count > 0)
                        {
                            // Because the delete and the inserts share the transaction, a failure
                            // in any insert brings the old permission set back on rollback.
                            command.CommandText = "DELETE FROM TBROLEPERMISSION WHERE ROLEID = @ROLEID ";
                            command.Parameters.Clear();
                            AddDbCommandParameter(command, "@ROLEID", role.Id);
                            command.ExecuteNonQuery();

                            command.CommandText = "INSERT INTO TBROLEPERMISSION (ID, ROLEID, PRODUCTID, ALLOWPERMISSION) VALUES (@ID, @ROLEID, @PRODUCTID, @ALLOWPERMISSION)";
                            foreach (RolePermissions permission in role.Permissions)
                            {
                                command.Parameters.Clear();
                                AddDbCommandParameter(command, "@ID", System.Guid.NewGuid().ToString());
                                AddDbCommandParameter(command, "@ROLEID", role.Id);
                                AddDbCommandParameter(command, "@PRODUCTID", permission.ProductId);
                                AddDbCommandParameter(command, "@ALLOWPERMISSION", permission.AllowedPermissions);
                                command.ExecuteNonQuery();
                                _log.InfoFormat("Updated role permission for product {0} to role {1}", permission.ProductId, role.Id);
                            }
                        }
                        _log.InfoFormat("Successfully updated role with ID '{0}'", role.Id);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Update role '{0}' failed, exception: {1}", role.Id, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        public bool DeleteRole(string roleId)
        {
            if (string.IsNullOrEmpty(roleId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM TBROLEPERMISSION WHERE ROLEID = @ROLEID";

                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@ROLEID", roleId);
                        // The affected row count is kept only for the log line below.
                        int rows = command.ExecuteNonQuery();
                        _log.InfoFormat("deleted {0} role permissions", rows);
                        command.CommandText = "DELETE FROM TBROLES WHERE ID = @ROLEID";
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully deleted role '{0}'", roleId);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Delete role '{0}' failed, exception: {1}", roleId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the role with an empty Permissions list, then adds one RolePermissions for each
        /// TBROLEPERMISSION row. A role without permission rows therefore comes back with an empty,
        /// non-null list. The second query runs only when the role row was found.
        /// </summary>
        public Role GetRole(string roleId)
        {
            Role role = null;

            if (string.IsNullOrEmpty(roleId))
                return null;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return null;

                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "SELECT NAME FROM TBROLES WHERE ID = @ID ";
                        AddDbCommandParameter(command, "@ID", roleId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                role = new Role();
                                role.Id = roleId;
                                role.Name = reader.GetString(0);
                                role.Permissions = new List<RolePermissions>();
                            }
                            else
                                _log.WarnFormat("Could not fetch role '{0}'", roleId);
                        }
                        // fetch permissions
                        if (role != null)
                        {
                            command.CommandText = "SELECT PRODUCTID, ALLOWPERMISSION FROM TBROLEPERMISSION WHERE ROLEID = @ROLEID ";
                            command.Parameters.Clear();
                            AddDbCommandParameter(command, "@ROLEID", roleId);
                            using (DbDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    RolePermissions permission = new RolePermissions();
                                    permission.ProductId = reader.GetString(0);
                                    // The allow mask is read as a 64-bit value, matching how the
                                    // permission methods combine masks bit by bit.
                                    permission.AllowedPermissions = reader.GetInt64(1);
                                    role.Permissions.Add(permission);
                                }
                            }
                        }

                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Get role '{0}' failed, exception: {1}", roleId, err.Message);
                    return null;
                }
            }
            return role;
        }

        /// <summary>
        /// Gathers every object the role reaches: all objects under each level assigned to the
        /// role, including descendant levels, and every object assigned to it directly. A
        /// dictionary keyed by object id removes duplicates, so an object on an assigned level that
        /// is also assigned directly appears once. The order of the returned list follows the
        /// dictionary's enumeration, which is not specified.
        /// </summary>
        public List<ObjectEntry> GetRoleObjects(string roleId)
        {
            if (string.IsNullOrEmpty(roleId))
            {
                _log.Error("GetRoleObejcts:: roleId is null");
                return new List<ObjectEntry>();
            }


            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return new List<ObjectEntry>();

                try
                {
                    // <objectId,objectentry> to ensure a unique list of objects
                    Dictionary<string, ObjectEntry> objectList = new Dictionary<string, ObjectEntry>();

                    using (DbCommand command = conn.CreateCommand())
                    {

                        // Each TBROLESLIST row written by the two Assign methods holds either a
                        // HIERARCHYID or an OBJECTID, so each of the two queries filters on its
                        // own column being non-null.
                        command.CommandText = "SELECT HIERARCHYID FROM TBROLESLIST WHERE ROLEID=@ROLEID AND HIERARCHYID IS NOT NULL ";
                        AddDbCommandParameter(command, "@ROLEID", roleId);
                        // retreive the roles's assigned hierarchies
                        List<string> roleHierarchies = new List<string>();
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                roleHierarchies.Add(reader.GetString(0));
                            }

                        }
                        // for each hierarchy traverse it's objects
                        foreach (string hId in roleHierarchies)
                        {
                            // Each level gets its own list so that the walk's entries can then be
                            // merged into the dictionary by id.
                            List<ObjectEntry> hierarchyObjects = new List<ObjectEntry>();
                            TraverseHierarchyObjects(command,hId,hierarchyObjects);
                            foreach (ObjectEntry obj in hierarchyObjects)
                            {
                                objectList[obj.Id] = obj;
                            }
                        }
                        // retrieve the objects assigned for the role
                        command.CommandText = "SELECT TBOBJECTS.ID, TBOBJECTS.HIERARCHYID, TBOBJECTS.OBJECTTYPE FROM TBOBJECTS INNER JOIN TBROLESLIST ON TBOBJECTS.ID=TBROLESLIST.OBJECTID WHERE TBROLESLIST.ROLEID=@ROLEID AND TBROLESLIST.OBJECTID IS NOT NULL ";
                        command.Parameters.Clear();
                        AddDbCommandParameter(command, "@ROLEID", roleId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ObjectEntry singleObject = new ObjectEntry();
                                singleObject.Id = reader.GetString(0);
                                singleObject.HierarchyId = reader.GetString(1);
                                singleObject.ObjectType = (ObjectType)reader.GetInt32(2);
                                // Direct assignments are read after the level walk and overwrite
                                // entries with the same id. The direct rows carry HierarchyId and
                                // the walk's entries do not, so an object reached both ways ends
                                // up with its level filled in.
                                objectList[singleObject.Id] = singleObject;
                            }
                        }



                    }
                    // The dictionary values are copied into a new list here; any failure earlier
                    // in the try returns an empty list instead.
                    return new List<ObjectEntry>(objectList.Values);
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Get role '{0}' failed, exception: {1}", roleId, err.Message);
                    return new List<ObjectEntry>();
                }
            }
        }

        /// <summary>
        /// Adds a TBROLESLIST row that links the role to a level unless one already exists, and
        /// returns true in both cases. Neither id is checked against its own table here; the check
        /// and the insert run inside the same transaction.
        /// </summary>
        public bool AssignRoleToHierarchy(string roleId, string hierarchyId)
        {
            if (string.IsNullOrEmpty(roleId))
                return false;

            if (string.IsNullOrEmpty(hierarchyId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        // SELECT * is used only to test whether a matching row exists; no column
                        // is read.
                        command.CommandText = "SELECT * FROM TBROLESLIST WHERE ROLEID = @ROLEID AND HIERARCHYID = @HIERARCHYID ";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@HIERARCHYID", hierarchyId);
                        AddDbCommandParameter(command, "@ROLEID", roleId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            if (!reader.Read())
                            {
                                // The SELECT reader is closed before the same command runs the
                                // insert.
                                reader.Close();
                                command.CommandText = "INSERT INTO TBROLESLIST (ID, ROLEID, HIERARCHYID) VALUES (@ID, @ROLEID, @HIERARCHYID )";
                                // Only @ID is added: @HIERARCHYID and @ROLEID from the SELECT stay
                                // on the command and bind to the INSERT's parameters of the same
                                // names.
                                AddDbCommandParameter(command, "@ID", System.Guid.NewGuid().ToString());
                                command.ExecuteNonQuery();
                                _log.InfoFormat("AssignRoleToHierarchy::Successfully assigned role '{0}' to hierarchy '{1}'", roleId, hierarchyId);
                            }
                            else
                                _log.Info("AssignRoleToHierarchy::Role is already assigned");
                        }
                        // Commit runs on both paths, so an existing assignment ends the call as a
                        // successful no-op.
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("AssignRoleToHierarchy::Assign role '{0}' to hierarchy '{1}' failed with {2}", roleId, hierarchyId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Same check-then-insert as AssignRoleToHierarchy, with OBJECTID in place of HIERARCHYID.
        /// Through the direct-role queries of GetEffectivePermissions, the role's allow masks then
        /// apply to this one object.
        /// </summary>
        public bool AssignRoleToObject(string roleId, string objectId)
        {
            if (string.IsNullOrEmpty(roleId))
                return false;

            if (string.IsNullOrEmpty(objectId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "SELECT * FROM TBROLESLIST WHERE ROLEID = @ROLEID AND OBJECTID = @OBJECTID ";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@OBJECTID", objectId);
                        AddDbCommandParameter(command, "@ROLEID", roleId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            if (!reader.Read())
                            {
                                // Closed before the same command runs the insert, as in
                                // AssignRoleToHierarchy; the SELECT's parameters again stay on the
                                // command and bind to the INSERT.
                                reader.Close();
                                command.CommandText = "INSERT INTO TBROLESLIST (ID, ROLEID, OBJECTID) VALUES (@ID, @ROLEID, @OBJECTID )";
                                AddDbCommandParameter(command, "@ID", System.Guid.NewGuid().ToString());
                                command.ExecuteNonQuery();
                                _log.InfoFormat("AssignRoleToObject::Successfully assigned role '{0}' to object '{1}'", roleId, objectId);
                            }
                            else
                                _log.Info("AssignRoleToObject::Role is already assigned");
                        }
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("AssignRoleToObject:: Assign role '{0}' to object '{1}' failed with {2}", roleId, objectId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the link between a role and a level and returns true even when no such link
        /// existed. Permission queries compute inheritance afresh on every call, so the level and
        /// the levels below it stop receiving the role's bits from then on.
        /// </summary>
        public bool UnassignRoleFromHierarchy(string roleId, string hierarchyId)
        {
            if (string.IsNullOrEmpty(roleId))
                return false;

            if (string.IsNullOrEmpty(hierarchyId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM TBROLESLIST WHERE ROLEID = @ROLEID AND HIERARCHYID = @HIERARCHYID";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@ROLEID", roleId);
                        AddDbCommandParameter(command, "@HIERARCHYID", hierarchyId);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully unassigned role '{0}' for hierarchy '{1}'", roleId, hierarchyId);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Unassign role '{0}' for hierarchy '{1}' failed, exception: {2}", roleId, hierarchyId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Works like UnassignRoleFromHierarchy, but for a direct link between a role and an
        /// object.
        /// </summary>
        public bool UnassignRoleFromObject(string roleId, string objectId)
        {
            if (string.IsNullOrEmpty(roleId))
                return false;

            if (string.IsNullOrEmpty(objectId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM TBROLESLIST WHERE ROLEID = @ROLEID AND OBJECTID = @OBJECTID";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@ROLEID", roleId);
                        AddDbCommandParameter(command, "@OBJECTID", objectId);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Successfully unassigned role '{0}' for object '{1}'", roleId, objectId);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Unassigned role '{0}' for object '{1}' failed, exception: {2}", roleId, objectId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Sets one object's allow and deny masks for one product. It deletes any existing rows for
        /// the object/product pair and inserts one new row, so repeated calls leave a single row
        /// holding the latest masks.
        /// </summary>
        public bool AssignObjectPermissions(ObjectPermissions objectpermissions)
        {
            if (objectpermissions == null)
                return false;

            if (string.IsNullOrEmpty(objectpermissions.ObjectId))
                return false;

            if (string.IsNullOrEmpty(objectpermissions.ProductId))
                return false;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return false;

                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        // delete any object permission record for this objectid/productid combination
                        command.CommandText = "DELETE FROM TBOBJECTPERMISSION WHERE PRODUCTID = @PRODUCTID AND OBJECTID = @OBJECTID ";
                        command.Transaction = tran;
                        AddDbCommandParameter(command, "@OBJECTID", objectpermissions.ObjectId);
                        AddDbCommandParameter(command, "@PRODUCTID", objectpermissions.ProductId);
                        // The delete runs first in the same transaction, so if the insert fails
                        // the earlier masks come back on rollback.
                        command.ExecuteNonQuery();

                        command.CommandText = "INSERT INTO TBOBJECTPERMISSION (ID, PRODUCTID, OBJECTID, ALLOWPERMISSION, DENYPERMISSION) VALUES (@ID, @PRODUCTID, @OBJECTID, @ALLOWPERMISSION, @DENYPERMISSION )";
                        // The two parameters from the delete stay on the command; only @ID and the
                        // two masks are added for the insert.
                        AddDbCommandParameter(command, "@ID", System.Guid.NewGuid().ToString());
                        AddDbCommandParameter(command, "@ALLOWPERMISSION", objectpermissions.AllowedPermissions);
                        AddDbCommandParameter(command, "@DENYPERMISSION", objectpermissions.DeniedPermissions);
                        command.ExecuteNonQuery();
                        _log.InfoFormat("Assigned object permissions to object '{0}' for product '{1}'", objectpermissions.ObjectId, objectpermissions.ProductId);
                        tran.Commit();
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Assign object permission to object '{0}' for product '{1}' failed with {2}", objectpermissions.ObjectId, objectpermissions.ProductId, err.Message);
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Computes the object's mask for a product without group membership. It ORs the roles on
        /// the object's level and every ancestor, the object's own allow mask and the allow masks
        /// of roles assigned directly to the object, then clears the object's own deny bits. For
        /// example, level roles 0011, own allow 0100 and direct roles 1000 give 1111; with deny
        /// 0101 the result is 1010. An empty id, an unknown object or any failure gives 0.
        /// </summary>
        private long GetEffectivePermissions(string productId, string objectId)
        {
            if (string.IsNullOrEmpty(productId))
                return 0;

            if (string.IsNullOrEmpty(objectId))
                return 0;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return 0;

                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        string hierarchyId = string.Empty;
                        long objectAllowedPermissions = 0;
                        long objectDeniedPermissions = 0;
                        // get the object's hierarchy, make sure the object exits
                        command.CommandText = "SELECT HIERARCHYID FROM TBOBJECTS WHERE ID = @OBJECTID ";
                        AddDbCommandParameter(command, "@OBJECTID", objectId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            // An unknown object ends here with 0, unlike the public overload,
                            // which carries on and still counts group permissions.
                            if (reader.Read())
                                hierarchyId = reader.GetString(0);
                            else
                                return 0;
                        }
                        // get the object's allowed and denied permissions
                        command.CommandText = "SELECT ALLOWPERMISSION, DENYPERMISSION FROM TBOBJECTPERMISSION WHERE OBJECTID = @OBJECTID AND PRODUCTID = @PRODUCTID ";
                        command.Parameters.Clear();
                        AddDbCommandParameter(command, "@OBJECTID", objectId);
                        AddDbCommandParameter(command, "@PRODUCTID", productId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            // When the pair has no TBOBJECTPERMISSION row, both masks stay 0, so
                            // nothing is added and nothing is denied.
                            if (reader.Read())
                            {
                                objectAllowedPermissions = reader.GetInt64(0);
                                objectDeniedPermissions = reader.GetInt64(1);
                            }
                        }

                        // get the permissions inherited from the hierarchy and up
                        long hierarchyPermissions = 0;

                        // The walk overwrites the command's text and parameters, which is why the
                        // role query below clears them and adds its own again.
                        TraverseHierarchyPermissions(command, productId, hierarchyId, ref hierarchyPermissions);

                        // fetch the permissions from the roles
                        command.CommandText = "SELECT TBROLEPERMISSION.ALLOWPERMISSION FROM TBROLEPERMISSION INNER JOIN TBROLESLIST ON TBROLEPERMISSION.ROLEID=TBROLESLIST.ROLEID WHERE TBROLESLIST.OBJECTID=@OBJECTID AND TBROLEPERMISSION.PRODUCTID=@PRODUCTID";
                        command.Parameters.Clear();
                        AddDbCommandParameter(command, "@OBJECTID", objectId);
                        AddDbCommandParameter(command, "@PRODUCTID", productId);
                        long rolePermissions = 0;
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Several directly assigned roles combine by OR; for example 0001
                                // and 0100 give 0101.
                                rolePermissions |= reader.GetInt64(0);
                            }
                        }
                        long effectivePermissions = hierarchyPermissions | objectAllowedPermissions;

                        effectivePermissions = effectivePermissions | rolePermissions;
                        // remove any denied permissions
                        // here we remove denied permissions even if they were inherited or given by roles
                        long deniedpermissions = effectivePermissions & objectDeniedPermissions;
                        // XOR with bits already known to be set clears exactly those bits, the
                        // same as effective & ~denied. With effective 1111 and deny 0101, the AND
                        // gives 0101 and the XOR gives 1010. Deny bits the mask never had change
                        // nothing.
                        effectivePermissions = effectivePermissions ^ deniedpermissions;

                        _log.InfoFormat("Effective permissions for object '{0}' for product '{1}'", objectId, productId);
                        return effectivePermissions;
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Effective permissions for object '{0}' for product '{1}' failed with {2}", objectId, productId, err.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the ids of all objects of one type, using its own connection separate from any
        /// the caller holds open. On an error it returns the ids read before the failure.
        /// </summary>
        private List<string> GetObjectsByType(ObjectType objectType)
        {
            List<string> groups = new List<string>();

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return groups;

                try
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.Parameters.Clear();
                        command.CommandText = "SELECT ID, OBJECTTYPE FROM TBOBJECTS where OBJECTTYPE=@OBJECTTYPE";
                        AddDbCommandParameter(command, "@OBJECTTYPE", objectType);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                groups.Add(reader.GetString(0));   
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("GetObjectsByType:: Get objects type '{0}' failed, exception: {1}", objectType, err.Message);
                    return groups;
                }
            }
            return groups;
        }

        /// <summary>
        /// Retrieves the permissions of the object WITHOUT taking into account the groups it is member of
        /// </summary>
        /// <param name="productId">product Id </param>
        /// <param name="objectId">object Id</param>
        public long GetNativePermissions(string productId, string objectId)
        {
            // Unlike the three-argument overload, an object that is not in TBOBJECTS yields 0
            // here.
            return GetEffectivePermissions(productId, objectId);
        }

        /// <summary>
        /// Extends the native computation with group membership. Each id in memberOfIds that is a
        /// Group-type object adds its own allow mask, the roles on its level and that level's
        /// ancestors, and the roles assigned to it directly. Only the object's own deny mask is
        /// applied, after all of these are ORed, so a group's deny bits have no effect. An object
        /// missing from TBOBJECTS does not end the call: its own part stays 0 and group permissions
        /// still count.
        /// </summary>
        public long GetEffectivePermissions(string productId, string objectId, List<string> memberOfIds)
        {
            if (string.IsNullOrEmpty(productId))
                return 0;

            if (string.IsNullOrEmpty(objectId))
                return 0;

            using (DbConnection conn = getConnection())
            {
                if (conn == null)
                    return 0;

                // The count logged here is the size of the list as passed in, before it is
                // filtered down to groups.
                _log.InfoFormat("GetEffectivePermissions for object '{0}' for product '{1}' member of {2} groups...", objectId, productId, memberOfIds == null? 0 : memberOfIds.Count);
                try
                {
                    long objectAllowedPermissions = 0;
                    long objectDeniedPermissions = 0;
                    long hierarchyPermissions = 0;
                    long effectivePermissions = 0;

                    using (DbCommand command = conn.CreateCommand())
                    {
                        string hierarchyId = string.Empty;

                        // get the object's hierarchy, make sure the object exits
                        command.CommandText = "SELECT HIERARCHYID FROM TBOBJECTS WHERE ID = @OBJECTID ";
                        AddDbCommandParameter(command, "@OBJECTID", objectId);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                                hierarchyId = reader.GetString(0);
                        }
                        // An empty hierarchyId means no object row was read, so the object's own
                        // masks, level inheritance and direct roles are all skipped and stay 0.
                        if (!string.IsNullOrEmpty(hierarchyId))
                        {
                            // get the object's allowed and denied permissions
                            command.CommandText = "SELECT ALLOWPERMISSION, DENYPERMISSION FROM TBOBJECTPERMISSION WHERE OBJECTID = @OBJECTID AND PRODUCTID = @PRODUCTID ";
                            command.Parameters.Clear();
                            AddDbCommandParameter(command, "@OBJECTID", objectId);
                            AddDbCommandParameter(command, "@PRODUCTID", productId);
                            using (DbDataReader reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    objectAllowedPermissions = reader.GetInt64(0);
                                    objectDeniedPermissions = reader.GetInt64(1);
                                }
                            }

                            // get the permissions inherited from the hierarchy and up
                            TraverseHierarchyPermissions(command, productId, hierarchyId, ref hierarchyPermissions);

                            // fetch the permissions from the roles
                            command.CommandText = "SELECT TBROLEPERMISSION.ALLOWPERMISSION FROM TBROLEPERMISSION INNER JOIN TBROLESLIST ON TBROLEPERMISSION.ROLEID=TBROLESLIST.ROLEID WHERE TBROLESLIST.OBJECTID=@OBJECTID AND TBROLEPERMISSION.PRODUCTID=@PRODUCTID";
                            command.Parameters.Clear();
                            AddDbCommandParameter(command, "@OBJECTID", objectId);
                            AddDbCommandParameter(command, "@PRODUCTID", productId);
                            long rolePermissions = 0;
                            using (DbDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    rolePermissions |= reader.GetInt64(0);
                                }
                            }
                            // Same combination as the private overload; the deny step waits until
                            // the group bits are in.
                            effectivePermissions = hierarchyPermissions | objectAllowedPermissions; // start with hierarchy, then add object's
                            effectivePermissions = effectivePermissions | rolePermissions; // includes objects allowed permissions
                        }
                        long groupPermissions = 0;

                        // Ids that are not Group objects are dropped first; for example [g1, x,
                        // g2], where g1 and g2 are of type Group, becomes [g1, g2]. Each id is
                        // tested with List.Contains against the full list of group ids.
                        if (memberOfIds != null && memberOfIds.Count > 0)
                        {
                            // I want to get the objects of type group only and use them.
                            List<string> groups = GetObjectsByType(ObjectType.Group);
                            // keep only those object ids that I can use
                            memberOfIds = memberOfIds.Where<string>(m => groups.Contains(m)).ToList<string>();
                            // now memberOfIds has a list of groups only that the user is member of

                            int offset = 0;
                            // If no groups are left after filtering, groupPermissions stays 0 and
                            // only the object's own sources count.
                            if (memberOfIds.Count > 0)
                            {
                                do
                                {
                                    // Ids go to the database at most 50 at a time. With 120 groups
                                    // the passes take items 0–49, 50–99 and 100–119, offset
                                    // becomes 50, 100 and then 120, and the loop stops once offset
                                    // reaches the count. Count() on the lazy Skip/Take sequence
                                    // advances offset by exactly the size of the batch that gets
                                    // bound.
                                    IEnumerable<string> memberOfGroup = memberOfIds.Skip(offset).Take(50);
                                    offset += memberOfGroup.Count();
                                    // fetch the group permissions
                                    string memberOfIdsParameter = string.Join(",", memberOfGroup.Select((p, index) => "@MEMBEROF" + index).ToArray<string>());
                                    // The placeholder list is built from positions, so a batch of
                                    // three gives "@MEMBEROF0,@MEMBEROF1,@MEMBEROF2".
                                    // AddMemberOfParameters numbers its parameters from 0 in the
                                    // same order, so each placeholder binds to the matching id.
                                    // Numbering restarts at 0 for every batch because the
                                    // parameters are cleared each time.
                                    if (!string.IsNullOrEmpty(memberOfIdsParameter))
                                    {
                                        // Only the parameter names are formatted into the SQL
                                        // text; the ids themselves are sent as parameter values.
                                        command.CommandText = string.Format("SELECT ALLOWPERMISSION, DENYPERMISSION FROM {0} WHERE OBJECTID in ({1}) AND PRODUCTID = @PRODUCTID ", OBJECTPERMISSIONTABLE, memberOfIdsParameter);
                                        command.Parameters.Clear();
                                        AddMemberOfParameters(command, memberOfGroup);

                                        AddDbCommandParameter(command, "@PRODUCTID", productId);
                                        using (DbDataReader reader = command.ExecuteReader())
                                        {
                                            // Every group's allow bits in the batch are added.
                                            while (reader.Read())
                                            {
                                                groupPermissions |= reader.GetInt64(0);
                                                // no denied... that will be resolved in the roll up
                                            }
                                        }

                                        // get the groups hierarchy
                                        List<string> groupHierarchyIds = new List<string>();

                                        // get the group's hierarchy, make sure the object exits
                                        command.CommandText = command.CommandText = "SELECT HIERARCHYID FROM TBOBJECTS WHERE ID in (" + memberOfIdsParameter + ") ";
                                        command.Parameters.Clear();
                                        AddMemberOfParameters(command, memberOfGroup);

                                        // The IN query returns one HIERARCHYID for each group row,
                                        // so several groups on the same level repeat that id and
                                        // the level is walked once per group, which leaves the OR
                                        // result the same.
                                        using (DbDataReader reader = command.ExecuteReader())
                                        {
                                            // Every group's level is walked for inherited bits.
                                            while (reader.Read())
                                                groupHierarchyIds.Add(reader.GetString(0));
                                        }
                                        // Empty level ids are skipped; each remaining level and
                                        // its ancestors add their role masks through a fresh
                                        // accumulator, which is then ORed into the group total.
                                        foreach (string groupHierarchyId in groupHierarchyIds.Where(id => !string.IsNullOrEmpty(id)))
                                        {
                                            // get the groups permissions from the hierarchy and up
                                            long groupHierarchyPermissions = 0;
                                            TraverseHierarchyPermissions(command, productId, groupHierarchyId, ref groupHierarchyPermissions);
                                            groupPermissions |= groupHierarchyPermissions;
                                        }

                                        // fetch the permissions  of the group from the roles
                                        command.CommandText = "SELECT TBROLEPERMISSION.ALLOWPERMISSION FROM TBROLEPERMISSION INNER JOIN TBROLESLIST ON TBROLEPERMISSION.ROLEID=TBROLESLIST.ROLEID WHERE TBROLESLIST.OBJECTID in (" + memberOfIdsParameter + ") AND TBROLEPERMISSION.PRODUCTID=@PRODUCTID";
                                        // Roles assigned directly to any group in the batch add
                                        // their allow masks for the product.
                                        command.Parameters.Clear();
                                        AddMemberOfParameters(command, memberOfGroup);
                                        AddDbCommandParameter(command, "@PRODUCTID", productId);

                                        using (DbDataReader reader = command.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                groupPermissions |= reader.GetInt64(0);
                                            }
                                        }
                                    }
                                }
                                while (offset < memberOfIds.Count);
                            }
                        }
                        // Group bits are added only after the object's own sources; for example
                        // object 0010 and groups 1001 give 1011 before the deny step.
                        effectivePermissions = effectivePermissions | groupPermissions;
                        // remove any denied permissions
                        // here we are removing any denied permissions even inherited and those given by roles
                        long deniedpermissions = effectivePermissions & objectDeniedPermissions;
                        // Deny is applied once, at the end, so it also removes bits that came only
                        // from groups: 1011 with object deny 1000 leaves 0011.
                        effectivePermissions = effectivePermissions ^ deniedpermissions;
                        // memberOfIds now holds the filtered list, so this count is the number of
                        // group ids actually used.
                        _log.InfoFormat("GetEffectivePermissions for object '{0}' for product '{1}' member of {2} groups...{3} permissions.", objectId, productId, memberOfIds == null ? 0 : memberOfIds.Count, effectivePermissions);
                        return effectivePermissions;
                    }
                }
                catch (Exception err)
                {
                    _log.ErrorFormat("Effective permissions for object '{0}' for product '{1}' failed with {2}", objectId, productId, err.Message);
                    return 0;
                }
            }
        }

        private void AddMemberOfParameters(DbCommand command, IEnumerable<string> memberOfGroup)
        {
            int index = 0;
            foreach (string memberOfId in memberOfGroup)
            {
                AddDbCommandParameter(command, "@MEMBEROF" + index, memberOfId);
                index++;
            }
        }

        /// <summary>
        /// ORs into HierarchyPermissions the product allow mask of every role assigned to the given
        /// level and to each of its ancestors. It reads the level's parent and recurses upward
        /// first, then adds this level's roles on the way back. For root R (roles 0001) above A
        /// (0010) above B (0100), starting at B gives 0111. An unknown level id adds nothing, and
        /// the recursion ends only if the PARENTID links contain no cycle.
        /// </summary>
        protected void TraverseHierarchyPermissions(DbCommand command, string productId, string hierarchyId, ref long HierarchyPermissions)
        {
            command.CommandText = "SELECT PARENTID FROM TBHIERARCHY WHERE ID = @HIERARCHYID ";
            command.Parameters.Clear();
            AddDbCommandParameter(command, "@HIERARCHYID", hierarchyId);
            // Empty means there is no parent: either no row was found or PARENTID is NULL.
            string parentHierarchyId = string.Empty;
            using (DbDataReader objectReader = command.ExecuteReader())
            {
                // A root level's NULL parent ends the walk.
                if (objectReader.Read() && !objectReader.IsDBNull(0))
                {
                    parentHierarchyId = objectReader.GetString(0);
                }
            }
            // The recursion happens after the reader is disposed, because the recursive call runs
            // its own queries on the same command.
            if (!string.IsNullOrEmpty(parentHierarchyId))
            {
                TraverseHierarchyPermissions(command, productId, parentHierarchyId, ref HierarchyPermissions);
            }

            // The query text and parameters are set again after the recursion, because the deeper
            // calls left their own on the command.
            command.CommandText = "SELECT TBROLESLIST.HIERARCHYID, TBROLEPERMISSION.ALLOWPERMISSION FROM TBROLESLIST INNER JOIN TBROLEPERMISSION ON TBROLESLIST.ROLEID=TBROLEPERMISSION.ROLEID WHERE TBROLESLIST.HIERARCHYID=@HIERARCHYID AND TBROLEPERMISSION.PRODUCTID=@PRODUCTID";
            command.Parameters.Clear();
            AddDbCommandParameter(command, "@HIERARCHYID", hierarchyId);
            AddDbCommandParameter(command, "@PRODUCTID", productId);
            using (DbDataReader objectReader = command.ExecuteReader())
            {
                // Every role on the level that grants the product adds its bits.
                while (objectReader.Read())
                {
                    long hierarchyPermissions = objectReader.GetInt64(1);
                    HierarchyPermissions |= hierarchyPermissions;   // add this hierarchy object to the parent hierarchy(ies) permissions
                }
            }
        }

        /// <summary>
        /// Creates the parameter through the command so it fits the provider in use, then appends
        /// it. Parameters pile up until a caller clears them, and the multi-statement methods rely
        /// on this to reuse names across statements. A null value is sent as DBNull.Value, which is
        /// how an empty ParentId becomes a stored NULL.
        /// </summary>
        protected void AddDbCommandParameter(DbCommand command, string paramatername, object value)
        {
            DbParameter sqlParam = command.CreateParameter();
            sqlParam.ParameterName = paramatername;
            if (value == null)
                sqlParam.Value = DBNull.Value;
            else
                sqlParam.Value = value;
            command.Parameters.Add(sqlParam);
        }
    }
}
