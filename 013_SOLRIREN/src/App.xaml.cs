using System;
using System.Linq;
using System.Windows;
using TWS_Factory;
using TWS_Logger;
using TWS_Style;

namespace SOLRIREN
{
    /// <summary>
    /// The program: builds the controllers, applies the style found beside the program, starts the
    /// alerter and shows the main window with its login panel.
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

                // Ringing and queued calls open a toast from now on.
                SOLRIREN.Alerter.Alerter.Init();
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
