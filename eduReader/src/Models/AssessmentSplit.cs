/*
 * Defines the split row stored by SQLite, the per-page summary that GroupAssessments builds from
 * those rows, and an observable collection that carries a group key for grouped list binding.
 */
using System.Collections.Generic;

using SQLite;

namespace eduReader.Models
{
    public class AssessmentSplit
    {
        /// <summary>
        /// OfflineId is the local key that SQLite assigns, kept apart from AssessmentId, so many
        /// rows can share one AssessmentId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int OfflineId { get; set; }

        public int AssessmentId { get; set; }
        public int UnitNumber { get; set; }
        public int PageNumber { get; set; }

        public string ContentId { get; set; }
        public string ProductName { get; set; }
        public string AssessmentName { get; set; }
    }

    public class GroupedAssessmentsReturnType
    {
        public int AssessmentId { get; set; }
        public int PageNumber { get; set; }
        public string UnitNumbers { get; set; }
        public string ContentId { get; set; }
        public string ProductName { get; set; }
        public string AssessmentName { get; set; }
        public string PageNumberDisplay { get; set; }
        public string UnitsDisplay { get; set; }
    }

    public class Grouping<K, T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public K Key { get; private set; }
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            // Adding through Items skips change notifications, which does no harm here because
            // nothing can be subscribed during construction.
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
