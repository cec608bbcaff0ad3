/*
 * Reads and writes forum member rows through OLE DB, holding the results in the Forum_Member table
 * of the typed DataSet this class inherits. Each load method clears the DataSet, fills it from a
 * query with positional "?" parameters, replaces DBNull values with type defaults via handleNulls,
 * and then fills display columns such as full_name, joined_date, website_link and email_link. That
 * order matters because the display setters compare strings against "" and read typed properties
 * that would throw on DBNull. update() writes every pending row change back through a generated
 * command set, so login and logout change a loaded row and then save it. The loads, update and the
 * identity lookup all share the one connection opened in the constructor, while isForumAdmin opens
 * its own.
 */
using System;
using System.Data;
using System.Data.OleDb;
using fentedor.bin;

namespace fentedor.forum.DAL.DAO {
/// <summary>
/// Each instance keeps only the result of its latest load, because every load method calls Clear
/// first.
/// </summary>
public class Forum_MemberDAO : Forum_MemberDS {
#region "Local Vars"
		/// <summary>
		/// Opened once in the constructor and used by every query, by update and by the identity
		/// lookup in adapter_RowUpdated.
		/// </summary>
		OleDbConnection connection;
		#endregion 	

	/// <summary>
	/// If Open throws, the error is swallowed and the instance is still created.
	/// </summary>
	public Forum_MemberDAO() {
		connection = new OleDbConnection(ConfigMgr.GetConnectionString());
		ConfigMgr.CloseOnPageUnload(connection);
		try {
			connection.Open();
		}
		catch { }
	}




#region "Save"
	/// <summary>
	/// Saves every added, changed or deleted row in the table; any exception is logged rather than
	/// thrown, so callers such as login go on as if the save worked.
	/// </summary>
	public void update() {
		try {
			OleDbDataAdapter adapter = new OleDbDataAdapter(
				"select ID,name_last,name_first,email,password,website_url,active,forum_avatar,member_date,company,admin,GUID,country,post_count,logged_in,team_member,hide_email,allow_messaging,signature from forum_member", connection); 

			// After each inserted row, this handler copies the database-assigned ID back into that
			// row.
			adapter.RowUpdated += new OleDbRowUpdatedEventHandler(adapter_RowUpdated);
			// The builder is never stored because constructing it ties it to the adapter, which
			// then generates insert, update and delete commands from this select's column list.
			new OleDbCommandBuilder(adapter);
			adapter.Update(this,"forum_member");
			//fix nulls
			handleNulls();

			// After the save, handleNulls runs and the display columns are rebuilt for every row,
			// so the rows still have them when shown.
			foreach(Forum_MemberRow row in Forum_Member.Rows) {
				setFullName(row);
				setJoinedDate(row);
				setWebsiteLink(row);
				setEmailLink(row);
			}
		}
		catch(Exception ex) {
			MGLogger.logError(ex);
		}
	}

	/// <summary>
	/// Runs once per row that Update writes, but only an insert changes the row.
	/// </summary>
	private void adapter_RowUpdated(object column, OleDbRowUpdatedEventArgs args) {
		// SELECT @@IDENTITY returns the last identity created on this connection, so it must run
		// on the same connection the adapter used for the insert.
		OleDbCommand sqlnewID = new OleDbCommand("SELECT @@IDENTITY", connection);
		if(args.StatementType == StatementType.Insert) {
			// Insert the new ID into the Main DataTable for SQl Server
			args.Row["ID"] = Convert.ToInt32(sqlnewID.ExecuteScalar().ToString());	
		
		}
	}




#endregion

#region "Load"

	/// <summary>
	/// handleNulls make sure null fields get set to the proper values for the fields
	/// </summary>
	private void handleNulls() {
		try {
			// Walks every cell of every row. Assigning a default changes an Unchanged row to
			// Modified, so a later update() also sends these defaults to the database.
			foreach(Forum_MemberRow row in Forum_Member.Rows) {
				foreach(DataColumn myColumn in Forum_Member.Columns) {
					if(row[myColumn] is System.DBNull) {
						#region "Const"
				
						// The switch compares full type names. Columns of any type not listed
						// here, such as Double, stay DBNull.
						switch(myColumn.DataType.ToString()) {
							case "System.String":							
								row[myColumn] = "";
								break;
					case "System.Int32":
						row[myColumn] = 0;
						break;
					case "System.Boolean":
						row[myColumn] = false;
						break;
					// A missing date becomes the current time, so a member with no member_date
					// shows today's date as joined_date.
					case "System.DateTime":
							row[myColumn] = DateTime.Now;
						break;	
					case "System.Decimal":
						row[myColumn] = 0;
						break;
						}
						#endregion
					}
				}
			}
		}
		catch(Exception ex) {
			MGLogger.logError(ex);
		}
	}

	/// <summary>
	/// Matches email, password and a nonzero active flag, then returns the first match or null when
	/// nothing matches.
	/// </summary>
	public Forum_MemberRow login(string email, string password) {
		string sql = "SELECT * from forum_member where email = ? and password = ? and active <> 0";
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		// OLE DB binds parameters by position, not by name, so they must be added in the same
		// order as the "?" marks in the SQL.
		thecommand.Parameters.Add("@email", email);
		thecommand.Parameters.Add("@password", password);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		// The adapter's default missing-schema handling adds any returned column the typed table
		// does not already define.
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		if(Forum_Member.Rows.Count > 0) {
			Forum_MemberRow row = (Forum_MemberRow)Forum_Member.Rows[0];
			setFullName(row);
			setJoinedDate(row);
			setWebsiteLink(row);
			setEmailLink(row);
			
			//show as logged in
			row.logged_in = true;	
			// The saved row is still returned if update fails, because update logs the error
			// instead of throwing.
			update();	

			return row;			
		}

		return null;
	}

	/// <summary>
	/// Unlike login, this looks up the member by email and GUID with no active check. It clears
	/// logged_in and saves, but does not fill the display columns.
	/// </summary>
	public Forum_MemberRow logout(string email, string GUID) {
		string sql = "SELECT * from forum_member where email = ? and GUID = ?";
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		thecommand.Parameters.Add("@email", email);
		thecommand.Parameters.Add("@GUID", GUID);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		if(Forum_Member.Rows.Count > 0) {
			Forum_MemberRow row = (Forum_MemberRow)Forum_Member.Rows[0];
			//show as Logged off
			row.logged_in = false;	
			update();	
			return row;			
		}

		return null;
	}

	/// <summary>
	/// Skips handleNulls and the display setters, and leaves any matched rows in the DataSet for
	/// the caller.
	/// </summary>
	public bool emailInUse(string email) {
		string sql = "SELECT * from forum_member where email = ?";
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		thecommand.Parameters.Add("@email", email);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		if(Forum_Member.Rows.Count > 0) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Looks up a member by ID and fills the display columns. Returns null when no row matches.
	/// </summary>
	public Forum_MemberRow loadForumMember(int memberID) {
		string sql = "SELECT * from forum_member where id = ?";
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		thecommand.Parameters.Add("@memID", memberID);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		if(Forum_Member.Rows.Count > 0) {
			Forum_MemberRow row = (Forum_MemberRow)Forum_Member.Rows[0];
			setFullName(row);
			setJoinedDate(row);
			setWebsiteLink(row);
			setEmailLink(row);
			return row;			
		}

		return null;
	}

	public Forum_MemberRow loadForumMemberByGUID(string GUID) {
		string sql = "SELECT * from forum_member where GUID = ?";
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		thecommand.Parameters.Add("@GUID", GUID);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		// Display columns are set on every matched row before the first one is returned, so other
		// rows in the table are also ready to show.
		foreach(Forum_MemberRow row in Forum_Member.Rows) {
			setFullName(row);
			setJoinedDate(row);
			setWebsiteLink(row);
			setEmailLink(row);
		}

		if(Forum_Member.Rows.Count > 0) {
			return (Forum_MemberRow)Forum_Member.Rows[0];
		}

		return null;
	}

	public Forum_MemberRow loadForumMemberByEmail(string email) {
		string sql = "SELECT * from forum_member where email = ?";
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		thecommand.Parameters.Add("@email", email);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		foreach(Forum_MemberRow row in Forum_Member.Rows) {			
			setFullName(row);
			setJoinedDate(row);
			setWebsiteLink(row);
			setEmailLink(row);
		}

		if(Forum_Member.Rows.Count > 0) {
			return (Forum_MemberRow)Forum_Member.Rows[0];
		}

		return null;
	}

	/// <summary>
	/// Returns the row count and leaves the rows in the table. The admin flag only chooses the
	/// email format: admins get a mailto link even when hide_email is set, while others see
	/// "private" for hidden addresses.
	/// </summary>
	public int loadLoggedInForumMembers(bool admin) {
		string sql = "SELECT * from forum_member where logged_in = 1 ORDER BY name_first";
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		foreach(Forum_MemberRow row in Forum_Member.Rows) {			
			setFullName(row);
			setJoinedDate(row);
			setWebsiteLink(row);			
			if(admin) {
				setEmailLink(row);
			}
			else {
				setEmailPublicLink(row);
			}
		}

		return Forum_Member.Rows.Count;
	}

	/// <summary>
	/// Lists team members for a category by joining two queries with UNION. The first returns
	/// members who have a forum_group row for that category, carrying that row's admin and
	/// moderator flags plus is_group_member 1. The second returns the remaining team members with
	/// all three flags set to 0. For example, a team member who moderates category 5 gets 0,1,1,
	/// and a team member with no row for category 5 gets 0,0,0.
	/// </summary>
	public int loadTeamMembers(int category_id) {
		string sql = "SELECT forum_member.ID,forum_member.name_last,forum_member.name_first,forum_member.member_date, ";
		sql += "forum_group.IsAdmin as is_cat_admin, forum_group.IsModerator as is_cat_moderator, 1 as is_group_member ";
	       	sql += "from forum_member LEFT JOIN forum_group ";
		sql += "on forum_member.ID = forum_group.MemberId ";
		// Because this WHERE tests forum_group.categoryId, only members who have a group row for
		// the category pass this half of the union.
		sql += "where forum_member.team_member = 1 AND forum_group.categoryId = ? ";
		sql += "UNION ";
		sql += "select forum_member.ID,forum_member.name_last,forum_member.name_first,forum_member.member_date, ";
		sql += "0 as is_cat_admin, 0 as is_cat_moderator, 0 as is_group_member from forum_member ";
		sql += "where forum_member.team_member = 1 AND forum_member.id not in ";
		sql += "(select memberId from forum_group where categoryId = ?)";
		sql += "ORDER BY forum_member.name_first";
		
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		// There are two "?" marks, so the same value is bound twice in positional order.
		thecommand.Parameters.Add("@category_id", category_id);
		thecommand.Parameters.Add("@category_id", category_id);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		// Only a few member columns are selected. The rest arrive as DBNull and handleNulls sets
		// them to defaults, which is why only the name and date display columns are set here.
		foreach(Forum_MemberRow row in Forum_Member.Rows) {			
			setFullName(row);
			setJoinedDate(row);
		}

		return Forum_Member.Rows.Count;
	}

	/// <summary>
	/// Returns non-admin members whose group row for the category has both IsAdmin and IsModerator
	/// set to 0.
	/// </summary>
	public int loadCategoryMembers(int category_id) {
		string sql = "SELECT forum_member.ID,forum_member.name_last,forum_member.name_first,forum_member.member_date ";
	       	sql += "from forum_member where forum_member.admin = 0 AND forum_member.ID IN ";
		sql += "(select MemberId from forum_group where categoryId = ? AND IsAdmin = 0 AND IsModerator = 0) ";
		sql += "ORDER BY forum_member.name_first";
		
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		thecommand.Parameters.Add("@category_id", category_id);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		foreach(Forum_MemberRow row in Forum_Member.Rows) {			
			setFullName(row);
			setJoinedDate(row);
		}

		return Forum_Member.Rows.Count;
	}

	/// <summary>
	/// The reverse set: non-admin members with no forum_group row at all for the category.
	/// </summary>
	public int loadNonCategoryMembers(int category_id) {
		string sql = "SELECT forum_member.ID,forum_member.name_last,forum_member.name_first,forum_member.member_date ";
	       	sql += "from forum_member where forum_member.admin = 0 AND forum_member.ID NOT IN ";
		sql += "(select MemberId from forum_group where categoryId = ?) ";
		sql += "ORDER BY forum_member.name_first";
		
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		thecommand.Parameters.Add("@category_id", category_id);

		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		foreach(Forum_MemberRow row in Forum_Member.Rows) {			
			setFullName(row);
			setJoinedDate(row);
		}

		return Forum_Member.Rows.Count;
	}

	/// <summary>
	/// Static, so it opens its own connection and closes it in the finally block. If no row
	/// matches, the null result fails the bool cast. Like any other error, that is caught and
	/// logged, and the method returns false.
	/// </summary>
	public static bool isForumAdmin(int member_id) {
	try {
		OleDbConnection connection = new OleDbConnection(ConfigMgr.GetConnectionString());
		try {
			connection.Open();
		}
		catch { }

		bool admin;
		try {
			string sql = "select admin from Forum_Member where ID = ?";
			OleDbCommand thecommand = new OleDbCommand(sql, connection);
			thecommand.Parameters.Add("@member_id", member_id);
			admin = (bool)thecommand.ExecuteScalar();
		}
		finally {
			try {
				connection.Close();
			}
			catch { }
		}
		return admin;
		}
		catch (Exception ex) {
			MGLogger.logError(ex);
		}

		return false;
	}

	/// <summary>
	/// Builds the WHERE clause from whichever filters are not empty, each one a like '%value%'
	/// parameter. For example, with admin false, name_first "jo", email "x", and_or "or" and the
	/// other filters empty, the SQL becomes "SELECT * from forum_member WHERE active &lt;&gt; 0 AND
	/// name_first like ? OR email like ? " with the values "%jo%" and "%x%".
	/// </summary>
	public int searchMembers(string name_first, string name_last, string email, string company, string and_or, bool admin) {
		//sql to load forum members
		string sql = "SELECT * from forum_member ";
		string prev_condition = "WHERE";
		// Any value other than "OR", ignoring case and surrounding spaces, and including null,
		// joins the conditions with AND.
		string join_word = (and_or != null && and_or.Trim().ToUpper() == "OR") ? "OR" : "AND";
		System.Collections.ArrayList search_values = new System.Collections.ArrayList();
		// Only non-admin searches add the active filter. When it is added, the first search
		// condition starts with AND instead of WHERE.
		if (admin != true) {
			sql += "WHERE active <> 0 ";
			prev_condition = "AND";
		}
		if (name_first != "")	{
			sql += prev_condition + " name_first like ? ";
			search_values.Add("%" + name_first + "%");
			prev_condition = join_word;			
		}	
		if (name_last != "") {
			sql += prev_condition + " name_last like ? ";	
			search_values.Add("%" + name_last + "%");
			prev_condition = join_word;
		}	
		if (email != "") {
			sql += prev_condition + " email like ? ";		
			search_values.Add("%" + email + "%");
			prev_condition = join_word;
		}
		// company is the last condition, so prev_condition does not need to change after it.
		if (company != "") {
			sql += prev_condition + " company like ? ";	
			search_values.Add("%" + company + "%");
		}	
		
		//reset data
		this.Clear();

		OleDbCommand thecommand = new OleDbCommand(sql, connection);
		// Parameters are added in the same order the conditions were appended, which matches the
		// order of the "?" marks.
		for (int i = 0; i < search_values.Count; i++) {
			thecommand.Parameters.Add("@p" + i.ToString(), search_values[i]);
		}
		OleDbDataAdapter newda =new OleDbDataAdapter(thecommand);
		newda.Fill(this, Forum_Member.TableName);

		//fix nulls
		handleNulls();

		foreach(Forum_MemberRow row in Forum_Member.Rows) {
			setFullName(row);
			setJoinedDate(row);
			setWebsiteLink(row);			
			if(admin) {
				setEmailLink(row);
			}
			else {
				setEmailPublicLink(row);
			}
		}			

		return Forum_Member.Rows.Count;
	}

#endregion

#region "Utils"
	/// <summary>
	/// Get Full Name Link (a href=) 
	/// </summary>
	/// <param name="row"></param>
	/// <returns></returns>
	public string full_name_link(Forum_MemberRow row, int wrap_length) {
		return getFullNameLink(row, wrap_length);
	}

	/// <summary>
	/// setFullName(Forum_MemberRow row) sets the full_name of the member
	/// </summary>
	/// <param name="row"></param>
	private void setFullName(Forum_MemberRow row) {
		// Expects handleNulls to have run already, because the typed properties throw on DBNull
		// and any exception leaves full_name empty.
		try {
			System.Text.StringBuilder fnBuffer = new System.Text.StringBuilder();
			//first name
			fnBuffer.Append(row.name_first);
			//last name
			if (row.name_last != "") {				
					//space between first & last
					fnBuffer.Append(" ");
					fnBuffer.Append(row.name_last);
			}
			// For example, first "" and last "Lee" builds " Lee", which trims to "Lee". When both
			// names are empty, the email is used instead.
			if(fnBuffer.ToString().Trim() == "") {
				row.full_name = row.email;
			}
			else {
				row.full_name = fnBuffer.ToString().Trim();
			}
		}
		catch(Exception) {
			row.full_name = "";
		}
	}

	/// <summary>
	/// setWebsiteLink(Forum_MemberRow row)
	/// </summary>
	/// <param name="row"></param>
	private void setWebsiteLink(Forum_MemberRow row) {
		try {
			row.website_link = getWebsiteLink(row);
		} 
		catch(Exception ex) {
			MGLogger.logError(ex);
		}
	}

	/// <summary>
	/// setEmailLink(Forum_MemberRow row)
	/// </summary>
	/// <param name="row"></param>
	private void setEmailLink(Forum_MemberRow row) {
		try {
			//null or empty value check
			if(row.email == null || row.email == "") {
				return;
			}

			//string builder to build string
			System.Text.StringBuilder bldr = new System.Text.StringBuilder();

			//Build format: <a href="mailto:email">Email us</a>
			//start email link
			bldr.Append("<a href=\"mailto:");
			bldr.Append(System.Web.HttpUtility.HtmlAttributeEncode(row.email));
			bldr.Append("\">");
			//email address
			bldr.Append(System.Web.HttpUtility.HtmlEncode(row.email));
			//finish link
			bldr.Append("</a>");

			//set the local variable
			row.email_link = bldr.ToString();
		} 
		catch(Exception ex) {
			MGLogger.logError(ex);
		}
	}


	/// <summary>
	/// setEmailPublicLink(Forum_MemberRow row)
	/// </summary>
	/// <param name="row"></param>
	private void setEmailPublicLink(Forum_MemberRow row) {
		// hide_email is checked first, so a hidden address shows as "private" even when the email
		// is empty.
		try {
			//null or empty value check
				if(row.hide_email) {
				row.email_link = "private";
				}
				else {
				if(row.email == null || row.email == "") {
				return;
				}

				//string builder to build string
				System.Text.StringBuilder bldr = new System.Text.StringBuilder();

				//Build format: <a href="mailto:email">Email us</a>
				//start email link
				bldr.Append("<a href=\"mailto:");
				bldr.Append(System.Web.HttpUtility.HtmlAttributeEncode(row.email));
				bldr.Append("\">");
				//email address
				bldr.Append(System.Web.HttpUtility.HtmlEncode(row.email));
				//finish link
				bldr.Append("</a>");

				//set the local variable
				row.email_link = bldr.ToString();
			}
			} 
		catch(Exception ex) {
			MGLogger.logError(ex);
		}
	}


	/// <summary>
	/// getFullNameLink(Forum_MemberRow row)
	/// This functions links to the member profile and
	/// does simple text wrapping
	/// </summary>
	/// <param name="row"></param>
	/// <returns></returns>
	private string getFullNameLink(Forum_MemberRow row, int wrap_length) {
		// Returns "" if any step throws. A wrap_length of 0 turns wrapping off.
		try {
			string text_name = row.full_name;

			//wrap text into lines
			if( wrap_length != 0	&& text_name.Length > wrap_length ) {
				System.Text.StringBuilder textbldr = new System.Text.StringBuilder();
				bool more_wrap = true;
				int i = 0;
				// Cuts the name into wrap_length-sized pieces with "\n" between them. For example,
				// "Alexander Hamilton" (18 chars) with wrap_length 8 becomes "Alexande", "r
				// Hamilt" and "on".
				while(more_wrap) {
					int j = wrap_length;
					if((i + j) > text_name.Length) {
						j = text_name.Length - i;}
					textbldr.Append(text_name.Substring(i,j));
					i+=wrap_length;
					if(text_name.Length > i) {
						textbldr.Append("\n");
					}
					else {
						more_wrap = false;
					}
				}
				text_name = textbldr.ToString();
			}

			//build link to member profile
			//<a href="forum_profile&id=2" class="forumAuthorName" title="View Profile">
			System.Text.StringBuilder bldr = new System.Text.StringBuilder();
			bldr.Append("<a href=\"" + ConfigMgr.GetPageDirectory() + "forum_profile&id=");
			bldr.Append(row.ID.ToString());
			bldr.Append("\" class=\"forumAuthorName\" title=\"View member profile\">");
			// The name is HTML-encoded before each "\n" is replaced, so the <br> tags added here
			// are not themselves encoded.
			bldr.Append(System.Web.HttpUtility.HtmlEncode(text_name).Replace("\n", "<br>"));
			bldr.Append("</a>");
			return bldr.ToString();
		}
		catch(Exception) {
			return "";
		}
	}

	private void setJoinedDate(Forum_MemberRow row) {
		try {
			// ToShortDateString formats the date using the current thread culture.
			row.joined_date = row.member_date.ToShortDateString();
		}
		catch(Exception) {
			row.joined_date = "";
		}
	}	

	public string getAvatarImage(Forum_MemberRow row) {
		// The null check must come before the forum_avatar read, because the typed property throws
		// on DBNull.
		try {
			//validate
			if(row.Isforum_avatarNull() || row.forum_avatar == "")
				return "";
			//build image
			System.Text.StringBuilder bldr = new System.Text.StringBuilder();
			//<img src="forum_user/username_image.jpg"/>
			bldr.Append("<img src=\"" + ConfigMgr.GetAvatarUserDirectory());
			bldr.Append(row.forum_avatar);
			bldr.Append("\"/>");
			return bldr.ToString();
		}
		catch(Exception) {
			return "";
		}
	}

	public string getAvatarImageAbsolute(Forum_MemberRow row) {
		try {
			//validate
			if(row.Isforum_avatarNull() || row.forum_avatar == "")
				return "";
			//build image
			System.Text.StringBuilder bldr = new System.Text.StringBuilder();
			//<img src="cid:1_user.jpg"/>
			bldr.Append("<img src=\"cid:");
			bldr.Append(row.forum_avatar);
			bldr.Append("\"/>");
			return bldr.ToString();
		}
		catch(Exception ex) {
			MGLogger.logError(ex);
			return "";
		}
	}

	public string getWebsiteLink(Forum_MemberRow row) {
		try {
			//validate
			if(row.website_url == null || row.website_url == "") {
				return "";}
			//build link, to a web address: as registration does, http:// unless the member wrote http:// or https://
			System.Text.StringBuilder bldr = new System.Text.StringBuilder();
			bldr.Append("<a href=\"");
			bldr.Append(System.Web.HttpUtility.HtmlAttributeEncode(row.website_url.StartsWith("http://") || row.website_url.StartsWith("https://") ? row.website_url : "http://" + row.website_url));
			bldr.Append("\" target=\"_blank\">");
			bldr.Append(System.Web.HttpUtility.HtmlEncode(row.website_url));
			bldr.Append("</a>");
			return bldr.ToString();
		}
		catch(Exception) {
			return "";
		}
	}

	public string getEmailLink(Forum_MemberRow row) {
	// This public version returns the email HTML instead of setting email_link. It returns
	// "private" for a hidden address, "" for an empty one, and "" if anything throws.
	try {
			//validate
			if(row.hide_email) {
				return "private"; }
			//validate
			if(row.email == null || row.email == "") {
				return ""; }
			//build link
			System.Text.StringBuilder bldr = new System.Text.StringBuilder();
			bldr.Append("<a href=\"mailto:");
			bldr.Append(System.Web.HttpUtility.HtmlAttributeEncode(row.email));
			bldr.Append("\">");
			bldr.Append(System.Web.HttpUtility.HtmlEncode(row.email));
			bldr.Append("</a>");
			return bldr.ToString();
		}
		catch(Exception) {
			return "";
		}
	}
#endregion
}
}
