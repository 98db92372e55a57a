using System;
using System.Collections.Generic;
using DraviTra;
using Xunit;

public class DraviTraTests
{
    static DraviTra<int> Tree(params int[] items)
    {
        var tree = new DraviTra<int>(Comparer<int>.Default);
        foreach (var i in items) tree.Insert(i);
        return tree;
    }

    static List<int> InOrder(DraviTra<int> tree)
    {
        var list = new List<int>();
        for (int n = tree.SetupEnumerator(); n > 0; n--) list.Add(tree.Next());
        return list;
    }

    [Fact]
    public void InsertFindRemoveKeepOrder()
    {
        var tree = Tree(5, 3, 8, 1, 4, 7, 9, 2, 6);
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, InOrder(tree));
        Assert.Equal(7, tree.FindItemLike(7));
        tree.Remove(5);
        tree.Remove(1);
        tree.Remove(42);
        Assert.Equal(7, tree.Count);
        Assert.Equal(new[] { 2, 3, 4, 6, 7, 8, 9 }, InOrder(tree));
        Assert.Equal(2, tree.Minimum());
        Assert.Equal(9, tree.Maximum());
    }

    [Fact]
    public void NeighboursOfPresentAndAbsentItems()
    {
        var tree = Tree(10, 20, 30, 40);
        Assert.Equal(Tuple.Create(10, 30), tree.GetClosestNeighbours(20));
        Assert.Equal(Tuple.Create(20, 30), tree.GetClosestNeighbours(25));
        Assert.Equal(Tuple.Create(5, 10), tree.GetClosestNeighbours(5));
    }

    [Fact]
    public void DuplicatesAndEmptyTreeAreRefused()
    {
        var tree = Tree(1, 2);
        Assert.Throws<ArgumentException>(() => tree.Insert(2));
        Assert.Equal(2, tree.Count);
        var empty = Tree();
        Assert.Throws<InvalidOperationException>(() => empty.Remove(1));
        Assert.Throws<InvalidOperationException>(() => empty.Next());
    }
}
