/*
 * Holds the values one tree view entry carries: a numeric id, its level, and whether it belongs to
 * a load test item.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxbeRia
{
    public class PerfmonTreeViewItemId
    {
        public PerfmonTreeViewItemId(int id, int level, bool loadTestItem)
        {
            itemId = id;
            itemLevel = level;
            isLoadTestItem = loadTestItem;
        }

        public int itemId { get; set; }
        public int itemLevel { get; set; }

        public bool isLoadTestItem { get; set; }
    }
}
