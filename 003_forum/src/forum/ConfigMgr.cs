/*
 * Reads forum settings from the web.config appSettings, prefixing every key with a per-session
 * value so that several forums can share one config file. A missing key makes the indexer return
 * null, so the following ToString throws. Most getters catch that exception, and also parse
 * failures, and return a fixed default instead. Path helpers build on getBasePath, which gives a
 * URL under the current request's directory, and on GetApplicationPath, which maps that URL to a
 * disk folder. Several helpers need a live HttpContext and have no catch, so they throw when
 * called outside a request.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.Caching;

namespace fentedor.bin
{
    /// <summary>
    /// Holds only static members; it keeps no state of its own beyond what the session and config
    /// file hold.
    /// </summary>
    public class ConfigMgr
    {

        #region connections
        /// <summary>
        /// Throws, and so returns "", when there is no HttpContext, no session or no "forum_prefix"
        /// entry. Keys are then looked up without a prefix; with prefix "b_", a title lookup reads
        /// "b_forum_title".
        /// </summary>
        public static string GetAppPrefix()
        {
            try
            {
                return System.Web.HttpContext.Current.Session["forum_prefix"].ToString();
            }
            catch//No session var 
            {
            }
            return "";
        }

        /// <summary>
        /// Returns null rather than "" when the key is missing, so callers must handle null.
        /// </summary>
        public static string GetConnectionString()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix() + "forum_db_connection_string"].ToString();
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// A DAO opens its connection when it is made and keeps it: it is closed when the page that made the DAO unloads.
        /// </summary>
        public static void CloseOnPageUnload(System.Data.OleDb.OleDbConnection connection)
        {
            // Nothing is registered unless the current handler is a Page, for example in a handler
            // or outside a request. The anonymous delegate captures the connection, and any error
            // from Close is swallowed.
            if(HttpContext.Current != null && HttpContext.Current.Handler is System.Web.UI.Page)
            {
                ((System.Web.UI.Page)HttpContext.Current.Handler).Unload += delegate { try{connection.Close();}catch{} };
            }
        }

        /// <summary>
        /// Returns null when the key is missing, unlike GetCompanyName, which returns "".
        /// </summary>
        public static string GetForumTitle()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_title"].ToString();
            }
            catch
            {
            }
            return null;
        }

        public static string GetCompanyName()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix() + "forum_company_name"].ToString();
            }
            catch
            {
            }
            return "";
        }

        public static string GetHostName()
        {
            string url = System.Web.HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);            
            url = url.Substring(0, url.LastIndexOf("/") + 1);
            return url;

        }

        /// <summary>
        /// Builds the site-relative URL of the forum files from the request folder plus
        /// forum_files_path, with everything up to and including the setting's first slash removed.
        /// For a setting of "~/forum/" and a Path of "/app/default.aspx", it gives "/app/" +
        /// "forum/" = "/app/forum/". A value with no slash is kept whole, because IndexOf returns
        /// -1 and Substring(0) follows. Any failure returns "".
        /// </summary>
        public static string getBasePath()
        {
            try
            {
                string path = "";
                // The null check lets a missing setting fall through to just the request folder
                // instead of reaching the catch and returning "".
                if(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix() + "forum_files_path"]!=null)
                {
                    path = ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix() + "forum_files_path"].ToString();
                    path = path.Substring(path.IndexOf("/")+1);
                }
                
                string cPath = System.Web.HttpContext.Current.Request.Path.Substring(0,System.Web.HttpContext.Current.Request.Path.LastIndexOf("/")+1);
                return cPath + path;
            }
            catch
            {
            }
            return "";
        }
        #endregion connections

        #region application level
        /// <summary>
        /// Defaults to true when the key is missing or its value does not parse as a boolean.
        /// </summary>
        public static bool ShowStats()
        {
            try
            {
                return Boolean.Parse(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_show_stats"].ToString());
            }
            catch
            {
            }
            return true;
            
        }

        /// <summary>
        /// Defaults to 30 when the key is missing or not an integer.
        /// </summary>
        public static int GetStatDays()
        {
            try
            {
                return int.Parse(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_stat_days"].ToString());
            }
            catch
            {
            }
            return 30;
        }


        /// <summary>
        /// Returns the raw setting; getBasePath is the one that strips the leading part up to the
        /// first slash.
        /// </summary>
        public static string GetForumFilesPath()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix() + "forum_files_path"].ToString();
            }
            catch
            {
            }
            return "";
        }


        /// <summary>
        /// Maps the getBasePath URL to a physical folder; the disk paths below are built on it.
        /// There is no catch, so it throws without an HttpContext.
        /// </summary>
        public static string GetApplicationPath()
        {
          return HttpContext.Current.Server.MapPath(ConfigMgr.getBasePath());
        }

        /// <summary>
        /// The physical folder for avatar images. Its URL counterpart is GetAvatarDirectory.
        /// </summary>
        public static string GetApplicationAvatarDirectory()
        {
            return ConfigMgr.GetApplicationPath()+"images/avatars/";
        }

         public static string GetApplicationUserDirectory()
        {
            return ConfigMgr.GetApplicationPath()+"images/users/";
        }

         public static string GetApplicationAttachmentDirectory()
         {
             return ConfigMgr.GetApplicationPath() + "attachments/";
         }

         /// <summary>
         /// There is no catch, so a missing forum_style_sheet key throws to the caller.
         /// </summary>
         public static string GetApplicationStyleSheet()
        {
            return ConfigMgr.GetApplicationPath()+"css/"+ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_style_sheet"].ToString();
        }

        /// <summary>
        /// The physical path of the XML error log; its XSL stylesheet sits beside it, as given by
        /// GetForumErrorLogXsl.
        /// </summary>
        public static string GetForumErrorLogPath()
        {
            return ConfigMgr.GetApplicationPath() + "logs/webLog.xml";
        }

        public static string GetForumErrorLogXsl()
        {
            return ConfigMgr.GetApplicationPath() + "logs/webLog.xsl";
        }
        #endregion application level

        #region relative paths
        /// <summary>
        /// Returns the base page with an open query parameter, and callers append a control name.
        /// With "default.aspx", Forum_Utils builds
        /// "default.aspx?mg_forum_control=forum_profile&amp;id=5". It throws if forum_base_page is
        /// missing.
        /// </summary>
        public static string GetPageDirectory()
        {
            return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_base_page"].ToString()+"?mg_forum_control=";
        }

        public static string GetImageDirectory()
        {
            return ConfigMgr.getBasePath() + "images/";
        }

        
        public static string GetAttachmentDirectory()
        {
            return ConfigMgr.getBasePath() + "attachments/";
        }

        public static string GetAvatarDirectory()
        {
            return ConfigMgr.GetImageDirectory() + "avatars";
        }
        public static string GetAvatarUserDirectory()
        {
            return ConfigMgr.GetImageDirectory() + "users/";
        }
        
        /// <summary>
        /// The URL form of GetApplicationStyleSheet, and it throws the same way when the key is
        /// missing.
        /// </summary>
        public static string GetForumStyleSheet()
        {
            return ConfigMgr.getBasePath()+"css/"+ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_style_sheet"].ToString();
        }

        /// <summary>
        /// A disk path, not a URL: MailManager.formatBody opens this file and inlines its contents
        /// into the email HTML.
        /// </summary>
        public static string GetTextEditorStyleSheet()
        {
            return ConfigMgr.GetApplicationPath() + "FCKeditor/editor/css/fck_editorarea.css";
        }
        #endregion relative paths

       
        #region user functions
        /// <summary>
        /// Defaults to "default" when no button style is configured.
        /// </summary>
        public static string GetTextBoxButtonType()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_editor_button_style"].ToString();
            }
            catch
            {
            }
            return "default";

        }
        #endregion user functions

        #region attachments
        /// <summary>
        /// Defaults to false, so post editing stays off unless it is explicitly enabled.
        /// </summary>
        public static bool AllowPostEdit()
        {
            try
            {
                return bool.Parse(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_allow_post_edit"].ToString());
            }
            catch
            {
            }
            return false;
        }

        public static bool AllowImageUpload()
        {
            try
            {
                return bool.Parse(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_allow_image_upload"].ToString());
            }
            catch
            {
            }
            return false;
        }

        public static bool AllowAttachments()
        {
            try
            {
                return bool.Parse(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_allow_attachments"].ToString());
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Defaults to 2000000 when the key is missing or not an integer.
        /// </summary>
        public static int MaxAttachmentSize()
        {
            try
            {
                return int.Parse(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_max_attachment_size"].ToString());
            }
            catch
            {
            }
            return 2000000;
        }

        /// <summary>
        /// Defaults to 3 attachments per post.
        /// </summary>
        public static int MaxAttachmentPerPost()
        {
            try
            {
                return int.Parse(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_max_attachments"].ToString());
            }
            catch
            {
            }
            return 3;
        }

        #endregion attachments

        #region enhancments
        /// <summary>
        /// Unlike the upload switches, messaging defaults to on.
        /// </summary>
        public static bool AllowMessaging()
        {
            try
            {
                return bool.Parse(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_allow_messaging"].ToString());
            }
            catch
            {
            }
            return true;
        }


        #endregion enhancments

        #region email
        /// <summary>
        /// The SMTP getters return from inside the catch. Together they give
        /// MailManager.sendMessage its server, credentials and port.
        /// </summary>
        public static string getMailServer()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_email_smtp_server"].ToString();
            }
            catch
            {
                return "";
            }
        }
        public static string getMailServerUsername()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_email_smtp_username"].ToString();
            }
            catch
            {
                return "";
            }
        }
        public static string getMailServerPassword()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_email_smtp_password"].ToString();
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Falls back to port 25 when the setting is missing or not a number.
        /// </summary>
        public static int getMailServerPort()
        {
            try
            {
                return Convert.ToInt32(ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_email_smtp_port"].ToString());
            }
            catch
            {
                return 25;
            }
        }

        /// <summary>
        /// This is the only getter here that logs a missing key: one info row and one error row
        /// through MGLogger. MailManager calls it for each message, so a missing key writes those
        /// rows every time.
        /// </summary>
        public static string GetSupportEmail()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_email_address_support"].ToString();
            }
            catch(Exception err)
            {
                
                MGLogger.logMessage("COULD NOT FIND MAIL SETTING VALUE: forum_email_address_support");
                MGLogger.logError(err);
            }
            return "";
        }

        /// <summary>
        /// An empty result tells MailManager.sendWatches to skip the extra Bcc copy.
        /// </summary>
        public static string GetWatchListEmail()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_watch_list_email_address"].ToString();
            }
            catch(Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The mail template getters return URLs under getBasePath; MailManager.loadMailBody maps
        /// them to disk before reading.
        /// </summary>
        public static string GetMailLostPassword()
        {
            return ConfigMgr.getBasePath()+"mail/member_password.htm";
        }

        public static string GetMailNewAccount()
        {
            return ConfigMgr.getBasePath() + "mail/member_welcome.htm";
        }

        public static string GetMailThreadWatch()
        {
            return ConfigMgr.getBasePath()+"mail/thread_watch.htm";
        }

        public static string GetMailModeratePost()
        {
            return ConfigMgr.getBasePath()+"mail/moderator_notice.htm";
        }

        public static string GetMailPostApproved()
        {
            return ConfigMgr.getBasePath()+"mail/post_approved.htm";
        }

        public static string GetMailPostRejected()
        {
            return ConfigMgr.getBasePath()+"mail/post_rejected.htm";
        }

        
        public static string GetMailSendMessage()
        {
            return ConfigMgr.getBasePath()+"mail/send_message.htm";
        }

        /// <summary>
        /// Wraps the configured title in a span. When forum_title is missing, the exception
        /// switches to an inline image tag whose "cid:mg_forums.gif" source MailManager.formatBody
        /// resolves by attaching that image.
        /// </summary>
        public static string GetForumTitleEmailLink()
        {
            try
            {
                return "<span class=\"forumTitle\">" + ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix() + "forum_title"].ToString() + "</span>";
            }
            catch
            {
                try
                {
                    return "<IMG src=\"cid:mg_forums.gif\" border=0>";
                }
                catch
                { }
            }
            return "";
        }

        /// <summary>
        /// Supplies the colour that replaces [REPLACE_COLOR] in mail templates; the default is
        /// "#D4D9EC".
        /// </summary>
        public static string GetEmailColorScheme()
        {
            try
            {
                return ConfigurationSettings.AppSettings[ConfigMgr.GetAppPrefix()+"forum_email_color_scheme"].ToString();
            }
            catch
            {
            }
            return "#D4D9EC";
        }
        #endregion email

    }
}
