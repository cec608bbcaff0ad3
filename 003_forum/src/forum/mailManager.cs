/*
 * Builds and sends forum emails. Each send or notify method loads an HTML template, fills shared
 * placeholders through formatBody, fills its own placeholders, and sets the sender, recipients,
 * subject and inline images on one elberix.ForumMessage. The body stays in mailBody until
 * sendMessage or sendMessageWithResponse adds the SMTP settings and sends it, so one of those must
 * be called afterwards. Recipients and attachments build up on the same mail object across calls.
 * Each step logs and swallows its errors, so a failure can leave a partly built message.
 */
using System;
using System.Web;
using System.IO;
using fentedor.forum.DAL;
using fentedor.forum.DAL.DAO;

namespace fentedor.bin
{
    public class MailManager
    {
        /// <summary>
        /// The author and post whose fields formatBody copies into the body. They stay null for
        /// methods that don't set them, and then their placeholders are skipped.
        /// </summary>
        private Forum_MemberDS.Forum_MemberRow member = null;
        private Forum_PostDS.Forum_PostRow post = null;
        /// <summary>
        /// The body being built. It is null when the template can't be loaded; formatBody's first
        /// Replace then throws, and the error is logged.
        /// </summary>
        private string mailBody;
        private elberix.ForumMessage mail;

        public MailManager()
        {
            try
            {
                // If this fails, mail stays null, and each later method's exception is caught and
                // logged.
                mail = new elberix.ForumMessage();
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
            }
        }

        #region mail file formatting
        /// <summary>
        /// member is not set here, so formatBody leaves the author placeholders alone. The email
        /// and password are filled in after formatBody.
        /// </summary>
        public void sendLostPassword(string name, string email, string password)
        {
            try
            {
                mailBody = loadMailBody(ConfigMgr.GetMailLostPassword());
                mail.From = ConfigMgr.GetSupportEmail();
                mail.AddEmail(name, email);
                mail.Subject = "Your " + ConfigMgr.GetCompanyName() + " account information";
                formatBody();
                mailBody = mailBody.Replace("[REPLACE_EMAIL]", email);
                mailBody = mailBody.Replace("[REPLACE_PASSWORD]", password);
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/icon_mini_members.gif", "Account Information", "icon_mini_members.gif");
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
            }
        }

        /// <summary>
        /// Same steps as sendLostPassword but uses the welcome template.
        /// </summary>
        public void sendNewAccountInfo(string name, string email, string password)
        {
            try
            {
                mailBody = loadMailBody(ConfigMgr.GetMailNewAccount());
                mail.From = ConfigMgr.GetSupportEmail();
                mail.AddEmail(name, email);
                mail.Subject = "Your " + ConfigMgr.GetCompanyName() + " account information";
                formatBody();
                mailBody = mailBody.Replace("[REPLACE_EMAIL]", email);
                mailBody = mailBody.Replace("[REPLACE_PASSWORD]", password);
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/icon_mini_members.gif", "Account Information", "icon_mini_members.gif");
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
            }
        }

        /// <summary>
        /// formatBody runs first with post null, so the subject, date and body placeholders are
        /// still in the text for these lines to fill; the date is the current time.
        /// </summary>
        public void sendPrivateMessage(string rec_email, string rec_name, string subject, string body, Forum_MemberDS.Forum_MemberRow author)
        {
            try
            {
                this.member = author;
                this.mailBody = this.loadMailBody(ConfigMgr.GetMailSendMessage());
                this.formatBody();
                this.mailBody = this.mailBody.Replace("[REPLACE_POST_SUBJECT]", subject);
                this.mailBody = this.mailBody.Replace("[REPLACE_POST_DATE]", DateTime.Now.ToString());
                this.mailBody = this.mailBody.Replace("[REPLACE_POST_BODY]", body);
                mail.From = rec_email;
                mail.AddEmail(rec_name, rec_email);
                mail.Subject = ConfigMgr.GetCompanyName() + " Forums Private Message";
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/icon_mail.gif", "New Mail", "icon_mail.gif");
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/reply_button.gif", "Reply", "reply_button.gif");
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
            }
        }

        /// <summary>
        /// The message has no To address. Every watcher of the post's thread or category is added
        /// as Bcc, plus the optional watch-list address, so recipients don't see each other.
        /// </summary>
        public void sendWatches(Forum_PostDS.Forum_PostRow post, Forum_MemberDS.Forum_MemberRow member)
        {
            try
            {
                this.member = member;
                this.post = post;
                this.mailBody = this.loadMailBody(ConfigMgr.GetMailThreadWatch());
                this.formatBody();

                mail.Subject = ConfigMgr.GetCompanyName() + " Forums Thread Watch";
                mail.From = ConfigMgr.GetSupportEmail();
                Forum_WatchDAO watchDAO = new Forum_WatchDAO();
                watchDAO.loadForumWatches(post.forum_thread_id_fk, post.forum_category_id_fk);
                foreach (Forum_WatchDS.Forum_WatchRow watchRow in watchDAO.Forum_Watch.Rows)
                {
                    mail.AddBcc(watchRow.member_full_name, watchRow.member_email);
                }
                if (ConfigMgr.GetWatchListEmail() != "")
                {
                    mail.AddBcc(ConfigMgr.GetCompanyName(), ConfigMgr.GetWatchListEmail());
                }
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/icon_watch.gif", "Forum Watch", "icon_watch.gif");
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/view_thread_button.gif", "View Thread", "view_thread_button.gif");
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
            }
        }

        public void notifyModerators(Forum_PostDS.Forum_PostRow post, Forum_MemberDS.Forum_MemberRow author)
        {
            try
            {
                this.member = author;
                this.post = post;
                this.mailBody = this.loadMailBody(ConfigMgr.GetMailModeratePost());
                this.formatBody();
                this.mailBody = this.mailBody.Replace("[REPLACE_MODERATOR_LINK]", ConfigMgr.GetHostName() + ConfigMgr.GetPageDirectory() + "forum_moderate_posts&category_id=" + post.forum_category_id_fk.ToString());
                mail.From = ConfigMgr.GetSupportEmail();
                mail.Subject = ConfigMgr.GetCompanyName() + " - New Forum Post Requires Approval";
                Forum_GroupDAO groupDAO = new Forum_GroupDAO();
                groupDAO.getGroupModerators(post.forum_category_id_fk);
                foreach (Forum_GroupDS.Forum_GroupRow gRow in groupDAO.Forum_Group.Rows)
                {
                    mail.AddBcc("Forum Moderator", gRow.email);
                }
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/icon_alert.gif", "New Post", "icon_alert.gif");
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
            }
        }

        /// <summary>
        /// The email is addressed to the post's author using the member row passed in.
        /// </summary>
        public void approvePost(Forum_PostDS.Forum_PostRow post, Forum_MemberDS.Forum_MemberRow author)
        {
            try
            {
                this.member = author;
                this.post = post;
                this.mailBody = this.loadMailBody(ConfigMgr.GetMailPostApproved());
                this.formatBody();
                mail.From = ConfigMgr.GetSupportEmail();
                mail.AddEmail(member.full_name, member.email);
                mail.Subject = ConfigMgr.GetCompanyName() + " - Your Post Has Been Approved";
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/icon_alert.gif", "New Post", "icon_alert.gif");
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/view_thread_button.gif", "View Thread", "view_thread_button.gif");
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
            }
        }

        /// <summary>
        /// The moderator's note fills [REPLACE_MODERATOR_NOTE] after formatBody has filled the
        /// shared placeholders.
        /// </summary>
        public void rejectPost(Forum_PostDS.Forum_PostRow post, Forum_MemberDS.Forum_MemberRow author, string note)
        {
            try
            {
                this.member = author;
                this.post = post;
                this.mailBody = this.loadMailBody(ConfigMgr.GetMailPostRejected());
                this.formatBody();
                this.mailBody = this.mailBody.Replace("[REPLACE_MODERATOR_NOTE]", note);
                mail.From = ConfigMgr.GetSupportEmail();
                mail.AddEmail(member.full_name, member.email);
                mail.Subject = ConfigMgr.GetCompanyName() + " - Your Post Has Been Rejected";
                mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/icon_alert.gif", "New Post", "icon_alert.gif");
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
            }
        }
        #endregion mail file formatting

        #region utilities
        /// <summary>
        /// msg_path comes in as a URL from ConfigMgr and is mapped to a disk path. On failure it
        /// logs and returns null, which callers store in mailBody.
        /// </summary>
        private string loadMailBody(string msg_path)
        {
            try
            {
                msg_path = HttpContext.Current.Server.MapPath(msg_path);
                string msg;
                TextReader objStreamReader = File.OpenText(msg_path);
                msg = objStreamReader.ReadToEnd();
                objStreamReader.Close();
                return msg;
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
                MGLogger.logMessage("COULD NOT LOAD MAIL MESSAGE BODY:" + msg_path);
            }
            return null;
        }

        /// <summary>
        /// Fills the placeholders common to all templates: title, colour, the editor CSS text, the
        /// link base and the support address. Author fields are filled when member is set, and post
        /// fields when post is set. The first failure stops the remaining replacements, and the
        /// error is logged.
        /// </summary>
        private void formatBody()
        {
            try
            {
                string forum_title = ConfigMgr.GetForumTitleEmailLink();
                mailBody = mailBody.Replace("[REPLACE_FORUM_TITLE_SERVER_BASE]", forum_title);
                // An "<IMG" in the title means ConfigMgr fell back to the cid image, so the image
                // is attached under that content id.
                if (forum_title.IndexOf("<IMG") > -1)
                {
                    mail.AttachInlineFile(ConfigMgr.GetApplicationPath() + "images/mg_forums.gif", "Forums.NET", "mg_forums.gif");
                }
                mailBody = mailBody.Replace("[REPLACE_COLOR]", ConfigMgr.GetEmailColorScheme());
                // The editor stylesheet's full text is pasted into the body, so the CSS travels
                // inside the email.
                TextReader fout = File.OpenText(ConfigMgr.GetTextEditorStyleSheet());
                mailBody = mailBody.Replace("[REPLACE_EDITOR_STYLE_SHEET]", fout.ReadToEnd());
                fout.Close();

                mailBody = mailBody.Replace("[REPLACE_EMAIL_SERVER_BASE]", ConfigMgr.GetHostName() + ConfigMgr.GetPageDirectory());
                mailBody = mailBody.Replace("[REPLACE_EMAIL_ADDRESS_SUPPORT]", ConfigMgr.GetSupportEmail());

                if (this.member != null)
                {
                    Forum_MemberDAO dao = new Forum_MemberDAO();
                    // The name is wrapped at 20 characters and HTML-encoded by Forum_Utils before
                    // insertion.
                    mailBody = mailBody.Replace("[REPLACE_AUTHOR_NAME]", Forum_Utils.getFullName(20, member.full_name));
                    mailBody = mailBody.Replace("[REPLACE_AUTHOR_ID]", member.ID.ToString());
                    mailBody = mailBody.Replace("[REPLACE_AUTHOR_JOINED]", member.joined_date);
                    mailBody = mailBody.Replace("[REPLACE_AUTHOR_POST_COUNT]", member.post_count.ToString());
                    mailBody = mailBody.Replace("[REPLACE_AUTHOR_AVATAR_IMAGE]", dao.getAvatarImageAbsolute(member));
                    if (member.forum_avatar != "")
                    {
                        // The avatar file is attached inline under its own file name when the
                        // member has one.
                        mail.AttachInlineFile(ConfigMgr.GetApplicationUserDirectory() + member.forum_avatar, "User Avatar", member.forum_avatar);
                    }
                }
                if (this.post != null)
                {
                    // The subject is HTML-encoded; the post body is placed into the template as it
                    // is stored.
                    mailBody = mailBody.Replace("[REPLACE_POST_SUBJECT]", HttpUtility.HtmlEncode(post.subject));
                    mailBody = mailBody.Replace("[REPLACE_POST_DATE]", post.post_date.ToString());
                    mailBody = mailBody.Replace("[REPLACE_POST_BODY]", post.body);
                    mailBody = mailBody.Replace("[REPLACE_THREAD_ID]", post.forum_thread_id_fk.ToString());
                    mailBody = mailBody.Replace("[REPLACE_THREAD_POST_COUNT]", post.thread_post_count.ToString());
                }

            }
            catch (Exception e)
            {
                MGLogger.logError(e);
                MGLogger.logMessage("Error formating email message");
            }
        }

        #endregion

        /// <summary>
        /// Applies the SMTP settings from ConfigMgr at send time, so config changes take effect on
        /// the next send. A failed send logs mail.Error, and the caller gets no result.
        /// </summary>
        public void sendMessage()
        {
            try
            {
                mail.Smtp_server = ConfigMgr.getMailServer();
                mail.Username = ConfigMgr.getMailServerUsername();
                mail.Password = ConfigMgr.getMailServerPassword();
                mail.Port = ConfigMgr.getMailServerPort();
                mail.Body = mailBody;

                bool sent = mail.sendMessage();
                if (!sent)
                {
                    MGLogger.logMessage(mail.Error);
                }
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
                MGLogger.logMessage("Could Not Email Send Message");
            }
        }

        /// <summary>
        /// Same as sendMessage, but returns whether the send succeeded; an exception also gives
        /// false.
        /// </summary>
        public bool sendMessageWithResponse()
        {
            try
            {
                mail.Smtp_server = ConfigMgr.getMailServer();
                mail.Username = ConfigMgr.getMailServerUsername();
                mail.Password = ConfigMgr.getMailServerPassword();
                mail.Port = ConfigMgr.getMailServerPort();
                mail.Body = mailBody;

                bool sent = mail.sendMessage();
                if (!sent)
                {
                    MGLogger.logMessage(mail.Error);
                }
                return sent;
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
                MGLogger.logMessage("Could Not Email Send Message");
                return false;
            }
        }
    }
}
