/*
 * Wraps one uploaded file and the post it belongs to, and saves or deletes it on disk as
 * "<post_id>_<file_name>" inside a given directory. Post_id is never set by a constructor, so it
 * stays 0 until assigned; it must be set before saveFile or eraseFile, or the name uses 0.
 */
using System;
using System.IO;
using System.Web;

namespace fentedor.bin
{
	public class File_Manager
	{
		private HttpPostedFile file_stream;
		private string file_name;
		private int file_size;
		private string file_type;
		private int post_id;

		public File_Manager()
		{
		}
		/// <summary>
		/// Sets the file fields only; post_id keeps its default of 0.
		/// </summary>
		public File_Manager(HttpPostedFile file_stream, string file_name, int file_size, string file_type)
		{
			this.file_stream = file_stream;
			this.file_name = file_name;
			this.file_size = file_size;
			this.file_type = file_type;
		}

       public HttpPostedFile File_stream
       {
           get
           {
               return file_stream;
           }
           set
           {
               file_stream = value;
           }
       }

       public string File_name
       {
           get
           {
               return file_name;
           }

           set
           {
               file_name = value;
           }
       }

       public int File_size
       {
           get
           {
               return file_size;
           }

           set
           {
               file_size = value;
           }
       }

       public string File_type
       {
           get
           {
               return file_type;
           }

           set
           {
               file_type = value;
           }
       }

       public int Post_id
       {
           get
           {
               return post_id;
           }

           set
           {
               post_id = value;
           }
       }

       /// <summary>
       /// The location is joined directly to the name, so it needs a trailing separator. For
       /// example, "C:\site\attachments\" with post 42 and "a.pdf" gives
       /// "C:\site\attachments\42_a.pdf". An existing file is left as it is and true is still
       /// returned; errors are logged and give false.
       /// </summary>
       public bool saveFile(string location)
		{
			try
			{
				if(!File.Exists(location+post_id.ToString().Trim()+"_"+this.file_name))
				{
					file_stream.SaveAs(location+post_id.ToString().Trim()+"_"+this.file_name);
				}
				return true;
			}
			catch(Exception err)
			{
				MGLogger.logError(err);
			}
			return false;
		}

		/// <summary>
		/// File.Delete does not throw when the file is absent, so a missing file still returns
		/// true. Other errors are logged and give false.
		/// </summary>
		public bool eraseFile(string location)
		{
			try
			{
				File.Delete(location+post_id.ToString().Trim()+"_"+this.file_name);
				return true;
			}
			catch(Exception err)
			{
				MGLogger.logError(err);
			}
			return false;
		}
	}
}
