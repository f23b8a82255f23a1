using System;
using System.Linq;
using System.Windows;
using TWS_Factory;
using TWS_Logger;
using TWS_Style;

namespace SOLRIREN
{
    /// <summary>
    /// The program: builds the controllers, applies the style found beside the program and shows the
    /// main window with its login panel; the alerter starts once a licensed user has logged in.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                // The factory must be in place before any view reads CContextPO.Controllers.
                CFactory.Init();

                // Style*.dll beside the program supplies the window styles, fonts and "Images".
                CustomStyles.Load();
                CustomStyles.ActivateStyle(CustomStyles.Styles.FirstOrDefault());
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
