/*
 * Loads forum posts into its own typed dataset table and saves them back, adding display-only
 * fields to each row. Each load first clears the table, fills it through the connection opened in
 * the constructor, and then replaces DBNull values so typed row properties can be read. It then
 * decorates each row with author, attachment, thread or moderation markup. Posts from private
 * categories that the viewer may not see are first collected in omitRows and removed after the
 * loop. Deletes remove the database row, the attachment files named with the post ID prefix and,
 * for deletePost, adjust the thread's last-post fields and the category counts.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Text;
using System.Web;
using System.IO;

namespace fentedor.forum.DAL.DAO
{
	/// <summary>
	/// Because the class inherits the typed dataset, each instance holds one Forum_Post table, and
	/// every load method clears it first, so an instance holds only its most recent result.
	/// </summary>
	public class Forum_PostDAO:Forum_PostDS
	{
		/// <summary>
		/// The constructor opens this connection once and every instance query uses it; closing it
		/// is registered for page unload rather than done by this class.
		/// </summary>
		private OleDbConnection connection;
		/// <summary>
		/// Holds rows that managePostAccess marks for removal during a foreach; they are removed
		/// after the loop, because removing rows from Forum_Post.Rows while enumerating it would
		/// throw.
		/// </summary>
		ArrayList omitRows = new ArrayList();

		public Forum_PostDAO()
		{
			connection = new OleDbConnection(bin.ConfigMgr.GetConnectionString());
			bin.ConfigMgr.CloseOnPageUnload(connection);
			// A failed open is swallowed here, so the error only shows up when the first query
			// runs.
			try{connection.Open();}catch{}
		}

		/// <summary>
		/// Saves the added, modified and deleted rows through a command builder based on "select *
		/// from Forum_Post", then rebuilds the display fields. Errors are logged and not rethrown,
		/// so a caller cannot tell whether the save succeeded.
		/// </summary>
		public void update()
		{
			try
			{
				OleDbDataAdapter ad = new OleDbDataAdapter("select * from Forum_Post", connection);
				
				// The handler is attached before Update so that new rows get their database ID
				// before setAuthorInfo and setAttachmentInfo read row.ID.
				ad.RowUpdated += new OleDbRowUpdatedEventHandler(adapter_RowUpdated);
				
				OleDbCommandBuilder cb = new OleDbCommandBuilder (ad);

				// When the table holds more than 100 posts, or the count fails, each newly added
				// row has its subject and body replaced before the save; modified rows are left as
				// they are.
				if(exceededTrialPosts())
				{
					foreach (Forum_PostDS.Forum_PostRow forum_post in Forum_Post.Rows)
					{
						if(forum_post.RowState == System.Data.DataRowState.Added)
						{
							forum_post.subject = "Forums.NET Trial version post limit exceeded!";
							forum_post.body = 
								"<br><br>Forums.NET Trial version post limit exceeded!<br><br> Please visit <a href='http://www.vendor.example'>http://www.vendor.example</a> for a full version.";
							forum_post.body += "<br><br>Thank you for evaluating Forums.NET from Example Software!";
						}
					}
				}
				
				// DBNull values are replaced before the save, so null columns are written as "",
				// 0, false or the current time.
				handleNulls();
				ad.Update(this, "Forum_Post");

				foreach (Forum_PostDS.Forum_PostRow forum_post in Forum_Post.Rows)
				{
					setAuthorInfo(forum_post);
					setAttachmentInfo(forum_post);
				}
			}
			catch(Exception x)
			{
				fentedor.bin.MGLogger.logError(x);
			}
		}

		private void adapter_RowUpdated(object column, OleDbRowUpdatedEventArgs args)
		{
			OleDbCommand cmd = new OleDbCommand("SELECT @@IDENTITY", connection);
			if(args.StatementType == System.Data.StatementType.Insert)
			{
				args.Row["ID"] = Convert.ToInt32(cmd.ExecuteScalar().ToString());
			}
		}

		/// <summary>
		/// Returns true when the count exceeds 100, so 100 posts give false and 101 give true; any
		/// exception also gives true. The (int) cast requires the provider to return the count as
		/// Int32.
		/// </summary>
		private bool exceededTrialPosts()
		{
			try
			{
				string query = "select count(*) from Forum_Post";

				OleDbCommand cmd = new OleDbCommand(query, connection);

				int count = (int)cmd.ExecuteScalar();

				if(count > 100)
				{
					return true;
				}
				return false;
			}
			catch{}
			return true;
		}

		/// <summary>
		/// Uses a LEFT JOIN, so a post whose category row is missing is still returned, with
		/// category_locked defaulted by handleNulls. Returns null when no post has the ID.
		/// </summary>
		public Forum_PostDS.Forum_PostRow getForumPost(int postID)
		{
			StringBuilder query = new StringBuilder();

			query.Append("select post.*, category.locked as category_locked from forum_post post LEFT JOIN forum_category category ON category.ID = post.forum_category_id_fk ");
			query.Append("WHERE post.ID = ?");

			Clear();
			OleDbCommand cmd = new OleDbCommand(query.ToString(), connection);
			// OleDb binds parameters by position, not by name, so this name is only a label for
			// the single ? placeholder.
			cmd.Parameters.Add("@postID", postID);

			OleDbDataAdapter ad = new OleDbDataAdapter(cmd);
			ad.Fill(this, this.Forum_Post.TableName);

			handleNulls();
			if(Forum_Post.Rows.Count > 0)
			{
				Forum_PostDS.Forum_PostRow row = (Forum_PostDS.Forum_PostRow)Forum_Post.Rows[0];
				// Thread fields come from a separate lookup because this query joins only the
				// category.
				setThreadInfo(row);
				setAuthorInfo(row);
				setAttachmentInfo(row);
				
				return row;
			}
			return null;
		}

		/// <summary>
		/// Orders by post_date descending and returns the first row, the newest post; all posts of
		/// the category are still loaded into the table. Attachment info is not set here.
		/// </summary>
		public Forum_PostDS.Forum_PostRow getLastForumPostByCategory(int category_id)
		{
			StringBuilder query = new StringBuilder();

			query.Append("select * from forum_post ");
			query.Append("WHERE forum_category_id_fk = ? order by post_date DESC");

			Clear();
			OleDbCommand cmd = new OleDbCommand(query.ToString(), connection);
			cmd.Parameters.Add("@category_id", category_id);

			OleDbDataAdapter ad = new OleDbDataAdapter(cmd);
			ad.Fill(this, this.Forum_Post.TableName);

			handleNulls();
			if(Forum_Post.Rows.Count > 0)
			{
				Forum_PostDS.Forum_PostRow row = (Forum_PostDS.Forum_PostRow)Forum_Post.Rows[0];
				setThreadInfo(row);
				setAuthorInfo(row);

				return row;
			}
			return null;
		}

		/// <summary>
		/// deletePost calls this after removing a row to find the thread's new last post.
		/// </summary>
		public Forum_PostDS.Forum_PostRow getLastForumPostByThread(int thread_id)
		{
			StringBuilder query = new StringBuilder();

			query.Append("select * from forum_post ");
			query.Append("WHERE forum_thread_id_fk = ? order by post_date DESC");

			Clear();
			OleDbCommand cmd = new OleDbCommand(query.ToString(), connection);
			cmd.Parameters.Add("@thread_id", thread_id);

			OleDbDataAdapter ad = new OleDbDataAdapter(cmd);
			ad.Fill(this, this.Forum_Post.TableName);

			handleNulls();
			if(Forum_Post.Rows.Count > 0)
			{
				Forum_PostDS.Forum_PostRow row = (Forum_PostDS.Forum_PostRow)Forum_Post.Rows[0];
				setThreadInfo(row);
				setAuthorInfo(row);

				return row;
			}
			return null;
		}

		/// <summary>
		/// search is placed into the WHERE clause as a raw SQL fragment, and each entry in values
		/// binds in order to a ? placeholder inside it, so their count and order must match.
		/// </summary>
		public void searchForumPosts(string search, ArrayList values, int memberID)
		{
			try
			{
				StringBuilder query = new StringBuilder();

				query.Append("SELECT post.ID, post.post_date, post.body, post.subject, post.member_id_fk, post.forum_thread_id_fk, post.forum_category_id_fk, post.active, thread.locked as thread_locked, thread.post_count as thread_post_count, thread.thread_title as thread_title,category.locked as category_locked, category.title as category_title, category.is_private as is_private ");
				query.Append("FROM (Forum_Category category INNER JOIN ");
				query.Append("Forum_Thread thread ON category.ID = thread.forum_category_id_fk) INNER JOIN ");
				query.Append("Forum_Post post ON post.forum_thread_id_fk = thread.ID ");
				query.Append("WHERE post.active = 1 AND post.pending = 0 AND (" + search + ")");

				Clear();
				// Reset because this instance may have run an earlier filtered load.
				omitRows.Clear();
				OleDbCommand cmd = new OleDbCommand(query.ToString(), connection);
				foreach (object value in values)
				{
					cmd.Parameters.Add("@search", value);
				}

				OleDbDataAdapter ad = new OleDbDataAdapter(cmd);
				ad.Fill(this, this.Forum_Post.TableName);

				handleNulls();
				foreach (Forum_PostDS.Forum_PostRow forum_post in Forum_Post.Rows)
				{
					managePostAccess(forum_post, memberID);
					setAuthorInfo(forum_post);
					setAttachmentInfo(forum_post);
				}

				foreach (Forum_PostDS.Forum_PostRow row in omitRows)
				{
					Forum_Post.RemoveForum_PostRow(row);
				}
			}
			catch(Exception x)
			{
				fentedor.bin.MGLogger.logError(x);
			}
		}

		public void loadForumPosts(int threadID)
		{
			StringBuilder query = new StringBuilder();

			query.Append("SELECT post.ID, post.post_date, post.body, post.subject, post.member_id_fk, post.forum_thread_id_fk, post.forum_category_id_fk, post.active, thread.locked as thread_locked, thread.post_count as thread_post_count, thread.thread_title as thread_title,category.locked as category_locked, category.title as category_title ");
			query.Append("FROM (Forum_Category category INNER JOIN ");
			query.Append("Forum_Thread thread ON category.ID = thread.forum_category_id_fk) INNER JOIN ");
			query.Append("Forum_Post post ON post.forum_thread_id_fk = thread.ID ");
			query.Append("WHERE post.forum_thread_id_fk = ? AND post.active = 1 AND post.pending = 0");

			Clear();
			OleDbCommand cmd = new OleDbCommand(query.ToString(), connection);
			cmd.Parameters.Add("@threadID", threadID);

			OleDbDataAdapter ad = new OleDbDataAdapter(cmd);
			ad.Fill(this, this.Forum_Post.TableName);

			handleNulls();
			foreach (Forum_PostDS.Forum_PostRow forum_post in Forum_Post.Rows)
			{
				setAuthorInfo(forum_post);
				setAttachmentInfo(forum_post);
			}
		}

		public void loadPendingForumPosts(int categoryID, int member_id)
		{
			StringBuilder query = new StringBuilder();

			query.Append("SELECT post.ID, post.post_date, post.body, post.subject, post.member_id_fk, post.forum_thread_id_fk, post.forum_category_id_fk, post.active, post.pending, thread.locked as thread_locked, thread.post_count as thread_post_count, thread.thread_title as thread_title, thread.pending as thread_pending, category.title as category_title ");
			query.Append("FROM (Forum_Category category INNER JOIN ");
			query.Append("Forum_Thread thread ON category.ID = thread.forum_category_id_fk) INNER JOIN ");
			query.Append("Forum_Post post ON post.forum_thread_id_fk = thread.ID ");
			// categoryID 0 with a forum admin loads all pending posts; categoryID 0 for anyone
			// else loads pending posts in the categories where forum_group lists the member as
			// admin or moderator; a nonzero categoryID loads that category's pending posts.
			if(categoryID == 0 && Forum_MemberDAO.isForumAdmin(member_id))
			{
				query.Append("WHERE post.pending = 1");
			}
			else if(categoryID == 0)
			{
				query.Append("WHERE post.pending = 1 AND post.forum_category_id_fk IN (select categoryId from forum_group where memberId = ? AND (IsAdmin = 1 OR IsModerator = 1))");
			}
			else
			{
				query.Append("WHERE post.forum_category_id_fk = ? AND post.pending = 1");
			}

			Clear();
			OleDbCommand cmd = new OleDbCommand(query.ToString(), connection);
			// The non-admin category-0 query binds member_id to its one placeholder; a nonzero
			// categoryID binds categoryID instead.
			if(categoryID == 0)
			{
				cmd.Parameters.Add("@member_id", member_id);
			}
			else
			{
				cmd.Parameters.Add("@categoryID", categoryID);
			}

			OleDbDataAdapter ad = new OleDbDataAdapter(cmd);
			ad.Fill(this, this.Forum_Post.TableName);

			handleNulls();
			foreach (Forum_PostDS.Forum_PostRow forum_post in Forum_Post.Rows)
			{
				// After this runs, thread_title and category_title hold HTML markup instead of
				// plain text.
				setModerateInfo(forum_post);
				setAuthorInfo(forum_post);
				setAttachmentInfo(forum_post);
			}
		}

		/// <summary>
		/// Being static, it opens and closes its own connection. It returns true when at least one
		/// active pending post falls under the same admin or moderator rule as
		/// loadPendingForumPosts; errors are logged and give false.
		/// </summary>
		public static bool checkPendingPosts(int member_id)
		{
			try
			{
				OleDbConnection connection = new OleDbConnection(bin.ConfigMgr.GetConnectionString());
				try{connection.Open();}catch{}

				bool isForumAdmin = Forum_MemberDAO.isForumAdmin(member_id);

				string query;

				if(isForumAdmin)
				{
					query = "select count(*) from Forum_Post where pending = 1 and active = 1";
				}
				else
				{
					query = "select count(*) from Forum_Post where pending = 1 and active = 1 and forum_category_id_fk IN (select categoryId from forum_group where memberId = ? AND (IsModerator = 1 OR IsAdmin = 1))";
				}

				int results;
				try
				{
					OleDbCommand cmd = new OleDbCommand(query, connection);
					if(!isForumAdmin)
					{
						cmd.Parameters.Add("@member_id", member_id);
					}
					results = (int)cmd.ExecuteScalar();
				}
				finally
				{
					try{connection.Close();}catch{}
				}

				if(results > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch(Exception x)
			{
				bin.MGLogger.logError(x);
			}
			return false;
		}

		/// <summary>
		/// author_id chooses the posts; member_id is the viewer, used to drop posts in private
		/// categories whose group the viewer is not a member of.
		/// </summary>
		public void loadForumPostsByAuthor(int author_id, int member_id)
		{
			StringBuilder query = new StringBuilder();

			query.Append("SELECT post.ID, post.post_date, post.body, post.subject, post.member_id_fk, post.forum_thread_id_fk, post.forum_category_id_fk, post.active, thread.locked as thread_locked, thread.post_count as thread_post_count, thread.thread_title as thread_title,category.locked as category_locked, category.title as category_title, category.is_private as is_private ");
			query.Append("FROM (Forum_Category category INNER JOIN ");
			query.Append("Forum_Thread thread ON category.ID = thread.forum_category_id_fk) INNER JOIN ");
			query.Append("Forum_Post post ON post.forum_thread_id_fk = thread.ID ");
			query.Append("WHERE post.member_id_fk = ? AND post.active = 1 AND post.pending = 0");

			Clear();
			omitRows.Clear();
			OleDbCommand cmd = new OleDbCommand(query.ToString(), connection);
			cmd.Parameters.Add("@author_id", author_id);

			OleDbDataAdapter ad = new OleDbDataAdapter(cmd);
			ad.Fill(this, this.Forum_Post.TableName);

			handleNulls();
			foreach (Forum_PostDS.Forum_PostRow forum_post in Forum_Post.Rows)
			{
				managePostAccess(forum_post, member_id);
				setAuthorInfo(forum_post);
				setAttachmentInfo(forum_post);
			}

			foreach (Forum_PostDS.Forum_PostRow row in omitRows)
			{
				Forum_Post.RemoveForum_PostRow(row);
			}
		}

		/// <summary>
		/// The order is: delete the row, remove the files named "&lt;post_id&gt;_*", fix the
		/// thread's post count and last-post fields, then update the category display. A failure
		/// with the files is logged and does not stop the later steps.
		/// </summary>
		public void deletePost(int post_id, int thread_id, int category_id)
		{
			try
			{
				string query = "Delete from forum_post where ID = ?";
				OleDbCommand cmd = new OleDbCommand(query, connection);
				cmd.Parameters.Add("@post_id", post_id);
				cmd.ExecuteNonQuery();

				//Now delete any related attachments
				try
				{
					DirectoryInfo oDI=new DirectoryInfo(bin.ConfigMgr.GetApplicationAttachmentDirectory());
    
					// Files belong to a post through the ID and underscore prefix, so post 42 owns
					// "42_report.pdf" and the pattern for post 4 ("4_*.*") does not match it.
					foreach(FileInfo oFI in oDI.GetFiles(post_id.ToString() + "_*.*"))
					{
						oFI.Delete();
					}
				}
				catch(Exception x)
				{
					bin.MGLogger.logMessage("Error Deleting Post Attachments");
					bin.MGLogger.logError(x);
				}
				
				////**Do Last Post Cleanup**////
				//Update the thread itself                
				Forum_ThreadDAO threadDAO = new Forum_ThreadDAO();
				Forum_ThreadDS.Forum_ThreadRow thread = threadDAO.getForumThread(thread_id);
                
				//Update the count of posts
				thread.post_count = thread.post_count - 1;

				// Only when the deleted post was the thread's last one. Because the row is already
				// gone, the lookup finds the next newest post; if the thread is now empty, all
				// four last-post fields are set to null.
				if(thread.last_forum_post_id_fk == post_id)
				{
					// This clears and reuses this instance's table, so any rows loaded earlier are
					// discarded.
					Forum_PostDS.Forum_PostRow last_thread_post = getLastForumPostByThread(thread_id);
					if(last_thread_post == null)
					{
						thread.Setlast_forum_post_id_fkNull();
						thread.Setlast_forum_post_dateNull();
						thread.Setlast_forum_post_author_id_fkNull();
						thread.Setlast_forum_post_authorNull();
					}
					else
					{
						thread.last_forum_post_id_fk = last_thread_post.ID;
						thread.last_forum_post_date = last_thread_post.post_date;
						thread.last_forum_post_author_id_fk = last_thread_post.member_id_fk;
						thread.last_forum_post_author = last_thread_post.author_name;
					}
				}

                //Save the changes for the thread
				threadDAO.update();

				//Update the category count of posts
				Forum_CategoryDAO categoryDAO = new Forum_CategoryDAO();
				categoryDAO.updateRecursiveCategoryDisplay_OnDelete(category_id,0,1);
				///**END - Do Last Post Cleanup**/////
			}
			catch(Exception x)
			{
				bin.MGLogger.logError(x);
			}
		}

		/// <summary>
		/// Removes the row and its attachment files only; the thread's count and last-post fields
		/// and the category counts stay unchanged.
		/// </summary>
		public void rejectPost(int postID)
		{
			try
			{
				string query = "Delete from forum_post where ID = ?";
				OleDbCommand cmd = new OleDbCommand(query, connection);
				cmd.Parameters.Add("@postID", postID);
				cmd.ExecuteNonQuery();

				//Now delete any related attachments
				try
				{
					DirectoryInfo oDI=new DirectoryInfo(bin.ConfigMgr.GetApplicationAttachmentDirectory());
    
					foreach(FileInfo oFI in oDI.GetFiles(postID.ToString() + "_*.*"))
					{
						oFI.Delete();
					}
				}
				catch(Exception x)
				{
					bin.MGLogger.logMessage("Error Deleting Post Attachments");
					bin.MGLogger.logError(x);
				}
			}
			catch(Exception x)
			{
				bin.MGLogger.logError(x);
			}
		}

		/// <summary>
		/// Gives each DBNull cell a default for its type, because typed row properties throw on
		/// DBNull. For example, a null subject becomes "" and a null post_date becomes the current
		/// time. Columns of any other type stay DBNull.
		/// </summary>
		private void handleNulls()
		{
			try
			{
				foreach (DataRow r in Forum_Post.Rows)
				{
					foreach (DataColumn c in this.Forum_Post.Columns)
					{
						if(r[c] is DBNull)
						{
							switch(c.DataType.ToString())
							{
								case "System.String":
									r[c] = "";
									break;
								case "System.Int32":
									r[c] = 0;
									break;
								case "System.Boolean":
									r[c] = false;
									break;
								case "System.DateTime":
									r[c] = System.DateTime.Now;
									break;
								case "System.Decimal":
									r[c] = 0;
									break;
							}
						}
					}
				}
			}
			catch(Exception x)
			{
				bin.MGLogger.logError(x);
			}
		}

		/// <summary>
		/// Marks the row for later removal when its category is private and the member is not in
		/// that category's group; if the check throws, the error is logged and the row is kept.
		/// </summary>
		private void managePostAccess(Forum_PostDS.Forum_PostRow row, int member_id)
		{
			try
			{
				if(row.is_private && 
					!Forum_GroupDAO.isGroupMember(row.forum_category_id_fk, member_id))
				{
					omitRows.Add(row);
				}
			}
			catch(Exception x)
			{
				bin.MGLogger.logError(x);
			}
		}

		/// <summary>
		/// Builds the moderation view: a thread icon and a clickable, editable title when the
		/// thread itself is pending, otherwise a post icon and the plain encoded title.
		/// </summary>
		private void setModerateInfo(Forum_PostDS.Forum_PostRow row)
		{
			try
			{
				if(row.thread_pending)
				{
					row.post_type = "<img src='" + 
						bin.ConfigMgr.GetImageDirectory() + 
						"icon_thread.gif' alt='New Thread'>";
					// The title is JavaScript-string encoded, then each % becomes %25 because a
					// javascript: URL is URL-decoded, then it is attribute encoded; "50% off"
					// becomes "50%25 off" inside the link. The visible text is only HTML encoded.
					row.thread_title = 
						"<a href='javascript: editThreadTitle(" + 
						row.ID + ",\"" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(row.thread_title).Replace("%", "%25")) + "\")' " + 
						"class='forumThreadTitle'  title='Edit this thread'>" + 
						HttpUtility.HtmlEncode(row.thread_title) + "</a>" + 
						"&nbsp;&nbsp;(click to edit)";
				}
				else
				{
					row.post_type = "<img src='" + 
						bin.ConfigMgr.GetImageDirectory() + 
						"icon_post.gif' alt='New Post'>";

					row.thread_title = "<span class='forumThreadTitle'>" + 
						HttpUtility.HtmlEncode(row.thread_title) + "</span>";
				}

				row.category_title = "<a href='" + 
					bin.ConfigMgr.GetPageDirectory() + 
					"forum_threads&category_id=" + 
					row.forum_category_id_fk + 
					"' class='forumCategoryTitle' " + 
					"title='View this category'>" + 
					row.category_title + "</a>";
			}
			catch
			{
				// Only post_type is reset here; titles already rewritten keep their new value.
				row.post_type = "";
			}
		}

		/// <summary>
		/// Used where the query did not join Forum_Thread. If the thread lookup fails, the error is
		/// logged and the row keeps the fields it was loaded with.
		/// </summary>
		private void setThreadInfo(Forum_PostDS.Forum_PostRow row)
		{
			try
			{
				Forum_ThreadDAO tDAO = new Forum_ThreadDAO();
				Forum_ThreadDS.Forum_ThreadRow tRow = tDAO.getForumThread(row.forum_thread_id_fk);

				row.thread_title = tRow.thread_title;
				row.thread_locked = tRow.locked;
				row.thread_pending = tRow.pending;
				row.thread_post_count = tRow.post_count;
			}
			catch(Exception x)
			{
				bin.MGLogger.logError(x);
			}
		}

		/// <summary>
		/// Each derived field is set in its own try, so a failure in one field, such as a null
		/// member row, falls back to "" or 0 without losing the others. The member lookup itself is
		/// outside any try, so its exceptions reach the caller.
		/// </summary>
		private void setAuthorInfo(Forum_PostDS.Forum_PostRow row)
		{
			Forum_MemberDAO mDAO = new Forum_MemberDAO();
			Forum_MemberDS.Forum_MemberRow mRow = mDAO.loadForumMember(row.member_id_fk);

			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(row.post_date);
				sb.Append("<br>by ");
				sb.Append(mDAO.full_name_link(mRow, 20));

				row.posted_string = sb.ToString();
			}
			catch
			{
				row.posted_string = "";
			}

			try
			{
				row.author_name = mRow.full_name;
			}
			catch
			{
				row.author_name = "";
			}
			
			try
			{
				row.author_name_link = mDAO.full_name_link(mRow, 20);
			}
			catch
			{
				row.author_name_link = "";
			}

			try
			{
				row.author_joined_date = mRow.joined_date;
			}
			catch
			{
				row.author_joined_date = "";
			}

			try
			{
				row.author_post_count = mRow.post_count;
			}
			catch
			{
				row.author_post_count = 0;
			}

			try
			{
				row.author_avatar_image = mDAO.getAvatarImage(mRow);
			}
			catch
			{
				row.author_avatar_image = "";
			}
		}

		/// <summary>
		/// Links each file named "&lt;postID&gt;_&lt;name&gt;" and shows the text after the first
		/// underscore, so "42_my_file.txt" is shown as "my_file.txt". Any error leaves
		/// attachment_link unchanged.
		/// </summary>
		private void setAttachmentInfo(Forum_PostDS.Forum_PostRow row)
		{
			try
			{
				StringBuilder files = new StringBuilder();

				//Check for attachments
				DirectoryInfo oDI = new DirectoryInfo(bin.ConfigMgr.GetApplicationAttachmentDirectory());
    
				foreach (FileInfo oFI in oDI.GetFiles(row.ID.ToString() + "_*.*"))
				{
					// The full stored name, prefix included, is URL encoded and used as the
					// download key.
					string fileID = HttpUtility.UrlEncode(oFI.Name);
					files.Append("&nbsp;<br><a href=" + bin.ConfigMgr.GetForumFilesPath() + "dl.aspx?dlFileName=" + fileID + "><img src=\"" + bin.ConfigMgr.GetImageDirectory() + "attachment.gif\"  border=\"0\">&nbsp;" + oFI.Name.Substring(oFI.Name.IndexOf("_") + 1) + "</a>");
				}

				row.attachment_link = files.ToString();
			}
			catch{}
		}

		/// <summary>
		/// Returns the attachments keyed by display name, or null after logging any error, such as
		/// an unreadable directory.
		/// </summary>
		public Hashtable getAttachmentList(Forum_PostDS.Forum_PostRow row)
		{
			try
			{
				Hashtable list = new Hashtable();

				StringBuilder files = new StringBuilder();

				//Check for attachments
				DirectoryInfo oDI = new DirectoryInfo(bin.ConfigMgr.GetApplicationAttachmentDirectory());
    
				foreach (FileInfo oFI in oDI.GetFiles(row.ID.ToString() + "_*.*"))
				{
					fentedor.bin.File_Manager file = new bin.File_Manager();
					file.File_name = oFI.Name.Substring(oFI.Name.IndexOf("_") + 1);
					file.Post_id = row.ID;
					// A file longer than Int32.MaxValue bytes throws OverflowException here, so
					// the whole method returns null.
					file.File_size = Convert.ToInt32(oFI.Length);
					// Takes the text after the last dot, so "report.final.pdf" gives "pdf"; with
					// no dot LastIndexOf returns -1 and the whole name is returned.
					file.File_type = file.File_name.Substring(file.File_name.LastIndexOf(".") + 1, file.File_name.Length - file.File_name.LastIndexOf(".") - 1);

					list.Add(file.File_name, file);
				}

				return list;
			}
			catch(Exception x)
			{
				bin.MGLogger.logError(x);
			}
			return null;
		}
	}
}
