/*
 * Reads incoming and outgoing shared plants, and completes the import of one shared plant under a
 * key index, returning a bool.
 */
using GarlaVia.Model;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelraRio
{
    public interface IShareStore
    {
        Task<List<PlantShared>> GetIncomingPlantsShared();
        Task<List<PlantShared>> GetOutgoingPlantsShared();
        Task<bool> FinalizeImportPlantShared(PlantShared plantShared, int keyIndex);
    }
}
