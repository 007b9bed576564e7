/*
 * Shows a long vertical list in a ScrollRect while keeping cells only for the rows in view. Rows
 * are counted by createRow; RebuildData sizes per-row heights and their running totals and grows
 * the content, and each scroll maps the view to rows by binary search on those totals. LateUpdate
 * then pools the cells of rows outside that span by reuse identifier, asks the source for cells
 * inside it, and sizes a TopSpace placeholder for the rows above. Cells report new sizes through
 * CellHeightChanged, and deferred rows stay hidden until changeBottomHeight has animated the
 * content.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

namespace DL
{
	[RequireComponent(typeof(ScrollRect))]
	public class TableView : MonoBehaviour
	{
		ITableSourceHandler m_SourceData = null;
		bool m_needRebuildData = false;
		bool m_refreshVisibleRows = false;
		ScrollRect m_ScrollRect = null;
		VerticalLayoutGroup m_VerticalLayout = null;
		int m_NumRows = 0;
		/// <summary>
		/// Layout height of each row: cell height plus spacing, plus the top padding for row 0;
		/// unmeasured rows hold only that spacing and padding.
		/// </summary>
		public float[] m_RowsHeights = null;		
		/// <summary>
		/// Running totals of m_RowsHeights, so entry i is the bottom of row i, which findRowByY
		/// binary-searches. Example: padding 20, spacing 10, cells 100 and 50 give 130, 60 and
		/// totals 130, 190.
		/// </summary>
		public float[] m_SummRowsHeights = null;
		/// <summary>
		/// Hidden cells pooled by reusableIdentifier, filled by HideRow.
		/// </summary>
		Dictionary<string, LinkedList<TableViewCell> > m_ReusableCells;
		
		public List<TableViewCell> m_VisibleRows;
		Range m_VisibleRowsRange = new Range (0, 0);
		
		RectTransform rect;
		public int startRow = -1;
		public int endRow = -1;

		public ITableSourceHandler sourceData {
			get { return m_SourceData; }
			set { 
				m_SourceData = value;
				m_needRebuildData = true;
			}		
		}

		public ScrollRect scroll{
			get { return m_ScrollRect; }
		}
		Transform m_ReusableCellsNode;
		/// <summary>
		/// Adds a row and returns its index. A deferred row gets no cell until the next height
		/// animation ends, and the flag also sets the growth mode for all later rebuilds and height
		/// changes.
		/// </summary>
		public int createRow (bool isDeferred)
		{
			m_IsDeferred = isDeferred;
			if (m_IsDeferred && !m_defferedShowRows.Contains(m_NumRows))
				m_defferedShowRows.Add (m_NumRows);
			return m_NumRows++;
		}
		LayoutElement m_TopSpace;
		void Awake ()
		{
			m_ScrollRect = GetComponent<ScrollRect> ();
			rect = GetComponent<RectTransform>();
			m_VerticalLayout = GetComponentInChildren<VerticalLayoutGroup> ();
			m_NumRows = 0;
			m_ReusableCells = new Dictionary<string, LinkedList<TableViewCell> >();
			m_defferedShowRows = new List<int>();
			m_VisibleRowsRange = new Range (0, 0);
			
			m_VisibleRows = new List<TableViewCell>();



			// Pooled cells sit under this inactive node, so they stay hidden and their LateUpdate
			// does not run.
			GameObject tmpObject = new GameObject ("ReusableCells");
			m_ReusableCellsNode = tmpObject.transform;
			m_ReusableCellsNode.SetParent (transform);
			m_ReusableCellsNode.gameObject.SetActive (false);

			// First child of the content; its preferred height stands in for all hidden rows above
			// the visible span.
			tmpObject = new GameObject ("TopSpace");
			m_TopSpace = tmpObject.AddComponent<LayoutElement>();
			m_TopSpace.transform.SetParent (m_ScrollRect.content);
			m_TopSpace.preferredWidth = m_ScrollRect.content.sizeDelta.x;
			m_TopSpace.preferredHeight = 0;
			m_TopSpace.GetComponent<RectTransform>().pivot = new Vector2 (0.5f, 1);
			m_TopSpace.transform.localScale = new Vector3 (1, 1, 1);
			m_TopSpace.gameObject.SetActive (false);
			m_TopSpace.GetComponent<RectTransform>().SetAsFirstSibling();

		}

		/// <summary>
		/// Resizes the height arrays to the row count, keeping known heights of existing rows. The
		/// content only grows here, at once or animated in deferred mode; with no rows only the
		/// rebuild flag resets.
		/// </summary>
		public void RebuildData ()
		{
			if (!gameObject.activeSelf) {
				gameObject.SetActive (true);
			}
			
			float[] oldRowsHeights = m_RowsHeights;
			if (oldRowsHeights == null) {
				oldRowsHeights = new float [0];
			}
			
			m_RowsHeights = new float[m_NumRows];
			m_SummRowsHeights = new float[m_NumRows];


			if (m_RowsHeights.Length > 0) {
				for (int i = 0; i < m_RowsHeights.Length; i++) {
					if (i < oldRowsHeights.Length) {
						m_RowsHeights [i] = oldRowsHeights [i];
					} else {
						if (i == 0) {
							m_RowsHeights [i] = m_VerticalLayout.padding.top + m_VerticalLayout.spacing;
						} else {
							m_RowsHeights [i] = m_VerticalLayout.spacing;
						}
					}
				}

				for (int i = 0; i < m_SummRowsHeights.Length; i++) {
					if (i > 0) {
						m_SummRowsHeights [i] = m_SummRowsHeights [i - 1] + m_RowsHeights [i];
					} else {
						m_SummRowsHeights [i] = m_RowsHeights [i];
					}
				}

                float topHeight = 0f;
                foreach (RectTransform obj in m_ScrollRect.content) {
					if (obj.tag == "persistentObject") 
						topHeight += obj.sizeDelta.y;
				}


				// Persistent children add to the content height. Example: last total 190,
				// persistent children 50, bottom padding 20 give 260.
				float newheight = m_SummRowsHeights [m_SummRowsHeights.Length - 1] + topHeight + m_VerticalLayout.padding.bottom;
				if (newheight > m_ScrollRect.content.sizeDelta.y) {

					
					if (m_IsDeferred) {
						if (c != null) {
							StopCoroutine (c);
						}
						c = StartCoroutine (changeBottomHeight (newheight));
					} else {
						m_ScrollRect.content.sizeDelta = new Vector2 (m_ScrollRect.content.sizeDelta.x, newheight);
					}
				} else if (m_IsDeferred && c == null) {
					// Content already tall enough: with no growth to wait for, the deferred rows
					// show at once (the coroutine ends without yielding).
					StartCoroutine (changeBottomHeight (m_ScrollRect.content.sizeDelta.y));
				}
							
				scrollValueChanged(m_ScrollRect.normalizedPosition);
			}			
			
			m_needRebuildData = false;

		}
		
		/// <summary>
		/// Pops the oldest pooled cell for the identifier, or null if none; the cell comes back
		/// still under the inactive pool node.
		/// </summary>
		public TableViewCell GetReusableCell (string reuseableIdentifier)
		{
			
			LinkedList<TableViewCell> list;
			if (m_ReusableCells.TryGetValue(reuseableIdentifier, out list)) {
				if (list.Count == 0) {
					return null;
				} else {
					TableViewCell obj = list.First.Value;
					list.RemoveFirst();
					return obj;
				}
			} else {
				return null;
			}
		}
		private Coroutine c;
		/// <summary>
		/// Rows waiting for the height animation to end before they get cells.
		/// </summary>
		private List<int> m_defferedShowRows;

		/// <summary>
		/// Called by a cell whose measured height changed; rows past the array are ignored. As in
		/// RebuildData the content only grows, and in deferred mode the row is held back until the
		/// restarted animation ends.
		/// </summary>
		public void CellHeightChanged (int row, float height)
		{
			if (row < m_RowsHeights.Length) {
				m_RowsHeights [row] = height + m_VerticalLayout.spacing;
				if (row == 0) {
					m_RowsHeights [row] += m_VerticalLayout.padding.top;
				}
                float topHeight = 0f;
                foreach (RectTransform obj in m_ScrollRect.content) {
                    if (obj.tag == "persistentObject")
                        topHeight += obj.sizeDelta.y;
                }
                

                // Totals above row stay valid. Example: totals 130, 190; row 1 growing to 80 with
                // spacing 10 gives 90 and totals 130, 220.
                for (int i = row; i < m_RowsHeights.Length; i++) {
					if (i > 0) {
						m_SummRowsHeights [i] = m_SummRowsHeights [i - 1] + m_RowsHeights [i];
					} else {
						m_SummRowsHeights [i] = m_RowsHeights [i];
					}
				}				

				float newheight = m_SummRowsHeights [m_SummRowsHeights.Length - 1] + topHeight + m_VerticalLayout.padding.bottom;
				if (newheight > m_ScrollRect.content.sizeDelta.y) {
					if (m_IsDeferred) {
						if (c != null) {
							StopCoroutine (c);
						}
						if (!m_defferedShowRows.Contains(row))
							m_defferedShowRows.Add (row);
						c = StartCoroutine (changeBottomHeight (newheight));
					} else
						m_ScrollRect.content.sizeDelta = new Vector2 (m_ScrollRect.content.sizeDelta.x, newheight);
				}
				
				
			}
		}

		/// <summary>
		/// Empties the table: stops the animation, forgets rows, heights and pools, destroys cells
		/// other than TopSpace and persistentObject children, collapses the content, then has the
		/// source clear itself.
		/// </summary>
		public void clear(){

			if (c != null) {
				StopCoroutine (c);
				c = null;
			}

			m_ReusableCells.Clear();
			m_VisibleRows.Clear();
			m_RowsHeights = null;
			m_SummRowsHeights = null;
			m_TopSpace.gameObject.SetActive(false);
			m_needRebuildData = false;
			m_refreshVisibleRows = false;
			m_VisibleRowsRange = new Range (0, 0);
			m_NumRows = 0;
			m_defferedShowRows.Clear();

			foreach (Transform trans in m_ReusableCellsNode) {
				Destroy (trans.gameObject);
			}
			foreach (Transform trans in m_ScrollRect.content) {
				if (trans.gameObject.name != "TopSpace" &&  trans.tag != "persistentObject")
					Destroy (trans.gameObject);
			}
			
			m_ScrollRect.content.sizeDelta = new Vector2(m_ScrollRect.content.sizeDelta.x, 0);


			
			sourceData.Clear(this);

		}

		public bool isEmpty(){
			return m_NumRows == 0;
		}

		void Update ()
		{
			if (m_needRebuildData)
				RebuildData ();

		}
		
		void LateUpdate ()
		{
			if (m_refreshVisibleRows) {
				refreshVisibleRows ();
			}
		}
		
		void OnEnable ()
		{
			m_ScrollRect.onValueChanged.AddListener (this.scrollValueChanged);
		}
		
		void OnDisable ()
		{
			m_ScrollRect.onValueChanged.RemoveListener (this.scrollValueChanged);
		}
		
		/// <summary>
		/// Normalized y is 1 at the top, so the offset from the content top is (1 - y) times the
		/// scrollable distance. Example: content 1000, viewport 400, y 0.5 give offset 300 and end
		/// min(700, last total).
		/// </summary>
		void scrollValueChanged (Vector2 value)
		{
			if (!this.isEmpty()) {
				float normalizedOffset = 1 - Mathf.Clamp (value.y, 0, 1);
				float offset = normalizedOffset * m_ScrollRect.content.sizeDelta.y - normalizedOffset * rect.sizeDelta.y;
				float offsetEnd = Mathf.Min (offset + rect.sizeDelta.y, m_SummRowsHeights [m_SummRowsHeights.Length - 1]);
			
				startRow = findRowByY (offset);
				endRow = findRowByY (offsetEnd);
				m_refreshVisibleRows = true;
			}
		}


		

		/// <summary>
		/// Hides rows outside startRow to endRow, sizes TopSpace, adds cells inside, then orders
		/// the cells after TopSpace by row.
		/// </summary>
		void refreshVisibleRows ()
		{
			int i = endRow - startRow + 1;
			m_VisibleRowsRange = new Range(startRow, i);
			
			if (m_VisibleRowsRange.from > 0) {
				m_TopSpace.gameObject.SetActive(true);
			} else {
				m_TopSpace.gameObject.SetActive(false);
			}
			
			for (i = 0; i < m_VisibleRowsRange.from; i++) {
				HideRow (i);
			}
			
			for (i = m_VisibleRowsRange.from + m_VisibleRowsRange.count; i < m_NumRows; i++) {
				HideRow (i);
			}
			
			if (m_VisibleRowsRange.from > 0) {


				// The layout puts the top padding and one spacing around TopSpace, so these come
				// off the hidden rows' total. Example: totals 130, 190 and from 2 give 190 - (20 +
				// 10) = 160.
				m_TopSpace.preferredHeight = m_SummRowsHeights [m_VisibleRowsRange.from - 1]
											- (m_VerticalLayout.padding.top + m_VerticalLayout.spacing);
			} 
			
			for (i = m_VisibleRowsRange.from; i < m_VisibleRowsRange.from + m_VisibleRowsRange.count; i++) {
				AddRow (i);
			}
			
			m_VisibleRows.Sort(delegate(TableViewCell x, TableViewCell y) {
				
				return x.row.CompareTo (y.row);
				
			});
			
			for (i =0; i < m_VisibleRows.Count ; i++) {
				m_VisibleRows[i].GetComponent<RectTransform>().SetSiblingIndex(i + 1);
			}
			
			
			m_refreshVisibleRows = false;

		}



		/// <summary>
		/// A miss returns the complement of the first larger total, which ~ turns into that index.
		/// Example: totals 130, 190, 250 and y 150 give row 1; y past 250 gives 3.
		/// </summary>
		int findRowByY (float y)
		{
			int index = System.Array.BinarySearch<float> (m_SummRowsHeights, y);
			if (index < 0) {
				index = ~index;
			}
			return index;
		}


		
		/// <summary>
		/// Pending deferred rows are skipped; a row already shown keeps its cell, otherwise the
		/// source supplies one.
		/// </summary>
		void AddRow (int row)
		{
			if (!m_defferedShowRows.Contains(row)) {

				TableViewCell cell = m_VisibleRows.Find(

					delegate(TableViewCell item) {
						return item.rowNumber == row;
				}

				);

				if (cell == null) {
					cell = sourceData.GetCellForRowInTableView (this, row);
					cell.rowNumber = row;
					cell.tableView = this;
					cell.transform.SetParent (m_ScrollRect.content, false);
					m_VisibleRows.Add (cell);

				}

			}
		}

		
		/// <summary>
		/// Also drops the row from the pending list, so a deferred row scrolled away is later shown
		/// by AddRow like any other. Its cell moves to its identifier's pool.
		/// </summary>
		void HideRow (int row)
		{
			m_defferedShowRows.Remove (row);

			TableViewCell cell = m_VisibleRows.Find(
				
				delegate(TableViewCell item) {
					return item.rowNumber == row;
				}

			);
			
			
			if (cell != null) {
				// A reused cell then sees its size differ from 0 and reports it for its new row.
				cell.height = 0;
				LinkedList<TableViewCell> cells;
				if (m_ReusableCells.TryGetValue (cell.reusableIdentifier, out cells)) {
					cells.AddLast (cell);
					m_VisibleRows.Remove(cell);
					cell.transform.SetParent (m_ReusableCellsNode, false);
				} else {
					cells = new LinkedList<TableViewCell>();
					cells.AddLast(cell);
					m_VisibleRows.Remove(cell);
					cell.transform.SetParent (m_ReusableCellsNode, false);
					m_ReusableCells.Add (cell.reusableIdentifier, cells);
				}
				
				
			}
		}
		
		bool m_IsAutoscroll;
		bool m_IsDeferred;
		
		/// <summary>
		/// Moves the content height toward height by 1000 units per second, one step a frame;
		/// MoveTowards never overshoots, so the loop ends on the exact value. Example: 300 units at
		/// 60 frames per second take about 18 frames. Afterwards every pending row gets a cell, in
		/// view or not.
		/// </summary>
		public IEnumerator changeBottomHeight (float height)
		{

				Vector3 destination = new Vector3 (0.0f, height, 0.0f);
				
				if (m_IsAutoscroll) {
					m_ScrollRect.normalizedPosition = new Vector2 (0, 0);
				}
				while (m_ScrollRect.content.sizeDelta.y != height) {
					Vector3 current = new Vector3 (0.0f, m_ScrollRect.content.sizeDelta.y, 0.0f);
					var step = Time.deltaTime * 1000f;
					float newHeight = Vector3.MoveTowards (current, destination, step).y;
					m_ScrollRect.content.sizeDelta = new Vector2 (m_ScrollRect.content.sizeDelta.x, newHeight);
					if (m_IsAutoscroll) {
						m_ScrollRect.normalizedPosition = new Vector2 (0, 0);
					}
					yield return null;
				}

			
			foreach (int row in m_defferedShowRows) {
				TableViewCell cell = m_VisibleRows.Find(
					
					delegate(TableViewCell item) {
						return item.rowNumber == row;
					}
					
					);
				if (cell == null) {
					cell = sourceData.GetCellForRowInTableView (this, row);
					cell.rowNumber = row;
					cell.tableView = this;
					cell.transform.SetParent (m_ScrollRect.content, false);
					m_VisibleRows.Add (cell);
					
				}
			}
			
			m_defferedShowRows.Clear();
			c = null;
		}
		
		public void changeAutoscroll (bool flag)
		{
			m_IsAutoscroll = flag;
		}
	}
}
