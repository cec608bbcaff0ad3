/*
 * Reads and writes forum category rows through a typed dataset that this class itself extends. It
 * uses one OLE DB connection, opened in the constructor and closed when the page unloads. Loader
 * methods fill the Forum_Category table, replace database nulls with defaults and add display
 * strings for the icon and the last post. update() writes changes to those rows back and copies
 * new identity values into inserted rows. The two recursive display methods walk up the parent
 * chain, appending each ancestor to the same table and adjusting post counts and last-post details
 * before saving, while several other methods Clear() the dataset, so rows handed out earlier stop
 * being part of it.
 */
using System;
using System.Web;
using System.Data;
using System.Data.OleDb;
using System.Text;

using fentedor.bin;

namespace fentedor.forum.DAL.DAO
{

    /// <summary>
    /// Summary description for Forum_CategoryDAO.
    /// </summary>
    public class Forum_CategoryDAO : fentedor.forum.DAL.Forum_CategoryDS
    {
        /// <summary>
        /// Every instance method uses this connection. ConfigMgr is given it so that it is closed
        /// on page unload; nothing in this class closes it.
        /// </summary>
        private OleDbConnection connection ;
        /// <summary>
        /// Constructor
        /// </summary>
        public Forum_CategoryDAO()
        {
            // A failure to open is swallowed, so a bad connection string or an unavailable
            // database only shows up later, when the first command on this connection throws.
            connection = new OleDbConnection(ConfigMgr.GetConnectionString());
            ConfigMgr.CloseOnPageUnload(connection);
            try
            {
                connection.Open();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Updates table to db.
        /// </summary>
        public void update()
        {
            // A fresh adapter is built on each call. Update sends only the rows of the
            // Forum_Category table whose state is Added, Modified or Deleted.
            try
            {
                //Update table
                OleDbDataAdapter da = new OleDbDataAdapter("select * from Forum_Category", connection) ;
                // The handler is attached before Update runs, so each inserted row gets its
                // database ID back through adapter_RowUpdated.
                da.RowUpdated += new OleDbRowUpdatedEventHandler(adapter_RowUpdated);
                // The builder is not referenced again, but creating it is what gives the adapter
                // insert, update and delete commands, derived from the SELECT * column list.
                OleDbCommandBuilder cb = new OleDbCommandBuilder(da) ;
                da.Update(this, "Forum_Category") ;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed save leaves the rows marked as
                // changed and gives callers no signal.
                MGLogger.logError(ex);
            }
        }

        /// <summary>
        /// Spreads a new post in row's category to every ancestor category. Each ancestor gets
        /// row's last-post details and one more post, plus one more thread when newThread is true.
        /// Row's own counts are left as they are.
        /// </summary>
        public void updateRecursiveCategoryDisplay(Forum_CategoryDS.Forum_CategoryRow row, bool newThread)
        {
            try
            {
                // A top-level category (parent 0) has no ancestors, so nothing is loaded or saved.
                if (row.parent_category_id_fk == 0)
                    return;

                int catID = row.parent_category_id_fk;

                // Climbs one level per pass and appends the ancestor without clearing the table.
                // Example: row is in 7, 7 is under 4, and 4 is under top-level 2. Pass one loads
                // 4, and its parent 2 becomes catID. Pass two loads 2, whose parent is 0, so the
                // loop ends with 4 and 2 in the table.
                while (true)
                {
                    string q = "SELECT top 1 * from forum_category where ID = ?" ;
                    OleDbCommand c = new OleDbCommand(q, connection);
                    c.Parameters.Add("@catID", catID);
                    OleDbDataAdapter a = new OleDbDataAdapter(c);
                    a.Fill(this, Forum_Category.TableName) ;

                    if (Forum_Category.Rows.Count > 0)
                    {
                        // The last row in the table is taken as the one just read. A category that
                        // names itself as its parent also ends the walk, because following it
                        // would load the same row forever.
                        Forum_CategoryDS.Forum_CategoryRow rw2 = (Forum_CategoryDS.Forum_CategoryRow)Forum_Category.Rows[Forum_Category.Rows.Count - 1];
                        if (rw2.parent_category_id_fk == 0 || rw2.parent_category_id_fk == catID)
                            break;
                        else
                            catID = rw2.parent_category_id_fk;
                    }
                    else
                        break;
                }

                // Nulls must be replaced before the typed properties below are read, since those
                // accessors throw on DBNull. The substituted defaults are then written back by
                // update() together with the real changes.
                handleNulls();
                foreach (Forum_CategoryDS.Forum_CategoryRow rw in Forum_Category.Rows)
                {
                    // Skips row in case it is present in this dataset too. Every other row in the
                    // table is changed, including any rows that were loaded before this call.
                    if (rw.ID != row.ID)
                    {
                        rw.last_forum_post_id_fk = row.last_forum_post_id_fk;
                        rw.last_forum_post_author = row.last_forum_post_author;
                        rw.last_forum_post_author_id_fk = row.last_forum_post_author_id_fk;
                        rw.last_forum_post_date = row.last_forum_post_date;
                        rw.post_count += 1;
                        if (newThread)
                            rw.thread_count += 1;
                    }
                }

                // All changed ancestors are saved in one adapter pass. Errors inside update() are
                // logged there.
                this.update();
            }
            catch (Exception ex)
            {
                MGLogger.logError(ex);
            }
        }

        /// <summary>
        /// Undoes the counts of threads and posts deleted from category_id for that category and
        /// each of its ancestors. Any of them whose recorded last post no longer exists gets its
        /// last post recomputed.
        /// </summary>
        public void updateRecursiveCategoryDisplay_OnDelete(int category_id, int deleted_thread_count, int deleted_post_count)
        {
            // The walk starts at category_id itself. When the dataset was empty beforehand, the
            // table therefore ends up ordered child first: for category 9 under top-level 3 it
            // holds 9, then 3.
            try
            {
                // use this table for the update.
                while (true)
                {
                    string q = "SELECT top 1 * from forum_category where ID = ?" ;
                    OleDbCommand c = new OleDbCommand(q, connection);
                    c.Parameters.Add("@category_id", category_id);
                    OleDbDataAdapter a = new OleDbDataAdapter(c);
                    a.Fill(this, Forum_Category.TableName) ;

                    if (Forum_Category.Rows.Count > 0)
                    {
                        // The walk stops at a top-level category or at a category that is its own
                        // parent; otherwise the next pass loads the parent.
                        Forum_CategoryDS.Forum_CategoryRow rw = (Forum_CategoryDS.Forum_CategoryRow)Forum_Category.Rows[Forum_Category.Rows.Count-1];
                        if (rw.parent_category_id_fk == 0 || rw.parent_category_id_fk == category_id)
                            break;
                        else
                            category_id = rw.parent_category_id_fk;
                    }
                    else
                        break;
                }

                handleNulls();

                // For each row this checks whether the stored last post still exists and, if not,
                // finds the newest remaining post of that category.
                Forum_PostDAO p = new Forum_PostDAO() ;
                Forum_CategoryDS.Forum_CategoryRow child = null;
                foreach (Forum_CategoryDS.Forum_CategoryRow rw in Forum_Category.Rows)
                {
                    // Counts are reduced with no floor, so deletion counts larger than the stored
                    // totals give negative values.
                    rw.post_count -= deleted_post_count;
                    rw.thread_count -= deleted_thread_count;
                    // Only categories whose recorded last post can no longer be found are
                    // recomputed. All others keep their last-post fields unchanged.
                    if (p.getForumPost(rw.last_forum_post_id_fk) == null)
                    {
                        Forum_PostDS.Forum_PostRow rw1 = p.getLastForumPostByCategory(rw.ID);

                        // When the category has no remaining post, the four last-post fields go
                        // back to DBNull, which update() writes as NULL.
                        if (rw1 == null)
                        {
                            rw.Setlast_forum_post_id_fkNull() ;
                            rw.Setlast_forum_post_dateNull() ;
                            rw.Setlast_forum_post_author_id_fkNull() ;
                            rw.Setlast_forum_post_authorNull();
                        }
                        else
                        {
                            rw.last_forum_post_id_fk = rw1.ID;
                            rw.last_forum_post_date = rw1.post_date;
                            rw.last_forum_post_author_id_fk = rw1.member_id_fk;
                            rw.last_forum_post_author = rw1.author_name;
                        }

                        // a parent's last post may be the one of the sub-category below it
                        if (child != null && !child.Islast_forum_post_id_fkNull() && (rw.Islast_forum_post_id_fkNull() || child.last_forum_post_date > rw.last_forum_post_date))
                        {
                            // child is the previous row in the table, the category one level
                            // below, so this relies on the child-first order built by the walk.
                            // The child's last post wins when this category has none or when the
                            // child's post is newer.
                            rw.last_forum_post_id_fk = child.last_forum_post_id_fk;
                            rw.last_forum_post_date = child.last_forum_post_date;
                            rw.last_forum_post_author_id_fk = child.last_forum_post_author_id_fk;
                            rw.last_forum_post_author = child.last_forum_post_author;
                        }
                    }
                    // This is set for every row, recomputed or not, so each ancestor is compared
                    // with its direct child. Example: if 9's last post is dated later than 3's
                    // recomputed one, 3 takes 9's.
                    child = rw;
                }

                // Counts and last-post changes for the whole chain are saved in one pass.
                this.update();
            }
            catch (Exception ex)
            {
                MGLogger.logError(ex);
            }
        }

        /// <summary>
        /// Deletes category
        /// </summary>
        /// <param name="categoryID"></param>
        public void deleteCategory(int categoryID, bool recursive)
        {
            // Deletes the category row and, when recursive is true, the threads and posts that
            // point at it. Sub-categories are not touched. There is no exception handling here, so
            // a failing statement stops the sequence and the exception reaches the caller.
            string strDeleteThreads = "Delete from forum_category where ID = ?" ;
            OleDbCommand cmd = new OleDbCommand(strDeleteThreads, connection) ;
            cmd.Parameters.Add("@category_id", categoryID) ;
            cmd.ExecuteNonQuery() ;

            if (recursive)
            {
                strDeleteThreads = "Delete from forum_thread where forum_category_id_fk = ?" ;
                // The command is reused with its single parameter still bound to categoryID, and
                // the one placeholder in the new text picks it up.
                cmd.CommandText = strDeleteThreads;
                cmd.ExecuteNonQuery() ;

                strDeleteThreads = "Delete from forum_post where forum_category_id_fk = ?" ;
                cmd.CommandText = strDeleteThreads;
                cmd.ExecuteNonQuery() ;
            }

            // Watches on the category are removed whether or not recursive is set.
            Forum_WatchDAO w = new Forum_WatchDAO();
            w.removeForumWatchesByCategory(categoryID);
        }

        /// <summary>
        /// Used to get ID after new row has been added to database.
        /// </summary>
        /// <param name="column"></param>
        /// <param name="args"></param>
        private void adapter_RowUpdated(object column, OleDbRowUpdatedEventArgs args)
        {
            // Runs after each row the adapter sends. On inserts it reads @@IDENTITY on the same
            // connection, which at that point holds the key just generated, and stores it in the
            // row so the in-memory row carries the database's ID.
            OleDbCommand command = new OleDbCommand("SELECT @@IDENTITY", connection) ; 

            if (args.StatementType == StatementType.Insert)
            {
                args.Row["ID"] = Convert.ToInt32(command.ExecuteScalar().ToString()) ;
            }
        }

        /// <summary>
        /// Handles nulls from the database
        /// </summary>
        private void handleNulls()
        {
            // Replaces DBNull with a default for string, int, bool, date and decimal columns;
            // columns of other types keep DBNull. An exception stops the loop and is logged, and
            // the remaining rows are left as they were.
            try
            {
                foreach (Forum_CategoryRow row in Forum_Category.Rows)
                {
                    foreach (DataColumn col in Forum_Category.Columns)
                    {
                        if (row[col] is DBNull)
                        {
                            switch(col.DataType.ToString())
                            {
                                case "System.String":
                                    row[col] = "" ;
                                    break;
                                case "System.Int32":
                                    row[col] = 0 ;
                                    break;
                                case "System.Boolean":
                                    row[col] = false;
                                    break;
                                case "System.DateTime":
                                    // Null dates become the time of loading, and if the row is
                                    // saved later, that time is stored.
                                    row[col] = DateTime.Now;
                                    break;
                                case "System.Decimal":
                                    row[col] = 0;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MGLogger.logError(ex);
            }
        }
        /// <summary>
        /// Loads the active forum categories below a parent category.
        /// </summary>
        public void loadForumCategories(int category_id)
        {
            // Loads only active categories directly under category_id, sorted by display_order.
            // With 0 this returns the categories that have no parent.
            string strSQL = "SELECT * from forum_category where parent_category_id_fk = ? AND active <> 0 ORDER BY display_order";

            // Clear drops every row already in the dataset, including rows handed out earlier.
            Clear();

            OleDbCommand cmd = new OleDbCommand(strSQL, connection) ;
            cmd.Parameters.Add(new OleDbParameter("@category_id", category_id));

            OleDbDataAdapter da = new OleDbDataAdapter(cmd) ;
            da.Fill(this, Forum_Category.TableName) ;
            handleNulls();

            // The display columns image_icon and last_post_string are filled after nulls are
            // handled, because setLastPostString reads the last-post fields.
            foreach (Forum_CategoryDS.Forum_CategoryRow row in Forum_Category.Rows)
            {
                setCategoryIcon(row);
                setLastPostString(row);
            }
        }

        /// <summary>
        /// Determines a category is private.
        /// </summary>
        /// <returns>true if private; otherwise false.</returns>
        public static bool isCategoryPrivate(int cat_id)
        {
            // Because this method is static, it opens and closes its own connection. Every failure
            // is logged and reported as private by the final return true. That includes a missing
            // category, where ExecuteScalar returns null and the bool cast throws.
            try
            {
                OleDbConnection conn = new OleDbConnection(ConfigMgr.GetConnectionString());
                try
                {
                    conn.Open();
                }
                catch
                {
                }

                bool ret;
                try
                {
                    string SQL = "select is_private from Forum_Category where Id = ?" ;
                    OleDbCommand cmd = new OleDbCommand(SQL, conn) ;
                    cmd.Parameters.Add("@Id", cat_id) ;
                    // The unboxing cast requires is_private to come back as a boolean value.
                    ret = (bool)cmd.ExecuteScalar() ;
                }
                finally
                {
                    try
                    {
                        conn.Close();
                    }
                    catch
                    {
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                MGLogger.logError(ex);
            }

            return true;
        }

        /// <summary>
        /// Gets the next display order for a forum by a parent category id.
        /// </summary>
        public int getNextDisplayOrder(int parentCategoryID)
        {
            try
            {
                string strSQL = "SELECT display_order from forum_category where parent_category_id_fk = ? AND active <> 0 ORDER BY display_order DESC";
                OleDbCommand cmd = new OleDbCommand(strSQL, connection) ;
                cmd.Parameters.Add("@parentCategoryID", parentCategoryID) ;

                // ExecuteScalar returns the first column of the first row, which with the
                // descending sort is the highest display_order among active siblings; for example,
                // orders 0, 1 and 2 give 3. With no siblings the result is null, ToString throws,
                // and the empty catch returns 0, as it does for any other error.
                int nextIndex = Convert.ToInt32(cmd.ExecuteScalar().ToString()) ;
                nextIndex = nextIndex + 1 ;
                return nextIndex;
            }
            catch {}

            return 0;
        }

        /// <summary>
        /// Moves a category up in the list.
        /// </summary>
        public void moveCategoryUp(int categoryID)
        {
            // Precondition: categoryID must exist; otherwise row is null and the next line throws.
            // getForumCategory also clears the dataset, so this row is its only row and is the one
            // update() saves later.
            Forum_CategoryDS.Forum_CategoryRow row = this.getForumCategory(categoryID) ;
            if (row.display_order > 0)
                row.display_order -= 1;

            // Swaps places with the sibling that held the new slot, which gets the old slot back;
            // for example, moving from 3 to 2 sets the sibling at 2 to 3. A row already at 0 keeps
            // 0, and any other sibling also at 0 is set to 1.
            string SQL = "update forum_category set display_order = ? where parent_category_id_fk = ? " ;
            SQL += "AND display_order = ? AND ID <> ?";

            OleDbCommand cmd = new OleDbCommand() ;
            cmd.CommandText = SQL ;
            cmd.Connection = connection ;
            // OLE DB ignores these names. Only the order of the Add calls has to match the four ?
            // placeholders.
            cmd.Parameters.Add("@neworder", row.display_order+1);
            cmd.Parameters.Add("@parent_category_id", row.parent_category_id_fk) ;
            cmd.Parameters.Add("@oldOrder", row.display_order) ;
            cmd.Parameters.Add("@categoryID", categoryID) ;
            cmd.ExecuteNonQuery() ;
            
            // Saves the moved row's new display_order. The sibling was already changed directly by
            // the command above.
            this.update() ;
        }

        /// <summary>
        /// Moves a category down in the list.
        /// </summary>
        public void moveCategoryDown(int categoryID)
        {
            Forum_CategoryDS.Forum_CategoryRow row = this.getForumCategory(categoryID) ;
            // getNextDisplayOrder does not touch the dataset, so row stays in it for update().
            // Example: with active siblings at 0 to 3 the next order is 4. A row at 2 moves to 3
            // and the sibling at 3 becomes 2. A row at 3 stays put, and any other sibling at 3 is
            // set to 2.
            if (row.display_order+1 < this.getNextDisplayOrder(row.parent_category_id_fk))
                row.display_order += 1;

            string SQL = "update forum_category set display_order = ? where parent_category_id_fk = ? " ;
            SQL += "AND display_order = ? AND ID <> ?";

            OleDbCommand cmd = new OleDbCommand() ;
            cmd.CommandText = SQL ;
            cmd.Connection = connection ;
            cmd.Parameters.Add("@neworder", row.display_order-1);
            cmd.Parameters.Add("@parent_category_id", row.parent_category_id_fk) ;
            cmd.Parameters.Add("@oldOrder", row.display_order) ;
            cmd.Parameters.Add("@categoryID", categoryID) ;
            cmd.ExecuteNonQuery() ;
            
            this.update() ;
        }

        /// <summary>
        /// Sets the last post text for a forum category.
        /// </summary>
        private void setLastPostString(Forum_CategoryDS.Forum_CategoryRow row)
        {
            // Relies on handleNulls having turned a null last-post ID into 0, which selects the
            // "-" text. Otherwise the typed accessor throws, the error is logged, and
            // last_post_string stays unset.
            try
            {
                // if we have a last forum post.
                if (row.last_forum_post_id_fk != 0)
                {
                    // The result is HTML: the date, a line break, then the author link built by
                    // Forum_Utils.getFullNameLink.
                    StringBuilder sb = new StringBuilder() ;
                    sb.Append(row.last_forum_post_date.ToString());
                    sb.Append("<br>by ");
                    sb.Append(Forum_Utils.getFullNameLink(20, row.last_forum_post_author, row.last_forum_post_author_id_fk));
                    
                    row.last_post_string = sb.ToString() ;
                }
                else
                {
                    row.last_post_string = "-";
                }
            }
            catch (Exception ex)
            {
                MGLogger.logError(ex);
            }
        }

        /// <summary>
        /// Sets the category icon.
        /// </summary>
        private void setCategoryIcon(Forum_CategoryDS.Forum_CategoryRow row)
        {
            try
            {
                // Builds a complete img tag. For public categories, locked takes precedence over
                // moderated. For private categories the locked flag is not read, and moderation
                // alone chooses between the two private icons.
                StringBuilder sb = new StringBuilder() ;
                sb.Append("<img src=\"" + ConfigMgr.GetImageDirectory());

                if (!row.is_private)
                {
                    // display different images depending on status.
                    if (row.locked)
                    {
                        sb.Append("icon_category_locked.gif");
                        sb.Append("\" alt=\"Category is locked\" align=\"absmiddle\"/>");
                    }
                    else if(row.is_moderated)
                    {
                        sb.Append("icon_category_moderated.gif");
                        sb.Append("\" alt=\"Category is moderated\" align=\"absmiddle\"/>");
                    }
                    else
                    {
                        sb.Append("icon_category.gif");
                        sb.Append("\" alt=\"Category is not moderated\" align=\"absmiddle\"/>");
                    }
                }
                else 
                {
                    if (row.is_moderated)
                    {
                        sb.Append("icon_category_private_mod.gif");
                        sb.Append("\" alt=\"Category is private and moderated\" align=\"absmiddle\"/>");
                    }
                    else
                    {
                        sb.Append("icon_category_private.gif");
                        sb.Append("\" alt=\"Category is private\" align=\"absmiddle\"/>");
                    }
                }

                row.image_icon = sb.ToString() ;
            }
            catch (Exception ex)
            {
                MGLogger.logError(ex);
            }
        }

        /// <summary>
        /// Gets a single forum category row.
        /// </summary>
        public Forum_CategoryDS.Forum_CategoryRow getForumCategory(int categoryID)
        {
            try
            {
                // peform query
                string SQL = "SELECT top 1 * from forum_category where ID = ?";
                // Clearing first makes the returned row the dataset's only row and detaches any
                // row returned earlier.
                this.Clear();

                OleDbCommand cmd = new OleDbCommand(SQL, connection) ;
                cmd.Parameters.Add("@catID", categoryID);
                OleDbDataAdapter da = new OleDbDataAdapter(cmd) ;
                da.Fill(this, Forum_Category.TableName) ;
                handleNulls();

                if (Forum_Category.Rows.Count > 0)
                {
                    Forum_CategoryDS.Forum_CategoryRow row = (Forum_CategoryDS.Forum_CategoryRow) Forum_Category.Rows[0];
                    setCategoryIcon(row);
                    setLastPostString(row);
                    return row ;
                }
            }
            catch (Exception ex)
            {
                MGLogger.logError(ex);
            }

            // A null return means either no such category or an error that was logged.
            return null;
        }

    }
}
