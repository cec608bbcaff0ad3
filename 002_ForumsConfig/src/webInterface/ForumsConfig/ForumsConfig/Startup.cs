/*
 * Launches the Windows Forms app, running the DBWizard form until it closes.
 */
using System;
using System.Windows.Forms;

namespace Mongoose.ForumsConfig
{
	public class Startup
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new DBWizard());
		}
	}
}
