/*
 * Turns flat assessment split rows into per-page summaries, grouped by product, for a bindable
 * list, and fetches those rows from either the service or the local database.
 * GetUserAssessmentSplits picks the source by calling ConnectivityHelper.IsConnected and caches
 * non-empty service replies. GroupAssessments then sorts the rows, builds one summary per
 * assessment, content item and page, and groups the summaries by product name.
 */
using eduReader.Models;

using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Generic;


namespace eduReader.Helpers
{
    static class AssessmentHelper
    {
        public static ObservableCollection<Grouping<string, GroupedAssessmentsReturnType>> GroupAssessments(List<AssessmentSplit> SplitAssessments)
        {
            // Sorting by name, then page, then unit fixes every later order: pages come out
            // ascending, and unit lists are ascending within a page. The sequence is lazy, so each
            // Where below sorts the input again. A null list throws, and an empty one yields an
            // empty collection.
            var TempAssessments = SplitAssessments.OrderBy(x => x.AssessmentName).ThenBy(x => x.PageNumber).ThenBy(x => x.UnitNumber);

            var listofassid = TempAssessments.Select(x => x.AssessmentId).Distinct().ToList();

            List<GroupedAssessmentsReturnType> TheGroupedSplits = new List<GroupedAssessmentsReturnType>();

            foreach (var assessmentid in listofassid)
            {
                var unitslist = TempAssessments.Where(x => x.AssessmentId == assessmentid);

                // Anonymous types compare by value, so Distinct keeps one entry for each distinct
                // combination of ContentId, ProductName and AssessmentName.
                foreach (var productitem in unitslist.Select(x => new { x.ContentId, x.ProductName, x.AssessmentName }).Distinct().ToList())
                {
                    var UnitsPerAssessment = TempAssessments.Where(x => x.AssessmentId == assessmentid && x.ContentId == productitem.ContentId).ToList();

                    var TempPageList = UnitsPerAssessment.Select(x => x.PageNumber).Distinct().ToList();

                    List<int> TempUnitsList = new List<int>();
                    foreach (var pagenumber in TempPageList)
                    {
                        // Example: rows for one assessment and content item on page 3 with units
                        // 2, 1 and 2 give "1,2", so the summary shows "Page 3" and "Units 1,2".
                        TempUnitsList = UnitsPerAssessment.Where(x => x.PageNumber == pagenumber).Select(x => x.UnitNumber).Distinct().ToList();
                        string UnitsString = string.Join(",", TempUnitsList);

                        TheGroupedSplits.Add(new GroupedAssessmentsReturnType
                        {
                            AssessmentId = assessmentid,
                            ContentId = productitem.ContentId,
                            PageNumber = pagenumber,
                            ProductName = productitem.ProductName,
                            UnitNumbers = UnitsString,
                            AssessmentName = productitem.AssessmentName,
                            PageNumberDisplay =  $"Page {pagenumber}",
                            UnitsDisplay = $"Units {UnitsString}",
                        });
                    }
                }
            }

            // GroupBy keeps groups in the order their keys first appear, so sorting first orders
            // the groups by product name; a null ProductName gives a null key, and Key.ToString()
            // then throws.
            var TheGroupedSplitsReturn = TheGroupedSplits.OrderBy(ass => ass.ProductName)
                .GroupBy(ass => ass.ProductName)
                .Select(assGroup => new Grouping<string, GroupedAssessmentsReturnType>(assGroup.Key.ToString(), assGroup));

            return new ObservableCollection<Grouping<string, GroupedAssessmentsReturnType>>(TheGroupedSplitsReturn);
        }

        public static async Task<List<AssessmentSplit>> GetUserAssessmentSplits()
        {
            List<AssessmentSplit> TheSplits = new List<AssessmentSplit>();

            if (await ConnectivityHelper.IsConnected())
            {
                // When online, the service reply is returned as it is; a null or empty reply
                // writes nothing and does not fall back to the stored rows.
                TheSplits = await RestService.GetUserAssessmentSplits();

                if (TheSplits != null && TheSplits.Count > 0)
                {
                    Database.StoreAssessmentSplitsInTable(TheSplits);
                }
            }
            else
            {
                TheSplits = Database.GetStoredAssessmentSplits();
            }

            return TheSplits;
        }

        public static List<AssessmentSplit> GetAssessmentSplitsOfProduct(string StockCode)
        {
            var TheSplitsSet = Database.GetStoredAssessmentSplitsOfProduct(StockCode).OrderBy(y => y.PageNumber).ToList();

            return TheSplitsSet;
        }
    }
}
