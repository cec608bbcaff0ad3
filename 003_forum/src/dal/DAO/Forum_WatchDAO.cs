/*
 * Stores and reads forum watches, rows linking a member to a thread or, with forum_thread_id_fk 0,
 * to a whole category. Instance methods share one connection opened in the constructor, while the
 * two static checks open and close their own. Each load method clears this DataSet, fills
 * Forum_Watch and replaces DBNull values. It then adds titles, last post text and member details
 * to every row, creating a new Forum_ThreadDAO, Forum_CategoryDAO or Forum_MemberDAO per row. The
 * write methods each run one parameterised statement and only log failures.
 */
namespace fentedor.forum.DAL.DAO
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using fentedor.bin;

	public class Forum_WatchDAO : Forum_WatchDS
	{
		/// <summary>
		/// Handed to ConfigMgr.CloseOnPageUnload and never closed by this class; the static methods
		/// do not use it.
		/// </summary>
		private OleDbConnection connection;


		public Forum_WatchDAO()
		{
			connection = new OleDbConnection(ConfigMgr.GetConnectionString());
			ConfigMgr.CloseOnPageUnload(connection);
			try
			{
				// A failed Open is ignored; the first command then fails and its error is logged.
				connection.Open();
			}
			catch{}
		}


		/// <summary>Adds a forum watch.</summary>
		public void addForumWatch(int member_id_fk, int forum_category_id_fk, int forum_thread_id_fk)
		{
			try
			{
				//Insert row into DB
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Bound in the order member, category, thread to match the three ? placeholders; a
				// thread of 0 makes a category-wide watch, as the lookups below treat it.
				sb.Append("Insert into Forum_Watch (member_id_fk,forum_category_id_fk,forum_thread_id_fk) values(?,?,?)");
				OleDbCommand myCommand = new OleDbCommand(sb.ToString(),connection);
				myCommand.Parameters.Add("@member_id_fk", member_id_fk);
				myCommand.Parameters.Add("@forum_category_id_fk", forum_category_id_fk);
				myCommand.Parameters.Add("@forum_thread_id_fk", forum_thread_id_fk);
				// Nothing here checks for an identical existing watch; each call inserts a new
				// row.
				myCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}


		/// <summary>Removes a forum watch.</summary>
		public void removeForumWatch(int watchID){

			try
			{
				//Delete row from DB
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("Delete from Forum_Watch where ID = ?");
				OleDbCommand myCommand = new OleDbCommand(sb.ToString(),connection);
				myCommand.Parameters.Add("@watchID", watchID);
				myCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}


		/// <summary>Removes a forum watch by forum thread id.</summary>
		public void removeForumWatchesByThread(int threadID){

			try
			{
				//Delete rows from DB
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("Delete from Forum_Watch where forum_thread_id_fk = ?");
				OleDbCommand myCommand = new OleDbCommand(sb.ToString(),connection);
				myCommand.Parameters.Add("@threadID", threadID);
				// Removes only watches naming this thread; category-wide watches on its category
				// stay.
				myCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}


		/// <summary>Removes a forum watch by forum category id.</summary>
		public void removeForumWatchesByCategory(int categoryID){

			try
			{
				//Delete rows from DB
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("Delete from Forum_Watch where forum_category_id_fk = ?");
				OleDbCommand myCommand = new OleDbCommand(sb.ToString(),connection);
				myCommand.Parameters.Add("@categoryID", categoryID);
				// Removes every watch whose forum_category_id_fk matches, whether or not it names
				// a thread.
				myCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}


		/// <summary>Set DBNull values to default values.</summary>
		private void handleNulls()
		{
			try
			{
				// The string case matters here: setCategoryInfo treats an empty last_post_string
				// as not yet set, which relies on DBNull having become "".
				foreach(Forum_WatchRow row in Forum_Watch.Rows)
					foreach(DataColumn c in Forum_Watch.Columns)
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


		/// <summary>Loads forum watches for a member.</summary>
		public void loadForumWatches(int memberID)
		{
			string command_text = "SELECT * from forum_watch where member_id_fk = ?";
			// Clear drops rows from any earlier load on this instance.
			this.Clear();
			OleDbCommand myCommand = new OleDbCommand(command_text,connection);
			myCommand.Parameters.Add("@memberID", memberID);
			OleDbDataAdapter myDadapter = new OleDbDataAdapter(myCommand);
			// No try/catch here, so a failing query throws to the caller.
			myDadapter.Fill(this,Forum_Watch.TableName);
			handleNulls();

			foreach(Forum_WatchRow row in Forum_Watch.Rows){
				// Order matters: setThreadInfo fills last_post_string from the thread first, and
				// setCategoryInfo only writes it while still empty, so only category-wide watches
				// show the category's last post.
				if(row.forum_thread_id_fk != 0){
					setThreadInfo(row);
				}
				setCategoryInfo(row);
			}
		}


		/// <summary>Loads forum watches for a given thread and category.</summary>
		public void loadForumWatches(int threadID, int categoryID)
		{
			// Returns watchers of this thread plus category-wide watchers of the category; a
			// member holding both kinds appears in two rows.
			string command_text = "SELECT * from forum_watch where forum_thread_id_fk = ? OR (forum_thread_id_fk = 0 AND forum_category_id_fk = ?)";
			this.Clear();
			OleDbCommand myCommand = new OleDbCommand(command_text,connection);
			myCommand.Parameters.Add("@threadID", threadID);
			myCommand.Parameters.Add("@categoryID", categoryID);
			OleDbDataAdapter myDadapter = new OleDbDataAdapter(myCommand);
			myDadapter.Fill(this,Forum_Watch.TableName);
			handleNulls();

			foreach(Forum_WatchRow row in Forum_Watch.Rows){
				if(row.forum_thread_id_fk != 0){
					setThreadInfo(row);
				}
				setCategoryInfo(row);
				// Only this overload adds member name and email, so each row also says who is
				// watching.
				setMemberInfo(row);
			}
		}


		/// <summary>Determines if a member is watching a thread or category</summary>
		public static bool isMemberWatchingThread(int member_id, int thread_id, int category_id)
		{
			try
			{
				System.Data.OleDb.OleDbConnection connection;
				// Opens its own connection because the method is static; the finally below closes
				// it even when the query throws.
				connection = new System.Data.OleDb.OleDbConnection(ConfigMgr.GetConnectionString());
				try{ connection.Open();	}catch{}

				int cnt;
				try
				{
					// Counts thread watches and category-wide watches alike; a member with only
					// (member 7, thread 0, category 3) gets true for any thread of category 3.
					string sql = "SELECT count(*) from forum_watch where member_id_fk = ? AND (forum_thread_id_fk = ? OR (forum_thread_id_fk = 0 AND forum_category_id_fk = ?))";
					OleDbCommand myCommand = new OleDbCommand(sql,connection);
					myCommand.Parameters.Add("@member_id", member_id);
					myCommand.Parameters.Add("@thread_id", thread_id);
					myCommand.Parameters.Add("@category_id", category_id);
					// The (int) unboxing needs the provider to return an Int32 for count(*); any
					// other type throws, is logged and gives false.
					cnt = (int) myCommand.ExecuteScalar();
				}
				finally
				{
					connection.Close();
				}

				if(cnt > 0){
					return true;
				}
			}
			catch (Exception e)
			{
				MGLogger.logError(e);
			}
			// Reached when the count is 0 or when anything threw, so an error reads as not
			// watching.
			return false;
		}


		/// <summary>Determines if a member is watching a category</summary>
		public static bool isMemberWatchingCategory(int member_id, int category_id)
		{
			try
			{
				System.Data.OleDb.OleDbConnection connection;
				connection = new System.Data.OleDb.OleDbConnection(ConfigMgr.GetConnectionString());
				try{ connection.Open();	}catch{}

				int cnt;
				try
				{
					// Matches only category-wide rows, so a member watching just some threads of
					// the category gets false.
					string sql = "SELECT count(*) from forum_watch where member_id_fk = ? AND (forum_thread_id_fk = 0 AND forum_category_id_fk = ?)";
					OleDbCommand myCommand = new OleDbCommand(sql,connection);
					myCommand.Parameters.Add("@member_id", member_id);
					myCommand.Parameters.Add("@category_id", category_id);
					cnt = (int) myCommand.ExecuteScalar();
				}
				finally
				{
					connection.Close();
				}

				if(cnt > 0){
					return true;
				}
			}
			catch (Exception e)
			{
				MGLogger.logError(e);
			}
			return false;
		}


		private void setThreadInfo(Forum_WatchRow row){

			try{

				// A new Forum_ThreadDAO, and so a new connection, is created for every watch row.
				Forum_ThreadDAO threadDAO = new Forum_ThreadDAO();
				Forum_ThreadDS.Forum_ThreadRow data = threadDAO.getForumThread(row.forum_thread_id_fk);
				// A thread that no longer exists returns null and leaves title and last post text
				// empty.
				if(data != null){
					row.thread_title = data.thread_title;
					row.last_post_string = data.last_post_string;
				}

			}catch (Exception e){
				MGLogger.logError(e);
			}
		}


		private void setCategoryInfo(Forum_WatchRow row){

			try{

				Forum_CategoryDAO categoryDAO = new Forum_CategoryDAO();
				Forum_CategoryDS.Forum_CategoryRow data = categoryDAO.getForumCategory(row.forum_category_id_fk);
				if(data != null){
					// Title and thread_count come from the category even for thread watches.
					row.category_title = data.title;
					row.thread_count = data.thread_count;
					//If the thread id is 0, then last post data is the category's
					if(row.last_post_string == ""){
						row.last_post_string = data.last_post_string;
					}
				}

			}catch (Exception e){
				MGLogger.logError(e);
			}
		}


		private void setMemberInfo(Forum_WatchRow row){

			try{

				Forum_MemberDAO memberDAO = new Forum_MemberDAO();
				// A missing member returns null and leaves name and email as handleNulls left
				// them.
				Forum_MemberDS.Forum_MemberRow data = memberDAO.loadForumMember(row.member_id_fk);
				if(data != null){
					row.member_full_name = data.full_name;
					row.member_email = data.email;
				}

			}catch (Exception e){
				MGLogger.logError(e);
			}
		}


		/// <summary>Removes all forum watches for a user.</summary>
		public void removeMemberWatches(int memberID){

			try
			{
				//Delete rows from DB
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Removes thread and category watches alike for this member.
				sb.Append("Delete from Forum_Watch where member_id_fk = ?");
				OleDbCommand myCommand = new OleDbCommand(sb.ToString(),connection);
				myCommand.Parameters.Add("@memberID", memberID);
				myCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
			}
		}
	}
}
