/*
 * Header for an occupant's history view. It exposes the 7-day and 30-day buttons to outside code
 * and shows room and names in labels.
 */
using System.Windows.Controls;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for OccupancyViewHistory.xaml
    /// </summary>
    public partial class OccupancyViewHistory : UserControl
    {
        public Button btn7Day
        {
            get { return btn7DayHistory; }
            set { btn7DayHistory = value; }
        }

        public Button btn30Day
        {
            get { return btn30DayHistory; }
            set { btn30DayHistory = value; }
        }

        public string RoomNumber { get; set; }

        public string FirstName { get; set; }

        public string Surname { get; set; }

        private int _width = 1350;

        public OccupancyViewHistory()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies room, first name and surname into both the properties and their labels; the
        /// parameterless constructor leaves all of them unset.
        /// </summary>
        public OccupancyViewHistory(string plot, string firstname, string surname)
        {
            InitializeComponent();

            lblPlot.Content = RoomNumber = plot;
            lblFirstname.Content = FirstName = firstname;
            lblSurname.Content = Surname = surname;
        }
    }
}
