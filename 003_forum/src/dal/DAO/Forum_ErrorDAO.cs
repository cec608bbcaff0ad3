/*
 * Loads, deletes and clears rows of the forum error table through a typed dataset that this class
 * extends. It shares one OLE DB connection, opened in the constructor and closed on page unload.
 * Rows are loaded in full, with nulls replaced by type defaults. Deletions go straight to the
 * database and leave loaded rows alone, while update() writes dataset changes back with new IDs
 * filled in by adapter_RowUpdated.
 */
using System;
using System.Web;
using System.Data;
using System.Data.OleDb;

using fentedor.bin;

namespace fentedor.forum.DAL.DAO
{
	/// <summary>
	/// Summary description for Forum_ErrorDAO.
	/// </summary>
	public class Forum_ErrorDAO : Forum_ErrorDS
	{
        private OleDbConnection connection ;

		public Forum_ErrorDAO()
		{
            // Open errors are swallowed and only show up when a later command runs on this
            // connection.
            connection = new OleDbConnection(ConfigMgr.GetConnectionString());
            ConfigMgr.CloseOnPageUnload(connection);
            try
            {
                connection.Open();
            }
            catch
            {
            }
		}

        public void update()
        {
            // Failures are swallowed without being logged, so a failed save leaves no trace.
            try
            {
                //Update table
                OleDbDataAdapter da = new OleDbDataAdapter("select * from Forum_Error", connection) ;
                da.RowUpdated += new OleDbRowUpdatedEventHandler(adapter_RowUpdated);
                OleDbCommandBuilder cb = new OleDbCommandBuilder(da) ;
                da.Update(this, "Forum_Error") ;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Used to get ID after new row has been added to database.
        /// </summary>
        /// <param name="column"></param>
        /// <param name="args"></param>
        private void adapter_RowUpdated(object column, OleDbRowUpdatedEventArgs args)
        {
            // On inserts, @@IDENTITY on this connection gives the ID just generated, which is
            // copied into the in-memory row.
            OleDbCommand command = new OleDbCommand("SELECT @@IDENTITY", connection) ; 

            if (args.StatementType == StatementType.Insert)
            {
                args.Row["ID"] = Convert.ToInt32(command.ExecuteScalar().ToString()) ;
            }
        }

        /// <summary>
        /// Handles nulls from the database
        /// </summary>
        private void handleNulls()
        {
            try
            {
                // Errors here are swallowed silently, and the remaining rows keep their DBNull
                // values.
                foreach (Forum_ErrorRow row in Forum_Error.Rows)
                {
                    foreach (DataColumn col in Forum_Error.Columns)
                    {
                        if (row[col] is DBNull)
                        {
                            switch(col.DataType.ToString())
                            {
                                case "System.String":
                                    row[col] = "" ;
                                    break;
                                case "System.Int32":
                                    row[col] = 0 ;
                                    break;
                                case "System.Boolean":
                                    row[col] = false;
                                    break;
                                case "System.DateTime":
                                    row[col] = DateTime.Now;
                                    break;
                                case "System.Decimal":
                                    row[col] = 0;
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets forum errors.
        /// </summary>
        public void loadForumErrors()
        {
            // There is no filter or ordering, so every error row is loaded. Exceptions are not
            // caught here.
            string strSQL = "SELECT * from forum_error";

            Clear();

            OleDbCommand cmd = new OleDbCommand(strSQL, connection) ;
            OleDbDataAdapter da = new OleDbDataAdapter(cmd) ;
            da.Fill(this, Forum_Error.TableName) ;
            handleNulls();
        }

        /// <summary>
        /// Deletes an error.
        /// </summary>
        /// <param name="error_ID"></param>
        public void deleteError(int error_ID)
        {
            try
            {
                // Works directly on the database. A matching row already loaded in this dataset
                // stays there until the next load.
                string strSQL = "Delete from forum_error where ID = ?" ;
                OleDbCommand cmd = new OleDbCommand(strSQL, connection) ;
                cmd.Parameters.Add("@error_ID", error_ID);
                cmd.ExecuteNonQuery() ;
            }
            catch(Exception exp)
            {
				MGLogger.logError(exp);
            }
        }
        public void clearLog()
        {
            try
            {
                // Removes every error row. An exception is logged and then rethrown, so, unlike
                // with deleteError, the caller sees the failure.
                string strSQL = "Delete from forum_error";
                OleDbCommand cmd = new OleDbCommand(strSQL, connection) ;
                cmd.ExecuteNonQuery() ;
            }
            catch(Exception exp)
            {
				MGLogger.logError(exp);
				throw;
            }
        }
	}
}
