/*
 * Translates the control client's HTTP status reply into a (status, minutes, ratio) tuple, and
 * forwards boost, unboost, pause and resume commands to the same client.
 */
using Clients.EvoKitchen.Interfaces;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Serilog;
using System;
using System.Net;

namespace Plugin.App.Services
{
    /// <inheritdoc />
    public sealed class ControlService : IControlService
    {
        private readonly IControlClient _controlClient;
        private readonly ILogger _logger;

        /// <inheritdoc />
        public ControlService(IControlClient controlClient, ILogger logger)
        {
            _controlClient = controlClient;
            _logger = logger;
        }

        /// <inheritdoc />
        public (PointStatus status, int minutes, float ratio) GetStatus()
        {
            try
            {
                var response = _controlClient.GetStatus();
                // A non-200 reply is reported as Unconfigured with zeros, the same result a thrown
                // exception gives.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return (PointStatus.Unconfigured, 0, 0);
                }

                // Pause is checked before boost, so when both counts are positive the result is
                // Stopped. A ratio is returned only for a boost: BoostedFor 15 with ratio 1.5
                // gives (Boosted, 15, 1.5).
                if (response.Data?.PausedFor > 0)
                {
                    _logger.Information("Point status: stop for {minutes} min.", response.Data.PausedFor);
                    return (PointStatus.Stopped, response.Data.PausedFor, 0);
                }

                if (response.Data?.BoostedFor > 0)
                {
                    _logger.Information("Point status: boost for {minutes} min.", response.Data.BoostedFor);
                    return (PointStatus.Boosted, response.Data.BoostedFor, response.Data.BoostRatio);
                }

                _logger.Information("Point status: normal", response.Data.BoostedFor);
                return (PointStatus.Normal, 0, 0);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers of GetStatus never see client
                // errors.
                _logger.Information(e, "Failed to get point status: {ErrorMessage}", e.Message);
                return (PointStatus.Unconfigured, 0, 0);
            }
        }

        /// <inheritdoc />
        public void SetBoost(int minutes, float ratio)
        {
            // Unlike GetStatus, the command methods have no catch, so client exceptions reach the
            // caller.
            _controlClient.Boost(minutes, ratio);
        }
        
        /// <inheritdoc />
        public void SetUnBoost()
        {
            _controlClient.UnBoost();
        }

        /// <inheritdoc />
        public void SetPause(int minutes)
        {
            _controlClient.Pause(minutes);
        }
        
        /// <inheritdoc />
        public void SetResume()
        {
            _controlClient.Resume();
        }
    }
}
