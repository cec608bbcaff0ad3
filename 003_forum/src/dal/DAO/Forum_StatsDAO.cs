/*
 * Serves cached statistics HTML from forum_stats and refreshes it in the background. getStatsHTML
 * returns the stored value at once and, when that value is stale, starts a thread that calls the
 * updateStats stored procedure, so the new HTML only appears on a later call.
 */
using System;
using System.Data.OleDb;

namespace fentedor.forum.DAL.DAO
{
	public class Forum_StatsDAO
	{
		/// <summary>
		/// Only updateStats uses this connection; unlike the post DAO, the constructor does not
		/// open it.
		/// </summary>
		private OleDbConnection connection;
		private string path;

		public Forum_StatsDAO()
		{
			connection = new OleDbConnection(fentedor.bin.ConfigMgr.GetConnectionString());
			path = fentedor.bin.ConfigMgr.GetPageDirectory();
		}

		/// <summary>
		/// Reads the first forum_stats row. A value 24 or more hours old, or equal to "empty",
		/// starts a refresh, but the old value is still returned: a 25-hour-old row returns its
		/// stale HTML now. Returns null on error, including when the table has no row.
		/// </summary>
		public static string getStatsHTML()
		{
			OleDbConnection connection = new OleDbConnection(bin.ConfigMgr.GetConnectionString());
			try
			{
				try{connection.Open();}catch{}

				OleDbCommand get = new OleDbCommand("select stats_html, last_update from forum_stats", connection);
				// With CloseConnection, closing the reader also closes the connection, which makes
				// the explicit Close afterwards a fallback.
				OleDbDataReader dr = get.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
				dr.Read();

				string statsHTML = dr["stats_html"].ToString();
				DateTime last_update = (DateTime)dr["last_update"];
				dr.Close();

				try{connection.Close();}catch{}
   
				System.TimeSpan span = DateTime.Now.Subtract(last_update);

				if(span.TotalHours >= 24 || statsHTML == "empty")
				{
					Forum_StatsDAO statsDAO = new Forum_StatsDAO();
					new System.Threading.Thread(new System.Threading.ThreadStart(statsDAO.updateStats)).Start();
				}
				return statsHTML;
			}
			catch(Exception x)
			{
				fentedor.bin.MGLogger.logError(x);
				try{connection.Close();}catch{}
			}
			return null;
		}

		/// <summary>
		/// Sets startDate to GetStatDays days before now and passes it as a short date string, so
		/// 30 days gives the date 30 days back. Errors are logged, and the connection is closed in
		/// every case.
		/// </summary>
		public void updateStats()
		{
			try
			{
				try{connection.Open();}catch{}

				int days = bin.ConfigMgr.GetStatDays();

				DateTime startDate = DateTime.Now.AddDays(days * -1);

				OleDbCommand update = new OleDbCommand(
					"exec updateStats ?, ?", 
					connection);
				update.Parameters.Add("@startDate", startDate.ToShortDateString());
				update.Parameters.Add("@path", path);

				update.ExecuteNonQuery();
			}
			catch(Exception x)
			{
				fentedor.bin.MGLogger.logError(x);
			}

			try{connection.Close();}catch{}
		}
	}
}
