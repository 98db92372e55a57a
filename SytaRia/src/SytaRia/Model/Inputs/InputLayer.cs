/*
 * Describes an input layer: an id, a name, whether it is still in progress, its points and an
 * optional anchor, which defaults to null.
 */
using System.Collections.Generic;
using SytaRia.Model.Core;

namespace SytaRia.Model.Inputs;

public class InputLayer
{
    public InputLayer
    (
        int id,
        string name,
        bool inProgress,
        List<InputPoint> points,
        Anchor? anchor = null
    )
    {
        Id = id;
        Name = name;
        InProgress = inProgress;
        Points = points;
        Anchor = anchor;
    }

    public int Id { get; init; }

    public string Name { get; init; }
    public bool InProgress { get; init; }

    public List<InputPoint> Points { get; init; }

    public Anchor? Anchor { get; init; }
}
