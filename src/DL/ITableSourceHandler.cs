namespace DL
{
	/// <summary>
	/// Data source of a TableView: makes the cell of a row and forgets rows the table drops.
	/// </summary>
	public interface ITableSourceHandler
	{
		TableViewCell GetCellForRowInTableView(TableView tableView, int row);
		void RemoveCell(TableView tableView, int row);
		void Clear(TableView tableView);
	}
}
