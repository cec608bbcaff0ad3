/*
 * Lets a signed-in member, or an admin editing another member, choose an avatar from a server
 * image gallery or upload a new one. Page_Load works out whose avatar is being set and whether
 * that person counts as admin or team member. It then builds the breadcrumbs and the file-type
 * validator and pins the gallery to the allowed avatar folder. Finally it either draws the gallery
 * or, on postback with a name in SelectedImageName, saves that name. DisplayImages builds
 * clickable tiles from ReturnFilesArray and ReturnDirectoriesArray, and uploadButton_Click shrinks
 * and re-encodes an upload as JPEG. saveAvatar writes the name to the member row and redirects,
 * and the session key "avatar_user_id" carries the admin's target user across requests until that
 * save clears it.
 */
namespace fentedor.forum
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using fentedor.bin;
	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using System.IO;
	using System.Drawing.Imaging;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using Image = System.Drawing.Image;

	public class forum_avatar : forum_Base
	{
		protected System.Web.UI.HtmlControls.HtmlInputButton uploadButton;
		protected System.Web.UI.HtmlControls.HtmlInputFile UploadFile;
		protected System.Web.UI.WebControls.Button selectButton;
		protected System.Web.UI.WebControls.Button cancelButton;
		protected System.Web.UI.WebControls.Panel GalleryPanel;
		protected System.Web.UI.WebControls.RegularExpressionValidator FileValidator;
		protected System.Web.UI.WebControls.Label ResultsMessage;		
		/// <summary>
		/// RootImagesFolder and CurrentImagesFolder carry the gallery's top folder and the folder
		/// being browsed, both relative to the application path, across postbacks;
		/// SelectedImageName carries the tile chosen on the client.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden RootImagesFolder;
		protected System.Web.UI.HtmlControls.HtmlInputHidden CurrentImagesFolder;
		protected System.Web.UI.HtmlControls.HtmlInputHidden SelectedImageName;
		protected System.Web.UI.WebControls.Label gallerymessage;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;



		private void Page_Load(object sender, System.EventArgs e)
		{
			bool is_admin = false;
			Forum_MemberDS.Forum_MemberRow member;

			try
			{
				// With no member in session the cast gives null and reading admin throws, which
				// falls into the catch below and sends the visitor to the login page.
				member = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
				is_admin = member.admin;

				// Only an admin's user_id query value is stored; once in session it applies to
				// later postbacks that no longer carry the query string.
				if(Request.QueryString["user_id"]!=null && is_admin)
				{
					Session[ConfigMgr.GetAppPrefix() + "avatar_user_id"]=Request.QueryString["user_id"];
				}
					
				// When a target user is set, member and is_admin switch to that user's row, so the
				// folder choice below follows the target's rights rather than the caller's; a
				// non-numeric id throws and ends in the login redirect.
				if(Session[ConfigMgr.GetAppPrefix() + "avatar_user_id"]!=null)
				{
					Forum_MemberDAO m = new Forum_MemberDAO();
					member = m.loadForumMember(int.Parse(Session[ConfigMgr.GetAppPrefix() + "avatar_user_id"].ToString()));
					is_admin = member.admin;
				}
					
				// From here on a team member is treated like an admin for choosing the avatar
				// folder.
				if(!is_admin)
				{
					is_admin = member.team_member;
				}
					
			}
			catch(Exception ex)
			{
				// Any exception from the redirect is ignored and the method returns without
				// building the page.
				try{
						Response.Redirect(ConfigMgr.GetPageDirectory() + "member_login&info=please_login");
					}
				catch{}
				return;
			}

			forum_navbar.clearCrumbs();
			// The admin trail links back to the user edit page and passes the query user_id along.
			if((Session[ConfigMgr.GetAppPrefix() + "avatar_user_id"]!=null) && (is_admin!=false))
			{
				forum_navbar.addCrumb("Users",ConfigMgr.GetPageDirectory() + "admin/admin_users");
				forum_navbar.addCrumb("Edit User",ConfigMgr.GetPageDirectory() + "admin/admin_user_edit&user_id=" + Request.QueryString["user_id"] );
				forum_navbar.addCrumb("Avatar",ConfigMgr.GetPageDirectory() + "forum_avatar&user_id=" + Request.QueryString["user_id"]);
			}
			else
			{	
				forum_navbar.addCrumb("Forum Home",ConfigMgr.GetPageDirectory() + "forum");
				forum_navbar.addCrumb("My Account",ConfigMgr.GetPageDirectory() + "member_account");
				forum_navbar.addCrumb("Avatar",ConfigMgr.GetPageDirectory() + "forum_avatar");
			}

			UploadFile.Visible = ConfigMgr.AllowImageUpload();
			uploadButton.Visible = ConfigMgr.AllowImageUpload();

			// Builds a regex and a readable list from AcceptedFileTypes; for types {"jpg","gif"}
			// the loop would give ".*(\.jpg|\.gif" and ft "jpg, gif", and the ")$" added below
			// anchors the match at the end of the name.
			string ft="";
			string ff=".*(";
			for(int i=0;i<AcceptedFileTypes.Length;i++)
			{	
				ff=ff+"\\." + AcceptedFileTypes[i];
				if(i<AcceptedFileTypes.Length-1)
				{
					ff+="|";
				}

				ft=ft + AcceptedFileTypes[i];
				if(i<AcceptedFileTypes.Length-1)
				{
					ft+=", ";
				}
			}
			FileValidator.ValidationExpression=ff+")$";
			FileValidator.ErrorMessage=ft;

			
			// Concatenating with "" turns a missing rif or cif into an empty string instead of
			// null.
			string assigned_root_image_folder="" + Request["rif"];
			string assigned_current_image_folder="" + Request["cif"];
	
	
			

			// Both values must be present to take effect; otherwise the hidden fields keep what
			// the last postback sent, and only an empty root gets a default.
			if(assigned_current_image_folder!="" && assigned_root_image_folder!="")
			{
				RootImagesFolder.Value=assigned_root_image_folder;
				CurrentImagesFolder.Value=assigned_current_image_folder;

			}
			else
			{
				if(RootImagesFolder.Value=="")
				{
					// This condition holds exactly when is_admin is true, so admins and team
					// members start in images/avatars_admin.
					if(((Session[ConfigMgr.GetAppPrefix() + "avatar_user_id"]!=null) && (is_admin!=false)) || (is_admin))
					{		
						RootImagesFolder.Value="images/avatars_admin";
						CurrentImagesFolder.Value="images/avatars_admin";
					}
					else
					{
						RootImagesFolder.Value="images/avatars";
						CurrentImagesFolder.Value="images/avatars";
					}
				}
			}

			//the gallery shows the member's avatar folder and the folders inside it, nothing else
			string avatar_folder = is_admin ? "images/avatars_admin" : "images/avatars";
			// Both sides go through Path.GetFullPath with a trailing "/", so ".." segments are
			// resolved before the prefix test and a sibling such as images/avatars2 does not match
			// images/avatars/; any mismatch, including a different root sent as rif, resets both
			// fields to the allowed folder.
			if(RootImagesFolder.Value!=avatar_folder || !Path.GetFullPath(ConfigMgr.GetApplicationPath() + CurrentImagesFolder.Value + "/").StartsWith(Path.GetFullPath(ConfigMgr.GetApplicationPath() + avatar_folder + "/")))
			{
				RootImagesFolder.Value=avatar_folder;
				CurrentImagesFolder.Value=avatar_folder;
			}

			


			// ----------display the images releted to the current folder as boxes--------------

			if(!Page.IsPostBack)
				DisplayImages();
			else
			{
				// The literal "undefined" is treated like no selection; a real name is saved,
				// which redirects away from this page.
				if(SelectedImageName.Value!="" && SelectedImageName.Value!="undefined")
				{
					saveAvatar(SelectedImageName.Value);
				}
			}
		}

		/// <summary>
		/// Rebuilds GalleryPanel from scratch: an Up tile when below the root, then one tile per
		/// subfolder, then one per file scaled into a 94x94 box; a double-click on a folder calls
		/// gotoFolder on the client, and on an image calls returnImage.
		/// </summary>
		public void DisplayImages()
		{
			  
			string[] filePaths = ReturnFilesArray();
			string[] directoryPaths= ReturnDirectoriesArray();
			string webdir = ConfigMgr.GetApplicationPath();

	
			GalleryPanel.Controls.Clear();


			
			// Each list is null when the folder value is empty or the read fails; if both are null
			// or empty only the message is shown.
			if((filePaths==null || filePaths.Length==0) && (directoryPaths==null || directoryPaths.Length==0))
			{
				gallerymessage.Text = NoImagesMessage;
			}
			else
			{
			   

				string fileName = "";
				int desired_img_width=94;
				int desired_img_height=94;

				if(CurrentImagesFolder.Value!=RootImagesFolder.Value)
				{

					//add an up directory +
					System.Web.UI.HtmlControls.HtmlImage img = new System.Web.UI.HtmlControls.HtmlImage();
					img.Src = ConfigMgr.GetImageDirectory() + "folder.up.gif";
					img.Attributes["unselectable"]	= "on";
					img.Attributes["align"]	= "absmiddle";
					img.Attributes["vspace"]= "36";
					// The parent is the current folder with its last "/segment" cut off, so
					// images/avatars/cats becomes images/avatars.
					string currentfolder = CurrentImagesFolder.Value.Substring(0,CurrentImagesFolder.Value.LastIndexOf("/"));

					Panel ImageHolder = new Panel();
					ImageHolder.CssClass = "imageholder";
					ImageHolder.Attributes["unselectable"]	= "on";
					ImageHolder.Attributes["onclick"] = "divClick(this,'');";
					// JavaScriptStringEncode escapes quotes and backslashes so the folder paths
					// fit inside the single-quoted script arguments.
					ImageHolder.Attributes["ondblclick"] = "gotoFolder('" + System.Web.HttpUtility.JavaScriptStringEncode(RootImagesFolder.Value) + "','" + System.Web.HttpUtility.JavaScriptStringEncode(currentfolder) + "');";
					ImageHolder.Controls.Add(img);

					Panel ImageSpacer = new Panel();
					ImageSpacer.CssClass = "imagespacer";
					ImageSpacer.Controls.Add(ImageHolder);

					Panel TitleHolder = new Panel();
					TitleHolder.CssClass = "titleHolder";
					TitleHolder.Controls.Add(new LiteralControl("Up"));

					ImageSpacer.Controls.Add(TitleHolder);
					GalleryPanel.Controls.Add(ImageSpacer);		
				}

				
		

				//add folders first
				foreach(string directoryPath in directoryPaths) 
				{	
					try {
						string directoryName = directoryPath.ToString();
					
						System.Web.UI.HtmlControls.HtmlImage img = new System.Web.UI.HtmlControls.HtmlImage();
						img.Src = ConfigMgr.GetImageDirectory() + "folder.big.gif";
						img.Attributes["unselectable"]	= "on";						
						img.Attributes["align"]	= "absmiddle";
						img.Attributes["vspace"]= "29";

						Panel ImageHolder = new Panel();
						ImageHolder.CssClass = "imageholder";
						ImageHolder.Attributes["unselectable"]	= "on";
						ImageHolder.Attributes["onclick"] = "divClick(this,'');";
						// Removing the application path from the absolute directory path leaves a
						// path relative to the application for gotoFolder.
						ImageHolder.Attributes["ondblclick"] = "gotoFolder('" + System.Web.HttpUtility.JavaScriptStringEncode(RootImagesFolder.Value) +  "','" + System.Web.HttpUtility.JavaScriptStringEncode(directoryName.Replace(webdir,"")) + "');";
						ImageHolder.Controls.Add(img);

						Panel ImageSpacer = new Panel();
						ImageSpacer.CssClass = "imagespacer";
						ImageSpacer.Controls.Add(ImageHolder);

						Panel TitleHolder = new Panel();
						TitleHolder.CssClass = "titleHolder";
						// The title removes the application path, the current folder and a slash,
						// leaving the remaining part of the directory path as the label.
						TitleHolder.Controls.Add(new LiteralControl(directoryName.Replace(webdir + CurrentImagesFolder.Value + "/","")));

						ImageSpacer.Controls.Add(TitleHolder);
						GalleryPanel.Controls.Add(ImageSpacer);		
						
					} catch (Exception e)
					{
						// A failing folder tile is logged and skipped so the rest of the gallery
						// still renders.
						MGLogger.logError(e);
					}
				}
				

				foreach(string filePath in filePaths) 
				{	
					try {
						fileName = filePath.ToString();
						// Only the part after the last "/" is kept as the file name used in the
						// URL and the script calls.
						fileName = fileName.Substring(fileName.LastIndexOf("/") + 1);

						System.Web.UI.HtmlControls.HtmlImage img = new System.Web.UI.HtmlControls.HtmlImage();
						img.Src = ConfigMgr.getBasePath() + CurrentImagesFolder.Value + "/" + fileName;						

						
						// Loading the file gives its real pixel size; a file that is not an image
						// throws and the empty catch below skips that tile.
						Image MyImage = System.Drawing.Image.FromFile(filePath.ToString());

						img.Attributes["unselectable"]	= "on";
						//figure out the size of the image so we can scale it
						if(MyImage.Width>MyImage.Height)
						{
							if(MyImage.Width>desired_img_width)
							{
								img.Width=desired_img_width;
								img.Height=Convert.ToInt32((MyImage.Height * desired_img_width)/ MyImage.Width);
							}
							else
							{
								img.Width=MyImage.Width;
								img.Height=MyImage.Height;
							}
						}
						else
						{
							if(MyImage.Height>desired_img_height)
							{
								img.Height=desired_img_height;
								img.Width=Convert.ToInt32((MyImage.Width * desired_img_height)/ MyImage.Height);
							}
							else
							{
								img.Width=MyImage.Width;
								img.Height=MyImage.Height;
							}
						}

						if(img.Height<desired_img_height)
						{
							// Pads a short image to the middle of the 94-pixel box: for height 47,
							// vspace is 47 - 23 = 24.
							img.Attributes["vspace"]= Convert.ToInt32((desired_img_height/2)-(img.Height/2)).ToString();
						}

						Panel ImageHolder = new Panel();
						ImageHolder.CssClass = "imageholder";
						ImageHolder.Attributes["onclick"] = "divClick(this,'" + fileName + "');";
						ImageHolder.Attributes["ondblclick"] = "returnImage('" + fileName + "');";
						ImageHolder.Controls.Add(img);
						Panel ImageSpacer = new Panel();
						ImageSpacer.CssClass = "imagespacer";
						ImageSpacer.Controls.Add(ImageHolder);

						//add a fileinfo box so the use knows a litttle bit about the file
						Panel InfoHolder = new Panel();
						InfoHolder.CssClass = "titleHolder";
						InfoHolder.Controls.Add(new LiteralControl(fileName + "<BR>" + MyImage.Width.ToString() + "x" + MyImage.Height.ToString()));
						
						ImageSpacer.Controls.Add(InfoHolder);

						GalleryPanel.Controls.Add(ImageSpacer);			

						// Releases the file that FromFile holds open.
						MyImage.Dispose();

					} catch
					{
					}
				}
				gallerymessage.Text = "";
			}
		}


		/// <summary>
		/// Returns absolute paths of every file in the current folder, or null when the folder
		/// value is empty or the read fails, in which case the error is logged.
		/// </summary>
		private string[] ReturnFilesArray()
		{
			//grab all the files names form the current directory
			try 
			{
				string webdir = ConfigMgr.GetApplicationPath();
				string path;				
				if(CurrentImagesFolder.Value != "") 
				{
					path = webdir + CurrentImagesFolder.Value;
					return Directory.GetFiles(path, "*");
				} 
				else 
				{
					return null;
				}		
			} catch (Exception e)
				{
					MGLogger.logError(e);
				}	
			return null;
		}


		/// <summary>
		/// Same as ReturnFilesArray but for subfolders; a failed read returns null without logging.
		/// </summary>
		private string[] ReturnDirectoriesArray()
		{
			//grab all the folders form the current directory
			try 
			{
				string webdir = ConfigMgr.GetApplicationPath();
				string path;				
				if(CurrentImagesFolder.Value != "") 
				{
					path = webdir + CurrentImagesFolder.Value;
					return Directory.GetDirectories(path, "*");
				} 
				else 
				{
					return null;
				}		
			} catch
			{	
			}	
			return null;
		}

		string NoFileMessage="No file selected";
		string UploadSuccessMessage="Uploaded Sucessfully";
		string NoImagesMessage="No Images";
		string NoFolderSpecifiedMessage="No folder";
		string InvalidFileTypeMessage="Invalid file type";
		/// <summary>
		/// IsValidFileType compares extensions case-sensitively, so each type is listed in both
		/// cases; this order also sets the validator pattern and its error text.
		/// </summary>
		string[] AcceptedFileTypes={"jpg","JPG","jpeg","JPEG","jpe","JPE","gif","GIF"};

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
			this.uploadButton.ServerClick += new System.EventHandler(this.uploadButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		

		/// <summary>
		/// Checks the validators, the folder, a non-empty name and the extension, then decodes the
		/// upload, shrinks anything over 100 pixels on a side and saves it as JPEG under a new GUID
		/// name. On success the gallery shows only the new tile, preselected through
		/// SelectedImageName; every other path sets a message and redraws the normal gallery.
		/// </summary>
		private void uploadButton_Click(object sender, System.EventArgs e)
		{
			bool uploaded=false;
			if(Page.IsValid)
			{
				if(CurrentImagesFolder.Value!="")
				{

					// Make sure a file was selected
					// If a file was entered, process it
					// otherwise skip this block
					if (UploadFile.PostedFile.FileName.Trim() != "")

					{
						if (IsValidFileType(UploadFile.PostedFile.FileName))
						{
							try
							{

								string fileToSave="";
								string fullfilename="";

								string fileName=UploadFile.PostedFile.FileName;

								string fileExtension = fileName.Substring(fileName.LastIndexOf(".") + 1,(fileName.Length - fileName.LastIndexOf(".") - 1));

								//create the unquie name form the guid name generator
								Guid g = Guid.NewGuid();
								// The GUID name keeps uploads from overwriting each other, and
								// ".jpg" matches the JPEG re-encoding below whatever format was
								// sent.
								fileToSave = g.ToString() + ".jpg";
								fullfilename = ConfigMgr.GetApplicationUserDirectory() + fileToSave;

								// Content that is not an image throws here, and the catch below
								// reports a generic error.
								Image uploadedImage = System.Drawing.Image.FromStream(UploadFile.PostedFile.InputStream);
										
								// For example, 400x300 goes through resizeFile and becomes 100x75.
								if(uploadedImage.Width>100 || uploadedImage.Height>100)
								{
									Image resizedImage=resizeFile(uploadedImage);
									uploadedImage.Dispose();
									uploadedImage=resizedImage;
								}

								

								// The loop keeps the last encoder whose MIME type is image/jpeg;
								// quality 80 and 24-bit colour depth are filled in only when one
								// is found.
								ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
								Encoder e2 = Encoder.Quality;
								EncoderParameters ep = new EncoderParameters(2);
								ImageCodecInfo jpegCodec = null;
								for(int i=0;i<info.Length;i++)
								{
									if(info[i].MimeType.Equals("image/jpeg"))
									{
										jpegCodec = info[i];
									}
								}
								if(jpegCodec!=null)
								{
									ep.Param[0]= new EncoderParameter(e2, 80L);
									e2 = Encoder.ColorDepth;
									ep.Param[1]= new EncoderParameter(e2, 24L);
								}
								uploadedImage.Save(fullfilename, jpegCodec, ep);
								uploadedImage.Dispose();





								ResultsMessage.Text = UploadSuccessMessage;

					
								GalleryPanel.Controls.Clear();
								string fileName1 = fileToSave;					
								// The tile's URL is built from the avatar user directory, while
								// the file was written to the application user directory; both use
								// the same GUID name.
								string path=ConfigMgr.GetAvatarUserDirectory() + fileName1;

								System.Web.UI.HtmlControls.HtmlImage img = new System.Web.UI.HtmlControls.HtmlImage();
								img.Src = path;
				
								Image MyImage = System.Drawing.Image.FromFile(fullfilename.ToString());

								img.Attributes["unselectable"]	= "on";
				
								Panel ImageHolder = new Panel();
								ImageHolder.CssClass = "imageholder";
								ImageHolder.Attributes["onclick"] = "divClick(this,'" + fileName1 + "');";
								ImageHolder.Attributes["ondblclick"] = "returnImage('" + fileName1 + "');";
								ImageHolder.Style["border"]="2 solid #316AC5";
								ImageHolder.Controls.Add(img);
				
								//assign the global script variable SelectedImageName to indicate that this file has already been uploaded
								SelectedImageName.Value=fileName1;
				
								Panel ImageSpacer = new Panel();
								ImageSpacer.CssClass = "imagespacer";
								ImageSpacer.Controls.Add(ImageHolder);

								Panel InfoHolder = new Panel();
								InfoHolder.CssClass="titleHolder";
								InfoHolder.Controls.Add(new LiteralControl(fileName1 + "<BR>" + MyImage.Width.ToString() + "x" + MyImage.Height.ToString()));

								ImageSpacer.Controls.Add(InfoHolder);

								GalleryPanel.Controls.Add(ImageSpacer);			

								MyImage.Dispose();
								uploaded=true;

							} 
							catch (Exception ex) 
							{
								ResultsMessage.Text="There was an error.";
							}
						}
						else
						{
							ResultsMessage.Text = InvalidFileTypeMessage;
						}
					}
					else
					{
						ResultsMessage.Text = NoFileMessage;
					}
				}
				else
				{
					ResultsMessage.Text = NoFolderSpecifiedMessage;
				}
			}
			else
			{
				ResultsMessage.Text = InvalidFileTypeMessage;
			}

			// Any failure or rejected input falls back to the normal gallery so the page is not
			// left empty.
			if(!uploaded)
			{
				DisplayImages();
			}
			
		}

		/// <summary>
		/// Takes the text after the last dot and needs an exact match, so photo.Jpg fails; a name
		/// with no dot is compared whole.
		/// </summary>
		private bool IsValidFileType(string FileName)
		{

			string fileExtension = FileName.Substring(FileName.LastIndexOf(".") + 1,(FileName.Length - FileName.LastIndexOf(".") - 1));

			for(int i=0;i<AcceptedFileTypes.Length;i++)
			{	
				if(fileExtension==AcceptedFileTypes[i])
				{
					return true;
				}
			}

			return false;
		}


		
		
		
		/// <summary>
		/// Fits the image inside 100x100 with its proportions kept using integer math (300x150
		/// becomes 100x50) and returns a new thumbnail; on failure it logs and returns null.
		/// </summary>
		private Image resizeFile(Image myImage)
		{
			//medium
			try{

				int desired_img_height=100;
				int desired_img_width=100;

				int img_height=100;
				int img_width=100;

				//figure out the size of the image so we can scale it
				if(myImage.Width>myImage.Height)
				{
					if(myImage.Width>desired_img_width)
					{
						img_width=desired_img_width;
						img_height=Convert.ToInt32((myImage.Height * desired_img_width)/ myImage.Width);
					}
					else
					{
						img_width=myImage.Width;
						img_height=myImage.Height;
					}
				}
				else
				{
					if(myImage.Height>desired_img_height)
					{
						img_height=desired_img_height;
						img_width=Convert.ToInt32((myImage.Width * desired_img_height)/ myImage.Height);
					}
					else
					{
						img_width=myImage.Width;
						img_height=myImage.Height;
					}
				}

				// GetThumbnailImage requires an abort delegate; ThumbnailCallback returns false,
				// which never asks it to stop.
				return myImage.GetThumbnailImage(img_width,img_height,new System.Drawing.Image.GetThumbnailImageAbort (ThumbnailCallback),System.IntPtr.Zero);
				
			} 
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}
			return null;
		}

		/// <summary>
		/// Reloads the caller by the session member's ID, and switches to the target row when a
		/// target id is in session and the caller is an admin. It writes the avatar name and
		/// updates through the same DAO, then redirects either to the admin edit page after
		/// clearing the target id, or to the member account page after refreshing the session
		/// member.
		/// </summary>
		protected void saveAvatar(string avatar)
		{
			//save the selected image as the avatar for this user record
			try
			{

				Forum_MemberDAO memberDAO = new Forum_MemberDAO();
				Forum_MemberDS.Forum_MemberRow currentMember;
				currentMember= (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
				// Reloading means the admin check below uses the stored rights rather than the
				// copy held in session.
				currentMember=memberDAO.loadForumMember(currentMember.ID);

				if((Session[ConfigMgr.GetAppPrefix() + "avatar_user_id"]!=null) && currentMember.admin)
				{
					int update_user_id=int.Parse(Session[ConfigMgr.GetAppPrefix() + "avatar_user_id"].ToString());
					currentMember=memberDAO.loadForumMember(update_user_id);
				}

				if(currentMember!=null)
				{
					currentMember.forum_avatar=avatar;
					// update is called on the same DAO instance that loaded the row.
					memberDAO.update();
				}
					
				if(Session[ConfigMgr.GetAppPrefix() + "avatar_user_id"]!=null)
				{
					try{
						// Clearing the target id first keeps later visits to this page from
						// editing that user again.
						Session[ConfigMgr.GetAppPrefix() + "avatar_user_id"]=null;
						Response.Redirect(ConfigMgr.GetPageDirectory() + "admin/admin_user_edit&user_id=" + currentMember.ID.ToString());
					}
					catch
					{}
					return;
				}

				// Puts the reloaded row, with its new avatar, back into session for the rest of
				// the site.
				Session[ConfigMgr.GetAppPrefix() + "member"] = currentMember;
				try{
					Response.Redirect(ConfigMgr.GetPageDirectory() + "member_account");
				}
				catch
				{}

			}
			catch (Exception ex)
			{
				MGLogger.logError(ex);
			}
		}

		private void selectButton_Click(object sender, System.EventArgs e)
		{
			// With no selection the gallery is redrawn instead of saving.
			if(SelectedImageName.Value!="" && SelectedImageName.Value!="undefined")
			{
				saveAvatar(SelectedImageName.Value);
			}
			else
			{
				DisplayImages();
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			try{
				Response.Redirect(ConfigMgr.GetPageDirectory() + "member_account");
			}
			catch{}
		}

		/// <summary>
		/// Supplied as the abort callback to GetThumbnailImage in resizeFile.
		/// </summary>
		private bool ThumbnailCallback()
		{
			return false;
		}

	}
}
