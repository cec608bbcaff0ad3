/*
 * Prepares member names for HTML output: it breaks a name into chunks of a fixed length,
 * HTML-encodes it, and turns each break into <br>. The second method also wraps the result in a
 * link to the member's profile page.
 */
using System;
using System.Text;

namespace fentedor.bin
{
    public class Forum_Utils
    {
        public Forum_Utils()
        { }

		/// <summary>
		/// A wrap_length of 0 turns off wrapping. With 4 and "abcdefghij", the loop appends "abcd",
		/// "efgh" and "ij", with "\n" between them. Encoding then runs before "\n" becomes
		/// "&lt;br&gt;", so the break tags stay markup while the name itself is escaped. Any
		/// exception is logged and gives "(ERROR)".
		/// </summary>
		public static string getFullName(int wrap_length, string name)
		{
			try
			{
				if(wrap_length!=0)
				{
					if(name.Length>wrap_length)
					{
						StringBuilder sn = new StringBuilder();
						bool n = true;
						int start = 0;
						while(n)
						{
							int length = wrap_length;
							// This clamps the last chunk. With start 8 and length 4 on 10
							// characters, length becomes 2.
							if((start+length)>name.Length)
							{
								length = name.Length-start;
							}
							sn.Append(name.Substring(start,length));
							start += wrap_length;
							if(name.Length>start)
							{
								sn.Append("\n");
							}
							else
							{
								n = false;
							}
						}
						name = sn.ToString();
					}
				}

				return System.Web.HttpUtility.HtmlEncode(name).Replace("\n", "<br>");
			}
			catch(Exception e)
			{
				MGLogger.logError(e);
				return "(ERROR)";
			}
		}

        /// <summary>
        /// Wraps the name the same way as getFullName, then builds an anchor to the forum_profile
        /// control for this id, using ConfigMgr.GetPageDirectory. Any failure, including a missing
        /// forum_base_page setting, is logged and gives "(ERROR)".
        /// </summary>
        public static string getFullNameLink(int wrap_length, string name, int id)
        {
            try
            {
                if (wrap_length != 0)
                {
                    if (name.Length > wrap_length)
                    {
                        StringBuilder sn = new StringBuilder();
                        bool n = true;
                        int start = 0;
                        while (n)
                        {
                            int length = wrap_length;
                            if ((start + length) > name.Length)
                            {
                                length = name.Length - start;
                            }
                            sn.Append(name.Substring(start, length));
                            start += wrap_length;
                            if (name.Length > start)
                            {
                                sn.Append("\n");
                            }
                            else
                            {
                                n = false;
                            }
                        }
                        name = sn.ToString();
                    }
                }
                StringBuilder sd = new StringBuilder();
                sd.Append("<a href=\"" + ConfigMgr.GetPageDirectory() + "forum_profile&id=");
                sd.Append(id.ToString());
                sd.Append("\" class=\"forumAuthorName\" title=\"View member profile\">");
                sd.Append(System.Web.HttpUtility.HtmlEncode(name).Replace("\n", "<br>"));
                sd.Append("</a>");
                return sd.ToString();
            }
            catch (Exception e)
            {
                MGLogger.logError(e);
                return "(ERROR)";
            }
        }
    }
}
