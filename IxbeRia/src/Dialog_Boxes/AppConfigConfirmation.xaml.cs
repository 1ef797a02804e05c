/*
 * Asks the user to confirm database changes before they are made, showing a fixed notice that
 * includes the current connection string. The owner sets sqlConn, Window_Loaded merges it into the
 * notice, and each button records the choice in public fields and then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxbeRia.Dialog_Boxes
{
    /// <summary>
    /// Interaction logic for AppConfigConfirmation.xaml
    /// </summary>
    public partial class AppConfigConfirmation : Window
    {
        /// <summary>
        /// Notice template whose single {0} placeholder receives sqlConn through string.Format, so
        /// any literal brace added here would have to be doubled.
        /// </summary>
        private const string strMessage = "\r\nThis program will make some changes to your Visual Studio Load Test Results Database. None of these changes will impact the data currently stored in the DB, nor will it impact any of the functionality of the DB. However, it is recommended that you keep regular backups of your data (regardless of whether you use this program). For a full list of the changes that are made, please see the documentation included with the application.\r\n\r\nIf you wish to continue, please click OK below. The application will then connect to the database, make the necessary updates and then build a few summary tables of data. Depending on the current size of your database, this operation can take a while. The application will execute this on a background thread which will allow you to read through the help file. When the updates are done, the 'Get All Runs' and 'Get Runs Filtered' will be enabled, and you can start using the application.\r\n\r\n-------------------------------------------------------------------------------------\r\nNOTE: Your current Database Connection String is:\r\n\r\n    '{0}'\r\n\r\nIf this is not the correct string, choose Cancel, close the application and edit the VSLT Reporting.exe.config file to set the correct connection string. \r\n-------------------------------------------------------------------------------------\r\n\r\nPlease note that this program will check your database every time it is started to see if the version of the additional code is the same as the version of this program. It will also execute a couple of Update stored procedures to ensure the extra Summary tables are up to date. These stored procedures will also execute every time you click on the 'Get All Runs' and 'Get Runs Filtered' buttons. This is to ensure that any new test runs that got stored have been added to the summary tables.\r\n";
        /// <summary>
        /// Stays false unless OK was clicked, including when the window is closed without either
        /// button.
        /// </summary>
        public bool userClickedOK = false; 
        /// <summary>
        /// Must be set before Window_Loaded runs, because the value is copied into the notice text
        /// only there.
        /// </summary>
        public string sqlConn = "";
        /// <summary>
        /// Starts true and is changed only by the two button handlers, so a window closed without
        /// either button reports true here alongside userClickedOK false.
        /// </summary>
        public bool doNotShowAgain = true;

        public AppConfigConfirmation()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Both results are stored before Close so they can still be read after the window has
            // closed.
            this.doNotShowAgain = (bool)this.cbDoNotShowAgain.IsChecked;
            this.userClickedOK = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel clears this choice whatever the checkbox shows.
            this.doNotShowAgain = false;
            this.userClickedOK = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbText.Text = string.Format(strMessage, this.sqlConn);
        }
    }
}
