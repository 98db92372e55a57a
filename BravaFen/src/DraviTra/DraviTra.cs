/*
 * Keeps items in a self-balancing AVL binary search tree ordered by the comparer given at
 * construction, and rejects items that compare equal to one already stored. Insertion and removal
 * recurse down from the root. On the way back up they recompute each node's height and balance and
 * rotate where the two subtrees differ by more than one. Items are read by lookup, by
 * nearest-neighbour search, by minimum and maximum, or through an in-order snapshot queue that
 * SetupEnumerator fills and Next drains. Remove, Clear and an insert into a non-empty tree drop
 * that snapshot, so SetupEnumerator must be called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen.DraviTra {
    public class DraviTra<T> {
        System.Collections.Generic.IComparer<T> comparer;
        AvlNode<T> root;

        /// <summary>
        /// In-order snapshot of the nodes taken by SetupEnumerator; it is null until then and after
        /// any call that discards it, which makes Next throw.
        /// </summary>
        System.Collections.Generic.Queue<AvlNode<T>> EnumeratorQueue;

        /// <summary>
        /// Incremented only after an insert completes; a duplicate insert throws before reaching
        /// the increment.
        /// </summary>
        int DraviTraCount = 0;
        public int Count { get { return DraviTraCount; } }

        public DraviTra(IComparer<T> comparer) {
            this.comparer = comparer;
            root = null;
        }

        /// <summary>
        /// Rebuilds the snapshot from the current tree and returns how many items Next can yield,
        /// which is zero for an empty tree.
        /// </summary>
        public int SetupEnumerator() {
            EnumeratorQueue = new System.Collections.Generic.Queue<AvlNode<T>>();
            if (root != null) {
                SetChildQueueinEunumiratorQueue(root, EnumeratorQueue);
            }
            return EnumeratorQueue.Count;
        }


        /// <summary>
        /// Returns the next item in ascending comparer order from the snapshot. Example: after
        /// inserting 30, 10 and 20 and calling SetupEnumerator, successive calls give 10, 20 and
        /// 30, and a fourth call throws IndexOutOfRangeException.
        /// </summary>
        public T Next() {
            if (EnumeratorQueue == null) {
                throw new InvalidOperationException("call SetEnumeratorQueue first");
            }
            else if (EnumeratorQueue.Count == 0) {
                throw new IndexOutOfRangeException("No more items");
            }
            else {
                T result = default(T);
                try {
                    result = EnumeratorQueue.Dequeue().Value;
                }
                catch (Exception) { };
                return result;
            }
        }


        /// <summary>
        /// Visits the left subtree, then the node, then the right subtree, so the queue ends up in
        /// ascending order.
        /// </summary>
        void SetChildQueueinEunumiratorQueue(AvlNode<T> item, Queue<AvlNode<T>> queue) {
            if (item.Left != null) {
                SetChildQueueinEunumiratorQueue(item.Left, queue);
            }
            queue.Enqueue(item);
            if (item.Right != null) {
                SetChildQueueinEunumiratorQueue(item.Right, queue);
            }
            return;
        }

        /// <summary>
        /// Clears and nulls the snapshot so that nodes queued before the tree changed shape cannot
        /// be returned.
        /// </summary>
        void DisposeEunumiratorQueue() {
            if (EnumeratorQueue != null) {
                try {
                    EnumeratorQueue.Clear();
                }
                catch (Exception) { }
                finally {
                    EnumeratorQueue = null;
                }
            }
        }


        /// <summary>
        /// Returns the stored item that the comparer rates equal to the argument, or default when
        /// none matches or the tree is empty.
        /// </summary>
        public T FindItemLike(T item) {
            if (root == null) {
                return default(T);
            }
            AvlNode<T> z = FindZNodeByItem(root, item);
            if (z == null) {
                return default;
            }
            else {
                return z.Value;
            }

        }

        /// <summary>
        /// Smaller items go left and larger go right; the depth is bounded by the tree height
        /// because every insert and remove rebalances.
        /// </summary>
        AvlNode<T> FindZNodeByItem(AvlNode<T> current, T item) {
            if (current is null) {
                return null;
            }
            int compare = comparer.Compare(item, current.Value);
            if (compare == 0) {
                return current;
            }
            else if (compare < 0) {
                return FindZNodeByItem(current.Left, item);
            }
            else {
                return FindZNodeByItem(current.Right, item);
            }
        }

        /// <summary>
        /// Returns the nearest stored items below and above item; either side falls back to item
        /// itself when no such neighbour exists. Example with 10, 20 and 30 stored: 25 gives (20,
        /// 30), 20 gives (10, 30) and 5 gives (5, 10). Throws on an empty tree.
        /// </summary>
        public Tuple<T, T> GetClosestNeighbours(T item) {
            if (root == null) {
                throw new InvalidOperationException("The tree is empty.");
            }
            var z = GetClosestNeighbours(root, null, null, item);
            T min;
            var zz = z.Item1;
            if (zz == null) {
                min = item;
            }
            else {
                min = zz.Value;
            }
            T max;
            var p = z.Item2;
            if (p == null) {
                max = item;
            }
            else {
                max = p.Value;
            }
            return new Tuple<T, T>(min, max);
        }


        /// <summary>
        /// Walks down as in a search, remembering the last node where the path turned right as the
        /// lower neighbour and the last node where it turned left as the upper one; reaching null
        /// returns those two.
        /// </summary>
        Tuple<AvlNode<T>, AvlNode<T>> GetClosestNeighbours(AvlNode<T> current, AvlNode<T> inclusiveLowerbound, AvlNode<T> lowerExclusivebound, T target) {
            if (current is null) {
                return new Tuple<AvlNode<T>, AvlNode<T>>(inclusiveLowerbound, lowerExclusivebound);
            }
            int compare = comparer.Compare(target, current.Value);
            if (compare == 0) {
                // On an exact match, the predecessor and successor inside the node's own subtrees,
                // when present, lie closer than any ancestor recorded so far, so they replace it.
                if (current.Left != null) {
                    inclusiveLowerbound = FindMaxNode(current.Left);
                }

                if (current.Right != null) {
                    lowerExclusivebound = FindMinNode(current.Right);
                }
                return new Tuple<AvlNode<T>, AvlNode<T>>(inclusiveLowerbound, lowerExclusivebound);
            }
            else if (compare < 0) {
                lowerExclusivebound = current;
                return GetClosestNeighbours(current.Left, inclusiveLowerbound, lowerExclusivebound, target);
            }
            else {
                inclusiveLowerbound = current;
                return GetClosestNeighbours(current.Right, inclusiveLowerbound, lowerExclusivebound, target);
            }
        }


        /// <summary>
        /// The first item becomes the root directly; otherwise the recursive insert returns the
        /// root, which may be a different node after rotations.
        /// </summary>
        public void Insert(T item) {
            if (root == null) {
                root = new AvlNode<T>(item);
                ++DraviTraCount;
            }
            else {
                DisposeEunumiratorQueue();
                root = InsertNode(root, item);
                ++DraviTraCount;
            }
        }

        /// <summary>
        /// Returns the root of the updated subtree; the caller must store it because a rotation can
        /// replace the node passed in.
        /// </summary>
        internal AvlNode<T> InsertNode(AvlNode<T> current, T item) {
            if (current == null) {
                return new AvlNode<T>(item);
            }

            int compare = comparer.Compare(item, current.Value);
            if (compare < 0) {
                current.Left = InsertNode(current.Left, item);
            }
            else if (compare == 0) {
                // Throwing here leaves the tree unchanged, because no child link above has been
                // reassigned yet; each assignment waits for its recursive call to return.
                throw new ArgumentException("duplicate Item"
                    );
            }
            else {
                current.Right = InsertNode(current.Right, item);
            }
            ResetHeight(current);

            return Rebalance(current);
        }

        /// <summary>
        /// Unlinks every node and resets its value before dropping the root.
        /// </summary>
        public void Clear() {
            if (root == null) {
                throw new InvalidOperationException("cannot clear empty tree.");
            }
            DisposeEunumiratorQueue();
            DisposeChildren(root);
            root = null;
            DraviTraCount = 0;
        }

        /// <summary>
        /// Post-order: each child subtree is torn down before its link is cut.
        /// </summary>
        void DisposeChildren(AvlNode<T> current) {
            if (current == null) return;

            if (current.Left != null) {
                DisposeChildren(current.Left);
                current.Left = null;
            }

            if (current.Right != null) {
                DisposeChildren(current.Right);
                current.Right = null;
            }

            current.Value = default(T);
        }

        /// <summary>
        /// Count is decreased only when item is in the tree and is removed.
        /// </summary>
        public void Remove(T item) {
            // Checked before the search, so removing anything from an empty tree throws instead of
            // returning quietly.
            if (root == null) {
                throw new InvalidOperationException("cannot remove the item from empty tree.");
            }
            DisposeEunumiratorQueue();
            if (FindZNodeByItem(root, item) == null) {
                return;
            }
            root = RemoveItem(root, item);
            --DraviTraCount;
        }

        /// <summary>
        /// Returns the updated subtree root. A node with one child is replaced by that child. A
        /// node with two children keeps its place but takes the value of its in-order successor,
        /// the smallest item in its right subtree.
        /// </summary>
        private AvlNode<T> RemoveItem(AvlNode<T> current, T item) {
            if (current == null) {
                return null;
            }

            int compare = comparer.Compare(item, current.Value);

            if (compare < 0) {
                current.Left = RemoveItem(current.Left, item);
            }

            else if (compare > 0) {
                current.Right = RemoveItem(current.Right, item);
            }

            else {

                // if either child is null then the successor is the non-null child. if both are null, then null will 
                // be returned
                if (current.Left == null && current.Right == null) {
                    return null;
                }
                if (current.Left == null) {
                    return current.Right;
                }
                if (current.Right == null) {
                    return current.Left;
                }

                // find the successor
                AvlNode<T> successor = FindMinNode(current.Right);

                //copy the value
                current.Value = successor.Value;

                // The successor value now appears twice, so removing it from the right subtree
                // deletes the original successor node, which has no left child and is therefore
                // unlinked by a one-child case.
                current.Right = RemoveItem(current.Right, current.Value);
            }

            ResetHeight(current);

            return Rebalance(current);
        }


        //returns -1 for null children because we're counting the number of edges, not nodes
        private static int GetBalance(AvlNode<T> current) {
            // With -1 for null, a leaf's children give ResetHeight 1 + max(-1, -1) = 0.
            if (current == null)
                return -1;

            return current.Height;
        }

        private void ResetHeight(AvlNode<T> current) {
            int leftChildBalance = GetBalance(current.Left);
            int rightChildBalance = GetBalance(current.Right);

            current.Height = 1 + Math.Max(leftChildBalance, rightChildBalance);

            // A positive value means right-heavy. Example: a node whose only child is a left leaf
            // gets height 1 and balance -1 - 0 = -1.
            current.Balance = rightChildBalance - leftChildBalance;
        }

        /// <summary>
        /// Assumes the child heights are already reset. A balance below -1 implies a left child of
        /// height at least 1, so z.Left is non-null; likewise on the right side.
        /// </summary>
        private AvlNode<T> Rebalance(AvlNode<T> z) {
            // left heavy
            if (z.Balance < -1) {
                // left-right (zig-zag)
                if (z.Left.Balance > 0) {
                    z.Left = RotateLeft(z.Left);
                }

                // left-left (zig-zig)
                return RotateRight(z);
            }
            else if (z.Balance > 1) {
                // right-left (zag-zig)
                if (z.Right.Balance < 0) {
                    z.Right = RotateRight(z.Right);
                }

                // right-right (zag-zag)
                return RotateLeft(z);
            }

            // if we get to here then we're already balanced
            return z;
        }

        /// <summary>
        /// Lifts the left child into z's place. z takes the new root's former right subtree as its
        /// left child, which keeps the ordering intact.
        /// </summary>
        private AvlNode<T> RotateRight(AvlNode<T> z) {
            var newRoot = z.Left;
            z.Left = newRoot.Right;
            newRoot.Right = z;

            // z now sits below newRoot, so z's height must be recomputed first for newRoot's
            // height to come out right.
            ResetHeight(z);
            ResetHeight(newRoot);

            return newRoot;
        }

        private AvlNode<T> RotateLeft(AvlNode<T> z) {
            var newRoot = z.Right;
            z.Right = newRoot.Left;
            newRoot.Left = z;

            // Same order as in RotateRight: the lowered node is updated before the new root.
            ResetHeight(z);
            ResetHeight(newRoot);

            return newRoot;
        }

        public T Minimum() {
            if (root == null) {
                throw new InvalidOperationException("Cannot get minimum. Tree is empty");
            }

            return FindMinNode(root).Value;
        }

        public T Maximum() {
            if (root == null) {
                throw new InvalidOperationException("cannot get maximum. Tree is empty");
            }

            return FindMaxNode(root).Value;
        }


        /// <summary>
        /// Returns the leftmost node of the subtree. current must not be null, so callers check the
        /// root or a child first.
        /// </summary>
        internal AvlNode<T> FindMinNode(AvlNode<T> current) {
            if (current.Left != null) {
                return FindMinNode(current.Left);
            }
            return current;
        }
        internal AvlNode<T> FindMaxNode(AvlNode<T> current) {
            if (current.Right != null) {
                return FindMaxNode(current.Right);
            }
            return current;
        }
    }




}
