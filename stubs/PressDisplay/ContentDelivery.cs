/*
 * Stand-ins for the outside content delivery helpers (IxleRio.PressDisplay.ContentDelivery.Common).
 */
using System;
using System.Diagnostics;
using log4net;

namespace IxleRio.PressDisplay.ContentDelivery.Common
{
    /// <summary>
    /// Logs the elapsed time of a named step when disposed.
    /// </summary>
    public sealed class PerformanceTimer : IDisposable
    {
        private readonly string _name;
        private readonly ILog _log;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public PerformanceTimer(string name, Type type)
        {
            _name = name;
            _log = LogManager.GetLogger(type);
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            _log.InfoFormat("{0}: {1} ms", _name, _stopwatch.ElapsedMilliseconds);
        }
    }

    public static class RegionDownloadParameters
    {
        /// <summary>
        /// Makes the regionKey value of an image request from the region id: its eight bytes in Base64,
        /// made URL-safe ('-' and '_', no padding) when urlSafe is set.
        /// </summary>
        public static string EncryptRegionId(long regionId, bool urlSafe)
        {
            string key = Convert.ToBase64String(BitConverter.GetBytes(regionId));
            return urlSafe ? key.TrimEnd('=').Replace('+', '-').Replace('/', '_') : key;
        }
    }
}
