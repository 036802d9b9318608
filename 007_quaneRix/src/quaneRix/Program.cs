using System;
using System.Windows.Forms;

namespace quaneRix
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new MainWindow());
		}
	}
}
