using System;
using System.ServiceProcess;

namespace LANDETRO.DorneNix.Common
{
    public enum EnumDorneNixServices
    {
        FM_MTA,
        FM_SERVER,
        FM_ATTENDENT
    }

    public static class DorneNixServiceController
    {

        /// <summary>
        /// Maps each enum member to its Windows service name. Values outside the enum throw.
        /// </summary>
        public static string ResolveServiceName(EnumDorneNixServices fmService)
        {
            switch (fmService)
            {
                case EnumDorneNixServices.FM_MTA:
                    return "fmmta";
                case EnumDorneNixServices.FM_SERVER:
                    return "fmserver";
                case EnumDorneNixServices.FM_ATTENDENT:
                    return "fmatt";
                default:
                    throw new Exception();
            }
        }
        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <param name="fmService">The service.</param>
        public static void StopService(EnumDorneNixServices fmService)
        {
            ServiceController serviceCtrl = new ServiceController(ResolveServiceName(fmService));
            try
            {
                if ((serviceCtrl.Status == ServiceControllerStatus.StopPending)
                    || (serviceCtrl.Status == ServiceControllerStatus.Stopped))
                {
                    // Service already stopping or stopped, wait
                    serviceCtrl.WaitForStatus(ServiceControllerStatus.Stopped);
                }
                else
                {
                    serviceCtrl.Stop();
                    serviceCtrl.WaitForStatus(ServiceControllerStatus.Stopped);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Starts the specified service.
        /// </summary>
        /// <param name="fmService">The service.</param>
        public static void StartService(EnumDorneNixServices fmService)
        {

            ServiceController serviceCtrl = new ServiceController(ResolveServiceName(fmService));
            try
            {
                if (serviceCtrl.Status == ServiceControllerStatus.StartPending)
                {
                    // Service already starting, wait
                    serviceCtrl.WaitForStatus(ServiceControllerStatus.Running);
                }
                else if ((serviceCtrl.Status == ServiceControllerStatus.Stopped)
                    || (serviceCtrl.Status == ServiceControllerStatus.StopPending))
                {
                    // Service is stopped, start it and wait
                    serviceCtrl.Start();
                    serviceCtrl.WaitForStatus(ServiceControllerStatus.Running);
                }
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// Stop completes fully before Start is called, so the service is never asked to start
        /// while it is still stopping.
        /// </summary>
        public static void RestartService(EnumDorneNixServices service)
        {
            StopService(service);
            StartService(service);
        }
    }
}
