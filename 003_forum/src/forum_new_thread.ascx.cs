/*
 * Lets a logged-in member start a new thread, with an optional first post and attachments, in the
 * category named by the category_id query string. Page_Load loads that category into the category
 * field and stores a navigator whose return URL points back here. Page_PreRender then acts on the
 * hidden action field, which selects attach, delete or submit, and redraws the form. Pending
 * attachments are kept between postbacks in Session["fileHash"], a Hashtable keyed by file name,
 * and saveFile is called on them only after the thread and its first post have been stored. On
 * submit, a visible post updates counters and starts background mail and stats threads, while a
 * pending post notifies moderators instead.
 */
namespace fentedor.forum{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using fentedor.forum.DAL.DAO;
	using System.Collections;
	using fentedor.forum.DAL;
	using System.Security.Cryptography;
	using System.Threading;
	using Microsoft.Win32;
	using fentedor.bin;




	/// <summary>
	///		Summary description for forum_new_thread.
	/// </summary>
	public class forum_new_thread : fentedor.forum.forum_Base
	{
		protected System.Web.UI.WebControls.Label lblNewAuthor;
		protected FredCK.FCKeditorV2.FCKeditor postBackBody;
		protected System.Web.UI.HtmlControls.HtmlInputHidden postBackCategoryId;
		protected System.Web.UI.WebControls.TextBox txtSubject;
		protected System.Web.UI.WebControls.Label lblCategoryName;
		protected System.Web.UI.WebControls.CheckBox CheckBox1;
		protected System.Web.UI.WebControls.Label lblWatchDescription;
		protected System.Web.UI.WebControls.CheckBox chkAddWatch;
		protected System.Web.UI.WebControls.PlaceHolder plcNewThreadTable;
		protected System.Web.UI.WebControls.PlaceHolder plcCategoryLocked;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected System.Web.UI.WebControls.HyperLink continue_link;
		protected System.Web.UI.WebControls.PlaceHolder plcCategoryModerated;
		protected String postText;
		/// <summary>
		/// Set by Page_Load from category_id. It stays null if the query string is missing or not a
		/// number, and then loadNewThreadInfo leaves every placeholder as it is. submitForumThread
		/// reloads it by ID before changing its counters.
		/// </summary>
		private fentedor.forum.DAL.Forum_CategoryDS.Forum_CategoryRow category = null;
		protected System.Web.UI.WebControls.PlaceHolder plcAttachmentList;
		/// <summary>
		/// A fresh empty table on each request. The attachment methods replace it with
		/// Session["fileHash"] when that exists, so after them it holds the session's list.
		/// </summary>
		protected	System.Collections.Hashtable attachments = new System.Collections.Hashtable();
		protected System.Web.UI.WebControls.Label ResultsMessage;
		protected System.Web.UI.WebControls.PlaceHolder plcAttachFile;
		protected System.Web.UI.HtmlControls.HtmlInputFile UploadFile;
		protected System.Web.UI.HtmlControls.HtmlInputButton uploadButton;
		protected System.Web.UI.HtmlControls.HtmlInputHidden action;
		protected System.Web.UI.HtmlControls.HtmlInputHidden fileName;
		protected System.Web.UI.WebControls.PlaceHolder plcAddWatch;


		/// <summary>
		/// Runs after Page_Load, so category is already loaded. Visitors without a member in
		/// session are sent to the login page before any action is handled.
		/// </summary>
		private void Page_PreRender(object sender, System.EventArgs e)
		{	
			

			if(Session[ConfigMgr.GetAppPrefix()  + "member"]== null)
			{
				try
				{
					this.Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login");
				}catch{}
				return;
			}

			// An empty action means an ordinary load or postback. A non-empty value selects one
			// operation to run before the form is redrawn.
			if(action.Value != "")
			{
				// The typed body is kept so that loadNewThreadInfo puts it back into the editor
				// after an attach or delete round trip, instead of refilling it with the
				// signature.
				this.postText = this.postBackBody.Value;
				switch(action.Value)
				{
					
						
					case "attach_file":
						
						attachFile();
						break;
						

					case "delete_attachment":
						

						deleteAttachment(this.fileName.Value);
						
						break;
						

					case "submit_thread":
					

						submitForumThread();
						
						// The method returns here and skips editor setup and the redraw, because
						// submitForumThread sets the visible panels itself, redirects, or redraws
						// the form on error.
						return;
						
				}
			}
			else
			{
				if(!this.Page.IsPostBack)
				{
					// On the first GET, attachments left over from an earlier visit are dropped so
					// they can't end up on this thread.
					Session["fileHash"] = null;
				}
			}

			

			try
			{
				postBackBody.BasePath = ConfigMgr.getBasePath() + "FCKeditor/";
				postBackBody.SkinPath = ConfigMgr.getBasePath() + "FCKeditor/editor/skins/" + ConfigMgr.GetTextBoxButtonType() + "/";
			}
			catch(Exception err)
			{
				MGLogger.logError(err);
			}

			if(!this.Page.IsPostBack)
			{
				updateForumTracker();
			}

			loadNewThreadInfo();

			

			
		}

		/// <summary>
		/// Builds the breadcrumb trail by following parent_category_id_fk upward until it reaches
		/// 0, then lists the categories root first. For example, with category 7 whose parent is 3,
		/// and 3 whose parent is 0, catids becomes [7,3], is reversed to [3,7], and the crumbs read
		/// Forum Home, 3's title, 7's title, New Thread. Any failure, such as a bad query string,
		/// is only logged.
		/// </summary>
		private void updateForumTracker()
		{
			try 
			{
				forum_navbar.addCrumb("Forum Home",ConfigMgr.GetPageDirectory() + "forum");
				fentedor.forum.DAL.DAO.Forum_CategoryDAO cat_data = new fentedor.forum.DAL.DAO.Forum_CategoryDAO();
				fentedor.forum.DAL.Forum_CategoryDS.Forum_CategoryRow cat_data_row;
				int current_cat = int.Parse(Request.QueryString["category_id"]);
				cat_data_row = cat_data.getForumCategory(current_cat);
				
				Hashtable cats = new Hashtable();
				ArrayList catids = new ArrayList();
				cats.Add(cat_data_row.ID, cat_data_row.title);
				catids.Add(cat_data_row.ID);

				current_cat = cat_data_row.parent_category_id_fk;
				while (current_cat != 0)
				{
					cat_data_row = cat_data.getForumCategory(current_cat);
					current_cat = cat_data_row.parent_category_id_fk;
					// If an ID comes up twice, Hashtable.Add throws, and the trail stops in the
					// catch below.
					cats.Add(cat_data_row.ID, cat_data_row.title);
					catids.Add(cat_data_row.ID);
				}

				catids.Reverse();

				foreach(int id in catids)
				{
					string title = (string)cats[id];
					forum_navbar.addCrumb(title,ConfigMgr.GetPageDirectory() + "forum_threads&category_id=" + id.ToString());
				}

				forum_navbar.addCrumb("New Thread",ConfigMgr.GetPageDirectory() + "forum_new_thread&category_id=" + cat_data_row.ID.ToString());


			}
			catch(Exception err)
			{
				MGLogger.logError(err);
			}
		}

		/// <summary>
		/// Decides which panel shows. A locked category shows the locked message unless the member
		/// has the site admin flag; group admin rights are not checked here. Otherwise it fills in
		/// the form: category name, encoded author name, editor body, watch option and attachment
		/// controls.
		/// </summary>
		private void loadNewThreadInfo()
		{
			try
			{
				bool is_admin = false;
				Forum_MemberDAO member_dao = new Forum_MemberDAO();
				fentedor.forum.DAL.Forum_MemberDS.Forum_MemberRow member = null;

				try
				{
					member = (fentedor.forum.DAL.Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
					if(member == null)
					{
						try
						{
							this.Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login");
						}catch{}
					}
					is_admin = member.admin;
				}
				catch(Exception){}

				if(category != null)
				{
					if(category.locked && !is_admin)
					{
						// is this cat locked and the member is *NOT* an admins
						
						this.plcNewThreadTable.Visible = false;
						this.plcCategoryLocked.Visible = true;
						this.plcCategoryModerated.Visible = false;

					}
					else
					{
						this.plcNewThreadTable.Visible = true;
						this.plcCategoryLocked.Visible = false;
						this.plcCategoryModerated.Visible = false;
						postBackCategoryId.Value = category.ID.ToString();

						lblCategoryName.Text = category.title;
						lblNewAuthor.Text = Server.HtmlEncode(((fentedor.forum.DAL.Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"]).full_name);
						// postText is non-null only on postbacks that carried an action. On a
						// first load the body starts with two line breaks followed by the member's
						// signature, if they have one.
						if(postText != null)
						{
							postBackBody.Value = postText;
						}
						else
						{
							if(member.signature != "")
							{
								postBackBody.Value = "<br>" + "<br>" + member.signature;
							}
						}

						//check to see if we are already watching this category
						if(Forum_WatchDAO.isMemberWatchingCategory(member.ID, category.ID))
						{
							// The watch checkbox is hidden when the member already watches this
							// category.
							this.plcAddWatch.Visible = false;
						}

						// Both attachment panels start hidden. The upload panel shows when the
						// configuration allows attachments or the member is an admin, and the list
						// shows only when files are pending.
						this.plcAttachFile.Visible = false;	
						this.plcAttachmentList.Visible = false;
						if(ConfigMgr.AllowAttachments() || is_admin)
						{
							this.plcAttachFile.Visible = true;
							if(attachments.Values.Count > 0)
							{
								this.plcAttachmentList.Visible = true;
								displayFiles();
							}
						}

					}
				}



			}
			catch(Exception err)
			{
				MGLogger.logError(err);
			}


		}

		/// <summary>
		/// The order of steps matters. The thread row is saved first so its ID exists, then the
		/// post that points to it. Counters are updated only for a post that isn't pending, and
		/// attachments are saved last, once everything else has succeeded. An exception at any step
		/// is logged and the form is shown again with an error message.
		/// </summary>
		private void submitForumThread()
		{
			try
			{
				Forum_MemberDAO mem = new Forum_MemberDAO();
				fentedor.forum.DAL.Forum_MemberDS.Forum_MemberRow member;
				
				member = (fentedor.forum.DAL.Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix() + "member"];
				if(member == null)
				{
					try
					{
						this.Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login");
					}catch{}
				}
				
				// The member is read again from the database so that post_count is current before
				// it is incremented.
				member = mem.loadForumMember(member.ID);

				bool is_admin;
				is_admin = member.admin;

				// is the member a category admin?
				if(!is_admin)
				{
					// Admin rights here also cover a group admin of this category.
					is_admin = Forum_GroupDAO.isGroupAdmin(category.ID, member.ID);
				}

				Forum_CategoryDAO cat_dao = new Forum_CategoryDAO();
				// The category is reloaded so that the lock state and counts are current before
				// they are checked and incremented.
				category = cat_dao.getForumCategory(this.category.ID);


				// is this category locked and the member is not an admin?
				if(category.locked && !is_admin)
				{
					// A locked category blocks non-admins: nothing is saved and no message is set.
					return;
				}

				Forum_ThreadDAO thread_data = new Forum_ThreadDAO();
					
				fentedor.forum.DAL.Forum_ThreadDS.Forum_ThreadRow thread = thread_data.Forum_Thread.NewForum_ThreadRow();
				
				thread.active = true;
				
				// threads in a moderated category start out pending
				if(category.is_moderated)
				{
					thread.pending = true;
				}
				else
				{
					thread.pending = false;
				}

				// is the member is category admin / admin then no pending required
				if(is_admin || Forum_GroupDAO.isGroupModerator(category.ID, member.ID))
				{
					// Worked case: in a moderated category an ordinary member's thread is pending,
					// while the same member as a group moderator or admin gets pending false. In
					// an unmoderated category threads are never pending.
					thread.pending = false;
				}

				thread.forum_category_id_fk = category.ID;
				thread.locked = false;
				thread.thread_title = txtSubject.Text.Trim();
				thread.last_forum_post_author = member.full_name;
				thread.last_forum_post_author_id_fk = member.ID;
				thread.last_forum_post_date = DateTime.Now;
				thread.member_id_fk = member.ID;
				// Starts at 0 and rises only below, when the post is visible. A pending thread
				// keeps 0.
				thread.post_count = 0;
				thread.create_date = DateTime.Now;

				thread_data.Forum_Thread.Rows.Add(thread);
				// Saving before building the post matters, since the post takes thread.ID as its
				// foreign key.
				thread_data.update();


					
				Forum_PostDAO post_data = new Forum_PostDAO();
					
				fentedor.forum.DAL.Forum_PostDS.Forum_PostRow post = post_data.Forum_Post.NewForum_PostRow();
				
					
				post.active = true;
				post.pending = thread.pending;
				post.body = postBackBody.Value;
				post.forum_thread_id_fk = thread.ID;
				post.forum_category_id_fk = this.category.ID;
				// Using the same timestamp keeps the thread's last-post date and the post date
				// equal.
				post.post_date = thread.last_forum_post_date;
				post.subject = txtSubject.Text.Trim();
				post.member_id_fk = member.ID;
				
				post_data.Forum_Post.Rows.Add(post);
				post_data.update();

				// Only a visible post counts. A pending post leaves the thread, member and
				// category counters untouched and does not become the category's last post.
				if(!post.pending)
				{

					thread.last_forum_post_id_fk = post.ID;
					thread.post_count++;

					member.post_count++;

					category.last_forum_post_id_fk = post.ID;
					category.last_forum_post_author = member.full_name;
					category.last_forum_post_author_id_fk = member.ID;
					category.last_forum_post_date = thread.last_forum_post_date;
					category.thread_count++;
					category.post_count++;

					// Member, thread and category are saved in turn, then the category's display
					// data is updated recursively.
					mem.update();
					thread_data.update();
					cat_dao.update();
					cat_dao.updateRecursiveCategoryDisplay(category,true);

					// update member's session with the latest post & post count
					Session[ConfigMgr.GetAppPrefix() + "member"] = member;


					// ------------------ Send Email to Watches for this thread -----------------
					MailManager email_watches = new MailManager();
					// The watch message is prepared here and sent by sendMessage on a separate
					// thread, so the request does not wait for mail.
					email_watches.sendWatches(post,member);
					Thread email_thread_watches = new Thread(new ThreadStart(email_watches.sendMessage));
					email_thread_watches.Start();

					Forum_StatsDAO forum_stats = new Forum_StatsDAO();

					// Statistics are recomputed in the background.
					Thread curr_thread = new Thread(new ThreadStart(forum_stats.updateStats));
					curr_thread.Start();

				}
				else
				{
						
					fentedor.bin.MailManager mail_mgr = new fentedor.bin.MailManager();
					// A pending post isn't shown yet, so moderators are mailed about it on a
					// background thread.
					mail_mgr.notifyModerators(post,member);
					System.Threading.Thread mail_thread = new Thread(new ThreadStart(mail_mgr.sendMessage));
					mail_thread.Start();
						
				}


				if(this.chkAddWatch.Checked)
				{

					Forum_WatchDAO watch_dao = new Forum_WatchDAO();
					// The watch is recorded for both the category and the new thread.
					watch_dao.addForumWatch(member.ID,category.ID,thread.ID);

				}

				//Now that everything has gone ok, we can save the attachments.
				if(Session["fileHash"] != null)
				{
					// Files attached on earlier postbacks are linked to the first post's ID and
					// saved into the configured attachment directory.
					attachments = (System.Collections.Hashtable) Session["fileHash"];

					foreach(fentedor.bin.File_Manager currentAttachment in attachments.Values)
					{
						currentAttachment.Post_id = post.ID;
						currentAttachment.saveFile(ConfigMgr.GetApplicationAttachmentDirectory());

					}

				}

				// Clearing the session list means the next new thread starts without attachments.
				Session["fileHash"] = null;
					
				plcNewThreadTable.Visible = false;
				plcCategoryLocked.Visible = false;
				// The confirmation panel replaces the form. It stays visible for pending posts,
				// whose continue link goes back to the category's thread list; visible posts
				// redirect to the new thread instead.
				plcCategoryModerated.Visible = true;

				try
				{
					
					if(post.pending)
					{
						continue_link.NavigateUrl = ConfigMgr.GetPageDirectory() + "forum_threads&category_id=" + post.forum_category_id_fk.ToString();
						continue_link.ImageUrl = ConfigMgr.GetImageDirectory() + "continue_button.gif";
					
					}
					else
					{
						
						Response.Redirect(ConfigMgr.GetPageDirectory() + "forum_posts&thread_id=" + post.forum_thread_id_fk.ToString());
						
					}
				}
				catch{}

			}
			catch(Exception err)
			{
				// PreRender returned without redrawing after submit, so the form is rebuilt here
				// before the error text is set.
				MGLogger.logError(err);
				loadNewThreadInfo();
				ResultsMessage.Text = "There was an error.";
			}


		}


		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);

		}
		#endregion

		/// <summary>
		/// Parses category_id and loads the category. A missing or non-numeric value is logged and
		/// leaves category null. The navigator stored in session lets other pages return to this
		/// form.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				int cat_id = int.Parse(Request.QueryString["category_id"]);
				
				fentedor.forum.DAL.DAO.Forum_CategoryDAO cat = new fentedor.forum.DAL.DAO.Forum_CategoryDAO(); 

				category = cat.getForumCategory(cat_id);

				Navigator navigator = new Navigator();
				
				navigator._return_url = ConfigMgr.GetPageDirectory() + "forum_new_thread&category_id=" + category.ID.ToString();
				Session[ConfigMgr.GetAppPrefix() + "navigator"] = navigator;	
			}
			catch(Exception err)
			{
				MGLogger.logError(err);
			}
		}

		
		/// <summary>
		/// Checks in order that a file was chosen, that the limit on file count isn't reached, and
		/// that the size is within bounds. Then it records the posted file with its name, size and
		/// extension in the session table. Each failure sets a message in ResultsMessage.
		/// </summary>
		private void attachFile()
		{
			
			if(Session["fileHash"] != null)
			{
				attachments = (System.Collections.Hashtable) Session["fileHash"];
			}

			ResultsMessage.Text = "";

			//Check for a valid File.
			if(UploadFile.PostedFile.FileName.Trim() != "")
			{
				if(CanAttachMoreFiles())
				{
					if(IsValidFileSize(UploadFile.PostedFile.ContentLength))
					{
						try
						{

							File_Manager attachment = new File_Manager();
						
							attachment.File_stream = UploadFile.PostedFile;
						
							String tempFileName = UploadFile.PostedFile.FileName;
						
							// Keeps only the part after the last backslash. For example,
							// "C:\docs\report.pdf" (length 18, last backslash at 7) gives
							// Substring(8, 10) = "report.pdf". A name without a backslash gives
							// LastIndexOf -1, so the whole name is kept.
							tempFileName = tempFileName.Substring(tempFileName.LastIndexOf("\\") + 1,tempFileName.Length - tempFileName.LastIndexOf("\\") - 1); 

							attachment.File_name = tempFileName;

							attachment.File_size = UploadFile.PostedFile.ContentLength;


							// Takes the text after the last dot: "report.pdf" (dot at 6, length
							// 10) gives Substring(7, 3) = "pdf". A name without a dot yields the
							// whole name.
							String theFileType = tempFileName.Substring(tempFileName.LastIndexOf(".") + 1,tempFileName.Length - tempFileName.LastIndexOf(".") - 1);
						
							attachment.File_type = theFileType;
						
							// Keys are file names, so attaching a second file with the same name
							// makes Add throw and shows the generic error. Deleting also looks
							// files up by name.
							attachments.Add(attachment.File_name, attachment);						
						
							Session["fileHash"] = attachments;
						}
						catch(Exception)
						{

							ResultsMessage.Text = "There was an error.";
						}
					}
					else
					{
						ResultsMessage.Text = "File exceeds the allowed size";
						return;
					}

				}
				else
				{
					ResultsMessage.Text = "You are limited to " + ConfigMgr.MaxAttachmentPerPost() + " attachments per post.";
					return;
				}

			}
			else
			{
				ResultsMessage.Text = "No File Selected";
			}

		}

		
		/// <summary>
		/// The limit is inclusive: a file exactly MaxAttachmentSize long is accepted.
		/// </summary>
		private bool IsValidFileSize(int size)
		{

			if(ConfigMgr.MaxAttachmentSize() >= size)
			{
				return true;
			}
			else
			{
				return false;
			}

		}


		/// <summary>
		/// Example: with a limit of 3 and 3 files already pending, 3 &lt;= 3 gives false.
		/// </summary>
		private bool CanAttachMoreFiles()
		{
			
			if(ConfigMgr.MaxAttachmentPerPost() <= attachments.Count)
			{
				return false;
			}
			else
			{
				return true;
			}

		}


		/// <summary>
		/// Rebuilds the visible list from the session table. Each file gets a delete link that
		/// calls the page script delete_attachment with its name, then an icon and the name.
		/// </summary>
		private void displayFiles()
		{

			if(Session["fileHash"] != null)
			{
				attachments = (System.Collections.Hashtable) Session["fileHash"];
			}
			
			this.plcAttachmentList.Controls.Add(new LiteralControl("<br>"));
			
			foreach(fentedor.bin.File_Manager file in attachments.Values)
			{

				this.plcAttachmentList.Controls.Add(new LiteralControl("<a href='javascript:delete_attachment(\"" + file.File_name + "\")' title='Delete this attachment' xonmouseover=\"window.status='Delete this attachment';return true;\" xonmouseout=\"window.status='';return true;\">" +
					"<img src=\"" + imageDirectory  + "delete_button.gif\" hspace=\"5\" border=\"0\"></a>"));
				this.plcAttachmentList.Controls.Add(new LiteralControl("&nbsp;<img src=\"" + fentedor.bin.ConfigMgr.GetImageDirectory() + "attachment.gif\" hspace=\"5\" border=\"0\"/>" + 
					"<span class=\"forumPlainText\">" + file.File_name + "</span><br>"));
			}
		}

		/// <summary>
		/// Removes a pending file by name and writes the table back to session. Hashtable.Remove
		/// does nothing for a name that isn't present.
		/// </summary>
		private void deleteAttachment(String fileName)
		{
			
			try
			{
				if(Session["fileHash"] != null)
				{
					attachments = (System.Collections.Hashtable) Session["fileHash"];
				}
				
				attachments.Remove(fileName);
				
				Session["fileHash"] = attachments;

			}
			catch(Exception err)
			{
				MGLogger.logError(err);
			}

		}


	}
}
