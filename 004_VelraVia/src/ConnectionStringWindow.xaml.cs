using System.Data.SqlClient;
using System.Windows;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for ConnectionStringWindow.xaml: the SQL Server connection is entered here.
    /// </summary>
    public partial class ConnectionStringWindow : Window
    {
        /// <summary>
        /// The connection entered; its ToString() is the connection string.
        /// </summary>
        public SqlConnectionStringBuilder ConnectionString { get; } = new SqlConnectionStringBuilder();

        public ConnectionStringWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!Helpers.ValidateWhiteSpace("Server", tbServer.Text))
                return;

            ConnectionString.DataSource = tbServer.Text;
            ConnectionString.IntegratedSecurity = cbIntegratedSecurity.IsChecked == true;
            if (!ConnectionString.IntegratedSecurity)
            {
                ConnectionString.UserID = tbUserId.Text;
                ConnectionString.Password = pwbPassword.Password;
            }
            DialogResult = true;
        }
    }
}
