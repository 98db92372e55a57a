// Namespaces SolsaVel.Droid's using lines name whose types are not in the first commit; nothing in them is used.
namespace SolsaVel.Droid.Shared { }
namespace SolsaVel.Droid.Controls.LayoutManagers { }
