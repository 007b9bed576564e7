/*
 * Row cell for TableView that compares its RectTransform height with the last known one each
 * LateUpdate and reports any change to its table, set by AddRow.
 */
using UnityEngine;

namespace DL
{
	public class TableViewCell : MonoBehaviour
	{
		public int row;
		TableView m_TableView = null;
		public float height;

		string m_ReusableIdentifier;
		
		public int rowNumber {
			get{ return row; }
			set{ row = value; }
		}
		
		public string reusableIdentifier {
			get{ return m_ReusableIdentifier; }
			set{ m_ReusableIdentifier = value; }
		}

		public TableView tableView {
			get{ return m_TableView; }
			set{ m_TableView = value; }
		}

		void LateUpdate ()
		{
			if (height != GetComponent<RectTransform> ().sizeDelta.y) {
					height = GetComponent<RectTransform> ().sizeDelta.y;
					m_TableView.CellHeightChanged (rowNumber, height);
				
			}
		}
		
	}


}
