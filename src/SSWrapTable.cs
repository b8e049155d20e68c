/*
 * Recycles a fixed set of child rows under an NGUI scroll view to show a longer list with data
 * indices from minIndex to maxIndex. Start sorts the children, lays them downward from _tableTop
 * and hooks the panel's onClipMove, so every scroll runs WrapContent. WrapContent moves rows that
 * drift too far from the view centre to the other end of the block and reports each moved row
 * through onInitializeItem with its slot and its index derived from y. ScrollToIndex and Reset
 * move the panel and its clip offset together, re-lay the rows and wrap again. Layout uses y only,
 * even when the scroll view is horizontal.
 */
using UnityEngine;
using System.Collections.Generic;

public class SSWrapTable: MonoBehaviour
{
	public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

	/// <summary>
	/// Row height in local units; it also divides y offsets to turn a position into a data index.
	/// </summary>
	public int itemSize = 100;
	public bool cullContent = true;
	public int maxIndex;
	public int minIndex;
	public OnInitializeItem onInitializeItem;

	private Transform mTrans;
	private UIPanel mPanel;
	private UIScrollView mScroll;
	private bool mHorizontal = false;
	/// <summary>
	/// While true, WrapContent initialises every row, not only the ones it moves; Start clears it
	/// after the first pass.
	/// </summary>
	private bool mFirstTime = true;
	private List<Transform> mChildren = new List<Transform>();
	
	//top most yaxis of the table
	private float _tableTop;

	// Use this for initialization
	protected virtual void Start ()
	{
		SortBasedOnScrollMovement();
		WrapContent();
		
		if (mScroll != null) 
		{
			// This replaces any handler already on onClipMove.
			mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
		}
		mFirstTime = false;
	}

	protected virtual void OnMove (UIPanel panel) { WrapContent(); }

	[ContextMenu("Sort Based on Scroll Movement")]
	public void SortBasedOnScrollMovement ()
	{
		if (!CacheScrollView()) return;
		
		// Cache all children
		mChildren.Clear();
		for (int i = 0; i < mTrans.childCount; ++i) mChildren.Add(mTrans.GetChild(i));
		
		// Sort the list of children so that they are in order
		if (mHorizontal) mChildren.Sort(UIGrid.SortHorizontal);
		else mChildren.Sort(UIGrid.SortVertical);
		ResetChildPositions();
	}

	[ContextMenu("Sort Alphabetically")]
	public void SortAlphabetically ()
	{
		if (!CacheScrollView()) return;
		
		// Cache all children
		mChildren.Clear();
		for (int i = 0; i < mTrans.childCount; ++i) mChildren.Add(mTrans.GetChild(i));
		
		// Sort the list of children so that they are in order
		mChildren.Sort(UIGrid.SortByName);
		ResetChildPositions();
	}

	protected bool CacheScrollView ()
	{
		mTrans = transform;
		mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		mScroll = mPanel.GetComponent<UIScrollView>();
		// Returns false for a scroll view that is neither horizontal nor vertical, so the sort
		// methods stop before touching children.
		if (mScroll == null) return false;
		if (mScroll.movement == UIScrollView.Movement.Horizontal)
		{
			mHorizontal = true;
		}
		else if (mScroll.movement == UIScrollView.Movement.Vertical)
		{
			mHorizontal = false;
		}
		else
		{
			return false;
		}
		return true;
	}
	
	private void ResetChildPositions ()
	{
		// Places row 0 just inside the top soft clip edge. With a 400 view height, softness 10 and
		// itemSize 100, _tableTop is 190 and rows sit at 190, 90, −10 and so on.
		_tableTop =  mPanel.GetViewSize().y/2 - mPanel.clipSoftness.y;
		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			Transform t = mChildren[i];
			t.localPosition = new Vector3(0f, _tableTop- i* itemSize, 0f);
		}
	}

	public void WrapContent ()
	{
		// Half the height of the whole block of rows. With 6 rows of 100 this is 300, so a row
		// more than 300 from the centre jumps 600 to the other end.
		float itemhalfsize = itemSize * (mChildren.Count) * 0.5f;
		Vector3[] corners = mPanel.worldCorners;

		for (int i = 0; i < 4; ++i)
		{
			Vector3 v = corners[i];
			v = mTrans.InverseTransformPoint(v);
			corners[i] = v;
		}

		Vector3 center = UnityEngine.Vector3.Lerp(corners[0], corners[2], 0.5f);
		bool allWithinRange = true;
		float contentmovelimit = itemhalfsize * 2f;
		// The visible band reaches one row beyond the panel's lower and upper corners.
		float ymax = corners[0].y - itemSize;
		float ymax2 = corners[2].y + itemSize;

		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			Transform t = mChildren[i];
			float distance = t.localPosition.y - center.y;

			if (distance < -itemhalfsize)
			{
				Vector3 pos = t.localPosition;
				pos.y +=  contentmovelimit;
				distance = pos.y -center.y;
				// With _tableTop 190 and itemSize 100, a y of −410 gives |round(−600/100)| = 6.
				int realIndex = CalculateRealIndex(pos.y);
				float itemymax = pos.y - itemSize/2;
				// The jump is kept only if the new index lies within minIndex..maxIndex and the
				// row stays below _tableTop. Otherwise the row stays put and allWithinRange
				// becomes false.
				if (realIndex <= maxIndex && realIndex >= minIndex &&  itemymax <= _tableTop)
				{
					t.localPosition = pos;
					UpdateItem(t, i);
					t.name = realIndex.ToString();
				}
				else
				{
					allWithinRange = false;
				}
			}
			else if (distance > itemhalfsize)
			{
				Vector3 pos = t.localPosition;
				pos.y -=  contentmovelimit;
				distance = pos.y -center.y;
				int realIndex = CalculateRealIndex(pos.y);
				float itemymax = pos.y - itemSize/2;
				if (realIndex <= maxIndex && realIndex >= minIndex && itemymax <= _tableTop) 
				{
					t.localPosition = pos;
					UpdateItem(t, i);
					t.name = realIndex.ToString();
				}
				else
				{
					allWithinRange = false;
				}
			}
			else if (mFirstTime)
			{
				UpdateItem(t, i);
			}

			if (cullContent)
			{
				// Shifts the distance by the clip offset and the table's own position so it is
				// measured in the panel's frame. A row under a press is never toggled.
				distance += mPanel.clipOffset.y - mTrans.localPosition.y;
				if (!UICamera.IsPressed(t.gameObject))
				{
					bool visible =  (distance > ymax && distance < ymax2);
					NGUITools.SetActive(t.gameObject, visible, false);
				}
			}
		}
		// When some row could not wrap, the scroll view is told to restrict content within the
		// panel.
		if (mScroll != null) mScroll.restrictWithinPanel = !allWithinRange;
	}
	
	private void OnValidate () { }
	
	protected virtual void UpdateItem (Transform item, int index)
	{
		if (onInitializeItem != null)
		{
			// index is the row's slot in mChildren, while realIndex comes from its y. Row 0 at
			// _tableTop maps to 0.
			int realIndex = Mathf.Abs(Mathf.RoundToInt((item.localPosition.y - _tableTop)/itemSize));
			onInitializeItem(item.gameObject, index, realIndex);
		}
	}
	
	protected int CalculateRealIndex(Transform item)
	{
		return Mathf.Abs(Mathf.RoundToInt((item.localPosition.y - _tableTop)/itemSize));
	}
	
	protected int CalculateRealIndex(float y)
	{
		return Mathf.Abs(Mathf.RoundToInt((y - _tableTop)/itemSize));
	}
	
	public void RefreshData ()
	{
		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			Transform t = mChildren[i];
			UpdateItem(t, i);
		}
	}
	
	public void ScrollToIndex(int myidx)
	{
		//If we do not need scrolling we scroll to 0
		int items_shown = Mathf.RoundToInt(mPanel.GetViewSize().y/itemSize);
		Vector3 cPos = mPanel.transform.localPosition;
		// A target that fits in the first screen needs no offset, so the view just returns to the
		// top.
		if(myidx < items_shown)
		{
			this.Reset();
			return;
		}

		// Example: index 10, itemSize 100, view 400 and softness 10 give deltaY = 1000 − 200 − 10
		// = 790. The first row is placed at −790, and CalculateRealIndex gives |round((−790 −
		// 190)/100)| = 10.
		float deltaY = myidx * itemSize - mPanel.GetViewSize().y/2 - mPanel.clipSoftness.y;
		
		// Set transform y to move the panel
		mPanel.transform.localPosition = new Vector3(cPos.x, deltaY, cPos.z);
		// Set the clip offset
		mPanel.clipOffset = new Vector2(mPanel.clipOffset.x, -deltaY);
		
		//Set children position
		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			Transform t = mChildren[i];
			t.localPosition = new Vector3(0f, -deltaY - i* itemSize, 0f);
		}
		WrapContent();
	}
	
	public void Reset()
	{
		// Set transform y to move the panel
		Vector3 cPos = mPanel.transform.localPosition;
		mPanel.transform.localPosition = new Vector3(cPos.x, 0, cPos.z);
		// Set the clip offset
		mPanel.clipOffset = new Vector2(mPanel.clipOffset.x, 0);
		// Children are re-laid from _tableTop before wrapping, so the wrap works from the
		// top-of-list layout.
		ResetChildPositions();
		WrapContent();
	}
	
}
