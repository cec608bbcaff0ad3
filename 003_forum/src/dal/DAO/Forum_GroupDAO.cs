/*
 * Manages per-category group membership rows, each pairing a category with a member plus admin and
 * moderator flags. Static checks and edits open, use and close their own connection and turn any
 * error into a logged false. Instance loaders fill the Forum_Group table of the typed dataset this
 * class extends, using the connection opened in the constructor. The inherit methods load a parent
 * category's rows through those loaders and copy each row to the child by deleting and
 * re-inserting it with the static helpers.
 */
using System;
using System.Web;
using System.Data;
using System.Data.OleDb;

using fentedor.bin;

namespace fentedor.forum.DAL.DAO
{
    /// <summary>
    /// Summary description for Forum_GroupDAO.
    /// </summary>
    public class Forum_GroupDAO : Forum_GroupDS
    {
        /// <summary>
        /// Only the instance methods use this connection; the static methods open their own.
        /// </summary>
        private OleDbConnection connection ;

        public Forum_GroupDAO()
        {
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

		/// <summary>
		/// Updates table to db.
		/// </summary>
		public void update()
		{
			try
			{
				//Update table
				OleDbDataAdapter da = new OleDbDataAdapter("select * from Forum_Group", connection) ;
				da.RowUpdated += new OleDbRowUpdatedEventHandler(adapter_RowUpdated);
				OleDbCommandBuilder cb = new OleDbCommandBuilder(da) ;
				da.Update(this, "Forum_Group") ;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

		/// <summary>
		/// Used to get ID after new row has been added to database.
		/// </summary>
		/// <param name="column"></param>
		/// <param name="args"></param>
		private void adapter_RowUpdated(object column, OleDbRowUpdatedEventArgs args)
		{
			// For inserted rows this reads @@IDENTITY on this connection and stores it in the
			// row's ID column.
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
				// DBNull values in string, int, bool, date and decimal columns become empty, 0,
				// false, the current time and 0. An error is logged and stops the pass.
				foreach (Forum_GroupRow row in Forum_Group.Rows)
				{
					foreach (DataColumn col in Forum_Group.Columns)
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
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

		/// <summary>
		/// Determines if a member belongs to the group.
		/// </summary>
		public static bool isGroupMember(int category_id, int member_id)
		{
			// Forum admins count as members of every group, so they are accepted before any group
			// row is read.
			try
			{
				// if member is forum administator
				if (Forum_MemberDAO.isForumAdmin(member_id))
					return true;

				OleDbConnection conn = new OleDbConnection(ConfigMgr.GetConnectionString());
				try
				{
					conn.Open();
				}
				catch
				{
				}

				int ret;
				try
				{
					string SQL = "select count(*) from Forum_Group where categoryId = ? AND memberId = ?" ;
					OleDbCommand cmd = new OleDbCommand(SQL, conn) ;
					cmd.Parameters.Add("@category_id", category_id) ;
					cmd.Parameters.Add("@member_id", member_id) ;
					// count(*) comes back boxed, and the cast needs it as a 32-bit integer; any
					// other type throws, which is logged and ends in false.
					ret = (int)cmd.ExecuteScalar() ;
				}
				finally
				{
					try
					{
						conn.Close();
					}
					catch
					{
					}
				}

				if (ret > 0)
					return true;
				else
					return false;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return false;
		}

		/// <summary>
		/// Determines if the member is an administrator.
		/// </summary>
		public static bool isGroupAdmin(int category_id, int member_id)
		{
			try
			{
				OleDbConnection conn = new OleDbConnection(ConfigMgr.GetConnectionString());
				try
				{
					conn.Open();
				}
				catch
				{
				}

				int ret;
				try
				{
					string SQL ;
					// A category_id of 0 means any category, so the check becomes whether the
					// member is an admin of at least one group.
					if (category_id == 0)
						SQL = "select count(*) from Forum_Group where memberId = ? AND IsAdmin = 1" ;
					else
						SQL = "select count(*) from Forum_Group where memberId = ? AND categoryId = ? AND IsAdmin = 1" ;
					OleDbCommand cmd = new OleDbCommand(SQL, conn) ;
					// Parameters are positional. memberId is added first because it fills the
					// first ? in both query texts, and categoryId is added only when its
					// placeholder exists.
					cmd.Parameters.Add("@memberId", member_id) ;
					if (category_id != 0)
						cmd.Parameters.Add("@categoryId", category_id) ;
					ret = (int)cmd.ExecuteScalar() ;
				}
				finally
				{
					try
					{
						conn.Close();
					}
					catch
					{
					}
				}

				if (ret > 0)
					return true;
				else
					return false;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return false;
		}

		/// <summary>
		/// Determines if the member is a moderator.
		/// </summary>
		public static bool isGroupModerator(int category_id, int member_id)
		{
			try
			{
				OleDbConnection conn = new OleDbConnection(ConfigMgr.GetConnectionString());
				try
				{
					conn.Open();
				}
				catch
				{
				}

				int ret;
				try
				{
					string SQL ;
					// Uses the same scheme as isGroupAdmin: 0 checks moderator status in any
					// category.
					if (category_id == 0)
						SQL = "select count(*) from Forum_Group where memberId = ? AND IsModerator = 1" ;
					else
						SQL = "select count(*) from Forum_Group where memberId = ? AND categoryId = ? AND IsModerator = 1" ;
					OleDbCommand cmd = new OleDbCommand(SQL, conn) ;
					cmd.Parameters.Add("@memberId", member_id) ;
					if (category_id != 0)
						cmd.Parameters.Add("@categoryId", category_id) ;
					ret = (int)cmd.ExecuteScalar() ;
				}
				finally
				{
					try
					{
						conn.Close();
					}
					catch
					{
					}
				}

				if (ret > 0)
					return true;
				else
					return false;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return false;
		}

		/// <summary>
		/// Gets the number of group members.
		/// </summary>
		public int getGroupMembers(int category_id)
		{
			try
			{
				// Execute sql
				string SQL = "select * from Forum_Group where categoryId = ?";
				// Clear empties the whole dataset before loading, so the returned table count
				// covers only this category's rows.
				this.Clear();

				OleDbCommand cmd = new OleDbCommand(SQL, connection) ;
				cmd.Parameters.Add("@categoryId", category_id);
				OleDbDataAdapter da = new OleDbDataAdapter(cmd) ;
				da.Fill(this, Forum_Group.TableName) ;

				return Forum_Group.Count;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return 0;
		}

		/// <summary>
		/// Gets the number of group administrators.
		/// </summary>
		public int getGroupAdmins(int category_id)
		{
			try
			{
				// Execute sql
				string SQL = "select * from Forum_Group where categoryId = ? AND IsAdmin = 1";
				this.Clear();

				OleDbCommand cmd = new OleDbCommand(SQL, connection) ;
				cmd.Parameters.Add("@categoryId", category_id);
				OleDbDataAdapter da = new OleDbDataAdapter(cmd) ;
                // Fill returns the number of rows it added, which here is the category's admin
                // rows, because the dataset was just cleared.
                return da.Fill(this, Forum_Group.TableName) ;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return 0;
		}

		/// <summary>
		/// Gets the number of group moderators.
		/// </summary>
		public int getGroupModerators(int category_id)
		{
			try
			{
				// Execute sql
				string SQL = "select Forum_Group.CategoryId, Forum_Group.MemberId, Forum_Group.IsAdmin, Forum_Group.IsModerator, forum_member.email as email from Forum_Group INNER JOIN Forum_Member on Forum_Group.MemberId = Forum_Member.ID where categoryId = ? AND IsModerator = 1";

				// Does not clear first, so rows are appended to whatever Forum_Group already
				// holds, and the return value counts only this fill. The inner join leaves out
				// group rows with no matching Forum_Member row.
				OleDbCommand cmd = new OleDbCommand(SQL, connection) ;
				cmd.Parameters.Add("@categoryId", category_id);
				OleDbDataAdapter da = new OleDbDataAdapter(cmd) ;
				return da.Fill(this, Forum_Group.TableName) ;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return 0;
		}

		/// <summary>
		/// Adds a user to a group.
		/// </summary>
		public static bool addToGroup(int category_id, int member_id, bool is_admin, bool is_moderator)
		{
			try
			{
				OleDbConnection conn = new OleDbConnection(ConfigMgr.GetConnectionString());
				try
				{
					conn.Open();
				}
				catch
				{
				}

				int ret;
				try
				{
					// Inserts without checking for an existing row. Callers that must avoid
					// duplicates remove the row first, as the inherit methods do.
					string SQL = "Insert into Forum_Group (categoryId,memberId,IsAdmin,IsModerator) values (?,?,?,?)" ;
					OleDbCommand cmd = new OleDbCommand(SQL, conn) ;
					cmd.Parameters.Add("@categoryId", category_id) ;
					cmd.Parameters.Add("@memberId", member_id) ;
					cmd.Parameters.Add("@IsAdmin", is_admin) ;
					cmd.Parameters.Add("@IsModerator", is_moderator) ;
					ret = cmd.ExecuteNonQuery() ;
				}
				finally
				{
					try
					{
						conn.Close();
					}
					catch
					{
					}
				}

				// Returns true when the insert affected a row. Any error, including a failed open,
				// ends in the logged false below.
				if (ret > 0)
					return true;
				else
					return false;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return false;
		}

		/// <summary>
		/// Removes a user from a group.
		/// </summary>
		public static bool removeFromGroup(int category_id, int member_id)
		{
			try
			{
				OleDbConnection conn = new OleDbConnection(ConfigMgr.GetConnectionString());
				try
				{
					conn.Open();
				}
				catch
				{
				}

				int ret;
				try
				{
					string SQL = "Delete from Forum_Group where categoryId = ? AND memberId = ?";
					OleDbCommand cmd = new OleDbCommand(SQL, conn) ;
					cmd.Parameters.Add("@categoryId", category_id) ;
					cmd.Parameters.Add("@memberId", member_id) ;
					ret = cmd.ExecuteNonQuery() ;
				}
				finally
				{
					try
					{
						conn.Close();
					}
					catch
					{
					}
				}

				// Returns false both when the member had no row for the category and when an error
				// occurred.
				if (ret > 0)
					return true;
				else
					return false;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return false;
		}

		/// <summary>
		/// Inherits parent categories group.
		/// </summary>
		public bool inheritGroupAdmins(int parent_category_id, int child_category_id)
		{
			try
			{
				// getGroupAdmins clears the dataset again itself, and the loop then walks the
				// parent's admin rows.
				this.Clear();
				this.getGroupAdmins(parent_category_id);
				foreach (Forum_GroupRow row in Forum_Group.Rows)
				{
					// Deleting and then inserting replaces any existing child row, so the child
					// ends up with the parent's flags. Example: member 12 is an admin in parent 5
					// and a plain member in child 8, so the member is removed from 8 and re-added
					// as admin. The helpers' results are not checked, so a true result only means
					// the loop finished.
					Forum_GroupDAO.removeFromGroup(child_category_id, row.MemberId);
					Forum_GroupDAO.addToGroup(child_category_id, row.MemberId, row.IsAdmin, row.IsModerator);
				}

				return true;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return false;
		}

		/// <summary>
		/// Inherits parent moderators.
		/// </summary>
		public bool inheritGroupModerators(int parent_category_id, int child_category_id)
		{
			try
			{
				// This Clear is needed because getGroupModerators appends without clearing;
				// otherwise rows already in the table would be copied to the child too.
				this.Clear();
				this.getGroupModerators(parent_category_id);
				foreach (Forum_GroupRow row in Forum_Group.Rows)
				{
					// remove from child category;
					Forum_GroupDAO.removeFromGroup(child_category_id, row.MemberId);
					// add to child category.
					Forum_GroupDAO.addToGroup(child_category_id, row.MemberId, row.IsAdmin, row.IsModerator);
				}

				return true;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return false;
		}

		/// <summary>
		/// Inherits members;
		/// </summary>
		public bool inheritGroupMembers(int parent_category_id, int child_category_id)
		{
			try
			{
				// Copies every parent row, admins and moderators included, and each row keeps its
				// own flags.
				this.Clear();
				// get parent group members
				this.getGroupMembers(parent_category_id);
				foreach (Forum_GroupRow row in Forum_Group.Rows)
				{
					// remove from child category;
					Forum_GroupDAO.removeFromGroup(child_category_id, row.MemberId);
					// add to child category.
					Forum_GroupDAO.addToGroup(child_category_id, row.MemberId, row.IsAdmin, row.IsModerator);
				}
				
				return true;
			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}

			return false;
		}
	}
}
