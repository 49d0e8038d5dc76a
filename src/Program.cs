using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Task.LogPanel;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;

namespace PELDEBEX.Client
{
    public static class Program
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <param name="args">The server's data file and the name of the user to sign in.</param>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: PELDEBEX.Client.exe DATA_FILE USER_NAME");
                return 2;
            }
            Application.EnableVisualStyles();
            var form = Start(args[0], args[1]);
            if (form == null)
                return 1;
            Application.Run(form);
            return 0;
        }

        /// <summary>
        /// Connects to the server with the data file, signs the user in and makes the main form with the
        /// task log in it. An unknown user is told so, and gets no form.
        /// </summary>
        public static Form Start(string dataFile, string userName)
        {
            ServerProvider.Connect(dataFile);
            var user = Shared.UserDB.ReadAll().FirstOrDefault(u => u.Name == userName);
            if (user == null)
            {
                s_log.Warn("Unknown user " + userName);
                PELDEBEXMessageBox.Show(string.Format(LanguageService.GetString("Program.UnknownUser"), userName), LanguageService.GetString("Program.Title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            Global.Global.LoginUserId = user.Id;
            ModuleInfoCollection.DefaultModule = new DefaultModule();
            ServerProvider.Server.Listener = ModuleInfoCollection.DefaultModule.ReceiveMessage;
            Global.Global.FrmMain = new Form { Text = LanguageService.GetString("Program.Title") + " - " + user.Name, Width = 1100, Height = 450 };
            Global.Global.FrmMain.Controls.Add(new CtrlTaskLog { Dock = DockStyle.Fill });
            return Global.Global.FrmMain;
        }
    }
}
