using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays its items out in a grid of equal cells spread over Width by Height and centred on itself;
/// a zero Width (or Height) puts all columns (or rows) on the centre line.
/// </summary>
public class UIGridLayout : NUIElement
{
	private class Item
	{
		public Transform transform;
		public int col;
		public int row;
	}

	private List<Item> _items = new List<Item>();
	private float _width;
	private float _height;

	public float Width
	{
		set
		{
			_width = value;
			Reposition();
		}
	}

	public float Height
	{
		set
		{
			_height = value;
			Reposition();
		}
	}

	public void AddItem(Transform item, int col, int row)
	{
		Util.SetParentAndReset(item, cachedTransform);
		_items.Add(new Item { transform = item, col = col, row = row });
		Reposition();
	}

	/// <summary>
	/// Appends to column col, below its last item.
	/// </summary>
	public void AddItemInCol(GameObject item, int col)
	{
		AddItem(item.transform, col, _items.FindAll(i => i.col == col).Count);
	}

	/// <summary>
	/// Appends to row row, right of its last item.
	/// </summary>
	public void AddItemInRow(GameObject item, int row = 0)
	{
		AddItem(item.transform, _items.FindAll(i => i.row == row).Count, row);
	}

	private void Reposition()
	{
		int cols = 0;
		int rows = 0;
		foreach (Item item in _items)
		{
			cols = Mathf.Max(cols, item.col + 1);
			rows = Mathf.Max(rows, item.row + 1);
		}

		foreach (Item item in _items)
		{
			if (item.transform == null)
				continue;
			float x = -_width / 2f + (item.col + 0.5f) * _width / cols;
			float y = _height / 2f - (item.row + 0.5f) * _height / rows;
			item.transform.localPosition = new Vector3(x, y, item.transform.localPosition.z);
		}
	}
}
