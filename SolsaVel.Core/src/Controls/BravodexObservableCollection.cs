using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.Controls
{
    /// <summary>
    /// The app's observable list for bound collections; bulk changes come from MvxObservableCollection.
    /// </summary>
    public class BravodexObservableCollection<T> : MvxObservableCollection<T>
    {
        public BravodexObservableCollection() { }
        public BravodexObservableCollection(IEnumerable<T> items) : base(items) { }
    }
}
