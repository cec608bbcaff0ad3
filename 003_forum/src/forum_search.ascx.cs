/*
 * Searches forum posts for the words typed in the text box and lists the matches in a grid, with
 * the matched words shown in bold. doSearch splits the input, drops common terms through
 * removeOmittedSearchTerms, and builds a parameterized LIKE clause over post body and subject. It
 * passes that clause, the values and the searching member's ID to the DAO. The do_search flag
 * allows only one search per postback: the button and paging handlers search and clear the flag,
 * and PreRender searches only on a postback that raised neither event. The first request adds
 * breadcrumbs and stores a navigator instead.
 */
namespace fentedor.forum
{
	#region using directives
	
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Text.RegularExpressions;
	using System.Text;
	using System.Collections;

	using fentedor.bin;
	using fentedor.forum.DAL;
	using fentedor.forum.DAL.DAO;
	using fentedor.forum.controls;

	#endregion
	
	public class forum_search : forum_Base
	{
		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.dgPst.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgPst_PageIndexChanged);
			this.submit_search.ServerClick+=new EventHandler (this.submit_search_ServerClick);
			this.PreRender +=new EventHandler (this.Page_PreRender);
		}

		protected System.Web.UI.HtmlControls.HtmlInputButton submit_search;
		protected System.Web.UI.HtmlControls.HtmlInputText txtSearchCriteria;
		protected System.Web.UI.WebControls.DataGrid dgPst;
		protected fentedor.forum.controls.ForumNavBar forum_navbar;

		protected Forum_PostDAO forum_PostDAO1 = new Forum_PostDAO();
		protected Label lblResultCount;
		protected RadioButton rdoAllWords;
		protected RadioButton rdoAnyWords;
		protected Label lblOmittedTerms;
		/// <summary>
		/// Comma-joined list of the kept terms, built by removeOmittedSearchTerms. For example,
		/// input "forum post" gives "forum,post".
		/// </summary>
		protected string terms_string="";
		/// <summary>
		/// Cleared after a search so that later handlers in the same request don't search again.
		/// </summary>
		private bool do_search = true;

		#region private void Page_PreRender(object sender, System.EventArgs e)
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			try
			{
				if(Page.IsPostBack && do_search)
				{
					doSearch();
					do_search=false;
				}
				else if(!Page.IsPostBack)
				{
					forum_navbar.addCrumb("Forum Home", ConfigMgr.GetPageDirectory() + "forum");
					forum_navbar.addCrumb("Search", ConfigMgr.GetPageDirectory() + "forum_search");

					Navigator navigator = new Navigator();
					navigator._return_url = ConfigMgr.GetPageDirectory() + "forum_search";
					Session[ConfigMgr.GetAppPrefix() + "navigator"]=navigator;
				}
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
		#endregion
		
		#region protected string boldMatchWords(object obj)
		/// <summary>
		/// Called by the grid for each field value. It splits the raw text box input, not the
		/// filtered terms, so omitted words are bolded too. Each term is escaped and matched
		/// without regard to case. The lookahead rejects a match followed by '&gt;' before any
		/// '&lt;', which means text inside a tag, including the &lt;b&gt; tags added by earlier
		/// terms. Example: "post" in "see &lt;i&gt;post&lt;/i&gt;" is bolded, but a term "b" does
		/// not match inside "&lt;b&gt;".
		/// </summary>
		protected string boldMatchWords(object obj)
		{
			try
			{
				if(obj==null) return "[No Subject]";

				string text = (string)obj;
				string searchString = txtSearchCriteria.Value.Trim();

				string[] searchTerms = searchString.Split(' ');

				MatchEvaluator me = new MatchEvaluator(boldMatchEvaluator);

				string searchTerm;
				for(int x=0;x<searchTerms.Length;x++)
				{
					searchTerm = searchTerms[x].Trim();
					if(searchTerm=="") continue;
					Regex regEx = new Regex(Regex.Escape(searchTerm) + "(?![^<]*>)",RegexOptions.IgnoreCase);
					text = regEx.Replace(text, me);
				}
				return text;
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
				return "[Error]";
			}
		}
		#endregion

		#region private string boldMatchEvaluator(Match match)
		/// <summary>
		/// Wraps the match in &lt;b&gt; while keeping its original case.
		/// </summary>
		private string boldMatchEvaluator(Match match)
		{
			try
			{
				return "<b>" + match.Value + "</b>";
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
				return null;
			}
		}
		#endregion

		#region private ArrayList removeOmittedSearchTerms(ArrayList searchTerms)
		/// <summary>
		/// Compares each trimmed, lower-cased term with a list of single letters and common words.
		/// Matches are listed in lblOmittedTerms, blank terms are dropped, and the other terms are
		/// returned trimmed. Example: "the forum a" returns [forum], and the label names 'the' and
		/// 'a'. Returns null on error, which makes doSearch's Count throw into its own catch.
		/// </summary>
		private ArrayList removeOmittedSearchTerms(ArrayList searchTerms)
		{
			try
			{
				string omitCharsString="a,b,c,d,e,f,g,h,i,j,k,l,m,n,o,p,q,r,s,t,u,v,w,x,y,z";
				omitCharsString += ",and,the,but,from,in,is,because,to,for,or,if,what,that,as,after,although,because,since,so,when,whenever,wherever,where,while";
				omitCharsString += ",object,calrolia,calrolia.net";

				ArrayList omitList = new ArrayList(omitCharsString.Split(','));

				ArrayList finalList = new ArrayList();

				ArrayList omitTermsList = new ArrayList();
				string sep="";
				foreach(string term in searchTerms)
				{
					if(omitList.Contains(term.Trim().ToLower()))
					{
						omitTermsList.Add(term.Trim());
					}
					else if(term.Trim()!="")
					{
						finalList.Add(term.Trim());
						terms_string += sep + term.Trim();
						sep=",";
					}
				}

				if(omitTermsList.Count!=0)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append("The following common terms were omitted from search: ");
					sep="";
					foreach(string term in omitTermsList)
					{
						sb.Append(sep);
						sb.Append("<i><b>'");
						sb.Append(term);
						sb.Append("'</b></i>");
						sep=", ";
					}
					lblOmittedTerms.Text=sb.ToString();
				}
				else
				{
					lblOmittedTerms.Text="";
				}

				return finalList;
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
				return null;
			}
		}
		#endregion

		#region private void doSearch()
		private void doSearch()
		{
			try
			{
				string searchString = txtSearchCriteria.Value;
				// Both kinds of quote become %, so they act as LIKE wildcards inside the values.
				searchString=searchString.Replace("'","%");
				searchString=searchString.Replace("\"","%");

				ArrayList searchTerms = new ArrayList (searchString.Split(' '));
				searchTerms = removeOmittedSearchTerms(searchTerms);

				// When every term was omitted, the method returns without changing the grid or the
				// result label.
				if(searchTerms.Count==0)
				{
					return;
				}

				//each word is a parameter: the body's words, then the same for the subject
				ArrayList searchValues = new ArrayList();
				// Example: terms [forum, post] with "any words" checked give " post.body like ? OR
				// post.body like ?", the matching subject clause, and the values
				// ["%forum%","%post%"]. If neither radio button is checked, only the first term is
				// used.
				searchValues.Add("%" + searchTerms[0] + "%");

				StringBuilder bodyClause = new StringBuilder();
				bodyClause.Append(" post.body like ?");

				StringBuilder subjectClause = new StringBuilder();
				subjectClause.Append(" post.subject like ?");

				if(rdoAnyWords.Checked)
				{
					for(int x=1;x<searchTerms.Count;x++)
					{
						bodyClause.Append(" OR post.body like ?");
						searchValues.Add("%" + searchTerms[x] + "%");
						subjectClause.Append(" OR post.subject like ?");
					}
				}

				if(rdoAllWords.Checked)
				{
					for(int x=1;x<searchTerms.Count;x++)
					{
						bodyClause.Append(" AND post.body like ?");
						searchValues.Add("%" + searchTerms[x] + "%");
						subjectClause.Append(" AND post.subject like ?");
					}
				}

				string searchClause = "(" + bodyClause.ToString() + ") OR (" + subjectClause.ToString() + ")";
				// Duplicating the list gives the subject placeholders the same values, in the same
				// order, after the body placeholders. The two-term example becomes four values.
				searchValues.AddRange(searchValues.ToArray());



				// The DAO receives -1 when no member is logged in.
				int member_id_searching = -1;
				try
				{
					Forum_MemberDS.Forum_MemberRow sess_row = (Forum_MemberDS.Forum_MemberRow)Session[ConfigMgr.GetAppPrefix() + "member"];
					member_id_searching = sess_row.ID;
				}
				catch{}

				forum_PostDAO1.searchForumPosts(searchClause, searchValues, member_id_searching);

				if(this.forum_PostDAO1.Forum_Post.Rows.Count!=0)
				{
					dgPst.DataSource=forum_PostDAO1;
					dgPst.DataBind();
					dgPst.Visible=true;
				}
				else 
				{
					dgPst.Visible=false;
				}
				// The count is shown even when it is zero.
				lblResultCount.Text="Search returned " + forum_PostDAO1.Forum_Post.Rows.Count + " result(s).";
			}
			catch(Exception exc)
			{
				MGLogger.logError(exc);
			}
		}
		#endregion

		#region private void submit_search_ServerClick(object sender, System.EventArgs e)
		/// <summary>
		/// Clearing do_search keeps PreRender from running a second search in this request.
		/// </summary>
		private void submit_search_ServerClick(object sender, System.EventArgs e)
		{
			doSearch();
			do_search=false;
		}
		#endregion

		#region private void dgPst_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		/// <summary>
		/// Paging re-runs the whole search and then shows the new page.
		/// </summary>
		private void dgPst_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			dgPst.CurrentPageIndex=e.NewPageIndex;
			doSearch();
			do_search=false;
		}
		#endregion
	}
}
