namespace DraviTra;

using System;
using System.Collections.Generic;

/// <summary>
/// Self-balancing AVL binary search tree
/// </summary>
public class DraviTra<T>
{
    internal IComparer<T> Comparer;
    internal Node<T>? Root;
    internal Queue<Node<T>>? nodeQueue;
    internal int count;

    public DraviTra(IComparer<T> comparer)
    {
        Comparer = comparer;
        Root = null;
    }

    /// <summary>
    /// Returns the number of binary search tree nodes in the tree. O(1)
    /// count is incremented on Insert() and decremented on Remove()
    /// </summary>
    public int Count
    {
        get
        {
            return count;
        }
    }

 
    /// <summary>
    /// Setup DraviTra Enumerator. O(n)
    /// </summary>
    public int SetupEnumerator()
    {
        // SetupEnumerator copies every node into a new queue, which costs O(n) time and memory.
        // The return value is the number of items queued.
        nodeQueue = new Queue<Node<T>>();

        // lets deal with late hits! make sure not null
        if (Root != null)
        {
            EnumerateInOrderTraversal(Root, nodeQueue);
        }

        return nodeQueue.Count;
    }
    
    /// <summary>
    /// Returns the next item of the enumerator queue.
    /// </summary>
    /// <remarks>Call SetupEnumerator() first; Insert(), Remove() and Clear() invalidate the queue.</remarks>
    public T Next()
    {
        // queue dead check
        if (nodeQueue == null)
        {
            throw new InvalidOperationException("DraviTra Current Node Queue is invalid. Call .First().");
        }

        // queue empty check
        if (nodeQueue.Count == 0)
        {
            throw new IndexOutOfRangeException("DraviTra Current Node Queue is empty.");
        }
        
        // Items come out in ascending Comparer order. Each item is consumed once, so a second pass
        // needs SetupEnumerator again.
        return nodeQueue.Dequeue().Item;
    }
    
    /// <summary>
    /// Used on SetupEnumerator()
    /// </summary>
    internal void EnumerateInOrderTraversal(Node<T> node, Queue<Node<T>> queue)
    {
        // In-Order Traversal - Sorted Ascend
        if (node.Left != null)
        {
            EnumerateInOrderTraversal(node.Left, queue);
        }

        // Enqueuing between the left and right recursion gives in-order, and therefore ascending,
        // order.
        queue.Enqueue(node);

        if (node.Right != null)
        {
            EnumerateInOrderTraversal(node.Right, queue);
        }
    }

    /// <summary>
    /// Kill nodeQueue
    /// </summary>
    internal void KillQueue()
    {
        if (nodeQueue != null)
        {
            nodeQueue.Clear();
            nodeQueue = null;
        }
    }
    
    /// <summary>
    /// Returns a T item that matches the given T item. O(log n)
    /// </summary>
    /// <remarks>Return type is T, and does not return binnary search tree node.</remarks>
    public T? FindItemLike(T item)
    {
        // rash checks
        if (Root == null)
        {
            // A miss returns default(T). That cannot be told apart from a stored item equal to
            // default(T).
            return default(T);
        }

        Node<T>? nodeSearch = FindItemLikePrivate(Root, item);
        if (nodeSearch == null)
        {
            return default(T);
        }
        else
        {
            return nodeSearch.Item;
        }
    }
    
    internal Node<T>? FindItemLikePrivate(Node<T>? node, T itemLike)
    {
        // check node validity
        if (node == null)
        {
            return null;
        }

        // Equality is decided only by Comparer, not by Equals. The returned item is the stored
        // one, which may differ from itemLike in fields the comparer ignores.
        int comparison = Comparer.Compare(itemLike, node.Item);

        if (comparison < 0)
        {
            return FindItemLikePrivate(node.Left, itemLike);
        }
        else if (comparison > 0)
        {
            return FindItemLikePrivate(node.Right, itemLike);
        }

        return node;
    }

    /// <summary>
    /// returns the closest items below and above the given item. O(log n) - Recursive Binary Search
    /// a side without a neighbour returns the given item itself
    /// </summary>
    public Tuple<T, T> GetClosestNeighbours(T item)
    {
        // rash checks
        if (Root == null)
        {
            // An empty tree has no neighbours, so this throws instead of returning the item on
            // both sides.
            throw new InvalidOperationException("DraviTra Root is Null");
        }

        Tuple<Node<T>?, Node<T>?> nodeContainer = GetClosestNeighboursPrivate(Root, null, null, item);

        T tupleLeft;
        T tupleRight;

        // L.H
        Node<T>? nodeLeft = nodeContainer.Item1;
        {
            if (nodeLeft == null)
            {
                // With no smaller neighbour, the given item is returned in its place. Callers can
                // detect this by comparing the result with their own item.
                tupleLeft  = item;
            }
            else
            {
                tupleLeft = nodeLeft.Item;
            }
        }

        // R.H
        Node<T>? nodeRight = nodeContainer.Item2;
        {
            if (nodeRight == null)
            {
                tupleRight = item;
            }
            else
            {
                tupleRight = nodeRight.Item;
            }
        }
        
        return new Tuple<T, T>(tupleLeft, tupleRight);
    }
    
    
    /// <summary>
    /// Recursive Private which uses back track nodes, in order to find left and right neighbours.
    /// </summary>
    internal Tuple<Node<T>?, Node<T>?> GetClosestNeighboursPrivate(Node<T>? node, Node<T>? backTrackLeft, Node<T>? backTrackRight, T itemLike)
    {
        // did not find node
        if (node == null)
        {
            // If the item is absent, the recorded ancestors are its nearest smaller and larger
            // items. Either may be null at the ends of the order.
            return new Tuple<Node<T>?, Node<T>?>(backTrackLeft, backTrackRight);
        }
        
        int comparison = Comparer.Compare(itemLike, node.Item);

        if (comparison == 0)
        {
            // find final neighbours
            if (node.Left != null)
            {
                // When the item itself is found, the predecessor and successor inside its subtrees
                // are closer than any ancestor recorded on the path.
                backTrackLeft = MaximumOfNode(node.Left);
            }

            if (node.Right != null)
            {
                backTrackRight = MinimumOfNode(node.Right);
            }

            return new Tuple<Node<T>?, Node<T>?>(backTrackLeft, backTrackRight);
        }

        if (comparison < 0)
        {
            // Going left means this node is larger than the item. It is the closest larger node
            // seen so far, because later ancestors recorded on the path are nearer.
            backTrackRight = node;
            return GetClosestNeighboursPrivate(node.Left, backTrackLeft, backTrackRight, itemLike); // L - <
        }

        // Going right means this node is smaller than the item, so it becomes the nearest smaller
        // candidate.
        backTrackLeft = node;
        return GetClosestNeighboursPrivate(node.Right, backTrackLeft, backTrackRight, itemLike); // R - >
    }

    /// <summary>
    /// Insert item into DraviTra, O(log n)
    /// </summary>
    public void Insert(T item)
    {
        // handle empty node
        if (Root == null)
        {
            Root = new Node<T>(item);
            count++;

            return;
        }

        // The enumerator queue is a snapshot of the old tree, so any change to the tree discards
        // it.
        KillQueue();

        // step-down
        Root = InsertPrivate(Root, item);
        count++;
    }

    internal Node<T> InsertPrivate(Node<T>? node, T item)
    {
        // end-node cap
        if (node == null)
        {
            return new Node<T>(item);
        }

        int comparison = Comparer.Compare(item, node.Item);

        if (comparison < 0)
        {
            node.Left = InsertPrivate(node.Left, item);
        }
        else if (comparison == 0)
        {
            // The throw happens before any link is reassigned on the way up, and Insert never
            // reaches count++. A duplicate therefore leaves both the tree and count unchanged.
            throw new ArgumentException("DraviTra Duplicate Item");
        }
        else
        {
            node.Right = InsertPrivate(node.Right, item);
        }
        
        RecalculateBalanceOfNode(node);
        return BalanceTreeForNode(node);
    }

    /// <summary>
    /// Removes all items in DraviTra. O(n)
    /// </summary>
    public void Clear()
    {
        // rash check
        if (Root == null)
        {
            // Clearing an empty tree throws rather than doing nothing.
            throw new InvalidOperationException("DraviTra Root is Null");
        }

        KillQueue();
    
        // Child links are cut bottom-up, and the root is dropped afterwards.
        ClearPrivate(Root);
        
        Root = null;
        count = 0;
    }
    

    internal void ClearPrivate(Node<T> node)
    {
        // Post-Order
        if (node.Left != null)
        {
            ClearPrivate(node.Left);
            node.Left = null;
        }

        if (node.Right != null)
        {
            ClearPrivate(node.Right);
            node.Right = null;
        }
    }
    

    /// <summary>
    /// Remove a T element. O(log n)
    /// </summary>
    public void Remove(T item)
    {
        // rash check
        if (Root == null)
        {
            // Removing from an empty tree throws, while a missing item in a non-empty tree is
            // ignored.
            throw new InvalidOperationException("DraviTra Root is Null");
        }

        KillQueue();

        try
        {
            Root = RemovePrivate(Root, item);
            // This line is reached only when the item was found and removed, so count matches the
            // number of nodes.
            count--;
        }
        catch (IndexOutOfRangeException)
        {
        }
    }
    
    internal Node<T>? RemovePrivate(Node<T>? node, T item)
    {
        // base node invalid
        if (node == null)
        {
            // Throwing here unwinds the recursion before any parent link is reassigned, so a
            // missing item leaves the tree unchanged.
            throw new IndexOutOfRangeException("DraviTra Remove: Item not found");
        }
        
        // compare item to node
        int comparison = Comparer.Compare(item, node.Item);
        
        if (comparison < 0)
        {
            // step-down-left 
            node.Left = RemovePrivate(node.Left, item);
        }
        else if (comparison > 0)
        {
            // step-down-right
            node.Right = RemovePrivate(node.Right, item);
        }

        // compare success, current node should be removed!
        else
        {
            // handle no child
            if (node.Left == null && node.Right == null)
            {
                return null;
            }
            
            // node one child left
            if (node.Left == null)
            {
                return node.Right;
            }
            
            // node one child right
            if (node.Right == null)
            {
                return node.Left;
            }

            // node two children
            else
            {
                // With two children, the in-order successor is the leftmost node of the right
                // subtree. It has no left child, so the recursive removal below ends in the
                // no-child or one-child case.
                Node<T> leftMostNode = MinimumOfNode(node.Right);
                
                // replace succesor item
                node.Item = leftMostNode.Item;
                // kill succesor
                node.Right = RemovePrivate(node.Right, node.Item);
            }
        }
        
        // balance + rotate
        RecalculateBalanceOfNode(node);
        return BalanceTreeForNode(node);
    }

    
    internal static int Height(Node<T>? node)
    {
        if (node == null)
        {
            // A missing child counts as height -1, so a leaf gets height 0 and a node with one
            // leaf child gets height 1.
            return -1;
        }

        return node.Height;
    }
    

    internal void RecalculateBalanceOfNode(Node<T> node)
    {
        int lHeight = DraviTra<T>.Height(node.Left);
        int rHeight = DraviTra<T>.Height(node.Right);
        
        // Heights are rebuilt from the children, so children must be recalculated before their
        // parent. Every caller does this bottom-up as the recursion unwinds.
        node.Height = 1 + Math.Max(lHeight, rHeight);
        // Balance is right height minus left height, so negative means left-heavy. For example, a
        // left leaf (0) and no right child (-1) give -1 - 0 = -1.
        node.Balance = rHeight - lHeight;
    }

    /// <summary>
    /// Check balance of node and call rotate functions
    /// </summary>
    internal Node<T> BalanceTreeForNode(Node<T> node)
    {
        // left tree - balance error - node.balance < 0
        if (node.Balance < -1)
        {
            // calle cant be left leaf node
            if (node.Left == null)
            {
                throw new IndexOutOfRangeException("DraviTra Left-Heavy & Node.Left is Null");
            }

            // single right rotation:
            if (node.Left.Balance <= 0)
            {
                return RotateRight(node);
            }
            
            node.Left = RotateLeft(node.Left);
            return RotateRight(node);
        }

        // right tree - balance error - node.balance > 0
        if (node.Balance > 1)
        {
            // callee cant be the right
            if (node.Right == null)
            {
                throw new IndexOutOfRangeException("DraviTra Right-Heavy & Node.Right is Null");
            }
            
            // single rotate left:
            if (node.Right.Balance >= 0)
            {
                return RotateLeft(node);
            }
                
            node.Right = RotateRight(node.Right);
            return RotateLeft(node);
        }

        // balance
        return node;
    }

    internal Node<T> RotateRight(Node<T> node)
    {
        if (node.Left == null)
        {
            throw new InvalidOperationException("DraviTra node.Left is Null for RotateRight");
        }
        
        Node<T> left = node.Left;
        
        node.Left = left.Right;
        left.Right = node;
        
        // Order matters here. The old parent is now the child, so its height must be recalculated
        // before the new subtree root, which reads it.
        RecalculateBalanceOfNode(node);
        RecalculateBalanceOfNode(left);

        return left;
    }

    internal Node<T> RotateLeft(Node<T> node)
    {
        if (node.Right == null)
        {
            throw new InvalidOperationException("DraviTra node.Right is Null for RotateLeft");
        }
        
        Node<T> right = node.Right;
        
        node.Right = right.Left;
        right.Left = node;
        
        // The old parent has become the left child, so its height is recalculated first, before
        // the new root's height.
        RecalculateBalanceOfNode(node);
        RecalculateBalanceOfNode(right);

        return right;
    }
    

    /// <summary>
    /// Returns the minimal element of entire DraviTra
    /// </summary>
    public T Minimum()
    {
        // rash check
        if (Root == null)
        {
            throw new InvalidOperationException("DraviTra Root is Null");
        }
        return MinimumOfNode(Root).Item;
    }

    /// <summary>
    /// Returns the maximal element of entire DraviTra
    /// </summary>
    public T Maximum()
    {
        // rash check
        if (Root == null)
        {
            throw new InvalidOperationException("DraviTra Root is Null");
        }
        return MaximumOfNode(Root).Item;
    }

    internal Node<T> MinimumOfNode(Node<T> node)
    {
        if (node.Left != null)
        {
            return MinimumOfNode(node.Left);
        }
        
        return node;
    }

    internal Node<T> MaximumOfNode(Node<T> node)
    {
        if (node.Right != null)
        {
            return MaximumOfNode(node.Right);
        }
        
        return node;
    }
}

/// <summary>
/// Standard Class that is utilized by DraviTra
/// </summary>
public class Node<T>
{
    /// <summary>
    /// A new node is a leaf, so Height 0 and Balance 0 match the Height() convention.
    /// </summary>
    public int Height = 0;
    public int Balance = 0;
    
    public T Item;
    
    public Node<T>? Left;
    public Node<T>? Right;
    
    public Node(T item)
    {
        Item = item;

        Height = 0;
        Left = null;
        Right = null;
    }
}
