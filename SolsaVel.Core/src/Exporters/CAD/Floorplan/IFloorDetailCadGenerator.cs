/*
 * Contract that writes floor plan details into a given DxfModel, using the plan and its
 * FloorplanInformation.
 */
using SytaRia.Model.Outputs;
using SolsaVel.Core.Services.Models.FileService;
using WW.Cad.Model;

namespace SolsaVel.Core.Exporters.CAD.Floorplan;

public interface IFloorDetailCadGenerator
{
    void Build(FloorPlan floorPlan, FloorplanInformation information, DxfModel model);
}
