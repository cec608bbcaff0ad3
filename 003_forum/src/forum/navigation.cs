/*
 * Holds a single return URL string, which is null until set through _return_url.
 */
using System.Web;

namespace fentedor.bin
{
	public class Navigator
	{
	
        private string return_url = null;

		public Navigator()
		{

		}

		public string _return_url
		{
			get
			{
				return return_url;
			}
			set
			{
				return_url = value;
			}
		}
	}
}
