/*
 * Stores error and informational log entries as rows of the Forum_Error table through
 * Forum_ErrorDAO. Each entry's details are built as XML elements, and their concatenated markup
 * goes into the row's message column. Both public methods swallow every exception, so a call to
 * the logger never throws to its caller; if any step fails, the entry is simply not stored.
 */
using System;
using System.Web;
using System.Xml;
using System.Threading;
using fentedor.forum.DAL.DAO;
using fentedor.forum.DAL;

namespace fentedor.bin
{
    /// <summary>
    /// Every member is static, and each call opens its own DAO.
    /// </summary>
    public class MGLogger
    {
        /// <summary>
        /// Records the exception together with request and browser details in one error row.
        /// </summary>
        public static void logError(System.Exception e)
        {
            try
            {
                // ASP.NET raises ThreadAbortException for Response.End and Response.Redirect, so
                // those are returned from without writing a row.
                if (e.GetType() == typeof(ThreadAbortException))
                {
                    return;
                }

                // With no HttpContext, reading Request throws, the outer catch takes it, and no
                // row is written.
                HttpContext c = HttpContext.Current;
                HttpRequest r = c.Request;

                XmlDocument xdoc = new XmlDocument();
                // The element is never attached to xdoc. It only gathers child elements whose
                // InnerXml becomes the stored fragment, such as
                // "<type>error</type><time>…</time>…", with no root element.
                XmlNode log_item = xdoc.CreateElement("log_entry");

                log_item.AppendChild(MGLogger.newEl(ref xdoc, "type", "error"));
                // Long date, long time, then the zone's daylight-time name; that name is added
                // whether or not daylight time is in effect.
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "time", DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + " " + TimeZone.CurrentTimeZone.DaylightName));
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "message", e.Message));
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "source", e.Source));
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "method", e.TargetSite.Name));
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "exception_type", e.GetType().FullName.ToString()));
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "stack_trace", e.StackTrace));
                // A new GUID with its hyphens replaced by underscores, for example 1a2b…_…, marks
                // each entry.
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "log_entry_id", System.Guid.NewGuid().ToString().Replace("-", "_")));
                // Request details are optional. The first one that throws, such as a null
                // UrlReferrer when there is no referrer, stops the rest, but the entry is still
                // saved with the fields added before it.
                try
                {
                    for (int i = 0; i < r.UserLanguages.Length; i++)
                    {
                        log_item.AppendChild(MGLogger.newEl(ref xdoc, "UserLanguage", r.UserLanguages[i].ToString()));
                    }
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "Win16", r.Browser.Win16.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "Win32", r.Browser.Win32.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "AOL", r.Browser.AOL.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "Browser", r.Browser.Browser.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "ClrVersion", r.Browser.ClrVersion.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "Crawler", r.Browser.Crawler.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "EcmaScriptVersion", r.Browser.EcmaScriptVersion.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "JavaScript", r.Browser.JavaScript.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "Java", r.Browser.JavaApplets.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "Major", r.Browser.MajorVersion.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "Minor", r.Browser.MinorVersion.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "MSDomVersion", r.Browser.MSDomVersion.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "Platform", r.Browser.Platform.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "VBScript", r.Browser.VBScript.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "Version", r.Browser.Version.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "W3CDomVersion", r.Browser.W3CDomVersion.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "UserHostAddress", r.UserHostAddress.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "UserHostName", r.UserHostName.ToString()));
                    log_item.AppendChild(MGLogger.newEl(ref xdoc, "UrlReferrer", r.UrlReferrer.ToString()));
                }
                catch
                { }

                Forum_ErrorDAO errorDAO = new Forum_ErrorDAO();
                Forum_ErrorDS.Forum_ErrorRow eRow = errorDAO.Forum_Error.NewForum_ErrorRow();
                eRow.type = "error";
                eRow.description = e.Message;
                // The description column gets the plain message, while the message column holds
                // the XML fragment.
                eRow.message = log_item.InnerXml;
                eRow.date = System.DateTime.Now;
                errorDAO.Forum_Error.Rows.Add(eRow);
                errorDAO.update();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like logError but without exception or request data, so it also logs outside a
        /// request; the type is "info" and the description is fixed.
        /// </summary>
        public static void logMessage(string message)
        {
            try
            {
                HttpContext c = HttpContext.Current;

                XmlDocument xdoc = new XmlDocument();
                XmlNode log_item = xdoc.CreateElement("log_entry");

                log_item.AppendChild(MGLogger.newEl(ref xdoc, "type", "info"));
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "time", DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + " " + TimeZone.CurrentTimeZone.DaylightName));
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "message", message));
                log_item.AppendChild(MGLogger.newEl(ref xdoc, "log_entry_id", System.Guid.NewGuid().ToString().Replace("-", "_")));

                Forum_ErrorDAO errorDAO = new Forum_ErrorDAO();
                Forum_ErrorDS.Forum_ErrorRow eRow = errorDAO.Forum_Error.NewForum_ErrorRow();
                eRow.type = "info";
                eRow.description = "Forums.NET System Message.";
                eRow.message = log_item.InnerXml;
                eRow.date = System.DateTime.Now;
                errorDAO.Forum_Error.Rows.Add(eRow);
                errorDAO.update();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates an element owned by xmlDoc. Setting InnerText escapes characters such as &lt;
        /// and &amp;, so the values cannot break the fragment. On any failure it returns null.
        /// </summary>
        private static XmlNode newEl(ref XmlDocument xmlDoc, string name, string val)
        {
            try
            {
                XmlNode xmlNode = xmlDoc.CreateElement(name);
                xmlNode.InnerText = val;
                return xmlNode;
            }
            catch
            {
                return null;
            }
        }
    }
}
