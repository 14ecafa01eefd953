using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Galladex.Transport;
using Galladex.Utilities;
using Galladex.Utilities.Logging;

namespace Galladex.Discovery.MDNS
{
    /// <summary>
    /// Static entry point with one DiscoveryService per network interface. The private instance
    /// exists only for logging.
    /// </summary>
    public class DiscoveryManager : LoggingRoot
    {
        #region Constructors, Destructors, and Finalizers

        private DiscoveryManager() { }

        #endregion

        #region Public Methods & Events

        /// <summary>
        /// Initializes the DiscoveryManager with the specified network interfaces.
        /// </summary>
        /// <param name="interfaces">The network interfaces to use for discovery services.</param>
        public static void Init(params NetworkInterface[] interfaces)
        {
            // Re-initialising stops running services first. Their array is then replaced.
            if (IsRunning)
                StopDiscovery();
            networkInterfaces = interfaces;
            // A null or empty argument means every active adapter is used.
            if (networkInterfaces == null || networkInterfaces.Length == 0)
                networkInterfaces = NetworkInformation.GetAllActiveAdapters();

            // With no interfaces, isInitialized and the previous services are left as they were.
            if (networkInterfaces.Length == 0)
                instance.LogWarning("No active network interfaces found. Discovery service will not be started.");

            else
            {
                discoveryServices = new DiscoveryService[networkInterfaces.Length];
                for (int i = 0; i < networkInterfaces.Length; i++)
                {
                    // Null interfaces leave null slots, which every loop skips.
                    if (networkInterfaces[i] == null)
                        continue;
                    discoveryServices[i] = new DiscoveryService(networkInterfaces[i]);
                }
                isInitialized = true;
            }
        }

        /// <summary>
        /// Starts the DNS-SD discovery service for the specified service type.
        /// </summary>
        /// <param name="service">The service type to query for.</param>
        public static void StartDiscovery(string service) => Start(service);

        /// <summary>
        /// Starts the DNS-SD discovery service for the specified service types.
        /// </summary>
        /// <param name="services">An array of service types to query for.</param>
        public static void StartDiscovery(string[] services) => Start(services);

        /// <summary>
        /// Starts the DNS-SD discovery service for the specified list of service types.
        /// </summary>
        /// <param name="services">A list of service types to query for.</param>
        public static void StartDiscovery(List<string> services) => Start(services.ToArray());

        /// <summary>
        /// Starts the DNS-SD discovery service with the given service types.
        /// </summary>
        /// <param name="services">The advertised service types to discover.</param>
        private static void Start(params string[] services)
        {
            if (services == null || services.Length == 0)
            {
                instance.LogWarning("DiscoveryManager: No services specified for discovery");
                return;
            }

            if (IsRunning)
            {
                instance.LogWarning("DiscoveryManager: Discovery service is already running");
                return;
            }

            if (!isInitialized)
            {
                instance.LogWarning("DiscoveryManager has not been initialized. Call Init() before starting discovery");
                return;
            }

            instance.LogInformation("DiscoveryManager: Starting DNS-SD discovery service");
            foreach (DiscoveryService service in discoveryServices)
            {
                if (service == null)
                    continue;

                // IsRunning becomes true if at least one service starts. Queries run
                // fire-and-forget, and their exceptions are only logged.
                if (service.StartService())
                {
                    service.QueryServicesAsync(services).SafeFireAndForget(ex => Logger.LogException(ex.ToString()));
                    IsRunning = true;
                }
            }
        }

        /// <summary>
        /// Stops the DNS-SD discovery service.
        /// </summary>
        public static void StopDiscovery()
        {
            // Cleared before services stop, so Start can run again afterwards.
            IsRunning = false;

            foreach (DiscoveryService service in discoveryServices)
            {
                if (service == null)
                    continue;
                service.StopService();
            }
        }

        /// <summary>
        /// Occurs when a service instance is resolved.
        /// </summary>
        public static event EventHandler<ResolvedServiceEventArgs> ServiceInstanceResolved
        {
            add
            {
                // Handlers attach only to the services that exist now. A later Init creates new
                // services without them, so subscribers must subscribe again. Subscribing before
                // Init is ignored with a warning.
                if (!isInitialized)
                {
                    Logger.LogWarning("DiscoveryManager has not been initialized. Call Init() before subscribing to events");
                    return;
                }

                foreach (DiscoveryService service in discoveryServices)
                {
                    if (service == null)
                        continue;

                    lock (eventLock)
                        service.ServiceInstanceResolved += value;
                }
            }
            remove
            {
                // No initialisation check is needed, since the array starts empty.
                foreach (DiscoveryService service in discoveryServices)
                {
                    if (service == null)
                        continue;

                    lock (eventLock)
                        service.ServiceInstanceResolved -= value;
                }
            }
        }

        /// <summary>
        /// Occurs when a service instance is removed from the cache.
        /// </summary>
        public static event EventHandler<ResolvedServiceEventArgs> ServiceInstanceRemoved
        {
            add
            {
                if (!isInitialized)
                {
                    instance.LogWarning("DiscoveryManager has not been initialized. Call Init() before subscribing to events");
                    return;
                }

                foreach (DiscoveryService service in discoveryServices)
                {
                    if (service == null)
                        continue;

                    lock (eventLock)
                        service.ServiceInstanceRemoved += value;
                }
            }
            remove
            {
                foreach (DiscoveryService service in discoveryServices)
                {
                    if (service == null)
                        continue;

                    lock (eventLock)
                        service.ServiceInstanceRemoved -= value;
                }
            }
        }

        /// <summary>
        /// Gets the resolved service instances from the cache.
        /// </summary>
        /// <param name="service">The service whose instances to retrieve.</param>
        public static IEnumerable<ResolvedServiceInstance> GetResolvedServiceInstances(string service)
        {
            // Results from all interfaces are concatenated, so an instance seen on two interfaces
            // appears twice.
            return discoveryServices
                .Where(ds => ds != null)
                .SelectMany(ds => ds.GetResolvedServiceInstances(service))
                .ToList();
        }

        /// <summary>
        /// Sets the logging level for the discovery manager and its services.
        /// </summary>
        /// <param name="level">The logging level to set.</param>
        public static void SetLoggingLevel(LogLevel level)
        {
            instance.LogLevelThreshold = level;
            foreach (DiscoveryService service in discoveryServices)
            {
                if (service == null)
                    continue;
                service.SetLoggingLevel(level);
            }
        }

        #endregion

        #region Public Members

        public static bool IsRunning { get; private set; }

        #endregion

        #region Protected Members

        #endregion

        #region Internal Members

        #endregion

        #region Private Members

        private static readonly DiscoveryManager instance = new();
        private static NetworkInterface[] networkInterfaces = [];
        private static DiscoveryService[] discoveryServices = [];
        private static object eventLock = new();
        private static bool isInitialized = false;
        #endregion

        #region Overrides, Operators and overloaded IDisposable
        #endregion
    }
}
