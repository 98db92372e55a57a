/*
 * Presentation hint naming the view model type a presenter should pop back to, with optional
 * bundled parameters and an animation flag.
 */
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.Mvvm
{
    public class HiddenPopToRootPresentationHint : MvxPresentationHint
    {
        /// <summary>
        /// Without a bundle the pop defaults to unanimated; the bundle and dictionary overloads
        /// default to animated.
        /// </summary>
        public HiddenPopToRootPresentationHint(Type viewModelToPopTo, bool animated = false) : base((MvxBundle)null)
        {
            ViewModelToPopTo = viewModelToPopTo;
            Animated = animated;
        }

        public HiddenPopToRootPresentationHint(MvxBundle body, Type viewModelToPopTo, bool animated = true)
            : base(body)
        {
            ViewModelToPopTo = viewModelToPopTo;
            Animated = animated;
        }

        /// <summary>
        /// Wraps the dictionary in a new MvxBundle and delegates, so both bundle forms set the same
        /// fields.
        /// </summary>
        public HiddenPopToRootPresentationHint(IDictionary<string, string?> hints, Type viewModelToPopTo, bool animated = true)
            : this(new MvxBundle(hints), viewModelToPopTo, animated)
        {
        }

        public Type ViewModelToPopTo { get; }

        public bool Animated { get; set; }
    }
}
