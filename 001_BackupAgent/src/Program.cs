using System;
using System.Windows.Forms;
using BackupAgent;
using System.Globalization;
using System.Threading;
using Kjs.AppLife.Update.Controller;


namespace BackupAgent
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            //Using the user environment (username + domain name) to lock a mutex to this user
            //prevents the same user being launched multiple times, but allows other users to share
            //the same workstation for backup.
            bool createdNew;
            String mutexName = String.Format(CultureInfo.InvariantCulture, "Global\\AppName~{0}~{1}~8005cc78-618c-48de-b546-0f8a0c1b0fe5", Environment.UserDomainName, Environment.UserName);
            using (new System.Threading.Mutex(true, mutexName, out createdNew))
            {
                if (createdNew)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new mainForm());
                }
            }
        }
    }
}
