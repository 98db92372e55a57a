/*
 * CsvHelper mapping that puts a Target's X and Y in the first two columns; no other property is
 * mapped.
 */
using System;
using CsvHelper.Configuration;

namespace SolsaVel.Core.Services.Models.Target
{
    public class TargetCSVInformationMap : ClassMap<Target>
    {
        public TargetCSVInformationMap()
        {
            Map(m => m.X).Index(0);
            Map(m => m.Y).Index(1);
        }
    }
}
