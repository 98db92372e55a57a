using AutoMapper;
using SolsaVel.Core.Database.TableModels;
using SolsaVel.Core.Models;
using SolsaVel.Core.WebApi.BravodexDevice;
using SolsaVel.Core.WebApi.UserAccount;


namespace SolsaVel.Core
{
    /// <summary>
    /// Sets up AutoMapper maps between the setting-out models and their database table models.
    /// ReverseMap adds the opposite direction for both pairs, so data can go to the table models
    /// and back.
    /// </summary>
    public class AutoMapperProfile : Profile
    {
        public AutoMapperProfile()
        {
            CreateMap<SettingOutModel, SettingOutTableModel>().ReverseMap();
            CreateMap<SettingOutTargetPointModel, SettingOutTargetPointTableModel>().ReverseMap();
        }
    }
}
