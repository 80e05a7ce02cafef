/*
 * A heap element that compares itself to others and stores its own index.
 */
using System;

public interface IHeapItem<T> : IComparable<T>
{
    int HeapIndex { get; set; }
}
