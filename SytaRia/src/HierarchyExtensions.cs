/*
 * Collects rooms below a room in the anchor hierarchy of a FloorPlanBuilder. A room's children are
 * the plan's rooms whose AnchorRoom equals its Id, and descendants are gathered by recursing
 * through those children.
 */
using System.Collections.Generic;
using System.Linq;

internal static class HierarchyExtensions {
  public static List<RoomData> GetAllDescendants(this RoomData room, FloorPlanBuilder plan) {
    List<RoomData> output = new List<RoomData> ();

    output.AddRange(GetDescendantsRecursive(room, plan));

    return output;
  }

  public static List<RoomData> GetChildren(this RoomData room, FloorPlanBuilder plan) {
    return plan.Rooms.Where(x => x.AnchorRoom == room.Id).ToList();
  }

  private static List<RoomData> GetDescendantsRecursive(this RoomData room, FloorPlanBuilder plan) {
    List<RoomData> children = room.GetChildren(plan);

    List<RoomData> childrenChildren = new List<RoomData>();

    foreach (RoomData child in children) {
      childrenChildren.AddRange(GetDescendantsRecursive(child, plan));
    }

    // At each level a room's direct children come before their own descendants, e.g. A with
    // children B and C, where B has child D, yields B, C, D.
    children.AddRange(childrenChildren);

    return children;
  }
}
