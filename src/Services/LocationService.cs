/*
 * Gets the device position through Xamarin.Essentials Geolocation and passes latitude, longitude
 * and the manual flag, with empty source fields, to WorkerService.CreateGps.
 */
using System;
using Xamarin.Essentials;
using QuataTix.Models.Workers;

namespace QuataTix.Services
{
    /// <summary>
    /// Posts the device's position to the server (workers/gps).
    /// </summary>
    public class LocationService : ILocationService
    {
        /// <summary>
        /// Because it is async void, callers can't await it; a null location ends it quietly, and
        /// any exception from the lookup or the upload is caught and dropped.
        /// </summary>
        public async void CreateGps(bool isManual = false)
        {
            try
            {
                var location = await Geolocation.GetLocationAsync();
                if (location == null)
                {
                    return;
                }

                var data = new WorkerGpsSubmitModel
                {
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    SourceApp = "",
                    SourceIp = "",
                    IsManual = isManual
                };

                await WorkerService.CreateGps(data);
            }
            catch (Exception)
            {
            }
        }
    }
}
