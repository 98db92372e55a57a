using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A movable window over an existing array; writes through the indexer change the wrapped array,
/// and the length cannot change.
/// </summary>
class ArraySlice<T> : IList<T> where T : struct
{
   // Defines the boundaries of the represented array segment
   private int _Offset;
   private int _Count;

   // The wrapped array
   private T[] _Array;

   // Constructors
   public ArraySlice(T[] realArray, int offset, int count) {
      // Arguments are not validated here; a bad offset or count surfaces later as
      // IndexOutOfRangeException.
      _Array = realArray;
      _Offset = offset;
      _Count = count;
   }

   // Indexes into the wrapped array according to the boundaries that were set
   public IEnumerator<T> GetEnumerator() {
      for (int i = _Offset; i < _Offset + _Count; i++)
         yield return _Array[i];
   }

   // Synchronizes the boundaries with the wrapped array
   public void SetRange(int offset, int count) {
      // Check for bounds inconsistencies
      if (offset + count > _Array.Length)
         throw new ArgumentOutOfRangeException();
      _Offset = offset;
      _Count = count;
   }

   // Synchronizes the boundaries with the wrapped array
   public void SetOffset(int offset){
      // Check for bounds inconsistencies
      if (offset + _Count > _Array.Length)
         throw new ArgumentOutOfRangeException();
      _Offset = offset;
   }

   IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
   }

   public int Count {
     get {
        return _Count;
     }
   }

   // Indexes into the wrapped array according to the boundaries that were set
   public T this [int index] {
     get {
        // The index is not checked against Count, so it can reach elements outside the window but
        // within the array.
        return _Array[_Offset + index];
     }
     set {
        _Array[_Offset + index] = value;
     }
   }

   public int IndexOf(T item) {
      for (int i = 0; i < _Count; i++) {
         // Equals on a struct may box the item for each comparison.
         if (_Array[i + _Offset].Equals(item))
            return i;
      }

      return -1;
   }

   public void Insert(int index, T item) {
      throw new NotSupportedException();
   }

   public void RemoveAt(int index) {
      throw new NotSupportedException();
   }

   public bool Contains(T item) {
      return IndexOf(item) >= 0;
   }

   public void CopyTo(T[] array, int arrayIndex) {
      // Copies only the Count elements of the window, starting at its offset.
      Array.Copy(_Array, _Offset, array, arrayIndex, _Count);
   }

   public bool IsReadOnly {
      get {
         // Reports writable because the indexer setter works, even though size-changing members
         // throw.
         return false;
      }
   }

   public void Add(T item) {
      throw new NotSupportedException();
   }

   public void Clear() {
      throw new NotSupportedException();
   }

   public bool Remove(T item) {
      throw new NotSupportedException();
   }
}
