/*
 * Reads and deletes forum threads through OLE DB and prepares the loaded rows for display. The
 * class is itself the DataSet it fills. Each load method clears it and fills the Forum_Thread
 * table over the shared connection. It then replaces DBNull values through handleNulls and builds
 * per-row HTML strings with setThreadIcon and setLastPostString. The delete methods run
 * parameterised DELETE statements, then call Forum_CategoryDAO and Forum_WatchDAO to adjust
 * category counts and drop watches on the thread.
 */
namespace fentedor.forum.DAL.DAO
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using fentedor.bin;

	public class Forum_ThreadDAO : Forum_ThreadDS
	{
		/// <summary>
		/// One connection per instance, opened in the constructor and shared by every method; it is
		/// handed to ConfigMgr.CloseOnPageUnload and no method here closes it.
		/// </summary>
		private OleDbConnection connection;


		public Forum_ThreadDAO()
		{
			connection = new OleDbConnection(ConfigMgr.GetConnectionString());
			ConfigMgr.CloseOnPageUnload(connection);
			try
			{
				// A failed Open is swallowed, so the problem only shows when a later command runs
				// and its exception is logged or thrown.
				connection.Open();
			}
			catch{}
		}


		/// <summary>Update method.</summary>
		/// <remarks>Use this method if any changes have been made to the DataSet in
		/// order to sync with database.</remarks>
		public void update()
		{
			try
			{	
				// The SELECT * text only gives OleDbCommandBuilder the table schema to generate
				// INSERT, UPDATE and DELETE commands; updates and deletes need a primary key among
				// those columns.
				OleDbDataAdapter adapter = new OleDbDataAdapter("select * from Forum_Thread", connection );

				// Attached before Update so that each inserted row gets its database ID copied
				// back through SELECT @@IDENTITY as soon as that row is sent.
				adapter.RowUpdated += new OleDbRowUpdatedEventHandler( adapter_RowUpdated );
				// The builder registers itself on the adapter, so the object need not be kept.
				new OleDbCommandBuilder(adapter);
				// Only rows whose state is Added, Modified or Deleted are sent; unchanged rows
				// cause no statements.
				adapter.Update(this,Forum_Thread.TableName);
			}
			catch (Exception e)
			{
				MGLogger.logError(e);
			}
		}
		/// <summary>Adapter RowUpdated event handler implementation.</summary>
		/// <remarks>Used to set the new row's ID after an insert operation.</remarks>
		private void adapter_RowUpdated( 
			object column, OleDbRowUpdatedEventArgs args )
		{
			// create new command object with "select @@identity" statement
			OleDbCommand cmd = new OleDbCommand("SELECT @@IDENTITY", connection );

			// if it's an insert command, create primary key value as obtained
			// from "select @@identity" & update new row added to table from Add() function.
			if( args.StatementType == StatementType.Insert )
				args.Row["ID"] =
					Convert.ToInt32(cmd.ExecuteScalar().ToString());
		}

		/// <summary>Set DBNull values to default values.</summary>
		private void handleNulls()
		{
			try
			{
				// Walks every cell; for example a NULL last_forum_post_id_fk becomes 0, which
				// setLastPostString then shows as "-". Columns of a type not listed below keep
				// their DBNull.
				foreach(Forum_ThreadRow row in Forum_Thread.Rows)
					foreach(DataColumn c in Forum_Thread.Columns)
						if(row[c] is DBNull)
							switch(c.DataType.ToString())
						{
							case "System.String":
								row[c]	= "";
								break;

							case "System.Int32":
								row[c]	= 0;
								break;

							case "System.Boolean":
								row[c]	= false;
								break;
							
							case "System.DateTime":
								// A missing date becomes the time of loading, so it differs
								// between two loads of the same row.
								row[c]	= DateTime.Now;
								break;

							case "System.Decimal":
								row[c]	= 0;
								break;
						}
			}
			catch (Exception e)
			{
				MGLogger.logError(e);
			}
		}

		/// <summary>Removes the Forum Thread</summary>
		public void deleteThread(int category_id, int thread_id, bool recursive)
		{
			try
			{				
				// Open is tried again in case the constructor's attempt failed; if the connection
				// is already open the call throws and the empty catch ignores it.
				connection.Open();
			}
			catch{}

			try
			{
				//Remove forum_thread record from DB
				string command_text = "Delete from forum_thread where ID = ?";
				OleDbCommand myCommand = new OleDbCommand(command_text,connection);
				myCommand.Parameters.Add("@thread_id", thread_id);
				// OLE DB binds ? placeholders by position, not name, so this one parameter also
				// feeds the post DELETE below once only the command text is swapped.
				myCommand.ExecuteNonQuery();

				// count stays 0 when posts are kept, so the category update then subtracts one
				// thread and no posts.
				int count = 0;
				if(recursive)
				{
					//Remove associated forum_post records from DB
					command_text = "Delete from forum_post where forum_thread_id_fk = ?";
					myCommand.CommandText = command_text;
					count = myCommand.ExecuteNonQuery();
				}

				//Adjust parent counts on forum_category
				Forum_CategoryDAO categoryDAO = new Forum_CategoryDAO();
				// Passes 1 for the removed thread and count for the deleted posts; a recursive
				// delete of a thread with 12 posts gives (category_id, 1, 12).
				categoryDAO.updateRecursiveCategoryDisplay_OnDelete(category_id,1,count);

				//Remove associated watches
				Forum_WatchDAO watchDAO = new Forum_WatchDAO();
				// An exception in any earlier statement skips the remaining steps and is only
				// logged, so the caller cannot tell a partial delete from a full one.
				watchDAO.removeForumWatchesByThread(thread_id);
			}
			catch (Exception e)
			{
				MGLogger.logError(e);
			}
		}


		/// <summary>Removes the Rejected Forum Thread</summary>
		public void rejectThread(int thread_id)
		{
			try
			{				
				connection.Open();
			}
			catch{}

			try
			{
				//Remove forum_thread record from DB
				string command_text = "Delete from forum_thread where ID = ?";
				OleDbCommand myCommand = new OleDbCommand(command_text,connection);
				myCommand.Parameters.Add("@thread_id", thread_id);
				myCommand.ExecuteNonQuery();

				//Remove associated forum_post records from DB
				command_text = "Delete from forum_post where forum_thread_id_fk = ?";
				myCommand.CommandText = command_text;
				// Unlike deleteThread, posts are always removed and no category counts are
				// adjusted.
				myCommand.ExecuteNonQuery();

				//Remove associated watches
				Forum_WatchDAO watchDAO = new Forum_WatchDAO();
				watchDAO.removeForumWatchesByThread(thread_id);
			}
			catch (Exception e)
			{
				MGLogger.logError(e);
			}
		}


		/// <summary>Loads forum thread rows for a given category.</summary>
		public void loadForumThreads(int categoryID, bool locked)
		{
			string command_text = "SELECT * from forum_thread where forum_category_id_fk = ? AND active = 1 AND pending = 0 order by create_date DESC";
			// Clear empties every table of this DataSet, so rows loaded earlier on the same
			// instance are dropped.
			this.Clear();
			OleDbCommand myCommand = new OleDbCommand(command_text,connection);
			myCommand.Parameters.Add("@catID", categoryID);
			OleDbDataAdapter myDadapter = new OleDbDataAdapter(myCommand);
			// No try/catch here, so a failing query throws to the caller instead of being logged.
			myDadapter.Fill(this,Forum_Thread.TableName);
			handleNulls();

			// locked comes from the caller and applies to every row, so a locked category shows
			// all its threads with the locked icon.
			foreach(Forum_ThreadRow row in Forum_Thread.Rows){
				setThreadIcon(locked,row);
				setLastPostString(row);
			}
		}

		/// <summary>Search forum threads for a given forum category.</summary>
		public void searchForumThreads(string search, System.Collections.ArrayList values, int category_id, bool locked)
		{
			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("Select * from forum_thread where forum_category_id_fk = ? AND active = 1 AND pending = 0 ");
				// search is inserted as SQL text into the subquery; each ? it contains is filled
				// from values in order, after the two category placeholders.
				sb.Append("AND ID IN (select forum_thread_id_fk from forum_post post where forum_category_id_fk = ? AND (" + search + ")) order by create_date DESC");
				this.Clear();
				OleDbCommand myCommand = new OleDbCommand(sb.ToString(),connection);
				// Added twice because OLE DB matches parameters by position: the first filters
				// threads, the second the posts in the subquery.
				myCommand.Parameters.Add("@category_id", category_id);
				myCommand.Parameters.Add("@category_id", category_id);
				// values must hold exactly one entry per ? in search, in the same order.
				foreach(object value in values)
				{
					myCommand.Parameters.Add("@search", value);
				}
				OleDbDataAdapter myDadapter = new OleDbDataAdapter(myCommand);
				myDadapter.Fill(this,Forum_Thread.TableName);
				handleNulls();

				foreach(Forum_ThreadRow row in Forum_Thread.Rows){
					setThreadIcon(locked,row);
					setLastPostString(row);
				}
			}
			catch (Exception e)
			{
				MGLogger.logError(e);
			}
		}


		/// <summary>Loads a specific Forum Thread.</summary>
		public Forum_ThreadRow getForumThread(int threadID)
		{
			string command_text = "SELECT * from forum_thread where ID = ?";
			// After this Clear the instance holds only this thread; a thread list loaded earlier
			// is gone.
			this.Clear();
			OleDbCommand myCommand = new OleDbCommand(command_text,connection);
			myCommand.Parameters.Add("@thdID", threadID);
			OleDbDataAdapter myDadapter = new OleDbDataAdapter(myCommand);
			myDadapter.Fill(this,Forum_Thread.TableName);
			handleNulls();

			// An unknown ID returns null; setThreadIcon is not called here, so image_icon stays as
			// handleNulls left it.
			if(Forum_Thread.Rows.Count > 0)
			{
				Forum_ThreadRow rtn_row = (Forum_ThreadRow)Forum_Thread.Rows[0];
				setLastPostString(rtn_row);
				return rtn_row;
			}
			else
			{
				return null;
			}
		}


		private void setLastPostString(Forum_ThreadRow row){
	
			try{

				// A last_forum_post_id_fk of 0 means no post yet and yields "-"; otherwise the
				// text is the post date, a line break and the author link.
				if(row.last_forum_post_id_fk != 0)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					sb.Append(row.last_forum_post_date.ToString());
					sb.Append("<br>by ");
					sb.Append(Forum_Utils.getFullNameLink(20,row.last_forum_post_author,row.last_forum_post_author_id_fk));
					row.last_post_string = sb.ToString();
				}
				else
				{
					row.last_post_string = "-";
				}
							
			}catch (Exception e){
				MGLogger.logError(e);
			}
		}


		private void setThreadIcon(bool categoryLocked, Forum_ThreadRow row){
	
			try{

				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Produces, for example, <img src="{image directory}icon_thread.gif" alt=""
				// align="absmiddle"/>; the file name is appended straight after the directory
				// value.
				sb.Append("<img src=\"" + ConfigMgr.GetImageDirectory());

				// Either a locked thread or a locked category gives the locked icon and its alt
				// text.
				if(row.locked || categoryLocked){
					sb.Append("icon_thread_locked.gif");
					sb.Append("\" alt=\"Thread is locked\" align=\"absmiddle\"/>");
				}else{
					sb.Append("icon_thread.gif");
					sb.Append("\" alt=\"\" align=\"absmiddle\"/>");
				}

				row.image_icon = sb.ToString();				
							
			}catch (Exception e){
				MGLogger.logError(e);
			}
		}
	}
}
