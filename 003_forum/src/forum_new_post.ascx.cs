/*
 * Lets a signed-in member reply to an existing forum post, chosen by the post_id query value: it
 * shows the post being answered, fills an editor with a quoted copy and the member's signature,
 * lets the member stage file attachments, and saves the reply. All work starts in the PreRender
 * handler, which reads a hidden "action" field and sends the request to attaching, deleting or
 * submitting, then rebuilds the breadcrumb trail on the first request and refills the form. Staged
 * attachments are kept in the session under "fileHash" as a Hashtable keyed by file name, which
 * attachFile, deleteAttachment, displayFiles and submitForumPost each reload, and they are written
 * to disk only after the reply has been saved and has an ID. Submitting applies lock and
 * moderation rules, saves the post, then either updates thread, category and member counters and
 * mails watchers, or mails moderators.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using fentedor.forum.DAL.DAO;
using fentedor.forum.DAL;
using fentedor.bin;
using FredCK.FCKeditorV2;

namespace fentedor.forum
{
	/// <summary>
	/// Summary description for forum_new_post.
	/// </summary>
	public class forum_new_post : forum_Base
	{
		#region web controls
		protected System.Web.UI.WebControls.Label lblAuthorName; 
		protected System.Web.UI.WebControls.Label lblPostDate; 
		protected System.Web.UI.WebControls.Label lblSubject; 
		protected System.Web.UI.WebControls.Label lblBody; 
		protected System.Web.UI.WebControls.Label lblAuthorJoined; 
		protected System.Web.UI.WebControls.Label lblAuthorPostCount; 
		protected System.Web.UI.WebControls.Label lblAuthorAvatarImage; 
		protected System.Web.UI.WebControls.Label lblNewAuthor; 
		protected System.Web.UI.WebControls.Label lblNewSubject; 			
		protected System.Web.UI.WebControls.CheckBox CheckBox1;
		protected System.Web.UI.WebControls.CheckBox chkAddWatch;
		protected System.Web.UI.WebControls.PlaceHolder plcNewPostTable;
		protected System.Web.UI.WebControls.PlaceHolder plcThreadLocked;
		protected System.Web.UI.WebControls.PlaceHolder plcAddWatch;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;
		protected System.Web.UI.WebControls.Label ResultsMessage;
		protected System.Web.UI.HtmlControls.HtmlInputFile UploadFile;
		protected System.Web.UI.HtmlControls.HtmlInputButton uploadButton; 
		protected System.Web.UI.WebControls.PlaceHolder plcAttachmentList; 
		protected System.Web.UI.WebControls.PlaceHolder plcAttachFile;
		protected string postText;
		protected System.Web.UI.HtmlControls.HtmlInputHidden action; 
		protected System.Web.UI.HtmlControls.HtmlInputHidden fileName; 
		protected System.Web.UI.WebControls.PlaceHolder plcCategoryModerated;
		protected System.Web.UI.WebControls.HyperLink continue_link;
		protected FredCK.FCKeditorV2.FCKeditor postBackBody; 
		#endregion web controls

		/// <summary>
		/// Used both to load posts and as the table the new reply row is added to before update()
		/// saves it.
		/// </summary>
		protected fentedor.forum.DAL.DAO.Forum_PostDAO forum_PostDAO = new fentedor.forum.DAL.DAO.Forum_PostDAO();
		/// <summary>
		/// Staged attachments keyed by file name; a new control instance starts empty, so each
		/// method that needs the files reloads them from Session["fileHash"] first.
		/// </summary>
		protected Hashtable attachments = new Hashtable();
		/// <summary>
		/// Set from the category's is_moderated flag while the breadcrumbs are built.
		/// </summary>
		protected bool isModerated = false;

		private void Page_PreRender(object sender, System.EventArgs e)
		{
			// Editor paths are set on every render, before any action reads the editor's value.
			postBackBody.BasePath = ConfigMgr.getBasePath()  + "FCKeditor/";
			postBackBody.SkinPath = ConfigMgr.getBasePath() + "FCKeditor/editor/skins/" + ConfigMgr.GetTextBoxButtonType()+ "/" ;
			// A non-empty action marks a postback that asks for an attachment change or a submit;
			// with no action on the first request, staged files from an earlier visit are cleared.
			if(this.action.Value != "")
			{
				// Keeping the typed text lets loadForumPost put it back instead of building a
				// fresh quoted reply.
				postText = postBackBody.Value;
				switch(this.action.Value)
				{
					case "attach_file":
						attachFile();
						break;
					case "delete_attachment":
						deleteAttachment(fileName.Value);
						break;
					case "submit_post":
						submitForumPost();
						// Returns at once because submitForumPost sets the display itself, or
						// calls loadForumPost when it fails.
						return;
				}			
			}
			else if(! IsPostBack)
			{
				Session["fileHash"] = null;
			}
			if(! IsPostBack)
			{
				buildForumCrumbs();
			}
			loadForumPost();
		}

		/// <summary>
		/// Builds the trail Forum Home, each ancestor category from the root down, the thread, then
		/// New Post, and stores a Navigator in the session with this page as its return URL.
		/// </summary>
		private void buildForumCrumbs()
		{
			try
			{
				int postID = int.Parse(Request.QueryString["post_id"]);
				Forum_PostDS.Forum_PostRow thisPost = forum_PostDAO.getForumPost(postID);
				forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory()+@"forum");
				Forum_CategoryDAO forum_categoryDAO = new Forum_CategoryDAO();
				Forum_CategoryDS.Forum_CategoryRow thisNavCategory = forum_categoryDAO.getForumCategory(
						thisPost.forum_category_id_fk);
				isModerated = thisNavCategory.is_moderated;
				Hashtable categoryTitles = new Hashtable();
				ArrayList categoryIDs = new ArrayList();
				                                
				categoryTitles.Add(thisNavCategory.ID, thisNavCategory.title);
				categoryIDs.Add(thisNavCategory.ID);
				int parentID = thisNavCategory.parent_category_id_fk;
				// Walks parent links until a parent ID of 0; for a post in category 7 whose parent
				// is 3, whose parent is 0, the IDs gather as [7, 3] and the reverse below makes
				// the trail run 3 then 7.
				while(parentID != 0)
				{
					thisNavCategory = forum_categoryDAO.getForumCategory(parentID);
					parentID = thisNavCategory.parent_category_id_fk;
					// A category met twice in the chain makes Hashtable.Add throw, which ends the
					// method in the catch.
					categoryTitles.Add(thisNavCategory.ID, thisNavCategory.title);
					categoryIDs.Add(thisNavCategory.ID);
				}
				categoryIDs.Reverse();
				foreach(int categoryID in categoryIDs)
				{
					string Title =  (string) categoryTitles[categoryID]; 
					forum_navbar.addCrumb(Title, ConfigMgr.GetPageDirectory()+"forum_threads&category_id=" + categoryID);
				}
				forum_navbar.addCrumb(thisPost.thread_title,ConfigMgr.GetPageDirectory()+"forum_posts&thread_id=" + thisPost.forum_thread_id_fk);
				forum_navbar.addCrumb("New Post",ConfigMgr.GetPageDirectory()+"forum_new_post&post_id=" + thisPost.ID);
				Navigator nav = new Navigator();
				nav._return_url =       ConfigMgr.GetPageDirectory()+"forum_new_post&post_id=" + thisPost.ID;
				Session[ConfigMgr.GetAppPrefix()+"navigator"] = nav;
			}
			catch(Exception ex)
			{
				// Any failure, including a missing or non-numeric post_id, is only logged and
				// leaves the trail as far as it got.
				MGLogger.logError(ex);
			}
		}

		private void loadForumPost()
		{
			try
			{
				int postID = int.Parse(Request.QueryString["post_id"]);
				Forum_PostDS.Forum_PostRow thisPost = forum_PostDAO.getForumPost(postID);
				// A missing member in the session sends the visitor to the login page; any
				// exception from the redirect is swallowed and the form is not filled.
				Forum_MemberDS.Forum_MemberRow thisMember = (Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix() + "member"];
				if(thisMember == null)
				{
					//try to redirect to login page with info msg
					try
					{
						Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login");
					}
					catch{}
					return;
				}
				if(thisPost != null)
				{					  
					// Admin rights come from the site-wide flag or, failing that, from group admin
					// rights over the post's category.
					bool isAdmin = thisMember.admin;
						if(! isAdmin)
					{
						isAdmin = Forum_GroupDAO.isGroupAdmin(thisPost.forum_category_id_fk, thisMember.ID);
					}
					bool deniedPostingPermission = false;
					if(thisPost.thread_locked || thisPost.category_locked)
					{
						deniedPostingPermission = true;
					}					
					// A locked thread or category stops non-admins here, before the reply form is
					// made visible.
					if(deniedPostingPermission && (! isAdmin))
					{
						return;
					}
					plcNewPostTable.Visible = true;
					plcThreadLocked.Visible = false;
					plcCategoryModerated.Visible = false;
					lblAuthorName.Text = thisPost.author_name_link;
					lblAuthorJoined.Text = thisPost.author_joined_date;
					lblAuthorPostCount.Text = thisPost.author_post_count.ToString();
					lblPostDate.Text = thisPost.post_date.ToString();
					// Only the subject is HTML-encoded; body, author link, joined date and avatar
					// are written as stored.
					lblSubject.Text = Server.HtmlEncode(thisPost.subject);
					lblBody.Text = thisPost.body;
					lblAuthorAvatarImage.Text = thisPost.author_avatar_image;
					this.lblNewSubject.Text = Server.HtmlEncode(replySubject(thisPost.subject));

					// postText is non-null only when PreRender captured the editor on an action
					// postback, so staging a file keeps what the member typed.
					if(postText != null)
					{
						this.postBackBody.Value = postText;
					}
					else
					{
						if(thisMember.signature != "")
						{
						this.postBackBody.Value = "<br><br>" + thisMember.signature;
						}
						// Quotes the answered body line by line: "Hi<br>there" becomes "Hi<br>>
						// there", placed after the signature under an "On <date> <author> wrote:"
						// header.
						string thisBody = thisPost.body.Replace("<br>", "<br>> ");
						thisBody = thisBody.Replace("<BR>", "<BR>> ");
						this.postBackBody.Value = this.postBackBody.Value + "<br><br><br>> On " + thisPost.post_date + " " + thisPost.author_name_link +
							" wrote: <br>><br>> " + thisBody;
					}

					lblNewAuthor.Text = Server.HtmlEncode(thisMember.full_name);

					// The watch option is hidden when the member already watches this thread or
					// category.
					if(Forum_WatchDAO.isMemberWatchingThread(thisMember.ID, thisPost.forum_thread_id_fk, thisPost.forum_category_id_fk))
					{
						plcAddWatch.Visible = false;
					}

					plcAttachFile.Visible = false; 
					plcAttachmentList.Visible = false;
					// Attaching is offered when the site allows attachments or the member is an
					// admin; the list shows only if this request already holds staged files.
					if (ConfigMgr.AllowAttachments() || isAdmin)
					{
						plcAttachFile.Visible = true; 
						if(attachments.Values.Count > 0)
						{
							plcAttachmentList.Visible = true;
							displayFiles();
						}
						
					}
				}
				else
				{
					plcNewPostTable.Visible = false;
					plcThreadLocked.Visible = true;
				}
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

		/// <summary>
		/// The subject of a reply: the answered post's subject, with "RE: " before it unless it starts with "RE:".
		/// </summary>
		private static string replySubject(string subject)
		{
			// Case-sensitive prefix test: "Hello" gives "RE: Hello", "RE: Hello" stays as it is,
			// and "Re: Hello" gives "RE: Re: Hello".
			return subject.IndexOf("RE:") == 0 ? subject : "RE: " + subject;
		}

		/// <summary>
		/// Reads the member from the session with no null check here, so a signed-in member is a
		/// precondition.
		/// </summary>
		private void submitForumPost()
		{
			try
			{
				Forum_MemberDS.Forum_MemberRow thisMember = (Forum_MemberDS.Forum_MemberRow) Session[ConfigMgr.GetAppPrefix() + "member"];
				Forum_MemberDAO forum_memberDAO = new Forum_MemberDAO();
				// Reloads the member through the DAO so post_count is current and
				// forum_memberDAO.update() below saves the change.
				thisMember = forum_memberDAO.loadForumMember(thisMember.ID);
				bool isAdmin = thisMember.admin;
				//the reply goes to the thread and category of the post it answers, with its subject
				Forum_PostDS.Forum_PostRow replyTo = new Forum_PostDAO().getForumPost(int.Parse(Request.QueryString["post_id"]));
				int categoryID = replyTo.forum_category_id_fk;
				if(! isAdmin)
				{
					isAdmin = Forum_GroupDAO.isGroupAdmin(categoryID, thisMember.ID);
				}				
				int threadID = replyTo.forum_thread_id_fk;
				Forum_ThreadDAO forum_threadDAO = new Forum_ThreadDAO();
				Forum_ThreadDS.Forum_ThreadRow thisThread = forum_threadDAO.getForumThread(threadID);
				// A locked thread or category makes non-admins return silently, leaving the page's
				// display unchanged.
				if(thisThread.locked && (! isAdmin))
				{
					return;
				}
				Forum_CategoryDAO forum_categoryDAO = new Forum_CategoryDAO();
				Forum_CategoryDS.Forum_CategoryRow thisCategory = forum_categoryDAO.getForumCategory(categoryID);
				if(thisCategory.locked && (! isAdmin))
				{
					return;
				}

				fentedor.forum.DAL.Forum_PostDS.Forum_PostRow thisPost = forum_PostDAO.Forum_Post.NewForum_PostRow();
				thisPost.active = true;
				// A moderated category holds posts as pending, unless the author is an admin or a
				// group moderator of that category.
				if(thisCategory.is_moderated)
				{
					thisPost.pending = true;
				}
				else
				{
					thisPost.pending = false;
				}

				if(isAdmin || Forum_GroupDAO.isGroupModerator(categoryID,thisMember.ID))
				{
					thisPost.pending = false;
				}

				thisPost.body = postBackBody.Value;
				thisPost.forum_thread_id_fk = thisThread.ID;                
				thisPost.forum_category_id_fk = thisCategory.ID;                
				thisPost.post_date = DateTime.Now;
				thisPost.subject = replySubject(replyTo.subject);
				thisPost.member_id_fk = thisMember.ID;
				forum_PostDAO.Forum_Post.Rows.Add(thisPost);
				// thisPost.ID is read after this call, so the saved row must carry its new ID by
				// now.
				forum_PostDAO.update();

				// Only visible posts move the last-post fields and counters of thread, category
				// and member; a pending post leaves them for moderation.
				if(! thisPost.pending)
				{
					thisThread.last_forum_post_id_fk = thisPost.ID;
					thisThread.post_count ++;
					thisThread.last_forum_post_author = thisMember.full_name;
					thisThread.last_forum_post_author_id_fk = thisMember.ID;
					thisThread.last_forum_post_date = thisPost.post_date;
					thisMember.post_count ++;
					thisCategory.last_forum_post_id_fk = thisPost.ID;
					thisCategory.last_forum_post_author = thisMember.full_name;
					thisCategory.last_forum_post_author_id_fk = thisMember.ID;
					thisCategory.last_forum_post_date = thisPost.post_date;			
					thisCategory.post_count ++;

					forum_memberDAO.update();
					forum_threadDAO.update();
					forum_categoryDAO.update();
					forum_categoryDAO.updateRecursiveCategoryDisplay(thisCategory, false);
					// Replacing the session member keeps the raised post count for later pages.
					Session[ConfigMgr.GetAppPrefix() + "member"] = thisMember;

/////get post after updates so notify works correctly
thisPost = forum_PostDAO.getForumPost(thisPost.ID);

					//send watches
					MailManager manager = new MailManager();
					manager.sendWatches(thisPost, thisMember);
					// sendWatches prepares messages on the manager, and sending runs on its own
					// thread so the request does not wait for mail; stats are updated the same
					// way.
					System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(manager.sendMessage));
					thread.Start();

					//update stats
					Forum_StatsDAO forum_statsDAO = new Forum_StatsDAO();
					System.Threading.Thread thread2 = new System.Threading.Thread(new System.Threading.ThreadStart(forum_statsDAO.updateStats));
					thread2.Start();
				}
				else
				{
					MailManager manager = new MailManager();
					// Pending posts go to moderators instead of watchers.
					manager.notifyModerators(thisPost, thisMember);
					System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(manager.sendMessage));
					thread.Start();
				}
				if(this.chkAddWatch.Checked)
				{
					Forum_WatchDAO forum_watchDAO = new Forum_WatchDAO();
					forum_watchDAO.addForumWatch(thisMember.ID, thisCategory.ID, thisThread.ID);
				}
				//save the files!
				if(Session["fileHash"] != null)
				{
					// Files are saved only now, once the reply's ID can be stored on each one.
					attachments = (Hashtable) Session["fileHash"];
					foreach (File_Manager thisFile in attachments.Values)
					{
						thisFile.Post_id = thisPost.ID;
						thisFile.saveFile(ConfigMgr.GetApplicationAttachmentDirectory());					
					}
				}

				Session["fileHash"] = null;
				plcNewPostTable.Visible = false;
				plcThreadLocked.Visible = false;
				// For a pending post the moderated message stays on screen with a continue link; a
				// visible post instead redirects to the thread.
				plcCategoryModerated.Visible = true;
				//try to redirect to forum post view
				try
				{
					if(thisPost.pending)
					{
						this.continue_link.NavigateUrl = ConfigMgr.GetPageDirectory()+"forum_posts&thread_id=" + thisPost.forum_thread_id_fk;
						this.continue_link.ImageUrl = ConfigMgr.GetImageDirectory()+"continue_button.gif";
					}
					else
					{
						Response.Redirect(ConfigMgr.GetPageDirectory()+"forum_posts&thread_id=" + thisPost.forum_thread_id_fk);;
					}
				}
				catch{}
			}
			catch(Exception ex)
			{
				// On failure the error is logged, the form is refilled with the typed text still
				// in postText, and a generic message is shown.
				MGLogger.logError(ex);
				loadForumPost();
				ResultsMessage.Text = "There was an error.";
			}			
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent hooks PreRender before the base init runs.
		/// </summary>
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
			this.PreRender += new System.EventHandler(this.Page_PreRender);
		}
		#endregion
		/// <summary>
		/// Checks run in order: a file name was given, the per-post count is not reached, then the
		/// size limit; each failure only sets a message.
		/// </summary>
		private void attachFile()
		{
			if(Session["fileHash"] != null)
			{
				attachments = (Hashtable) Session["fileHash"];
			}
			ResultsMessage.Text = "";
			if (UploadFile.PostedFile.FileName.Trim() != "")
			{
				if(CanAttachMoreFiles())
				{
					if(IsValidFileSize(UploadFile.PostedFile.ContentLength))
					{
						try
						{
							File_Manager f = new File_Manager();
							f.File_stream = UploadFile.PostedFile;
							string filename = UploadFile.PostedFile.FileName;
							// Strips any client path: "C:\docs\a.txt" gives "a.txt"; with no
							// backslash LastIndexOf is -1 and the whole name is kept.
							filename = filename.Substring(filename.LastIndexOf("\\")+1,filename.Length - filename.LastIndexOf("\\")-1);
							f.File_name = filename;

							f.File_size = UploadFile.PostedFile.ContentLength;
							// Takes the text after the last dot, so "a.txt" gives "txt" and a name
							// with no dot is used whole.
							string filetype = filename.Substring(filename.LastIndexOf(".")+1,filename.Length - filename.LastIndexOf(".")-1);
							f.File_type = filetype;
							// A second file with the same name makes Hashtable.Add throw, which
							// shows the error message and leaves the staged set unchanged.
							attachments.Add(f.File_name, f);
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
					}
				}
				else
				{
					ResultsMessage.Text = "You are limited to " + ConfigMgr.MaxAttachmentPerPost() + " attachments per post.";
				}
			}
			else
			{
				ResultsMessage.Text = "No File Selected";
			}
		}
		/// <summary>
		/// A size equal to the configured maximum is still accepted.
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
		/// With a maximum of 3 and 3 files staged this returns false, so at most the maximum can be
		/// staged.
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
		/// Renders a delete link and icon per staged file; the delete link calls the page script
		/// delete_attachment with the file name as stored.
		/// </summary>
		private void displayFiles()
		{
			//check in case we are on a different page since being in session
			if(Session["fileHash"] != null)
			{
				attachments = (Hashtable) Session["fileHash"];
			}
			plcAttachmentList.Controls.Add(new LiteralControl("<br>"));
			foreach(File_Manager f in attachments.Values)
			{
				plcAttachmentList.Controls.Add(new LiteralControl("<a href='javascript:delete_attachment(\"" + f.File_name + "\")' title='Delete this attachment' xonmouseover=\"window.status='Delete this attachment';return true;\" xonmouseout=\"window.status='';return true;\"><img src=\"" + imageDirectory + "delete_button.gif\" hspace=\"5\" border=\"0\"></a>"));
				plcAttachmentList.Controls.Add(new LiteralControl("&nbsp;<img src=\"" + ConfigMgr.GetImageDirectory() + "attachment.gif\" hspace=\"5\" border=\"0\"/><span class=\"forumPlainText\">" + f.File_name + "</span><br>"));
			}
		}

		private void deleteAttachment(string fileName)
		{
			try
			{
				if(Session["fileHash"] != null)
				{
					attachments = (Hashtable) Session["fileHash"];
				}
				// Hashtable.Remove does nothing for a name not staged, and the set is written back
				// to the session either way.
				attachments.Remove(fileName);
				Session["fileHash"] = attachments;
			}
			catch(Exception ex)
			{
				MGLogger.logError(ex);
			}			
		}
	}
}
