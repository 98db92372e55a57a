/*
 * Defines a binary tree node holding a value, optional left and right child links, and height and
 * balance counters; a new node starts at height zero with no children.
 */
namespace BravaFen.DraviTra
{
    internal class AvlNode<T0>
    {
        public int Height;
        public int Balance;
        public T0 Value;

        public AvlNode<T0> Left;         //左孩子节点，非叶子节点有，叶子节点为null
        public AvlNode<T0> Right;        //右孩子节点，非叶子节点有，叶子节点为null

        public AvlNode(T0 data)
        {
            this.Value = data;
            this.Height = 0;
            this.Left = null;
            this.Right = null;
        }
    }
}
