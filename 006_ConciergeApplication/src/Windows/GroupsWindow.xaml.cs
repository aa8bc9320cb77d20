/*
 * A window for listing, adding and deleting directory groups. LoadGroups fetches the groups and
 * rebuilds the list box with one row per group and a round minus button tagged with that group's
 * index in groupList. A final row holds a plus button and a new text box for the next name. Adding
 * rejects empty text and case-insensitive duplicates before calling AddGroup, and removing asks
 * for confirmation before RemoveGroup. Each successful add and each confirmed removal reloads the
 * list, which replaces txtNewGroup.
 */
using VelraVia.MessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ConciergeApplication.Windows
{
    /// <summary>
    /// Interaction logic for GroupsWindow.xaml
    /// </summary>
    public partial class GroupsWindow : Window
    {
        /// <summary>
        /// Recreated on every LoadGroups, so it refers to the text box in the newest last row.
        /// </summary>
        TextBox txtNewGroup;

        List<ConciergeDatabase.v2.Directory.Group> groupList = new List<ConciergeDatabase.v2.Directory.Group>();

        public GroupsWindow()
        {
            InitializeComponent();
            // Loading starts in the constructor; since it is async void, the window can show
            // before the groups arrive.
            LoadGroups();
        }

        async void LoadGroups()
        {
            // Clearing before the await leaves the list empty while the fetch runs.
            lbGroups.Items.Clear();
            groupList = await ConciergeDatabase.v2.Directory.DirectoryManager.ListGroups();
            for (int i = 0; i < groupList.Count; i++)
            {
                var sp = new StackPanel() { Orientation = Orientation.Horizontal };
                // The row index in Tag is how the remove handler finds its group, and it holds
                // only while groupList is unchanged.
                var btnRemove = new Grid() { Margin = new Thickness(2, 0, 0, 0), Tag = i};
                btnRemove.MouseDown += BtnGroupRemove_MouseDown;

                var ellipseRemove = new Ellipse() { Width = 20, Height = 20, Fill = (SolidColorBrush)TryFindResource("Soltedex Red") };
                btnRemove.Children.Add(ellipseRemove);

                var labelRemove = new Label() {FontSize = 26, Content = "-", Foreground = new SolidColorBrush(Colors.White), HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 6) };
                btnRemove.Children.Add(labelRemove);

                // Groups named in RequiredGroups get a hidden minus button so they cannot be
                // removed from this window.
                btnRemove.Visibility = ConciergeDatabase.LoadDefaultsOnStartup.RequiredGroups.Contains(groupList[i].Groups) ? Visibility.Hidden : Visibility.Visible;

                sp.Children.Add(btnRemove);

                sp.Children.Add(new Label() { Content = groupList[i].Groups, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) });

                lbGroups.Items.Add(sp);
            }
            var spAdd = new StackPanel() { Orientation = Orientation.Horizontal };
            var btnGroupAdd = new Grid() { Margin = new Thickness(0, 3, 0, 0) };
            btnGroupAdd.MouseDown += BtnGroupAdd_MouseDown;

            var ellipseAdd = new Ellipse() { Width = 20, Height = 20, Fill = (SolidColorBrush)TryFindResource("Soltedex Red") };
            btnGroupAdd.Children.Add(ellipseAdd);

            var labelAdd = new Label() { FontSize = 22, Content = "+", Foreground = new SolidColorBrush(Colors.White), HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 5) };
            btnGroupAdd.Children.Add(labelAdd);

            spAdd.Children.Add(btnGroupAdd);
            
            txtNewGroup = new TextBox()
            {
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0),
                Width = 200
            };

            txtNewGroup.KeyDown += TxtNewGroup_KeyDown;

            spAdd.Children.Add(txtNewGroup);

            lbGroups.Items.Add(spAdd);

            // Focus goes to the new name box each time the list is rebuilt.
            txtNewGroup.Focus();
        }

        private void TxtNewGroup_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                // Enter reuses the add handler, which reads neither argument, so null is passed
                // for both.
                BtnGroupAdd_MouseDown(null, null);
            }
        }

        private async void BtnGroupAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(txtNewGroup.Text))
            {
                new SoltedexMessageBoxV2("Add Group",
                "Group cannot be added if text is empty, please complete the field and try again.",
                MessageBoxOption.OK).ShowDialog();
                return;
            }

            // The duplicate check ignores case: with "Staff" already present, "staff" is refused.
            if(groupList.FirstOrDefault((x) => x.Groups.ToLower() == txtNewGroup.Text.ToLower()) != null)
            {
                new SoltedexMessageBoxV2("Add Group",
                "New group is duplicated with another group field, please rename to new field and try again.",
                MessageBoxOption.OK).ShowDialog();
                return;
            }

            if (await ConciergeDatabase.v2.Directory.DirectoryManager.AddGroup(txtNewGroup.Text))
            {
                new SoltedexMessageBoxV2("Add Group",
                "Group added successfully.",
                MessageBoxOption.OK).ShowDialog();
                // The box is cleared before the reload, although LoadGroups builds a new empty box
                // anyway.
                txtNewGroup.Text = string.Empty;
                LoadGroups();
            }
            else
            {
                new SoltedexMessageBoxV2("Add Group",
                "Error adding group.",
                MessageBoxOption.OK).ShowDialog();
            }

            txtNewGroup.Focus();
        }

        private async void BtnGroupRemove_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var groupRemove = new SoltedexMessageBoxV2("Delete Group",
                "Are you sure you want to delete this group?\r\n" +
                "\nWARNING \nDeleting this group will unlink it from existing data.",
                MessageBoxOption.YesNo);
            groupRemove.ShowDialog();

            if (groupRemove.DialogResult == true)
            {
                if (!await ConciergeDatabase.v2.Directory.DirectoryManager.RemoveGroup(groupList[(int)(sender as Grid).Tag].GroupID))
                {
                    new SoltedexMessageBoxV2("Delete Group",
                    "Error deleting group.",
                    MessageBoxOption.OK).ShowDialog();
                }

                // The list reloads after a failed delete too, so the rows reflect the store.
                LoadGroups();
            }

            txtNewGroup.Focus();
        }
    }
}
