/*
 * Holds one ranking sort rule, a column and a direction, and raises PropertyChanged whenever
 * either is assigned so bound views refresh. The column starts as AvgTrade. The direction starts
 * as the default SortDirection value. CopyTo pushes both values into another instance through its
 * setters. DataEqual compares two instances on those same two fields only.
 */
namespace Core.Strategy
{
    using ExtLib.Enum;
    using ExtLib.PropertyChanged;
    using System.ComponentModel;

    public class ProfitRankSortItem : INotifyPropertyChanged
    {
        private SortDirection _sortDirection;
        private EProfitRankSortColumn _profitRankSortColumn = EProfitRankSortColumn.AvgTrade;

        public event PropertyChangedEventHandler PropertyChanged;


        public SortDirection RankSortDirection
        {
            get { return this._sortDirection; }
            // The event is raised on every assignment, even when the new value equals the old one.
            set
            {
                this._sortDirection = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("RankSortDirection"));
            }
        }

        public EProfitRankSortColumn ProfitRankSortColumn
        {
            get { return this._profitRankSortColumn; }
            set
            {
                this._profitRankSortColumn = value;
                if (PropertyChanged != null)
                    PropertyChanged.InvokeExt(this, new System.ComponentModel.PropertyChangedEventArgs("ProfitRankSortColumn"));
            }
        }

        public string ProfitRankSortColumn_Display
        {
            // Computed from ProfitRankSortColumn on each read; no PropertyChanged is raised for
            // this name, so bindings to it refresh only when re-read.
            get { return this.ProfitRankSortColumn.GetEnumDescription(); }
        }

        #region function
        /// <summary>
        /// Assigns through the target's setters, column first, so the target raises two
        /// PropertyChanged events; target must be non-null.
        /// </summary>
        public void CopyTo(ref Core.Strategy.ProfitRankSortItem target)
        {
            target.ProfitRankSortColumn = this.ProfitRankSortColumn;
            target.RankSortDirection = this.RankSortDirection;
        }

        public static bool DataEqual(Core.Strategy.ProfitRankSortItem A, Core.Strategy.ProfitRankSortItem B)
        {
            // Both arguments are dereferenced, so neither may be null; event subscribers are not
            // compared.
            return (A.RankSortDirection == B.RankSortDirection) && (A.ProfitRankSortColumn == B.ProfitRankSortColumn);
        }
        #endregion
    }
}
