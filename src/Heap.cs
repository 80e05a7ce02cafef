/// <summary>
/// Binary min-heap over items that keep their own index, so Contains and UpdateItem need no
/// search. RemoveFirst returns the item that CompareTo puts first (the lowest).
/// </summary>
public class Heap<T> where T : IHeapItem<T>
{
	T[] items;
	int currentItemCount;

	public Heap(int maxSize)
	{
		items = new T[maxSize];
	}

	public int Count
	{
		get
		{
			return currentItemCount;
		}
	}

	public void Add(T item)
	{
		item.HeapIndex = currentItemCount;
		items[currentItemCount] = item;
		currentItemCount++;
		SortUp(item);
	}

	public T RemoveFirst()
	{
		T firstItem = items[0];
		currentItemCount--;
		items[0] = items[currentItemCount];
		items[0].HeapIndex = 0;
		items[currentItemCount] = default(T);
		if (currentItemCount > 0)
		{
			SortDown(items[0]);
		}
		return firstItem;
	}

	/// <summary>
	/// Called after an item's cost went down, so it can only move towards the top.
	/// </summary>
	public void UpdateItem(T item)
	{
		SortUp(item);
	}

	/// <summary>
	/// An item also counts as contained only when it sits at its own index, so a stale index left
	/// from an earlier search of the same node is not mistaken for membership.
	/// </summary>
	public bool Contains(T item)
	{
		int index = item.HeapIndex;
		if (index < 0 || index >= currentItemCount)
		{
			return false;
		}
		return Equals(items[index], item);
	}

	void SortDown(T item)
	{
		while (true)
		{
			int childIndexLeft = item.HeapIndex * 2 + 1;
			int childIndexRight = item.HeapIndex * 2 + 2;

			if (childIndexLeft >= currentItemCount)
			{
				return;
			}

			int swapIndex = childIndexLeft;
			if (childIndexRight < currentItemCount && items[childIndexRight].CompareTo(items[childIndexLeft]) < 0)
			{
				swapIndex = childIndexRight;
			}

			if (items[swapIndex].CompareTo(item) < 0)
			{
				Swap(item, items[swapIndex]);
			}
			else
			{
				return;
			}
		}
	}

	void SortUp(T item)
	{
		while (item.HeapIndex > 0)
		{
			int parentIndex = (item.HeapIndex - 1) / 2;
			T parentItem = items[parentIndex];
			if (item.CompareTo(parentItem) < 0)
			{
				Swap(item, parentItem);
			}
			else
			{
				return;
			}
		}
	}

	void Swap(T itemA, T itemB)
	{
		items[itemA.HeapIndex] = itemB;
		items[itemB.HeapIndex] = itemA;
		int itemAIndex = itemA.HeapIndex;
		itemA.HeapIndex = itemB.HeapIndex;
		itemB.HeapIndex = itemAIndex;
	}
}
