/*
 * Presentation hint asking a presenter to close the top modal view, optionally carrying bundled
 * parameters and an animation flag.
 */
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace SolsaVel.Core.Mvvm
{
    public class CloseTopModalPresentationHint : MvxPresentationHint
    {
        /// <summary>
        /// The form without a bundle passes a null bundle and defaults to no animation, while the
        /// bundle and dictionary forms default to animated.
        /// </summary>
        public CloseTopModalPresentationHint(bool animated = false) : base((MvxBundle)null)
        {
            Animated = animated;
        }

        public CloseTopModalPresentationHint(MvxBundle body, bool animated = true)
                : base(body)
        {
            Animated = animated;
        }

        public CloseTopModalPresentationHint(IDictionary<string, string?> hints, bool animated = true)
            : this(new MvxBundle(hints), animated)
        {
        }

        public bool Animated { get; set; }
    }
}
