/*
 * Persists setting-out jobs in two tables: a job row mapped from SettingOutModel with AutoMapper,
 * and point rows linked to it through ParentID. Reads load every job and then query each job's
 * points separately. Writes map the model to table rows and replace a job's points by deleting
 * them by ParentID and reinserting. Each write method returns a running total of the rows its
 * insert, update and delete calls report.
 */
using SolsaVel.Core.Database.Data;
using SolsaVel.Core.Database.TableModels;
using SolsaVel.Core.Models;
using System;
using System.Collections.Generic;
using AutoMapper;
using SQLite;
using System.Threading.Tasks;
using System.Linq;


namespace SolsaVel.Core.Database.Repositories
{
    public class SettingOutRepository : ISettingOutRepository
    {
        /// <summary>
        /// Connection obtained once from the factory in the constructor and shared by every method.
        /// </summary>
        private readonly SQLiteAsyncConnection _database;
        private readonly IMapper _mapper;

        public SettingOutRepository(IDbConnectionFactory dbConnectionFactory, IMapper mapper)
        {
            _database = dbConnectionFactory.GetDbConection();
            _mapper = mapper;
        }

        public async Task<List<SettingOutModel>> GetSettingOutModelsAsync()
        {
            List<SettingOutModel> results = new List<SettingOutModel>();

            var data = await _database.Table<SettingOutTableModel>().ToListAsync();

            foreach (var result in data)
            {
                var item = _mapper.Map<SettingOutTableModel, SettingOutModel>(result);
                // Runs one point query per job, so N jobs cost N+1 queries; a job with no points
                // gets an empty PointData list.
                var points = _mapper.Map<List<SettingOutTargetPointTableModel>, List<SettingOutTargetPointModel>>
                (await _database.Table<SettingOutTargetPointTableModel>().Where(y => y.ParentID == result.ID).ToListAsync());
                item.PointData = points;
                results.Add(item);
            }

            return results;
        }

        public async Task<int> SaveSettingOutModelAsync(SettingOutModel model)
        {
            int affectedRows = 0;

            var tableModel = _mapper.Map<SettingOutModel, SettingOutTableModel>(model);

            var tableModelPoints = _mapper.Map<List<SettingOutTargetPointModel>, List<SettingOutTargetPointTableModel>>(model.PointData);

            // A non-null ID means the job already has a row, so it is updated; otherwise it is
            // inserted and receives a new ID.
            if (tableModel.ID != null)
            {
                affectedRows += await _database.UpdateAsync(tableModel);

                // Old points are deleted only when the incoming list has points, so an empty list
                // leaves stored points in place; this delete's count is not added to affectedRows.
                if (tableModelPoints.Any()) await _database.Table<SettingOutTargetPointTableModel>().DeleteAsync(x => x.ParentID == tableModel.ID); // clear old point data

                // Every point is tied to this job's ID before insertion; for example, updating a
                // job with three points returns 1 + 3 = 4.
                tableModelPoints.ForEach(x => x.ParentID = tableModel.ID.Value);
                affectedRows += await _database.InsertAllAsync(tableModelPoints);
            }
            else
            {
                affectedRows += await _database.InsertAsync(tableModel);
                // InsertAsync sets the new job's ID on the table model, whatever its Created date.
                tableModelPoints.ForEach(x => x.ParentID = tableModel.ID.Value);
                affectedRows += await _database.InsertAllAsync(tableModelPoints);
            }

            return affectedRows;
        }

        public async Task<int> DeleteSettingOutModelAsync(SettingOutModel model)
        {
            var tableModel = _mapper.Map<SettingOutModel, SettingOutTableModel>(model);
            var tableModelPoints = _mapper.Map<List<SettingOutTargetPointModel>, List<SettingOutTargetPointTableModel>>(model.PointData);
            int affectedRows = 0;

            // Deletes the job row by its primary key. Point rows are removed only when the model's
            // PointData is non-empty, and their count is added to the total.
            affectedRows += await _database.DeleteAsync(tableModel);

            if (tableModelPoints.Any()) affectedRows += await _database.Table<SettingOutTargetPointTableModel>().DeleteAsync(x => x.ParentID == tableModel.ID); // clear old point data

            return affectedRows;
        }

        public async Task<int> UpdateSettingOutModelAsync(SettingOutModel model)
        {
            var tableModel = _mapper.Map<SettingOutModel, SettingOutTableModel>(model);
            var tableModelPoints = _mapper.Map<List<SettingOutTargetPointModel>, List<SettingOutTargetPointTableModel>>(model.PointData);
            int affectedRows = 0;

            // Returns 0 without touching the database when the model has no ID. Unlike
            // SaveSettingOutModelAsync, ParentID is not reassigned here, so the inserted points
            // keep the ParentID the mapper produced.
            if (tableModel.ID != null)
            {
                affectedRows += await _database.UpdateAsync(tableModel);
                if (tableModelPoints.Any())
                {
                    await _database.Table<SettingOutTargetPointTableModel>().DeleteAsync(x => x.ParentID == tableModel.ID); // clear old point data
                    affectedRows += await _database.InsertAllAsync(tableModelPoints);
                }
            }

            return affectedRows;
        }
    }
}
