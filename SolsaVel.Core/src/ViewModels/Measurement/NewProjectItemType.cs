/*
 * Kind of item to create: File, Project or Layer.
 */
namespace SolsaVel.Core.ViewModels.Measurement;

public enum NewProjectItemType
{
    File,
    Project,
    Layer
}
