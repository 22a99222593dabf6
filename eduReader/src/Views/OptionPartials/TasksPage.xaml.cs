/*
 * Code-behind for the to-do page. It reads all tasks from Database, sorts them by level, groups
 * them by priority name and binds the groups to the list, or shows the empty hint instead. The
 * plus image reveals the add panel. The flag image opens the hidden picker, whose choice sets
 * Priority and PriorityName for the next saved task. Both completion paths, the context action and
 * the action sheet, call Database.CompleteTaskById and then GetUserTasks, which rebuilds the whole
 * grouped collection each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using eduReader.Models;

using FFImageLoading.Forms;

using eduReader.ViewModels;
using eduReader.Helpers;
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace eduReader.Views.OptionPartials
{
    public partial class TasksPage : ContentPage
    {
        /// <summary>
        /// The current priority choice, copied into the next saved task. The defaults 1 and "Low
        /// Priority" match picker index 2.
        /// </summary>
        int Priority { get; set; }
        string PriorityName { get; set; }

        public ObservableCollection<Grouping<string, TodoTask>> TasksGrouped { get; set; }

        public TasksPage()
        {
            InitializeComponent();

            Priority = 1;
            PriorityName = "Low Priority";
            //Assign handlers for our events
            TapGestureRecognizer BtnSetPriorityTapRecogniser = new TapGestureRecognizer();
            BtnSetPriorityTapRecogniser.Tapped += BtnSetPriorityTapRecogniser_Tapped;
            btnSetPriority.GestureRecognizers.Add(BtnSetPriorityTapRecogniser);

            TapGestureRecognizer BtnSaveTaskTapRecogniser = new TapGestureRecognizer();
            BtnSaveTaskTapRecogniser.Tapped += BtnSaveTaskTapRecogniser_Tapped;
            btnSaveTask.GestureRecognizers.Add(BtnSaveTaskTapRecogniser);
     
             TapGestureRecognizer BtnAddTaskTapRecogniser = new TapGestureRecognizer();
            BtnAddTaskTapRecogniser.Tapped += BtnAddTaskTapRecogniser_Tapped;
            btnAddNewTask.GestureRecognizers.Add(BtnAddTaskTapRecogniser);

            // Index 2 is "Low". It is set before the handler is attached, so the handler does not
            // run for this initial value and the defaults above stay as they are.
            pckPriority.SelectedIndex = 2;
            pckPriority.SelectedIndexChanged += PckPriority_SelectedIndexChanged;

            //lets add in item selected event handlers
            tasksListView.ItemSelected += TasksListView_ItemSelected;

            GetUserTasks();
        }

        async void TasksListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with a null item, and this
            // return ends that second call.
            if (e.SelectedItem == null) return;

            var list = sender as ListView;
            var selectedItem = e.SelectedItem as TodoTask;
            list.SelectedItem = null;

            // Only the exact "Mark As Complete" button text completes the task; Cancel or
            // dismissing the sheet does nothing.
            var action = await DisplayActionSheet("Choose Action", "Cancel", null, "Mark As Complete");
            if (action == "Mark As Complete")
            {
                Database.CompleteTaskById(selectedItem.Id);
                GetUserTasks();
            }
        }

        void BtnAddTaskTapRecogniser_Tapped(object sender, EventArgs e)
        {
            stcAddNewTask.IsVisible = true;
            // Focusing the entry right away lets the user start typing as soon as the panel
            // appears.
            txtTaskDetail.Focus();
        }

        public void GetUserTasks()
        {
            //load in the users tasks
            List<TodoTask> tasks = Database.GetAllTasks();

            // With no tasks the previous ItemsSource is left in place; the list is only hidden
            // behind the hint.
            if (tasks.Count > 0)
            {
                // GroupBy keeps the order in which keys first appear, so sorting first sets the
                // group order. For example, levels 1, 3, 2 sort to 3, 2, 1, which gives the groups
                // High, Medium and Low in that order.
                var sorted = tasks
                 .OrderByDescending(task => task.PriotityLevel)
                    .GroupBy(task => task.PriorityName)
                    .Select(taskGroup => new Grouping<string, TodoTask>(taskGroup.Key, taskGroup));

                TasksGrouped = new ObservableCollection<Grouping<string, TodoTask>>(sorted);

                tasksListView.ItemsSource = TasksGrouped;
                tasksListView.IsVisible = true;
                lblNoTasks.IsVisible = false;
            }
            else
            {
                lblNoTasks.IsVisible = true;
                tasksListView.IsVisible = false;
            }
        }

        public void OnDelete(object sender, EventArgs e)
        {
            // CommandParameter is bound to the task's Id in the item template; Convert.ToInt32
            // unboxes it for the database call.
            Database.CompleteTaskById(Convert.ToInt32(((MenuItem)sender).CommandParameter));
            GetUserTasks();
        }



        void BtnSaveTaskTapRecogniser_Tapped(object sender, EventArgs e)
        {
            string detail = txtTaskDetail.Text;
            // Blank or whitespace-only text is ignored, and the panel stays open.
            if (string.IsNullOrWhiteSpace(detail)) return;

            Database.AddNewTask(new TodoTask
            {
                Detail = detail,
                IsComplete = false,
                PriotityLevel = Priority,
                PriorityName = PriorityName,
                DateCreated = DateTime.Now
            });

            stcAddNewTask.IsVisible = false;
            txtTaskDetail.Text = "";
            // Resetting the picker to Low raises SelectedIndexChanged only if the index actually
            // changes. That restores Priority to 1 and the plain flag; if the index was already 2,
            // the values are already Low.
            pckPriority.SelectedIndex = 2;
            txtTaskDetail.Unfocus();
            GetUserTasks();
        }

        void PckPriority_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            // The picker's text picks the level; any unexpected text falls back to Low in the
            // default branch.
            string item = picker.Items[picker.SelectedIndex];
            switch(item)
            {
                case "High": btnSetPriority.Source = "flag_red.png";
                    // Levels 3, 2 and 1 are the values GetUserTasks sorts by in descending order,
                    // which puts High groups first.
                    Priority = 3;
                    PriorityName = "High Priority";
                    break;
                case "Medium":
                    btnSetPriority.Source = "flag_orange.png";
                    Priority = 2;
                    PriorityName = "Medium Priority";
                    break;
                case "Low":
                    btnSetPriority.Source = "flag.png";
                    Priority = 1;
                    PriorityName = "Low Priority";
                    break;
                default:
                    btnSetPriority.Source = "flag.png";
                    Priority = 1;
                    PriorityName = "Low Priority";
                    break;
            }

        }

         void BtnSetPriorityTapRecogniser_Tapped(object sender, EventArgs e)
        {
            // The picker is never shown, so focusing it is the only way its selection dialog
            // opens.
            pckPriority.Focus();
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A list of items plus a Key. The Key is read by GroupDisplayBinding and by the group
        /// header label.
        /// </summary>
        public class Grouping<K, T> : ObservableCollection<T>
        {
            public K Key { get; private set; }

            public Grouping(K key, IEnumerable<T> items)
            {
                Key = key;
                // Items are added before the collection is bound, so no change notifications are
                // needed here.
                foreach (var item in items)
                    this.Items.Add(item);
            }
        }
    }
}
