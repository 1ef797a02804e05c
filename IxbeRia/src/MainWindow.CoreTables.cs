using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Windows.Interop;
using WPF = System.Windows.Controls;
using System.Security.Cryptography;
using System.Windows.Threading;
using Microsoft.Win32;

namespace IxbeRia
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Refreshes the summary tables without blocking the UI, then optionally lists the runs and
        /// re-enables the run buttons.
        /// </summary>
        private async void LoadCoreTables(bool loadRunList)
        {
            Cursor savedCursor = this.Cursor;

            tsslMessage.Content = "Updating the Core Info Table asynchronously.....";

            // Code after this await resumes on the UI thread, so the controls below can be set
            // directly. If the update throws, its message is shown and the buttons stay disabled.
            try
            {
                await re.UpdateTheCoreInfoTablesAsync();
            }
            catch (Exception exc)
            {
                tsslMessage.Content = exc.Message;
                return;
            }

            tsslMessage.Content = "Completed the update";

            if (loadRunList)
            {
                PopulateDataGridWithRuns();
            }

            this.btnGetRuns.IsEnabled = true;
            this.btnGenerateFiltered.IsEnabled = true;

            this.Cursor = savedCursor;
        }
    }
}
