// A row of the layer list whose visibility icon can be tapped.
using System;

namespace SolsaVel.Droid.Controls.Adapters.ViewHolders
{
    public interface ILayerViewHolder
    {
        event EventHandler<EventArgs> VisibilityOptionClick;
    }
}
